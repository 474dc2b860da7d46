/*
 * Covers four world tools. The first cuts the cells a box overlaps out of the chunks it touches.
 * The second fills land and sea columns below an island down to a floor. The third extracts
 * per-face parts, coverage and completeness bits from a block mesh. The last is a palette's header
 * encoding, fingerprint and meshing tables. Inputs come from Piezas, whose type indices 0, 1 and 2
 * are air, stone and water. Each test then checks exact cells, counts and bit masks.
 */
using System.Collections.Generic;
using System.Linq;
using Renredor.Mundo;
using Xunit;

namespace Renredor.Tests.Mundo
{
    public class CorteRellenoYPaletaTests
    {
        /// <summary>
        /// Liquid flag per type index: only water (2) is liquid; it is passed to the cutter and
        /// compared with the palette's meshing table.
        /// </summary>
        static readonly bool[] Liquido = { false, false, true };

        [Fact]
        public void CutsTheChunksOverThePlayer()
        {
            // Worked case: 14.2 floors to 14 and 17.5 to 17, while the whole-number ends 2 and 6
            // give 1 and 5.
            var caja = CajaDeCeldas.QueToca(14.2f, 0f, 3f, 17.5f, 2f, 6f);   // cells (14,0,3)..(17,1,5)
            var cajas = new[] { caja };
            Assert.Equal(new[] { Trozos.Clave(0, -1, 0), Trozos.Clave(1, -1, 0), Trozos.Clave(0, 0, 0), Trozos.Clave(1, 0, 0) },
                CorteDeTrozos.TrozosAfectados(caja));
            // Chunk 1 gets a single part, reported as (15,0,3)..(17,1,5).
            Assert.Equal(new CajaDeCeldas(15, 0, 3, 17, 1, 5), Assert.Single(CorteDeTrozos.ParteDe(cajas, 1, 0, 0)));

            var piedra = Piezas.Uniforme(0, 0, 0, Piezas.Piedra);
            // Cutting chunk 0's part turns covered cells to air and leaves cells just outside the
            // box as stone; the uniform input keeps null Celdas, so a new chunk comes back.
            var cortado = CorteDeTrozos.Cortar(piedra, CorteDeTrozos.ParteDe(cajas, 0, 0, 0), Liquido);
            Assert.Equal(Piezas.Aire, cortado.Tipo(14, 0, 3));
            Assert.Equal(Piezas.Aire, cortado.Tipo(15, 1, 5));
            Assert.Equal(Piezas.Piedra, cortado.Tipo(13, 0, 3));
            Assert.Equal(Piezas.Piedra, cortado.Tipo(14, 2, 3));
            Assert.Null(piedra.Celdas);

            // Water and air are never cut: the same chunk comes back and there is nothing to cut.
            var orilla = Piezas.Orilla(0, 0, 0);
            var enElAgua = new[] { new CajaDeCeldas(0, 4, 0, 15, 12, 15) };
            // The box spans y 4..12 of the shore chunk, which holds only water and air there, so
            // Cortar returns the same instance.
            Assert.Same(orilla, CorteDeTrozos.Cortar(orilla, enElAgua, Liquido));
            // Reads the shore chunk's pattern for any x and z, with air below and above its 16
            // rows.
            ushort Tipo(int x, int y, int z) => y >= 0 && y < 16 ? orilla.Tipo(x & 15, y, z & 15) : Piezas.Aire;
            Assert.False(CorteDeTrozos.HayQueCortar(enElAgua, Tipo, Liquido));
            // A one-cell column at y 3..4 reaches the stone top at y 3, so this box does need
            // cutting.
            Assert.True(CorteDeTrozos.HayQueCortar(new[] { new CajaDeCeldas(0, 3, 0, 0, 4, 0) }, Tipo, Liquido));
        }

