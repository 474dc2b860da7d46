// Scene 01_CreateCharacter as the editor holds it (Unity can't be had here): the creation screen.
namespace Renredor.Example
{
    public static class CreateCharacterScene
    {
        public static void Build()
        {
        }
    }
}
