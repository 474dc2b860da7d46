// Scene 01_Characters as the editor holds it (Unity can't be had here): the character list.
namespace Renredor.Example
{
    public static class CharactersScene
    {
        public static void Build()
        {
        }
    }
}
