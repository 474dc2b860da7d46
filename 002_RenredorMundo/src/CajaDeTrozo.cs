using System.Numerics;

namespace Renredor.Mundo
{
    /// <summary>Dónde vive un Trozo adentro de su tribu:
    /// la tribu (grupo), su caja (celda X,Y,Z) y el tamaño de esa
    /// caja en celdas.</summary>
    public struct CajaDeTrozo
    {
        /// <summary>
        /// Plain data with no checks: cell and size values are stored as given.
        /// </summary>
        public int Grupo;
        public int X, Y, Z;    // celda del Trozo dentro de su caja
        public int AX, AY, AZ; // tamaño de la caja en celdas
    }
}
