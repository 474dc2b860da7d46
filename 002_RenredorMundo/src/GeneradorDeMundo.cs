/*
 * Generates a rectangular block of world, one column of 16×16 chunks at a time, and writes the
 * result to a file. Generar splits the columns across worker threads. Each worker calls
 * GenerarColumna, which computes that column's ground heights and surface types, places its trees,
 * then fills, encodes and keys each chunk from the bottom layer up. Every column result goes into
 * its own array slot, and the slots are joined in index order and handed to
 * ArchivoDeMundo.Escribir. Progress counters and the lowest and highest ground heights are shared
 * on EstadoDelGenerador through Interlocked and compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Renredor.Mundo
{
    /// <summary>
    /// Genera un mundo entero y lo escribe en un archivo.
    ///
    /// El trabajo va por columnas (los trozos que comparten vertical): las
    /// columnas se reparten entre hilos, cada una se guarda en memoria como
    /// bytes comprimidos, y al final se escriben todas al archivo en orden.
    /// </summary>
    public static class GeneradorDeMundo
    {
        /// <param name="ruta">Archivo donde escribir el mundo.</param>
        /// <param name="estado">Donde anota el progreso: lo mira quien lo lanzó.</param>
        /// <param name="cancelar">Para pararlo.</param>
        public static void Generar(ParametrosDelGenerador p, CabeceraDelMundo cabecera,
            string ruta, EstadoDelGenerador estado, CancellationToken cancelar)
        {
            // The timer is read in the finally block, so the elapsed time is reported for a
            // cancelled or failed run as well.
            var tiempo = Stopwatch.StartNew();
            // No exception leaves this method: a failure only shows up as estado.Error, and
            // estado.Terminado is set on every path.
            try
            {
                // One noise object built from the seed serves every column, so the same seed and
                // limits give the same terrain whatever the thread timing.
                var ruido = new Ruido(p.Semilla);
                // Inclusive count of chunk columns between the chunks holding MinX and MaxX. For
                // example, if those chunks are -1 and 2, there are 4 columns.
                int primeraX = Trozos.TrozoDe(p.MinX), columnasX = Trozos.TrozoDe(p.MaxX) - primeraX + 1;
                int primeraZ = Trozos.TrozoDe(p.MinZ), columnasZ = Trozos.TrozoDe(p.MaxZ) - primeraZ + 1;
                estado.Columnas = columnasX * columnasZ;
                // One slot per column index, so each parallel iteration writes only its own slot
                // and no lock is needed.
                var porColumna = new List<KeyValuePair<long, byte[]>>[estado.Columnas];
                var opciones = new ParallelOptions
                {
                    CancellationToken = cancelar,
                    // Todos los núcleos menos uno, que queda para el resto del PC.
                    MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1),
                };
                // When the token is cancelled, Parallel.For throws OperationCanceledException,
                // which the first catch turns into "Cancelado.".
                Parallel.For(0, estado.Columnas, opciones, i =>
                {
                    // Row-major mapping with x varying fastest. With columnasX = 4, i = 5 gives tx
                    // = primeraX + 1 and tz = primeraZ + 1.
                    int tx = primeraX + i % columnasX, tz = primeraZ + i / columnasX;
                    porColumna[i] = GenerarColumna(p, ruido, tx, tz, estado);
                    Interlocked.Increment(ref estado.ColumnasHechas);
                });

                // De vuelta a un solo hilo: el archivo se escribe secuencial.
                var entradas = new List<KeyValuePair<long, byte[]>>();
                // Joining in column order, rather than finishing order, makes the entry order in
                // the file deterministic.
                foreach (var columna in porColumna) entradas.AddRange(columna);
                cabecera.Limites = new[] { p.MinX, p.MinY, p.MinZ, p.MaxX, p.MaxY, p.MaxZ };
                estado.BytesDelArchivo = ArchivoDeMundo.Escribir(ruta, cabecera, entradas);
            }
            catch (OperationCanceledException)
            {
                estado.Error = "Cancelado.";
            }
            catch (Exception e)
            {
                estado.Error = e.GetType().Name + ": " + e.Message;
            }
            finally
            {
                estado.Segundos = tiempo.Elapsed.TotalSeconds;
                estado.Terminado = true;
            }
        }

        /// <summary>Altura del suelo en el punto.</summary>
        public static int Altura(ParametrosDelGenerador p, Ruido ruido, int x, int z)
        {
            // La colina ocupa todo el suelo y la montaña solo levanta sus cumbres.
            float colina = ruido.Fractal(x / p.EscalaDeColinas, z / p.EscalaDeColinas, 4);
            float montana = ruido.Fractal(x / p.EscalaDeMontanas + 31.7f, z / p.EscalaDeMontanas - 17.3f, 3);
            // Noise at or below 0.1 gives no mountain, and the rest is rescaled by 0.9. For
            // example, 0.55 becomes 0.5; the squaring on the next line turns it into 0.25 × 4 = 1
            // × Montanas, which keeps low values small and raises the peaks.
            montana = Math.Max(0f, montana - 0.1f) / 0.9f;
            int y = (int)Math.Floor(p.AlturaBase + p.Colinas * colina + p.Montanas * montana * montana * 4f);
            // Clamped to stay at least two cells inside MinY and MaxY.
            return Math.Max(p.MinY + 2, Math.Min(p.MaxY - 2, y));
        }

        /// <summary>
        /// Returns the (key, encoded bytes) pairs of one column's kept chunks, from the bottom
        /// layer to the top; air chunks are left out.
        /// </summary>
        static List<KeyValuePair<long, byte[]>> GenerarColumna(ParametrosDelGenerador p, Ruido ruido,
            int tx, int tz, EstadoDelGenerador estado)
        {
            var trozos = new List<KeyValuePair<long, byte[]>>();
            int x0 = tx * 16, z0 = tz * 16;

            // Primero la altura de toda la columna: el mismo suelo vale a través
            // de todos los trozos que atraviesa.
            var alturas = new int[256];
            var superficie = new ushort[256];
            int alturaMinima = int.MaxValue, alturaMaxima = int.MinValue;
            // Solo una columna entera dentro de los límites admite trozos de piedra maciza.
            bool columnaEntera = x0 >= p.MinX && x0 + 16 - 1 <= p.MaxX && z0 >= p.MinZ && z0 + 16 - 1 <= p.MaxZ;
            for (int z = 0; z < 16; z++)
                for (int x = 0; x < 16; x++)
                {
                    int gx = x0 + x, gz = z0 + z;
                    if (gx < p.MinX || gx > p.MaxX || gz < p.MinZ || gz > p.MaxZ)
                    {
                        // int.MinValue marks a cell outside the world limits. The chunk fill and
                        // tree placement check for it and skip that cell.
                        alturas[x + 16 * z] = int.MinValue;
                        continue;
                    }
                    int alto = Altura(p, ruido, gx, gz);
                    alturas[x + 16 * z] = alto;
                    superficie[x + 16 * z] = TipoDeSuperficie(p, ruido, gx, gz, alto);
                    alturaMinima = Math.Min(alturaMinima, alto);
                    alturaMaxima = Math.Max(alturaMaxima, alto);
                }
            // Every cell of the column lies outside the limits, so the column adds nothing.
            if (alturaMinima == int.MaxValue) return trozos;
            CambiarMinimo(ref estado.AlturaMinima, alturaMinima);
            CambiarMaximo(ref estado.AlturaMaxima, alturaMaxima);

            var arboles = ArbolesDeLaColumna(p, x0, z0, alturas, superficie, estado);

            // The highest y that can hold anything other than air: the top of the ground or the
            // last water row, since TipoEn puts water below NivelDelMar.
            int ultimaCapa = Math.Max(alturaMaxima, p.NivelDelMar - 1);
            int capaInferior = Trozos.TrozoDe(p.MinY), capaSuperior = Trozos.TrozoDe(p.MaxY);
            for (int ty = capaInferior; ty <= capaSuperior; ty++)
            {
                int y0 = ty * 16;
                bool conObjetos = arboles.TryGetValue(ty, out List<ObjetoDelMundo> delTrozo);
                // A chunk wholly above that height and with no trees is counted as air without
                // allocating any cells.
                if (y0 > ultimaCapa && !conObjetos)
                {
                    Interlocked.Increment(ref estado.TrozosDeAire);
                    continue;
                }

                var t = new DatosDeTrozo { X = tx, Y = ty, Z = tz };
                // Every cell of this chunk lies below the deepest point where caves can open under
                // the lowest ground cell, and none lies below MinY. Together with columnaEntera,
                // this lets the whole chunk be stored as one stone value instead of 4096 cells.
                bool debajoDeTodaLaSuperficie = y0 >= p.MinY && y0 + 16 - 1 < alturaMinima - p.ProfundidadDeCuevas;
                if (columnaEntera && debajoDeTodaLaSuperficie)
                {
                    t.Uniforme = p.TipoPiedra;   // casi todo lo profundo: sin rejilla
                }
                else
                {
                    // 16³ cells. They start at 0, which is air, and cells outside the world keep
                    // that value.
                    t.Celdas = new ushort[4096];
                    // Counted locally and added once per chunk, so the shared counters see one
                    // atomic add per chunk instead of one per cell.
                    long aguaEnTrozo = 0, cuevaEnTrozo = 0;
                    for (int y = 0; y < 16; y++)
                    {
                        int gy = y0 + y;
                        if (gy < p.MinY || gy > p.MaxY) continue; // vacío
                        for (int z = 0; z < 16; z++)
                            for (int x = 0; x < 16; x++)
                            {
                                int alto = alturas[x + 16 * z];
                                if (alto == int.MinValue) continue; // fuera del mundo
                                int capa = x + 16 * z;
                                ushort tipo = TipoEn(p, ruido, x0 + x, gy, z0 + z, alto,
                                    superficie[capa], out bool esCueva);
                                t.Celdas[Trozos.Indice(x, y, z)] = tipo;
                                // The second test stops air from being counted as water when
                                // TipoAgua is 0.
                                if (tipo == p.TipoAgua && tipo != 0) aguaEnTrozo++;
                                if (esCueva) cuevaEnTrozo++;
                            }
                    }
                    Interlocked.Add(ref estado.CeldasDeAgua, aguaEnTrozo);
                    Interlocked.Add(ref estado.CeldasDeCueva, cuevaEnTrozo);
                    t.Compactar();
                }

                // The objects are attached before the emptiness test below.
                if (conObjetos) { t.Objetos = delTrozo; Interlocked.Increment(ref estado.TrozosConObjetos); }

                if (t.Vacio)
                {
                    // Vacío: no se guarda.
                    Interlocked.Increment(ref estado.TrozosDeAire);
                    continue;
                }

                byte[] bytes = t.Codificar(out int bytesSinComprimir);
                Interlocked.Add(ref estado.BytesSinComprimir, bytesSinComprimir);
                Interlocked.Add(ref estado.BytesDeTrozos, bytes.Length);
                // A chunk with no cell grid is counted as uniform.
                if (t.Celdas == null) Interlocked.Increment(ref estado.TrozosUniformes);
                else Interlocked.Increment(ref estado.TrozosMezclados);
                trozos.Add(new KeyValuePair<long, byte[]>(t.Clave, bytes));
            }
            return trozos;
        }

        static ushort TipoEn(ParametrosDelGenerador p, Ruido ruido, int x, int y, int z, int altura,
            ushort superficie, out bool esCueva)
        {
            esCueva = false;
            // Going down from the top, the order is: above the ground, water below sea level and
            // otherwise air (0); the ground cell itself; caves; a few rows of soil; stone. For
            // example, with NivelDelMar 64 and altura 60, y = 62 is water, y = 60 is the surface
            // and y = 57 is either cave or sand.
            if (y > altura) return y < p.NivelDelMar ? p.TipoAgua : (ushort)0;
            if (y == altura) return superficie;

            // Las cuevas empiezan por debajo de la capa de suelo.
            if (y < altura - 2 && y > altura - p.ProfundidadDeCuevas && y > p.MinY + 1 && EsCueva(p, ruido, x, y, z))
            {
                esCueva = true;
                return 0;
            }

            // Unas capas de tierra bajo la superficie; de arena junto al mar.
            if (y >= altura - 3) return altura >= p.NivelDelMar + 2 ? p.TipoTierra : p.TipoArena;
            // Anything deeper than the soil rows and not a cave.
            return p.TipoPiedra;
        }

        /// <summary>
        /// ¿Hay cueva en este punto? Donde dos ruidos independientes andan a la
        /// vez cerca de cero quedan túneles.
        /// </summary>
        static bool EsCueva(ParametrosDelGenerador p, Ruido ruido, int x, int y, int z)
        {
            // The vertical scale is half the horizontal one, so the noise changes twice as fast in
            // y and the tunnels come out flatter.
            float esc = p.EscalaDeCuevas, escY = p.EscalaDeCuevas * 0.5f; // cuevas más anchas que altas
            float a = ruido.Perlin(x / esc, y / escY, z / esc);
            // a² + b² < g² already requires |a| < g, so a failing first sample makes the second
            // one unnecessary.
            if (Math.Abs(a) > p.GrosorDeCuevas) return false;
            // The offsets give the second field values unrelated to the first at the same point.
            // Tunnels form where both fields are near zero.
            float b = ruido.Perlin(x / esc + 71.3f, y / escY + 19.7f, z / esc - 33.1f);
            return a * a + b * b < p.GrosorDeCuevas * p.GrosorDeCuevas;
        }

        static ushort TipoDeSuperficie(ParametrosDelGenerador p, Ruido ruido, int x, int z, int altura)
        {
            // Ground less than two above sea level is beach. This is the same threshold TipoEn
            // uses for sand versus soil.
            if (altura < p.NivelDelMar + 2) return p.TipoArena; // playa
            if (altura >= p.AlturaDeCumbre) return p.TipoCumbre;
            // Parches y no tipo por punto.
            if (ruido.Fractal(x / 40f + 300f, z / 40f - 300f, 2) > 0.3f)
                return p.TipoHierba;
            return p.TipoSuperficie;
        }

        // --------------------------------------------------------------
        // Árboles: una elección por celda de la rejilla, sea cual sea el trozo
        // que la mire. El vecino reconstruye lo mismo de sus propias celdas.
        // --------------------------------------------------------------

        static Dictionary<int, List<ObjetoDelMundo>> ArbolesDeLaColumna(ParametrosDelGenerador p,
            int x0, int z0, int[] alturas, ushort[] superficie, EstadoDelGenerador estado)
        {
            // Maps a chunk y index to the trees whose vertical centre falls in that chunk.
            var porTrozoY = new Dictionary<int, List<ObjetoDelMundo>>();
            if (p.PlantillasDeArbol.Length == 0 || p.RejillaDeArboles <= 0) return porTrozoY;

            int g = p.RejillaDeArboles;
            // Tree-grid cells that overlap this column's x range. For example, with g = 10 and x0
            // = -16, the range is i0 = -2 to i1 = -1.
            int i0 = DivisionHaciaAbajo(x0, g), i1 = DivisionHaciaAbajo(x0 + 16 - 1, g);
            int j0 = DivisionHaciaAbajo(z0, g), j1 = DivisionHaciaAbajo(z0 + 16 - 1, g);
            for (int j = j0; j <= j1; j++)
                for (int i = i0; i <= i1; i++)
                {
                    // The low 16 bits of the hash, read as a fraction in [0, 1), decide whether
                    // this grid cell holds a tree. The hash depends only on (i, j, seed), so every
                    // column reaches the same decision.
                    if ((Mezclar(i, j, p.Semilla) & 0xFFFF) / 65536f >= p.ProbabilidadDeArbol) continue;
                    uint h = Mezclar(i, j, p.Semilla + 1);
                    // The low bits pick the x offset inside the grid cell and the bits from 8 up
                    // pick the z offset.
                    int cx = i * g + (int)(h % (uint)g), cz = j * g + (int)((h >> 8) % (uint)g);
                    // A point that lands in another column is left to that column, which computes
                    // the same point.
                    if (cx < x0 || cx >= x0 + 16 || cz < z0 || cz >= z0 + 16) continue;
                    int capa = (cx - x0) + 16 * (cz - z0);
                    int alto = alturas[capa];
                    // No tree outside the world, on beach height or at summit height.
                    if (alto == int.MinValue || alto < p.NivelDelMar + 2 || alto >= p.AlturaDeCumbre) continue;
                    if (superficie[capa] != p.TipoSuperficie && superficie[capa] != p.TipoHierba) continue;

                    // The bits from 16 up pick the template, and a third hash picks the rotation.
                    int plantilla = (int)((h >> 16) % (uint)p.PlantillasDeArbol.Length);
                    float[] limites = p.LimitesDeArbol[plantilla];
                    float angulo = (Mezclar(i, j, p.Semilla + 2) & 0xFFFF) / 65536f * (float)(Math.PI * 2);
                    // limites[1] is subtracted so that the template's lowest point rests on top of
                    // the ground cell. The rotation is a quaternion about the y axis: sin(angle/2)
                    // and cos(angle/2).
                    var obj = new ObjetoDelMundo
                    {
                        Plantilla = p.PlantillasDeArbol[plantilla],
                        PX = cx + 0.5f, PY = alto + 1f - limites[1], PZ = cz + 0.5f, // con los pies en el suelo
                        GY = (float)Math.Sin(angulo * .5), GW = (float)Math.Cos(angulo * .5),
                        EX = 1f, EY = 1f, EZ = 1f,
                    };
                    // The tree goes into the chunk holding the midpoint of its vertical bounds, so
                    // a tree spanning two chunks is still stored once.
                    int trozoY = Trozos.TrozoDe((int)Math.Floor(obj.PY + (limites[1] + limites[4]) * .5f));
                    if (!porTrozoY.TryGetValue(trozoY, out var delTrozo)) porTrozoY[trozoY] = delTrozo = new List<ObjetoDelMundo>();
                    delTrozo.Add(obj);
                    Interlocked.Increment(ref estado.Arboles);
                }
            return porTrozoY;
        }

        static uint Mezclar(int i, int j, int semilla)
        {
            // The multiplications are meant to wrap around.
            unchecked
            {
                uint h = (uint)semilla * 0x9E3779B1u;
                h ^= (uint)i * 0x85EBCA77u;
                // Rotates left by 13 bits between mixing in i and j, so that swapping i and j
                // gives a different hash.
                h = (h << 13) | (h >> 19);
                h ^= (uint)j * 0xC2B2AE3Du;
                // Final xor-shift and multiply rounds, so that every input bit affects the low
                // bits that the caller reads.
                h ^= h >> 16; h *= 0x7FEB352Du; h ^= h >> 15; h *= 0x846CA68Bu; h ^= h >> 16;
                return h;
            }
        }

        static int DivisionHaciaAbajo(int a, int b)
        {
            int q = a / b;
            // C# division truncates toward zero, so this adjusts negative dividends that do not
            // divide exactly. For example, -1/16 gives 0 - 1 = -1, while -16/16 stays -1. It
            // expects b > 0.
            return (a % b != 0 && a < 0) ? q - 1 : q;
        }

        /// <summary>
        /// Lock-free minimum: returns as soon as the value is not below the stored one, and
        /// otherwise retries the compare-and-swap until no other thread has changed the target in
        /// between.
        /// </summary>
        static void CambiarMinimo(ref int destino, int valor)
        {
            int visto;
            do
            {
                int minimo = valor;
                int actual = Volatile.Read(ref destino);
                if (minimo >= actual) return;
                visto = actual;
            } while (Interlocked.CompareExchange(ref destino, valor, visto) != visto);
        }

        /// <summary>
        /// Same loop as CambiarMinimo, but it only raises the stored value.
        /// </summary>
        static void CambiarMaximo(ref int destino, int valor)
        {
            int visto;
            do
            {
                int maximo = valor;
                int actual = Volatile.Read(ref destino);
                if (maximo <= actual) return;
                visto = actual;
            } while (Interlocked.CompareExchange(ref destino, valor, visto) != visto);
        }
    }
}
