using System;
using System.Collections.Generic;

namespace Renredor.Mundo
{
    /// <summary>
    /// Lo que un modelo enseña de cada una de sus caras: la cobertura y lo que dibuja,
    /// ya separado por cara y por material.
    /// </summary>
    public sealed class AparienciaExtraida
    {
        /// <summary>Los bits de cara que cubre entera.</summary>
        public byte Completas;

        /// <summary>Los bits de cara que tienen triángulos y todos de material opaco.</summary>
        public byte Opacas;

        /// <summary>Lo que dibuja cada cara, con la 6 al final (lo que no va por ninguna cara).</summary>
        public CaraParaMallar[] Caras = new CaraParaMallar[Trozos.Caras + 1];

        /// <summary>
        /// Lo que está cubierto de cada cara. 32×32 bits por cara (dieciséis palabras de
        /// sesenta y cuatro), en los dos ejes que siguen al de la cara.
        /// </summary>
        public ulong[] Cobertura = new ulong[Trozos.Caras * CarasDeBloque.PalabrasPorCara];
    }

    /// <summary>
    /// De lo que dibuja un modelo de un bloque se saca lo que queda pegado a cada cara del
    /// cubo donde está puesto. Lo que no está en ninguna cara se queda en la 6.
    /// </summary>
    public static class CarasDeBloque
    {
        /// <summary>32×32 casillas por cara.</summary>
        public const int Resolucion = 32;

        /// <summary>
        /// 32×32 = 1024 bits, which is 16 ulongs per face.
        /// </summary>
        public const int PalabrasPorCara = Resolucion * Resolucion / 64;

        /// <summary>
        /// Tolerance for a vertex coordinate to count as lying on the plane 0 or 1.
        /// </summary>
        private const float MargenDeCara = 0.0001f;

        /// <summary>
        /// Los triángulos de una cara con un material, con sus vértices numerados de nuevo.
        /// </summary>
        private sealed class Parte
        {
            public int Material;
            /// <summary>
            /// Maps an original vertex index to its index within this part. A vertex shared by
            /// several triangles of the part is copied once.
            /// </summary>
            public readonly Dictionary<int, int> Nuevo = new Dictionary<int, int>();
            public readonly List<float> Posiciones = new List<float>();
            public readonly List<float> Normales = new List<float>();
            public readonly List<float> Uvs = new List<float>();
            public readonly List<int> Indices = new List<int>();
        }

