using System.Collections.Generic;

namespace Renredor.Mundo
{
    /// <summary>Lo que se ve a través de cada trozo y el recorrido a partir de una cámara.
    ///
    /// Un bloque que tapa sus seis caras no deja ver; los demás sí. Se calcula en cada trozo por separado,
    /// que es como se recalcula al cambiar un bloque.</summary>
    public static class VisibilidadDeTrozos
    {
        /// <summary>
        /// Fifteen low bits set, one for each of the 15 pairs of six faces.
        /// </summary>
        public const ushort Todas = (ushort)(1 << 15) - 1;
        public const int NoSePasa = -1;

        /// <summary>
        /// All six face bits set.
        /// </summary>
        private const byte SeisCaras = 63;

        /// <summary>Un bit por cada par de caras distintas: quince en total.</summary>
        private static readonly int[,] BitDePareja = CrearTabla();

        /// <summary>Qué se ve a través del trozo: un bit por cada par de caras comunicadas por un camino de
        /// huecos que no se salga del trozo.</summary>
        public static ushort Calcular(DatosDeTrozo trozo, byte[] tapas)
        {
            // Without a cell array, the chunk is a single type, so either every pair is connected
            // or none is.
            if (trozo.Celdas == null)
                return DejaVer(trozo.Uniforme, tapas) ? Todas : (ushort)0;

            // 4096 = 16³ cells. The index is x + z·16 + y·256, as decoded below.
            var visto = new bool[4096];
            // Stack for the flood fill. Each cell is pushed at most once, so 4096 entries are
            // enough.
            var por = new int[4096];
            ushort mascara = 0;

            for (int indice = 0; indice < 4096; indice++)
            {
                if (visto[indice] || !DejaVer(trozo.Celdas[indice], tapas)) continue;

                int caras = 0, cabeza = 0;
                visto[indice] = true;
                por[cabeza++] = indice;
                while (cabeza > 0)
                {
                    int actual = por[--cabeza];
                    int x = actual & 15, z = (actual >> 4) & 15, y = actual >> 8;
                    // A region that touches a border of the chunk gets that border's bit.
                    if (x == 0) caras |= 1;
                    if (x == 15) caras |= 2;
                    if (y == 0) caras |= 4;
                    if (y == 15) caras |= 8;
                    if (z == 0) caras |= 16;
                    if (z == 15) caras |= 32;

                    for (int cara = 0; cara < 6; cara++)
                    {
                        int nx = x + Trozos.PasoX[cara], ny = y + Trozos.PasoY[cara], nz = z + Trozos.PasoZ[cara];
                        // No se sigue fuera del trozo: se para en su cara y esa cara refleja que se pasa.
                        if (nx < 0 || nx >= 16 || ny < 0 || ny >= 16 || nz < 0 || nz >= 16) continue;
                        int siguiente = Trozos.Indice(nx, ny, nz);
                        if (visto[siguiente] || !DejaVer(trozo.Celdas[siguiente], tapas)) continue;
                        visto[siguiente] = true;
                        por[cabeza++] = siguiente;
                    }
                }

                mascara |= Parejas(caras);
                // Once every pair is set, more regions cannot add anything.
                if (mascara == Todas) break;
            }

            return mascara;
        }

        /// <summary>
        /// A face is never connected to itself.
        /// </summary>
        public static bool Comunicadas(ushort mascara, int a, int b) { return a != b && (mascara & (1 << BitDePareja[a, b])) != 0; }

        /// <summary>Desde la cámara, qué trozos se alcanzan cruzando cada uno por donde su máscara indica.
        ///
        /// No se vuelve en la dirección contraria a una por la que ya se ha pasado.</summary>
        public static HashSet<long> Visibles(int x, int y, int z, System.Func<long, int, int, int, int> mascara)
        {
            var recorridas = new HashSet<long>();
            // Pairs of chunk and entry face already queued, so each chunk is entered through each
            // face at most once.
            var de = new HashSet<System.ValueTuple<long, int>>();
            var cola = new Queue<System.ValueTuple<int, int, int, int, int>>();    // x, y, z, cara por la que se entra, caras recorridas

            long primera = Trozos.Clave(x, y, z);
            recorridas.Add(primera);
            cola.Enqueue((x, y, z, NoSePasa, 0));

            while (cola.Count > 0)
            {
                var celda = cola.Dequeue();
                long trozo = Trozos.Clave(celda.Item1, celda.Item2, celda.Item3);
                // Donde está la cámara se pasa por todas partes: dentro de un trozo cerrado no se vería nada.
                int m = trozo == primera ? Todas : mascara(trozo, celda.Item1, celda.Item2, celda.Item3);
                if (m == NoSePasa) continue;

                for (int cara = 0; cara < 6; cara++)
                {
                    // Item5 collects every direction already taken. The walk never turns back
                    // against any of them, so it only moves outward and ends.
                    if ((celda.Item5 & (1 << Trozos.Opuesta(cara))) != 0) continue;      // de donde se entró
                    // The camera chunk has entry face -1, so every face is tried from it.
                    if (celda.Item4 >= 0 && !Comunicadas((ushort)m, celda.Item4, cara)) continue;

                    int nx = celda.Item1 + Trozos.PasoX[cara], ny = celda.Item2 + Trozos.PasoY[cara], nz = celda.Item3 + Trozos.PasoZ[cara];
                    long otro = Trozos.Clave(nx, ny, nz);
                    if (!de.Add((otro, Trozos.Opuesta(cara)))) continue;
                    if (mascara(otro, nx, ny, nz) == NoSePasa) continue;             // sin celdas no hay nada
                    recorridas.Add(otro);
                    cola.Enqueue((nx, ny, nz, Trozos.Opuesta(cara), celda.Item5 | (1 << cara)));
                }
            }

            return recorridas;
        }

        /// <summary>
        /// Type 0, and types outside tapas, let light through. Only a type whose six face bits are
        /// all set blocks.
        /// </summary>
        private static bool DejaVer(ushort tipo, byte[] tapas) { return tipo == 0 || tipo >= tapas.Length || tapas[tipo] != SeisCaras; }

        private static ushort Parejas(int caras)
        {
            ushort bits = 0;
            for (int a = 0; a < 6; a++)
            {
                if ((caras & (1 << a)) == 0) continue;
                for (int b = a + 1; b < 6; b++)
                    if ((caras & (1 << b)) != 0) bits = (ushort)(bits | (1 << BitDePareja[a, b]));
            }
            return bits;
        }

        /// <summary>
        /// Pairs are numbered in order: (0,1)=0, (0,2)=1, and so on up to (4,5)=14. The table is
        /// symmetric.
        /// </summary>
        private static int[,] CrearTabla()
        {
            var tabla = new int[6, 6];
            int bit = 0;
            for (int a = 0; a < 6; a++)
                for (int b = a + 1; b < 6; b++) { tabla[a, b] = bit; tabla[b, a] = bit; bit++; }
            return tabla;
        }
    }
}
