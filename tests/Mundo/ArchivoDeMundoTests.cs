/*
 * Generates small worlds into temporary files with GeneradorDeMundo and reopens them with
 * ArchivoDeMundo. The first test checks that the header, chunk count, keys and chunk contents read
 * back, and that two runs with the same parameters give equal data. It also checks the terrain
 * against the generator's own height function. A second test round-trips chunk encoding for mixed,
 * wide-valued and uniform chunks, and checks that malformed bytes are rejected. Generated files
 * are deleted in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Renredor.Mundo;
using Xunit;

namespace Renredor.Tests.Mundo
{
    public class ArchivoDeMundoTests
    {
        /// <summary>
        /// A 32 x 64 x 32 region starting at (-16, -32, -16), so the inclusive limits read back as
        /// -16..15, -32..31 and -16..15; mountains are switched off.
        /// </summary>
        static ParametrosDelGenerador Parametros() => new ParametrosDelGenerador
        {
            Semilla = 7, MinX = -16, MinY = -32, MinZ = -16, Ancho = 32, Alto = 64, Fondo = 32,
            Colinas = 16f, EscalaDeColinas = 32f, Montanas = 0f, ProfundidadDeCuevas = 16, EscalaDeCuevas = 12f,
            TipoAgua = Piezas.Agua,
        };

        static string Generar(ParametrosDelGenerador p, EstadoDelGenerador estado)
        {
            // A fresh GUID per call keeps the two generations in one test from writing to the same
            // path.
            string ruta = Path.Combine(Path.GetTempPath(), "mundo-" + Guid.NewGuid().ToString("N") + ".bin");
            var cabecera = new CabeceraDelMundo { Nombre = "Prueba", Tipos = Piezas.Tipos() };
            GeneradorDeMundo.Generar(p, cabecera, ruta, estado, CancellationToken.None);
            Assert.Equal("", estado.Error);
            return ruta;
        }

        [Fact]
        public void GeneratedWorldFileReadsBackWhatWasGenerated()
        {
            var p = Parametros();
            var estado = new EstadoDelGenerador();
            // Two runs from the same parameters, each with its own state, must produce equal keys
            // and chunks, so generation is repeatable for a seed.
            string a = Generar(p, estado), b = Generar(p, new EstadoDelGenerador());
            try
            {
                using var mundo = ArchivoDeMundo.Abrir(a);
                using var otro = ArchivoDeMundo.Abrir(b);
                Assert.Equal(new[] { -16, -32, -16, 15, 31, 15 }, mundo.Cabecera.Limites);
                Assert.Equal(3, mundo.Cabecera.Tipos.Count);
                // The file holds one chunk for each uniform or mixed chunk the generator counted.
                Assert.Equal(estado.TrozosUniformes + estado.TrozosMezclados, mundo.NumeroDeTrozos);
                Assert.Equal(otro.Claves(), mundo.Claves());

                var leidos = new Dictionary<long, DatosDeTrozo>();
                foreach (long clave in mundo.Claves())
                {
                    leidos[clave] = mundo.LeerTrozo(clave);
                    Assert.True(DatosDeTrozo.Iguales(otro.LeerTrozo(clave), leidos[clave], out string diferencia), diferencia);
                    // The stored bytes for a key equal a fresh encoding of the chunk read back, so
                    // reading and encoding are inverses.
                    Assert.Equal(leidos[clave].Codificar(out _), mundo.LeerBytes(clave));
                }

                // Every column's ground cell is solid and the cell above is water below the sea, air above it.
                var ruido = new Ruido(p.Semilla);
                // Maps world coordinates to a chunk key and a local cell; a chunk absent from the
                // file reads as air.
                ushort Tipo(int x, int y, int z) => leidos.TryGetValue(Trozos.Clave(Trozos.TrozoDe(x), Trozos.TrozoDe(y), Trozos.TrozoDe(z)), out var t)
                    ? t.Tipo(Trozos.LocalDe(x), Trozos.LocalDe(y), Trozos.LocalDe(z)) : Piezas.Aire;
                for (int x = p.MinX; x <= p.MaxX; x++)
                    for (int z = p.MinZ; z <= p.MaxZ; z++)
                    {
                        // The height for each column comes from the generator's function with the
                        // same seeded noise, so the file is checked against that formula rather
                        // than fixed numbers.
                        int h = GeneradorDeMundo.Altura(p, ruido, x, z);
                        Assert.Equal(Piezas.Piedra, Tipo(x, h, z));
                        Assert.Equal(h + 1 < p.NivelDelMar ? Piezas.Agua : Piezas.Aire, Tipo(x, h + 1, z));
                    }
            }
            finally { File.Delete(a); File.Delete(b); }
        }

        [Fact]
        public void ChunkEncodingRoundTrips()
        {
            // Cell types 0..4 from a mixed formula plus one world object, so objects go through
            // the encoding too.
            var mezclado = Piezas.Trozo(1, -2, 3, (x, y, z) => (ushort)((x * 7 + y * 3 + z) % 5));
            mezclado.Objetos.Add(new ObjetoDelMundo { Plantilla = 4, PX = 1.5f, PY = -2f, PZ = 3.25f, GW = 1f, EX = 1f, EY = 2f, EZ = 1f, Estado = 9 });
            // Types 1000..1299, 300 distinct values all above the byte range, exercise wider cell
            // values than the mixed chunk.
            var ancho = Piezas.Trozo(0, 0, 0, (x, y, z) => (ushort)(Trozos.Indice(x, y, z) % 300 + 1000));
            foreach (var trozo in new[] { mezclado, ancho, Piezas.Uniforme(-5, 0, 2, Piezas.Piedra) })
            {
                byte[] bytes = trozo.Codificar(out int sinComprimir);
                var leido = DatosDeTrozo.Decodificar(bytes, trozo.X, trozo.Y, trozo.Z);
                Assert.True(DatosDeTrozo.Iguales(trozo, leido, out string diferencia), diferencia);
                // The encoded form never exceeds the size reported before compression.
                Assert.True(bytes.Length <= sinComprimir);
            }
            // A two-byte buffer that is not a valid encoding must raise InvalidDataException.
            Assert.Throws<InvalidDataException>(() => DatosDeTrozo.Decodificar(new byte[] { 9, 0 }, 0, 0, 0));
        }
    }
}
