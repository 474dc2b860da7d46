/*
 * Supplies the three test cell types and the builders the world tests share. The type constants,
 * the property list and the mesh-ready palette describe the same three types in the same order.
 * The chunk builders either fill every cell through a callback or set a single uniform type. The
 * constant values double as indices into Tipos, the palette's Bloques and the tests' liquid
 * tables.
 */
using System;
using System.Collections.Generic;
using Renredor.Mundo;
using UnityEngine;

namespace Renredor.Tests.Mundo
{
    /// <summary>Small builders shared by the world-library tests: the 3-type palette of mundo.md 4.4 and chunk fillers.</summary>
    static class Piezas
    {
        /// <summary>
        /// Indices into Tipos and Bloques; the order of both lists must match these values.
        /// </summary>
        public const ushort Aire = 0, Piedra = 1, Agua = 2;

        /// <summary>The unit-face quads, outward (Unity-front) winding, faces -X +X -Y +Y -Z +Z.</summary>
        public static readonly float[][] Cuadros =
        {
            new float[] {0,0,0, 0,0,1, 0,1,1, 0,1,0}, new float[] {1,0,0, 1,1,0, 1,1,1, 1,0,1},
            new float[] {0,0,0, 1,0,0, 1,0,1, 0,0,1}, new float[] {0,1,0, 0,1,1, 1,1,1, 1,1,0},
            new float[] {0,0,0, 0,1,0, 1,1,0, 1,0,0}, new float[] {0,0,1, 1,0,1, 1,1,1, 0,1,1},
        };

        /// <summary>
        /// Stone is complete and opaque on all six faces (bits 0..5) and has one collision entry;
        /// water is complete and drawn but opaque on no face and has no collisions.
        /// </summary>
        public static List<PropiedadesDeTipo> Tipos() => new List<PropiedadesDeTipo>
        {
            new PropiedadesDeTipo { Nombre = "Aire" },
            new PropiedadesDeTipo { Nombre = "Piedra", Completas = 63, Opacas = 63, Dibuja = true,
                Colisiones = new[] { new ColisionDeCelda { MaterialFisico = -1 } } },
            new PropiedadesDeTipo { Nombre = "Agua", Completas = 63, Dibuja = true },
        };

        public static PaletaDeTrozos Paleta()
        {
            // PaletaDeTrozos is a ScriptableObject, so it is created through CreateInstance.
            var paleta = ScriptableObject.CreateInstance<PaletaDeTrozos>();
            paleta.Bloques = new[]
            {
                new AparienciaDeBloque { Nombre = "Aire" },
                Bloque("Piedra", 0, 63, false, 0),
                Bloque("Agua", 1, 0, true, 1),
            };
            return paleta;
        }

        /// <summary>
        /// Builds six faces, each a single part on the unit quad for that face, with two triangles
        /// (0,1,2 and 0,2,3), the face's outward step as normal, and zeroed UVs.
        /// </summary>
        static AparienciaDeBloque Bloque(string nombre, int material, byte opacas, bool liquido, int grupo)
        {
            var caras = new CaraDeBloque[6];
            for (int c = 0; c < 6; c++)
            {
                var parte = new ParteDeCara { Material = material, Indices = new[] { 0, 1, 2, 0, 2, 3 },
                    Posiciones = new Vector3[4], Normales = new Vector3[4], Uvs = new Vector2[4] };
                for (int v = 0; v < 4; v++)
                {
                    parte.Posiciones[v] = new Vector3(Cuadros[c][v * 3], Cuadros[c][v * 3 + 1], Cuadros[c][v * 3 + 2]);
                    parte.Normales[v] = new Vector3(Trozos.PasoX[c], Trozos.PasoY[c], Trozos.PasoZ[c]);
                }
                caras[c] = new CaraDeBloque { Partes = new[] { parte } };
            }
            // All six faces are marked complete; opacity, the liquid flag and the mesh group come
            // from the arguments.
            return new AparienciaDeBloque { Nombre = nombre, Completas = 63, Opacas = opacas, Liquido = liquido, Grupo = grupo, Caras = caras };
        }

        /// <summary>A chunk whose local cells take the types the function gives.</summary>
        public static DatosDeTrozo Trozo(int x, int y, int z, Func<int, int, int, ushort> tipo)
        {
            var t = new DatosDeTrozo { X = x, Y = y, Z = z, Celdas = new ushort[Trozos.CeldasPorTrozo] };
            // Visits every local cell 0..15 on each axis, 4096 in all, storing each at
            // Trozos.Indice.
            for (int cy = 0; cy < 16; cy++)
                for (int cz = 0; cz < 16; cz++)
                    for (int cx = 0; cx < 16; cx++)
                        t.Celdas[Trozos.Indice(cx, cy, cz)] = tipo(cx, cy, cz);
            return t;
        }

        /// <summary>
        /// Leaves Celdas null and sets only the uniform type, the compact form the cutter, encoder
        /// and mesher are tested against.
        /// </summary>
        public static DatosDeTrozo Uniforme(int x, int y, int z, ushort tipo) => new DatosDeTrozo { X = x, Y = y, Z = z, Uniforme = tipo };

        /// <summary>Stone below y 4, water from 4 to 9, air above.</summary>
        public static DatosDeTrozo Orilla(int x, int y, int z) => Trozo(x, y, z, (cx, cy, cz) => cy < 4 ? Piedra : cy < 10 ? Agua : Aire);
    }
}