        /// <returns>Lo que el modelo cubre por cara, los bits de las caras que cubre entera y
        /// de las opacas, y los triángulos separados por cara y material.</returns>
        public static AparienciaExtraida Extraer(
            IList<float> posiciones, IList<float> normales, IList<float> uvs, IList<int> triangulos,
            IList<int> materialDeTriangulo, Func<int, bool> opaco)
        {
            var partes = new Dictionary<long, Parte>();
            var orden = new List<long>();
            var huella = new bool[Trozos.Caras];
            var tapa = new bool[Trozos.Caras];
            var resultado = new AparienciaExtraida();
            // Indices are read in threes, and a trailing incomplete triple is ignored.
            // materialDeTriangulo needs one entry per whole triangle.
            for (var t = 0; t * 3 + 2 < triangulos.Count; t++)
            {
                var i0 = triangulos[t * 3];
                var i1 = triangulos[t * 3 + 1];
                var i2 = triangulos[t * 3 + 2];
                // Triangles not on a face get 6, the Resto slot. They add no coverage and do not
                // affect Completas or Opacas.
                var cara = CaraDe(posiciones, i0, i1, i2);
                var material = materialDeTriangulo[t];
                if (cara < Trozos.Caras)
                {
                    huella[cara] = true;
                    // One triangle with a non-opaque material is enough to keep this face out of
                    // Opacas.
                    tapa[cara] |= !opaco(material);
                    Rasterizar(posiciones, i0, i1, i2, cara, resultado.Cobertura);
                }
                // The face goes in the high 32 bits and the material, as unsigned, in the low 32.
                // Sorting the keys therefore orders by face and then by material.
                var clave = ((long) cara << 32) | (uint) material;
                if (!partes.TryGetValue(clave, out var parte))
                {
                    parte = new Parte {Material = material};
                    partes[clave] = parte;
                    orden.Add(clave);
                }
                foreach (var original in new[] {i0, i1, i2})
                {
                    if (!parte.Nuevo.TryGetValue(original, out var vertice))
                    {
                        vertice = parte.Posiciones.Count / 3;
                        parte.Nuevo[original] = vertice;
                        parte.Posiciones.Add(posiciones[original * 3]);
                        parte.Posiciones.Add(posiciones[original * 3 + 1]);
                        parte.Posiciones.Add(posiciones[original * 3 + 2]);
                        parte.Normales.Add(normales[original * 3]);
                        parte.Normales.Add(normales[original * 3 + 1]);
                        parte.Normales.Add(normales[original * 3 + 2]);
                        parte.Uvs.Add(uvs[original * 2]);
                        parte.Uvs.Add(uvs[original * 2 + 1]);
                    }
                    parte.Indices.Add(vertice);
                }
            }
            // Las caras en el orden de los bits y, dentro de cada una, los materiales por el suyo.
            orden.Sort((a, b) => a.CompareTo(b));
            // This runs to Caras inclusive, so slot 6 is filled too. Every slot gets an array,
            // empty when no triangle went there.
            for (var cara = 0; cara <= Trozos.Caras; cara++)
            {
                var partesDeCara = new List<ParteParaMallar>();
                foreach (var clave in orden)
                    if ((int) (clave >> 32) == cara)
                    {
                        var p = partes[clave];
                        partesDeCara.Add(new ParteParaMallar
                        {
                            Material = p.Material, Posiciones = p.Posiciones.ToArray(),
                            Normales = p.Normales.ToArray(), Uvs = p.Uvs.ToArray(),
                            Indices = p.Indices.ToArray(),
                        });
                    }
                resultado.Caras[cara] = new CaraParaMallar {Partes = partesDeCara.ToArray()};
            }
            // The two bits are independent. A face is Completas when all 1024 cells are covered,
            // and Opacas when it has at least one triangle and none of them is non-opaque.
            for (var cara = 0; cara < Trozos.Caras; cara++)
            {
                if (Llena(resultado.Cobertura, cara))
                    resultado.Completas |= (byte) (1 << cara);
                if (huella[cara] && !tapa[cara])
                    resultado.Opacas |= (byte) (1 << cara);
            }
            return resultado;
        }

        /// <summary>¿Lo que se cubre de una cara cubre todo lo que se cubre de la otra?</summary>
        public static bool Contiene(ulong[] cobertura, int cara, ulong[] otra, int otraCara)
        {
            // True when every bit set in the other face is also set in this one. An empty other
            // face is always contained.
            var a = cara * PalabrasPorCara;
            var b = otraCara * PalabrasPorCara;
            for (var i = 0; i < PalabrasPorCara; i++)
                if ((otra[b + i] & ~cobertura[a + i]) != 0) return false;
            return true;
        }

        /// <returns>Si la cara está cubierta entera.</returns>
        public static bool Llena(ulong[] cobertura, int cara)
        {
            // A full face needs all 16 words at ulong.MaxValue.
            var a = cara * PalabrasPorCara;
            for (var i = 0; i < PalabrasPorCara; i++)
                if (cobertura[a + i] != ulong.MaxValue) return false;
            return true;
        }

        /// <returns>Cuántas de las 32×32 casillas de la cara están cubiertas.</returns>
        public static int Puntos(ulong[] cobertura, int cara)
        {
            var total = 0;
            for (var i = 0; i < PalabrasPorCara; i++)
            {
                var palabra = cobertura[cara * PalabrasPorCara + i];
                while (palabra != 0)
                {
                    // Clears the lowest set bit, so the loop runs once per set bit.
                    palabra &= palabra - 1;
                    total++;
                }
            }
            return total;
        }

