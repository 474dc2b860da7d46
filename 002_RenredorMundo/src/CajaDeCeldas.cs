using System;

namespace Renredor.Mundo
{
    /// <summary>
    /// Una caja de celdas (números de celda enteros, inclusivos en los extremos).
    /// </summary>
    public readonly struct CajaDeCeldas : IEquatable<CajaDeCeldas>
    {
        /// <summary>
        /// Both ends are included, so MinX = MaxX is one cell wide.
        /// </summary>
        public readonly int MinX, MinY, MinZ, MaxX, MaxY, MaxZ;

        /// <summary>Si en algún eje el extremo menor es mayor que el mayor, la caja está vacía.</summary>
        public CajaDeCeldas(int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
        {
            MinX = minX; MinY = minY; MinZ = minZ;
            MaxX = maxX; MaxY = maxY; MaxZ = maxZ;
        }

        public bool Vacia => MaxX < MinX || MaxY < MinY || MaxZ < MinZ;

        /// <summary>
        /// Las celdas que la caja toca de algún modo.
        /// </summary>
        /// <returns>La caja en números de celda, o una vacía si no toca ninguna.</returns>
        public static CajaDeCeldas QueToca(
            float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            // Floor of the minimum and ceiling of the maximum minus one, so a side lying exactly
            // on a cell boundary does not reach the next cell. 0.0 to 2.0 gives 0..1, and 0.2 to
            // 2.1 gives 0..2. 1.0 to 1.0 is empty.
            var caja = new CajaDeCeldas(
                (int) Math.Floor(minX), (int) Math.Floor(minY), (int) Math.Floor(minZ),
                (int) Math.Ceiling(maxX) - 1, (int) Math.Ceiling(maxY) - 1, (int) Math.Ceiling(maxZ) - 1);
            return caja.Vacia ? Nada : caja;
        }

        /// <summary>
        /// Las celdas cuyo centro está metido en la caja.
        /// </summary>
        /// <returns>La caja en números de celda, con el centro de las celdas que envuelve (vacía si no envuelve ninguna).</returns>
        public static CajaDeCeldas ConCentroDentro(
            float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            // Cell n has its centre at n+0.5 and is kept when that centre lies within [min, max].
            // 0.5 to 2.5 gives 0..2, and 0.6 to 1.4 is empty.
            var caja = new CajaDeCeldas(
                (int) Math.Ceiling(minX - 0.5f), (int) Math.Ceiling(minY - 0.5f), (int) Math.Ceiling(minZ - 0.5f),
                (int) Math.Floor(maxX - 0.5f), (int) Math.Floor(maxY - 0.5f), (int) Math.Floor(maxZ - 0.5f));
            return caja.Vacia ? Nada : caja;
        }

        /// <summary>
        /// Chunk numbers times 16. Chunk 1 spans cells 16..31, chunk -1 spans cells -16..-1.
        /// </summary>
        public static CajaDeCeldas DeTrozo(int x, int y, int z)
        {
            const int lado = Trozos.Lado;
            return new CajaDeCeldas(
                x * lado, y * lado, z * lado, x * lado + lado - 1, y * lado + lado - 1, z * lado + lado - 1);
        }

        /// <returns>La misma caja con tantas celdas más por cada lado.</returns>
        public CajaDeCeldas Ampliada(int celdas)
            => Vacia ? Nada : new CajaDeCeldas(
                MinX - celdas, MinY - celdas, MinZ - celdas, MaxX + celdas, MaxY + celdas, MaxZ + celdas);

        /// <returns>La parte de una caja que también está en otra, o una vacía si no tienen nada que ver.</returns>
        public CajaDeCeldas Con(CajaDeCeldas otra)
        {
            // Every empty result comes back as Nada, whatever its bounds were.
            if (Vacia || otra.Vacia) return Nada;
            var caja = new CajaDeCeldas(
                Math.Max(MinX, otra.MinX), Math.Max(MinY, otra.MinY), Math.Max(MinZ, otra.MinZ),
                Math.Min(MaxX, otra.MaxX), Math.Min(MaxY, otra.MaxY), Math.Min(MaxZ, otra.MaxZ));
            return caja.Vacia ? Nada : caja;
        }

        public bool Contiene(int x, int y, int z)
            => x >= MinX && x <= MaxX && y >= MinY && y <= MaxY && z >= MinZ && z <= MaxZ;

        public bool Equals(CajaDeCeldas otra)
        {
            // All empty boxes are equal to each other whatever their bounds. The hash gives them
            // all 0 to match.
            if (Vacia || otra.Vacia) return Vacia && otra.Vacia;
            return MinX == otra.MinX && MinY == otra.MinY && MinZ == otra.MinZ
                && MaxX == otra.MaxX && MaxY == otra.MaxY && MaxZ == otra.MaxZ;
        }

        public override bool Equals(object obj) => obj is CajaDeCeldas otra && Equals(otra);

        public override int GetHashCode()
            => Vacia ? 0 : (((((MinX * 31 + MinY) * 31 + MinZ) * 31 + MaxX) * 31 + MaxY) * 31 + MaxZ);

        public override string ToString()
            => Vacia ? "(vacía)" : $"({MinX}, {MinY}, {MinZ}) a ({MaxX}, {MaxY}, {MaxZ})";

        public static bool operator ==(CajaDeCeldas a, CajaDeCeldas b) => a.Equals(b);

        public static bool operator !=(CajaDeCeldas a, CajaDeCeldas b) => !a.Equals(b);

        /// <summary>
        /// Empty on every axis, since each maximum is one below its minimum. Loops from Min to Max
        /// over it never run.
        /// </summary>
        public static readonly CajaDeCeldas Nada = new CajaDeCeldas(0, 0, 0, -1, -1, -1);
    }
}
