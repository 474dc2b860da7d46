/*
 * Produces smooth, repeatable 3D gradient noise from a seeded permutation. The constructor
 * shuffles 0 to 255 with a seeded System.Random and stores the result twice in a 512-entry table.
 * Perlin uses that table to pick a gradient for each corner of the unit cube around a point, then
 * blends the eight corner values with a quintic fade. Fractal layers several octaves of Perlin
 * over x and z into one normalized value. The table is the only state and is not changed after
 * construction, so one instance returns the same value for the same input.
 */
using System;

namespace Renredor.Mundo
{
    /// <summary>
    /// Ruido de Perlin mejorado con una permutación sembrada. Determinista:
    /// la misma semilla da siempre el mismo ruido.
    /// </summary>
    public sealed class Ruido
    {
        /// <summary>
        /// The table is doubled so lookups such as _p[A + 1] can reach index 511 without wrapping.
        /// A is at most 255 + 255 = 510.
        /// </summary>
        private readonly int[] _p = new int[512];

        public Ruido(int semilla)
        {
            int[] permutacion = new int[256];
            for (int i = 0; i < 256; i++)
            {
                permutacion[i] = i;
            }

            // Barajado de Fisher-Yates con el generador sembrado.
            System.Random azar = new System.Random(semilla);
            for (int i = 255; i > 0; i--)
            {
                // j is drawn from 0 to i inclusive, as the Fisher–Yates shuffle requires.
                int j = azar.Next(i + 1);
                int temporal = permutacion[i];
                permutacion[i] = permutacion[j];
                permutacion[j] = temporal;
            }

            for (int i = 0; i < 512; i++)
            {
                _p[i] = permutacion[i & 255];
            }
        }

        /// <summary>El ruido en un punto; vale cero en los vértices de la rejilla.</summary>
        public float Perlin(float x, float y, float z)
        {
            int cara = (int)Math.Floor(x);
            int bajo = (int)Math.Floor(y);
            int frente = (int)Math.Floor(z);

            float fx = x - cara;
            float fy = y - bajo;
            float fz = z - frente;

            // Wrapping the cell to 0..255 makes the noise repeat every 256 units along each axis.
            cara &= 255;
            bajo &= 255;
            frente &= 255;

            float u = Suave(fx);
            float v = Suave(fy);
            float w = Suave(fz);

            int A = _p[cara] + bajo, AA = _p[A] + frente, AB = _p[A + 1] + frente;
            int B = _p[cara + 1] + bajo, BA = _p[B] + frente, BB = _p[B + 1] + frente;

            float x1 = Mezcla(u, Gradiente(_p[AA], fx, fy, fz), Gradiente(_p[BA], fx - 1f, fy, fz));
            float x2 = Mezcla(u, Gradiente(_p[AB], fx, fy - 1f, fz), Gradiente(_p[BB], fx - 1f, fy - 1f, fz));
            float y1 = Mezcla(v, x1, x2);

            x1 = Mezcla(u, Gradiente(_p[AA + 1], fx, fy, fz - 1f), Gradiente(_p[BA + 1], fx - 1f, fy, fz - 1f));
            x2 = Mezcla(u, Gradiente(_p[AB + 1], fx, fy - 1f, fz - 1f), Gradiente(_p[BB + 1], fx - 1f, fy - 1f, fz - 1f));
            float y2 = Mezcla(v, x1, x2);

            return Mezcla(w, y1, y2);
        }

        /// <summary>Varias octavas de <see cref="Perlin"/>, promediadas por su amplitud.</summary>
        public float Fractal(float x, float z, int capas)
        {
            float suma = 0f;
            float amplitud = 1f;
            float frecuencia = 1f;
            float total = 0f;

            for (int i = 0; i < capas; i++)
            {
                // Cada octava toma otro corte en Y para no repetir la anterior.
                suma += Perlin(x * frecuencia, 0.5f + i * 17.17f, z * frecuencia) * amplitud;
                total += amplitud;
                amplitud *= 0.5f;
                frecuencia *= 2f;
            }

            // Dividing by the total amplitude keeps the result in the range of a single Perlin
            // call. Example: three octaves weigh 1, 0.5 and 0.25, for a total of 1.75. With capas
            // 0, suma and total are both 0 and the result is NaN.
            return suma / total;
        }

        private static float Suave(float t)
        {
            // Computes 6t^5 − 15t^4 + 10t^3, which runs from 0 to 1 with flat slope and curvature
            // at both ends. For example, t = 0.5 gives 0.5.
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Mezcla(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        private static float Gradiente(int numero, float x, float y, float z)
        {
            // The low four bits choose one of twelve edge directions, and 12 to 15 repeat four of
            // them. Example: h = 5 gives u = x and v = z, and the sign bits turn that into −x + z.
            int h = numero & 15;
            float u = h < 8 ? x : y;
            float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