        /// <returns>De en cuál de las seis caras del bloque está todo el triángulo, o 6 si no está en ninguna.</returns>
        private static int CaraDe(IList<float> p, int i0, int i1, int i2)
        {
            var dx1 = p[i1 * 3] - p[i0 * 3];
            var dy1 = p[i1 * 3 + 1] - p[i0 * 3 + 1];
            var dz1 = p[i1 * 3 + 2] - p[i0 * 3 + 2];
            var dx2 = p[i2 * 3] - p[i0 * 3];
            var dy2 = p[i2 * 3 + 1] - p[i0 * 3 + 1];
            var dz2 = p[i2 * 3 + 2] - p[i0 * 3 + 2];
            // The cross product of the two edges gives the triangle's normal. Its sign on the
            // face's axis decides whether it points out of the cube.
            var cruz = new[]
            {
                dy1 * dz2 - dz1 * dy2,
                dz1 * dx2 - dx1 * dz2,
                dx1 * dy2 - dy1 * dx2,
            };
            // Axis n gives face n*2 on the plane 0 with the normal pointing negative, and n*2+1 on
            // the plane 1 pointing positive. A triangle on a plane but facing inward, or with a
            // zero normal, stays in 6.
            for (var eje = 0; eje < 3; eje++)
            {
                float a = p[i0 * 3 + eje], b = p[i1 * 3 + eje], c = p[i2 * 3 + eje];
                if (Math.Abs(a) < MargenDeCara && Math.Abs(b) < MargenDeCara && Math.Abs(c) < MargenDeCara && cruz[eje] < 0) return eje * 2;
                if (Math.Abs(a - 1) < MargenDeCara && Math.Abs(b - 1) < MargenDeCara && Math.Abs(c - 1) < MargenDeCara && cruz[eje] > 0) return eje * 2 + 1;
            }
            return Trozos.Caras;
        }

        /// <summary>
        /// Lo que el triángulo cubre de su cara: se marca cada una de las 32×32 casillas
        /// cuyo centro cae dentro de él, por coordenadas baricéntricas.
        /// </summary>
        private static void Rasterizar(IList<float> p, int i0, int i1, int i2, int cara, ulong[] cobertura)
        {
            // The grid uses the two axes that follow the face's axis cyclically. X faces use
            // (Y,Z), Y faces (Z,X) and Z faces (X,Y).
            var eje = cara >> 1;
            var c0 = (eje + 1) % 3;
            var c1 = (eje + 2) % 3;
            float ax = p[i0 * 3 + c0], ay = p[i0 * 3 + c1];
            float bx = p[i1 * 3 + c0], by = p[i1 * 3 + c1];
            float cx = p[i2 * 3 + c0], cy = p[i2 * 3 + c1];
            float area = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            // A triangle with no area in this projection covers nothing, and dividing by its area
            // would blow up.
            if (Math.Abs(area) < 1e-9f) return;
            // The centre of cell i is at (i+0.5)/32, so these bounds cover every cell whose centre
            // can fall between the triangle's extremes. For a minimum of 0, floor(-0.5) = -1 and
            // is clamped to 0. For a maximum of 1, ceil(31.5) = 32 and is clamped to 31.
            int desdeX = Math.Max(0, (int) Math.Floor(Math.Min(ax, Math.Min(bx, cx)) * Resolucion - 0.5f));
            int hastaX = Math.Min(Resolucion - 1, (int) Math.Ceiling(Math.Max(ax, Math.Max(bx, cx)) * Resolucion - 0.5f));
            int desdeY = Math.Max(0, (int) Math.Floor(Math.Min(ay, Math.Min(by, cy)) * Resolucion - 0.5f));
            int hastaY = Math.Min(Resolucion - 1, (int) Math.Ceiling(Math.Max(ay, Math.Max(by, cy)) * Resolucion - 0.5f));
            for (var y = desdeY; y <= hastaY; y++)
            {
                float py = (y + 0.5f) / Resolucion;
                for (var x = desdeX; x <= hastaX; x++)
                {
                    float px = (x + 0.5f) / Resolucion;
                    float w0 = ((bx - px) * (cy - py) - (by - py) * (cx - px)) / area;
                    float w1 = ((cx - px) * (ay - py) - (cy - py) * (ax - px)) / area;
                    float w2 = 1 - w0 - w1;
                    // The small negative tolerance lets centres lying exactly on an edge count as
                    // inside.
                    if (w0 < -1e-6f || w1 < -1e-6f || w2 < -1e-6f) continue;
                    // Row y fills bits 32y..32y+31, so each word holds two rows. For x=5 and y=3,
                    // bit 101 is bit 37 of word 1.
                    int bit = x + Resolucion * y;
                    cobertura[cara * PalabrasPorCara + (bit >> 6)] |= 1UL << (bit & 63);
                }
            }
        }
    }
}
