// Empty on purpose: CharacterPreview and SkinColorPicker import this namespace but use nothing from it.
namespace Networkshared.Dtos.ServerClient.Player.CharacterCreation { }
