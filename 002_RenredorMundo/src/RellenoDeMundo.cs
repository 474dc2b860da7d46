using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Renredor.Mundo
{
    /// <summary>Lo que hizo el relleno, para poder informarse.</summary>
    public sealed class ResultadoDelRelleno
    {
        public int Agua, Arena, Tierra;
        public int ColumnasDeMar, ColumnasDeTierra;
        public int ProfundidadMayor;
        public int SaltadasPorObjetos;
        public int ColumnasNuevas, Superficie;
        public int[] PorProfundidad = new int[0];
        public double Segundos;
        public readonly List<long> Anadidas = new List<long>();
    }

    /// <summary>Rellena lo que no trae mapa: agua bajo el mar, y arena y tierra debajo de cada columna
    /// hasta el fondo.</summary>
    public static class RellenoDeMundo
    {
        /// <summary>Rellena las columnas de las celdas dadas y, si se pide, ensancha el mar alrededor de la
        /// orilla. Lo que ya hay en el mapa no se toca.</summary>
        public static ResultadoDelRelleno Rellenar(Dictionary<long, ushort> celdas, Func<ushort, bool> esLiquido,
            Func<ushort, bool> esArena, ParametrosDelRelleno p, Func<int, int, int, bool> ocupada)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            // One slot per depth from 0 to ProfundidadMaxima, with at least two slots. Deeper
            // columns are counted in the last slot. For example, ProfundidadMaxima 8 gives nine
            // slots, and a column 12 deep is counted at index 8.
            var r = new ResultadoDelRelleno { PorProfundidad = new int[Math.Max(1, p.ProfundidadMaxima) + 1] };

            // Para cada columna, la celda más alta y la más baja que trae el mapa.
            var columnas = new Dictionary<long, ValueTuple<int, int>>();
            foreach (long clave in celdas.Keys)
            {
                Trozos.Descomponer(clave, out int tx, out int y, out int tz);
                long columna = Columna(tx, tz);
                // Item1 is the highest y the map has in this column, and Item2 is the lowest.
                columnas[columna] = columnas.TryGetValue(columna, out var huecos)
                    ? (Math.Max(huecos.Item1, y), Math.Min(huecos.Item2, y))
                    : (y, y);
            }

            var tierra = new HashSet<long>();
            foreach (var col in columnas)
            {
                SacarColumna(col.Key, out int cx, out int cz);
                // This key always exists because Item1 came from a real cell. A column counts as
                // land when its top cell is not liquid.
                ushort suelo = celdas[Trozos.Clave(cx, col.Value.Item1, cz)];
                if (!esLiquido(suelo)) tierra.Add(col.Key);
            }

            // Son la orilla las columnas de tierra que tienen al lado alguna que no es de tierra.
            var orilla = new List<ValueTuple<int, int>>();
            foreach (long clave in tierra)
            {
                SacarColumna(clave, out int cx, out int cz);
                bool esPunta = false;
                // This checks all eight neighbours, including diagonals. Columns the map doesn't
                // have count as not land, so land at the map's edge is also shore.
                for (int dz = -1; dz <= 1 && !esPunta; dz++)
                    for (int dx = -1; dx <= 1 && !esPunta; dx++)
                        esPunta = !tierra.Contains(Columna(cx + dx, cz + dz));
                if (esPunta) orilla.Add((cx, cz));
            }

            // New sea columns are added to columnas here, before the sort, so the loop below also
            // fills water and ground under them.
            if (p.AnchoDelMar > 0 && orilla.Count > 0) Ensanchar(celdas, columnas, tierra, orilla, p, r, ocupada);

            // Las columnas se rellenan por orden, para que el resultado se reproduzca igual al rehacer.
            var claves = new List<long>(columnas.Keys);
            claves.Sort();

            var ruido = new Ruido(p.Semilla);
            foreach (long clave in claves)
            {
                SacarColumna(clave, out int x, out int z);
                ValueTuple<int, int> huecos = columnas[clave];
                int suelo = huecos.Item2;
                bool arenoso;

                if (!tierra.Contains(clave))
                {
                    r.ColumnasDeMar++;
                    int superficie = huecos.Item1;
                    // This walks down through liquid cells the map has. superficie ends at the
                    // lowest cell of the top run of water. For example, with water at 10, 9 and 8
                    // and sand at 7, superficie is 8.
                    while (celdas.TryGetValue(Trozos.Clave(x, superficie - 1, z), out ushort arriba) && esLiquido(arriba))
                        superficie--;

                    // Since superficie starts at Item1 and only passes mapped cells, it is never
                    // below Item2. The else branch therefore means the top water run reaches the
                    // lowest mapped cell.
                    if (huecos.Item2 < superficie)
                    {
                        // El mapa trae algo debajo del agua: se sigue con agua hasta lo primero que haya.
                        for (int y = superficie - 1; y >= p.Fondo && !celdas.ContainsKey(Trozos.Clave(x, y, z)); y--)
                            Poner(celdas, r, p, x, y, z, p.TipoAgua, ocupada);
                        // suelo stays at Item2, so the layers below start under the lowest cell
                        // the map has.
                        arenoso = esArena(celdas[Trozos.Clave(x, huecos.Item2, z)]);
                    }
                    else
                    {
                        // Agua hasta la profundidad que toque en este punto.
                        int profundidad = Profundidad(p, ruido, x, z, DistanciaALaOrilla(orilla, x, z));
                        // Depth counts from the top cell. For example, top 10 and depth 4 give
                        // hasta 7, so water fills from superficie-1 down to 7. Depth 1 adds no
                        // water. hasta never goes below Fondo+1, which leaves at least Fondo for
                        // ground.
                        int hasta = Math.Max(huecos.Item1 - profundidad + 1, p.Fondo + 1);
                        for (int y = superficie - 1; y >= hasta; y--)
                            Poner(celdas, r, p, x, y, z, p.TipoAgua, ocupada);

                        // El suelo baja hasta esa profundidad y se cuenta lo hondo que quedó.
                        suelo = Math.Min(suelo, hasta);
                        // This is the water height including the top cell. For example, top 10 and
                        // suelo 7 give 4.
                        int hondo = huecos.Item1 - suelo + 1;
                        r.PorProfundidad[Math.Min(hondo, r.PorProfundidad.Length - 1)]++;
                        r.ProfundidadMayor = Math.Max(r.ProfundidadMayor, hondo);
                        // Open sea floor always starts with sand.
                        arenoso = true;
                    }
                }
                else
                {
                    r.ColumnasDeTierra++;
                    arenoso = esArena(celdas[Trozos.Clave(x, huecos.Item2, z)]);
                }

                // Del suelo para abajo: arena en el fondo, que es lo que se ve, y tierra debajo.
                int capas = arenoso ? p.CapasDeArena : 0;
                int y2 = suelo - 1;
                int n = 0;
                while (y2 >= p.Fondo)
                {
                    Poner(celdas, r, p, x, y2, z, n < capas ? p.TipoArena : p.TipoTierra, ocupada);
                    y2--;
                    n++;
                }
            }

            r.Segundos = reloj.Elapsed.TotalSeconds;
            return r;
        }

        private const float Margen = 0.001f;

        /// <summary>Las celdas que toca la caja girada y escalada de cada objeto, entre los altos dados. El
        /// margen evita contar una celda que la caja solo roza.</summary>
        public static HashSet<long> CeldasDeObjetos(IEnumerable<ObjetoDelMundo> objetos, IList<PlantillaDeObjeto> plantillas,
            int desdeY, int hastaY)
        {
            var celdas = new HashSet<long>();
            foreach (ObjetoDelMundo o in objetos)
            {
                float[] caja = o.Plantilla < plantillas.Count ? plantillas[o.Plantilla].Limites : null;
                if (caja == null || caja.Length < 6) continue;

                float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
                float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i pick the min or max side on each axis, which gives the
                    // eight corners. Each corner is scaled, then rotated, then moved.
                    float x = ((i & 1) == 0 ? caja[0] : caja[3]) * o.EX, y = ((i & 2) == 0 ? caja[1] : caja[4]) * o.EY, z = ((i & 4) == 0 ? caja[2] : caja[5]) * o.EZ;
                    Girar(o.GX, o.GY, o.GZ, o.GW, ref x, ref y, ref z);
                    x += o.PX; y += o.PY; z += o.PZ;
                    minX = Math.Min(minX, x); minY = Math.Min(minY, y); minZ = Math.Min(minZ, z);
                    maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y); maxZ = Math.Max(maxZ, z);
                }

                // No más alto ni más bajo que lo que se rellena del mundo.
                int desde = Math.Max(desdeY, (int)Math.Floor(minY + Margen));
                int hasta = Math.Min(hastaY, (int)Math.Floor(maxY - Margen));
                int xDesde = (int)Math.Floor(minX + Margen), xHasta = (int)Math.Floor(maxX - Margen);
                int zDesde = (int)Math.Floor(minZ + Margen), zHasta = (int)Math.Floor(maxZ - Margen);
                for (int y = desde; y <= hasta; y++)
                    for (int z = zDesde; z <= zHasta; z++)
                        for (int x = xDesde; x <= xHasta; x++)
                            celdas.Add(Trozos.Clave(x, y, z));
            }
            return celdas;
        }

        /// <summary>Cuánto de hondo queda un punto: junto a la costa es poco y, yendo hacia dentro, baja más.
        ///
        /// El ruido es un retoque para que la profundidad no dependa solo de la distancia.</summary>
        public static int Profundidad(ParametrosDelRelleno p, Ruido ruido, int x, int z, double distancia)
        {
            // Sin orilla no hay distancia: se hunde hasta el límite.
            if (double.IsInfinity(distancia)) return Math.Max(1, p.ProfundidadMaxima);

            // La orilla sale plana sin importar el ruido; lejos de ella el relieve se cuela.
            double pasada = Math.Min(1.0, distancia / Math.Max(0.001, p.OrillaSuave));
            double relieve = p.Relieve * ruido.Fractal(x / p.EscalaDelRelieve, z / p.EscalaDelRelieve, 2) * pasada;

            // For example, distance 3, Pendiente 0.5 and relief 0.4 give 1+floor(1.9)=2. The
            // result is then kept between 1 and ProfundidadMaxima.
            int prof = 1 + (int)Math.Floor(distancia * p.Pendiente + relieve);
            return Math.Max(1, Math.Min(p.ProfundidadMaxima, prof));
        }

        /// <summary>Añade superficie de mar alrededor de la orilla, hasta el ancho pedido, en las columnas que
        /// el mapa no trae. Se usa el agua más repetida del mar que ya hay, a su misma altura.</summary>
        private static void Ensanchar(Dictionary<long, ushort> celdas, Dictionary<long, ValueTuple<int, int>> columnas,
            HashSet<long> tierra, List<ValueTuple<int, int>> orilla, ParametrosDelRelleno p, ResultadoDelRelleno r,
            Func<int, int, int, bool> ocupada)
        {
            // De qué agua es el mar: la que más se repite; en un empate, la de tipo y altura menores.
            var cuentas = new Dictionary<ValueTuple<ushort, int>, int>();
            int minX = int.MaxValue, maxX = int.MinValue, minZ = int.MaxValue, maxZ = int.MinValue;
            foreach (var col in columnas)
            {
                SacarColumna(col.Key, out int x, out int z);
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                minZ = Math.Min(minZ, z); maxZ = Math.Max(maxZ, z);
                if (tierra.Contains(col.Key)) continue;
                // Counts each sea column by the pair of its top cell's type and that cell's
                // height.
                var clave2 = (celdas[Trozos.Clave(x, col.Value.Item1, z)], col.Value.Item1);
                cuentas[clave2] = cuentas.TryGetValue(clave2, out var n) ? n + 1 : 1;
            }
            if (cuentas.Count == 0) return;

            var mejor = default(ValueTuple<ushort, int>);
            int mejorVeces = 0;
            foreach (var c in cuentas)
                if (c.Value > mejorVeces || (c.Value == mejorVeces && (c.Key.Item1 < mejor.Item1 || (c.Key.Item1 == mejor.Item1 && c.Key.Item2 < mejor.Item2))))
                { mejor = c.Key; mejorVeces = c.Value; }

            // Squared distances avoid a square root. Using long keeps the square of a large width
            // from overflowing int.
            long ancho2 = (long)p.AnchoDelMar * p.AnchoDelMar;
            // Scans the box of the mapped columns, grown by the width on each side.
            for (int z = minZ - p.AnchoDelMar; z <= maxZ + p.AnchoDelMar; z++)
                for (int x = minX - p.AnchoDelMar; x <= maxX + p.AnchoDelMar; x++)
                {
                    long columna = Columna(x, z);
                    if (columnas.ContainsKey(columna)) continue;          // ahí ya hay suelo
                    if (!Cerca(orilla, x, z, ancho2)) continue;           // solo hasta el ancho desde la orilla
                    // Donde hay un objeto no se pone agua.
                    if (ocupada != null && ocupada(x, mejor.Item2, z))
                    {
                        r.SaltadasPorObjetos++;
                        continue;
                    }
                    long clave = Trozos.Clave(x, mejor.Item2, z);
                    celdas[clave] = mejor.Item1;
                    r.Anadidas.Add(clave);
                    r.Superficie++;
                    r.ColumnasNuevas++;
                    // The new column's top and bottom are both the sea height, so the fill treats
                    // it as open sea.
                    columnas[columna] = (mejor.Item2, mejor.Item2);
                }
        }

        private static bool Cerca(List<ValueTuple<int, int>> orilla, int x, int z, long distancia2)
        {
            foreach (var o in orilla)
            {
                long dx = o.Item1 - x, dz = o.Item2 - z;
                if (dx * dx + dz * dz <= distancia2) return true;
            }
            return false;
        }

        private static double DistanciaALaOrilla(List<ValueTuple<int, int>> orilla, int x, int z)
        {
            long mejor = long.MaxValue;
            foreach (var o in orilla)
            {
                long dx = o.Item1 - x, dz = o.Item2 - z;
                mejor = Math.Min(mejor, dx * dx + dz * dz);
            }
            // Infinity when the shore is empty. Profundidad then returns the maximum depth.
            return mejor == long.MaxValue ? double.PositiveInfinity : Math.Sqrt(mejor);
        }

        /// <summary>Pone el bloque salvo que ya haya algo: el mapa manda sobre el relleno.
        /// Donde hay un objeto tampoco se pone nada.</summary>
        private static void Poner(Dictionary<long, ushort> celdas, ResultadoDelRelleno r, ParametrosDelRelleno p,
            int x, int y, int z, ushort tipo, Func<int, int, int, bool> ocupada)
        {
            long clave = Trozos.Clave(x, y, z);
            // Mapped cells and cells already filled are never overwritten.
            if (celdas.ContainsKey(clave)) return;
            if (ocupada != null && ocupada(x, y, z)) { r.SaltadasPorObjetos++; return; }
            celdas[clave] = tipo;
            r.Anadidas.Add(clave);
            // Any type other than water or sand is counted as earth.
            if (tipo == p.TipoAgua) r.Agua++;
            else if (tipo == p.TipoArena) r.Arena++;
            else r.Tierra++;
        }

        private static void Girar(float qx, float qy, float qz, float qw, ref float x, ref float y, ref float z)
        {
            // Rotates the vector by the quaternion with v' = v + w·t + q×t, where t = 2·(q×v). The
            // result is only a pure rotation for a unit quaternion.
            float tx = 2f * (qy * z - qz * y), ty = 2f * (qz * x - qx * z), tz = 2f * (qx * y - qy * x);
            float nx = x + qw * tx + (qy * tz - qz * ty);
            float ny = y + qw * ty + (qz * tx - qx * tz);
            float nz = z + qw * tz + (qx * ty - qy * tx);
            x = nx; y = ny; z = nz;
        }

        /// <summary>
        /// x goes in the high 32 bits. Casting z to uint keeps its sign bits from spilling over x.
        /// SacarColumna undoes this.
        /// </summary>
        private static long Columna(int x, int z) { return ((long)x << 32) | (uint)z; }
        private static void SacarColumna(long columna, out int x, out int z)
        {
            x = (int)(columna >> 32);
            z = (int)columna;
        }
    }
}
