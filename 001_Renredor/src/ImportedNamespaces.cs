// Empty on purpose: Character, CharacterCreationManager and PlayerMovement import these namespaces
// but use nothing from them.
namespace Proyect_Syvetec.Scripts { }
namespace StructureForNetCore.Services.PlayerManagement { }
