using System.Numerics;

namespace Renredor.Mundo
{
    /// <summary>
    /// Un objeto puesto en el mundo: qué plantilla calca, su posición, giro
    /// y escala, y su estado.
    /// </summary>
    public struct ObjetoDelMundo
    {
        public ushort Plantilla;
        public float PX, PY, PZ;
        /// <summary>
        /// Rotation is held as four floats, with no normalisation done here.
        /// </summary>
        public float GX, GY, GZ, GW;
        public float EX, EY, EZ;
        public byte  Estado;
    }
}
