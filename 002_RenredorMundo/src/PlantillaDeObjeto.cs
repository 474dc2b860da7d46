namespace Renredor.Mundo
{
    /// <summary>
    /// Los datos de una plantilla de objeto tal como se guardan en la
    /// cabecera del mundo.
    /// </summary>
    public sealed class PlantillaDeObjeto
    {
        public string Nombre = "";
        /// <summary>
        /// Six floats. The world header writes and reads exactly six.
        /// </summary>
        public float[] Limites = new float[6];
        /// <summary>
        /// Empty rather than null, because the header writes its Length.
        /// </summary>
        public PiezaDeObjeto[] Piezas = new PiezaDeObjeto[0];
    }
}
