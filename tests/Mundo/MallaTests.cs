/*
 * Exercises chunk meshing with the Piezas palette: merging faces across chunk borders,
 * face-to-face visibility masks, and the search for visible chunks. It also covers merged
 * collision boxes, liquid thickness and depth, and the full preparation of a chunk on a worker
 * thread. The shared Apariencia holds the palette's meshing tables, and neighbour or chunk lookups
 * come from a local function or array in each test.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Renredor.Mundo;
using Xunit;

namespace Renredor.Tests.Mundo
{
    public class MallaTests
    {
        /// <summary>
        /// Built once and shared; the tests only read it.
        /// </summary>
        static readonly AparienciaParaMallar Apariencia = Piezas.Paleta().ParaMallar();

        [Fact]
        public void FaceBetweenSolidCellsAcrossAChunkBorderIsNotDrawn()
        {
            var piedra = Piezas.Uniforme(0, 0, 0, Piezas.Piedra);
            MallaDeTrozo Mallar(DatosDeTrozo masX) => MalladorDeTrozos.Mallar(
                VecindadDeTrozo.Desde(piedra, new[] { null, masX, null, null, null, null }), Apariencia);
            // The +X neighbour has stone only in its x 0 layer, the cells touching this chunk.
            MallaDeTrozo sola = Mallar(null), tapada = Mallar(Piezas.Trozo(1, 0, 0, (x, y, z) => x == 0 ? Piezas.Piedra : Piezas.Aire));

            // Alone, each side merges into one 16x16 rectangle; a stone neighbour on +X hides that side.
            Assert.Equal(6, sola.Rectangulos);
            Assert.Equal(24, sola.Vertices);
            Assert.Equal(5, tapada.Rectangulos);
            Assert.Equal(20, tapada.Vertices);
            // Hiding the +X side adds 16 x 16 = 256 covered faces and removes one rectangle of 4
            // vertices.
            Assert.Equal(sola.CarasTapadas + 256, tapada.CarasTapadas);
            // Normals are stored as 3 floats per vertex; no vertex of the stone group may point
            // along +X.
            for (int v = 0; v < tapada.Grupos[0].Vertices; v++) Assert.NotEqual(1f, tapada.Grupos[0].Normales[v * 3]);
        }

        [Fact]
        public void VisibilityStopsAtASealedWall()
        {
            var cerrado = Piezas.Trozo(1, 0, 0, (x, y, z) => x == 14 ? Piezas.Piedra : Piezas.Aire);
            var abierto = Piezas.Trozo(1, 0, 0, (x, y, z) => x == 14 && (y != 5 || z != 5) ? Piezas.Piedra : Piezas.Aire);
            // The closed chunk has a full stone wall at x 14, and the open one the same wall with
            // a hole at y 5, z 5.
            ushort mascaraCerrada = VisibilidadDeTrozos.Calcular(cerrado, Apariencia.Tapas);
            ushort mascaraAbierta = VisibilidadDeTrozos.Calcular(abierto, Apariencia.Tapas);
            // Both sides of the wall link every pair of faces they touch; only -X with +X is cut.
            Assert.Equal(VisibilidadDeTrozos.Todas & ~1, mascaraCerrada);
            Assert.False(VisibilidadDeTrozos.Comunicadas(mascaraCerrada, 0, 1));
            Assert.Equal(VisibilidadDeTrozos.Todas, mascaraAbierta);
            Assert.Equal(0, VisibilidadDeTrozos.Calcular(Piezas.Uniforme(0, 0, 0, Piezas.Piedra), Apariencia.Tapas));

            // A row of chunks x 0..3; the wall chunk is x 1; everything else is outside the world.
            HashSet<long> Visibles(ushort pared) => VisibilidadDeTrozos.Visibles(0, 0, 0, (clave, x, y, z) =>
                y != 0 || z != 0 || x < 0 || x > 3 ? VisibilidadDeTrozos.NoSePasa : x == 1 ? pared : VisibilidadDeTrozos.Todas);
            // The sealed wall lets chunk 1 be seen but not passed, so chunks 2 and 3 stay hidden;
            // with the hole all four are reached.
            Assert.Equal(new HashSet<long> { Trozos.Clave(0, 0, 0), Trozos.Clave(1, 0, 0) }, Visibles(mascaraCerrada));
            Assert.Equal(4, Visibles(mascaraAbierta).Count);
        }

        [Fact]
        public void CollisionBoxesMergeASlab()
        {
            var choques = GruposDeChoque.Desde(Piezas.Tipos());
            var cajas = CajasDeTrozo.Calcular(Piezas.Orilla(0, 0, 0), choques);
            var caja = Assert.Single(cajas);
            // Stone fills y 0..3 of the shore, giving one group 0 box at the origin of 16 x 4 x
            // 16; water adds no box, and full stone gives height 16.
            Assert.Equal((0, 0, 0, 0, 16, 4, 16), (caja.Grupo, caja.X, caja.Y, caja.Z, caja.AX, caja.AY, caja.AZ));
            Assert.Equal(16, Assert.Single(CajasDeTrozo.Calcular(Piezas.Uniforme(0, 0, 0, Piezas.Piedra), choques)).AY);
            Assert.Empty(CajasDeTrozo.Calcular(Piezas.Uniforme(0, 0, 0, Piezas.Agua), choques));
        }

        [Fact]
        public void LiquidThicknessAndDepth()
        {
            var orilla = Piezas.Orilla(0, 0, 0);
            var datos = new Dictionary<long, DatosDeTrozo> { [orilla.Clave] = orilla };
            DatosDeTrozo De(long clave) => datos.TryGetValue(clave, out var t) ? t : null;
            float[] espesor = EspesorDeLiquido.Calcular(orilla, De, Apariencia.Liquido);
            // Column (3, 5) holds water from y 4 to 9, and thickness counts upward from the bottom
            // of that run: 1 at y 4, 6 at y 9, and 0 in the air at y 10.
            Assert.Equal(1f, espesor[Trozos.Indice(3, 4, 5)]);
            Assert.Equal(6f, espesor[Trozos.Indice(3, 9, 5)]);
            Assert.Equal(0f, espesor[Trozos.Indice(3, 10, 5)]);
            // A chunk with no liquid yields null instead of an array.
            Assert.Null(EspesorDeLiquido.Calcular(Piezas.Uniforme(0, 0, 0, Piezas.Piedra), De, Apariencia.Liquido));
            // Water with nothing below counts down to the cap.
            Assert.Equal(EspesorDeLiquido.Tope, EspesorDeLiquido.Calcular(Piezas.Uniforme(0, 5, 0, Piezas.Agua), De, Apariencia.Liquido)[0]);

            float[] altos = EspesorDeLiquido.Altos(Apariencia);
            ushort Tipo(int x, int y, int z) => y >= 0 && y < 16 ? orilla.Tipo(x & 15, y, z & 15) : Piezas.Aire;
            // The water top in this column is y 10, so a point at 7.25 is 10 - 7.25 = 2.75 deep;
            // at y 12, in the air, the depth is 0.
            Assert.Equal(2.75f, EspesorDeLiquido.Hondura(3.5f, 7.25f, 5.5f, Tipo, Apariencia.Liquido, altos), 4);
            Assert.Equal(0f, EspesorDeLiquido.Hondura(3.5f, 12f, 5.5f, Tipo, Apariencia.Liquido, altos));
        }

        [Fact]
        public async Task PreparesAChunkOnAWorkerThread()
        {
            // Shore at y 0, air above, stone everywhere below.
            DatosDeTrozo Datos(long clave)
            {
                // Chunk (0,1,0) is uniform air, and every other chunk at y >= 0 is missing (null).
                Trozos.Descomponer(clave, out int x, out int y, out int z);
                return y < 0 ? Piezas.Uniforme(x, y, z, Piezas.Piedra) : x != 0 || z != 0 || y > 1 ? null
                    : y == 0 ? Piezas.Orilla(0, 0, 0) : Piezas.Uniforme(0, 1, 0, Piezas.Aire);
            }
            var choques = GruposDeChoque.Desde(Piezas.Tipos());
            TrozoPreparado Preparar(int y) => ConstructorDeTrozos.Preparar(Trozos.Clave(0, y, 0), Datos, Apariencia, choques);
            // Each preparation runs on a thread pool thread through Task.Run, awaited one after
            // another.
            TrozoPreparado p = await Task.Run(() => Preparar(0)), aire = await Task.Run(() => Preparar(1)), enterrado = await Task.Run(() => Preparar(-1));

            Assert.Null(p.Error);
            Assert.False(p.Vacio);
            // Group 0 is stone and group 1 water; only the liquid group carries depths.
            Assert.Equal(new[] { 0, 1 }, System.Array.ConvertAll(p.Grupos, g => g.Grupo));
            Assert.Null(p.Grupos[0].Profundidades);
            Assert.NotNull(p.Grupos[1].Profundidades);
            Assert.Single(p.Cajas);
            // Faces 0 and 3 (-X and +Y) connect through water and air, while the all-stone bottom
            // cuts -Y (face 2) off from +Y.
            Assert.True(VisibilidadDeTrozos.Comunicadas(p.Visibilidad, 0, 3));
            Assert.False(VisibilidadDeTrozos.Comunicadas(p.Visibilidad, 2, 3));
            Assert.Null(aire.Error);
            // The air chunk above produces nothing and is marked empty.
            Assert.True(aire.Vacio);
            // Buried: no faces, but its collision box still has to be built.
            Assert.Empty(enterrado.Grupos);
            Assert.False(enterrado.Vacio);
        }
    }
}