        [Fact]
        public void FillsUnderAnIsland()
        {
            // A 3x3 island of stone at y 2 in a ring of sea surface at y 0.
            var celdas = new Dictionary<long, ushort>();
            for (int x = -2; x <= 2; x++)
                for (int z = -2; z <= 2; z++)
                    if (System.Math.Abs(x) <= 1 && System.Math.Abs(z) <= 1) celdas[Trozos.Clave(x, 2, z)] = Piezas.Piedra;
                    else celdas[Trozos.Clave(x, 0, z)] = Piezas.Agua;
            var p = new ParametrosDelRelleno { Fondo = -4, Pendiente = 2f, Relieve = 0f, TipoAgua = Piezas.Agua, TipoArena = 3, TipoTierra = 4 };
            // The last delegate marks (0, -4, 0) as taken by an object, so that land cell is
            // skipped.
            var r = RellenoDeMundo.Rellenar(celdas, t => t == Piezas.Agua, t => t == 3, p, (x, y, z) => x == 0 && y == -4 && z == 0);

            // Land: earth down to the bottom; sea: two cells of water (1 + 1 x Pendiente deep), then sand.
            Assert.Equal(new ushort[] { 4, 4, 4, 4, 4, 4, Piezas.Piedra }, Enumerable.Range(-4, 7).Select(y => celdas.GetValueOrDefault(Trozos.Clave(1, y, -1))));
            // The skipped cell stays absent and is counted in SaltadasPorObjetos.
            Assert.False(celdas.ContainsKey(Trozos.Clave(0, -4, 0)));
            Assert.Equal(new ushort[] { 3, 3, Piezas.Agua, Piezas.Agua, Piezas.Agua }, Enumerable.Range(-4, 5).Select(y => celdas[Trozos.Clave(-2, y, 2)]));
            // Nine island columns of six earth cells each (y -4..1) give 54, minus the skipped one
            // is 53. The 16 ring columns each get two added water and two sand cells, 32 of each,
            // and the deepest water run is 3 cells, y -2..0.
            Assert.Equal((9, 16, 53, 32, 32, 1, 3), (r.ColumnasDeTierra, r.ColumnasDeMar, r.Tierra, r.Agua, r.Arena, r.SaltadasPorObjetos, r.ProfundidadMayor));
            // Anadidas lists every added cell: 53 + 32 + 32 = 117.
            Assert.Equal(53 + 32 + 32, r.Anadidas.Count);
        }

        [Fact]
        public void ExtractsTheFacesOfABlockModel()
        {
            AparienciaExtraida Extraer(float altura, bool opaco)
            {
                // The six unit quads with y scaled by the height, so 0.5 gives a half slab.
                var posiciones = Piezas.Cuadros.SelectMany(c => c.Select((v, i) => i % 3 == 1 ? v * altura : v)).ToArray();
                // Each of the 24 vertices takes its face's outward step as normal, with face =
                // vertex / 4.
                var normales = Enumerable.Range(0, 24).SelectMany(v => new float[] { Trozos.PasoX[v / 4], Trozos.PasoY[v / 4], Trozos.PasoZ[v / 4] }).ToArray();
                // Two triangles per quad, offset by 4 vertices per face; 48 zero UV floats and a
                // zero for each of the 12 triangles fill the other inputs.
                var triangulos = Enumerable.Range(0, 6).SelectMany(c => new[] { 0, 1, 2, 0, 2, 3 }.Select(i => c * 4 + i)).ToArray();
                return CarasDeBloque.Extraer(posiciones, normales, new float[48], triangulos, new int[12], m => opaco);
            }
            var cubo = Extraer(1f, true);
            // A full cube has all six face bits (63) complete and opaque, each face one 4-vertex
            // part covering 1024 points, and the rest slot 6 stays empty.
            Assert.Equal((63, 63), (cubo.Completas, cubo.Opacas));
            for (int c = 0; c < 6; c++)
            {
                Assert.Equal(4, Assert.Single(cubo.Caras[c].Partes).Vertices);
                Assert.Equal(1024, CarasDeBloque.Puntos(cubo.Cobertura, c));
            }
            Assert.Empty(cubo.Caras[6].Partes);
            // When the callback reports the material as not opaque, no face is opaque.
            Assert.Equal(0, Extraer(1f, false).Opacas);

            // A half-height slab fills only its bottom; its top goes to the rest slot.
            var losa = Extraer(0.5f, true);
            // Bits follow face order -X +X -Y +Y -Z +Z: only -Y (bit 2, value 4) is complete, and
            // every face but +Y (bit 3) is opaque, so 63 & ~8 = 55.
            Assert.Equal((1 << 2, 63 & ~(1 << 3)), (losa.Completas, losa.Opacas));
            // The -X side covers half the full face's points: 512 of 1024.
            Assert.Equal(512, CarasDeBloque.Puntos(losa.Cobertura, 0));
            Assert.Single(losa.Caras[6].Partes);
        }

