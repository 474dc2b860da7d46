namespace Renredor.Mundo
{
    public static class Trozos
    {
        public const int Lado = 16;
        public const int Bits = 4;
        public const int Mascara = Lado - 1;
        public const int CeldasPorTrozo = Lado * Lado * Lado;
        public const int Caras = 6;

        /// <summary>El sitio de lo que no va por ninguna cara.</summary>
        public const int Resto = 6;
        public const ushort Aire = 0;

        /// <summary>
        /// An offset of 2^20 makes chunk numbers from -2^20 to 2^20-1 fit in 21 bits without a
        /// sign. Clave packs the three numbers into bits 42, 21 and 0.
        /// </summary>
        private const int Desplazamiento = 1 << 20;
        private const long Mascara21 = (1L << 21) - 1;

        /// <summary>
        /// Face n moves by these steps: 0 is -X, 1 is +X, 2 is -Y, 3 is +Y, 4 is -Z, 5 is +Z. Face
        /// bits are 1 &lt;&lt; n in the same order.
        /// </summary>
        public static readonly int[] PasoX = {-1, 1, 0, 0, 0, 0};
        public static readonly int[] PasoY = {0, 0, -1, 1, 0, 0};
        public static readonly int[] PasoZ = {0, 0, 0, 0, -1, 1};

        /// <summary>
        /// X takes the low 4 bits, Z the next 4 and Y the top 4, so X varies fastest. Each
        /// coordinate must be 0..15. (1,2,3) gives 1 + 32 + 768 = 801.
        /// </summary>
        public static int Indice(int x, int y, int z) => x | (z << Bits) | (y << (Bits * 2));

        /// <summary>
        /// The arithmetic shift rounds negative cells down: -1 is in chunk -1 and -17 in chunk -2.
        /// </summary>
        public static int TrozoDe(int celda) => celda >> Bits;

        public static int LocalDe(int celda) => celda & Mascara;

        /// <returns>La clave de un trozo, con 21 bits para cada uno de sus números X, Y y Z.</returns>
        public static long Clave(int x, int y, int z)
            => ((long) (x + Desplazamiento) << 42) | ((long) (y + Desplazamiento) << 21) | (z + Desplazamiento);

        public static void Descomponer(long clave, out int x, out int y, out int z)
        {
            x = (int) ((clave >> 42) & Mascara21) - Desplazamiento;
            y = (int) ((clave >> 21) & Mascara21) - Desplazamiento;
            z = (int) (clave & Mascara21) - Desplazamiento;
        }

        /// <returns>La cara contraria: -X con +X, -Y con +Y, -Z con +Z.</returns>
        public static int Opuesta(int cara) => cara ^ 1;
    }
}
