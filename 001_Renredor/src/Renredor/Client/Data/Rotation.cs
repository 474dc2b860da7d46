/*
 * Mutable three-axis float rotation; the empty constructor leaves every axis at zero.
 */
namespace Renredor.Client.Data
{
    public class Rotation
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Rotation()
        {
        }
    }
}