        [Fact]
        public void PaletteFingerprintHeaderAndMesherTables()
        {
            var paleta = Piezas.Paleta();
            // A new palette has no header yet.
            Assert.Null(paleta.LeerCabecera());
            var cabecera = new CabeceraDelMundo { Nombre = "Isla de prueba", Origen = "mundo_try", Tipos = Piezas.Tipos() };
            cabecera.HuellaDeLaPaleta = PaletaDeTrozos.CalcularHuella(cabecera.Tipos, 2, 0);
            Assert.Equal(-1347844962, cabecera.HuellaDeLaPaleta);
            paleta.PonerCabecera(cabecera);
            Assert.Equal(104, paleta.Cabecera.Length);

            cabecera.Limites = new[] { -1, -2, -3, 4, 5, 6 };
            cabecera.Plantillas.Add(new PlantillaDeObjeto { Nombre = "Arbol", Piezas = new[] { new PiezaDeObjeto { Nombre = "Tronco", Capa = 3,
                Dibujo = new DibujoDePieza { Malla = 2, Materiales = new[] { 0, 1 } },
                Colisionadores = new[] { new ColisionadorDePieza { Forma = ColisionadorDePieza.Capsula, Radio = 0.5f, Alto = 3f } } } } });
            // After limits and an object template are added, encoding and decoding must keep
            // names, fingerprint, limits, type flags, collisions and the nested piece fields.
            paleta.PonerCabecera(cabecera);
            var leida = paleta.LeerCabecera();
            Assert.Equal(("Isla de prueba", -1347844962, -3, 6), (leida.Nombre, leida.HuellaDeLaPaleta, leida.Limites[2], leida.Limites[5]));
            Assert.Equal(new[] { "Aire", "Piedra", "Agua" }, leida.Tipos.Select(t => t.Nombre));
            Assert.Equal((63, 0, true), (leida.Tipos[2].Completas, leida.Tipos[2].Opacas, leida.Tipos[2].Dibuja));
            Assert.Equal(cabecera.Tipos[1].Colisiones, leida.Tipos[1].Colisiones);
            var pieza = Assert.Single(Assert.Single(leida.Plantillas).Piezas);
            Assert.Equal((3, 2, 1, 3f), (pieza.Capa, pieza.Dibujo.Malla, pieza.Dibujo.Materiales[1], pieza.Colisionadores[0].Alto));
            byte[] bytes = paleta.Cabecera;
            paleta.PonerCabecera(leida);
            // Encoding the decoded header reproduces the same bytes, so the format round-trips
            // exactly.
            Assert.Equal(bytes, paleta.Cabecera);

            var tablas = paleta.ParaMallar();
            // Completas comes from the palette's blocks, and Tapas matches their Opacas, so water
            // is complete but hides nothing.
            Assert.Equal(new byte[] { 0, 63, 63 }, tablas.Completas);
            Assert.Equal(new byte[] { 0, 63, 0 }, tablas.Tapas);
            Assert.Equal(Liquido, tablas.Liquido);
            // 13 = 1 + 6 faces x 2 drawn types.
            Assert.Equal(13, tablas.CaraDeClave.Count);   // key 0 means "not flat"; every side of stone and water merges
            // No face of stone or water carries key 0.
            Assert.DoesNotContain(0, tablas.ClaveLisa[1].Concat(tablas.ClaveLisa[2]));
        }
    }
}
