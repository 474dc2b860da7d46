using System;

namespace Renredor.Mundo
{
    /// <summary>
    /// El espesor de un bloque líquido: cuántas celdas no sólidas hay desde el primer
    /// sólido de debajo hasta él, contándose a sí mismo, hasta un <see cref="Tope"/> de
    /// bloques. También la hondura de un punto dentro de un líquido.
    /// </summary>
    public static class EspesorDeLiquido
    {
        /// <summary>
        /// Hasta cuántos bloques se cuenta el espesor.
        /// </summary>
        public const int Tope = 32;

        /// <summary>
        /// 4096 is both the length of the result array and the step limit when climbing a column in
        /// Hondura.
        /// </summary>
        private const int MaximoHaciaArriba = Trozos.CeldasPorTrozo;

        /// <returns>
        /// El espesor de cada celda líquida del trozo, en bloques, y null si el trozo no tiene
        /// ningún líquido.
        /// </returns>
        public static float[] Calcular(DatosDeTrozo trozo, Func<long, DatosDeTrozo> datos, bool[] liquido)
        {
            if (liquido == null) return null;
            // Un trozo de un solo tipo que no es líquido no tiene nada que calcular.
            if (trozo.Celdas == null && !EsLiquido(trozo.Uniforme, liquido)) return null;
            float[] altos = null;
            for (var x = 0; x < Trozos.Lado; x++)
                for (var z = 0; z < Trozos.Lado; z++)
                {
                    // Las columnas sin ninguna celda líquida se saltan.
                    var hayLiquido = false;
                    for (var y = 0; y < Trozos.Lado && !hayLiquido; y++)
                        hayLiquido = EsLiquido(trozo.Tipo(x, y, z), liquido);
                    if (!hayLiquido) continue;
                    // Allocated only once a liquid column is found. Cells that are not liquid stay
                    // at 0.
                    if (altos == null) altos = new float[MaximoHaciaArriba];
                    // Se empieza por lo que hay no sólido debajo del trozo.
                    var hacia = NoSolidasDebajo(trozo, x, z, datos, liquido);
                    for (var y = 0; y < Trozos.Lado; y++)
                    {
                        var tipo = trozo.Tipo(x, y, z);
                        // Cada celda sólida vuelve a poner la cuenta a cero.
                        hacia = Solido(tipo, liquido) ? 0 : Math.Min(hacia + 1, Tope);
                        if (EsLiquido(tipo, liquido)) altos[Trozos.Indice(x, y, z)] = hacia;
                    }
                }
            return altos;
        }

        /// <returns>
        /// El alto de la superficie de cada tipo líquido: la Y mayor de su modelo, como mucho 1,
        /// y 1 si no tiene caras. Los demás tipos valen cero.
        /// </returns>
        public static float[] Altos(AparienciaParaMallar apariencia)
        {
            var altos = new float[apariencia.Caras.Length];
            if (apariencia.Liquido == null) return altos;
            for (var tipo = 0; tipo < altos.Length && tipo < apariencia.Liquido.Length; tipo++)
            {
                if (!apariencia.Liquido[tipo]) continue;
                var yMayor = -1f;
                foreach (var cara in apariencia.Caras[tipo] ?? new CaraParaMallar[0])
                {
                    if (cara == null) continue;
                    foreach (var parte in cara.Partes)
                        for (var i = 1; i < parte.Posiciones.Length; i += 3)
                            yMayor = Math.Max(yMayor, parte.Posiciones[i]);
                }
                // If no vertex has a Y of at least 0, the surface is taken to be the top of the
                // block.
                altos[tipo] = yMayor < 0 ? 1 : Math.Min(1f, yMayor);
            }
            return altos;
        }

        /// <returns>
        /// La hondura de un punto: lo que hay desde él hasta la superficie del líquido de su
        /// columna. Cero si no está dentro de un líquido.
        /// </returns>
        public static float Hondura(float x, float y, float z, Func<int, int, int, ushort> tipo, bool[] liquido, float[] altos)
        {
            if (liquido == null || altos == null) return 0;
            var celdaX = (int) Math.Floor(x);
            var celdaY = (int) Math.Floor(y);
            var celdaZ = (int) Math.Floor(z);
            if (!EsLiquido(tipo(celdaX, celdaY, celdaZ), liquido)) return 0;
            // Se sube mientras siga habiendo líquido encima.
            var desde = celdaY;
            // The climb stops at the first cell that is not liquid, or after 4096 steps.
            for (var i = 0; i < MaximoHaciaArriba && EsLiquido(tipo(celdaX, desde + 1, celdaZ), liquido); desde++, i++) { }
            var debajo = tipo(celdaX, desde, celdaZ);
            // desde is the highest liquid cell. In a column whose top liquid cell is 5 with a
            // height of 0.875, a point at y=3.2 gives 5.875 - 3.2 = 2.675.
            var superficie = desde + (debajo < altos.Length ? altos[debajo] : 1f);
            return Math.Max(0f, superficie - y);
        }

        /// <summary>Cuántas celdas no sólidas hay en la columna por debajo del trozo hasta el
        /// primer sólido, hasta el tope.</summary>
        private static int NoSolidasDebajo(DatosDeTrozo trozo, int x, int z, Func<long, DatosDeTrozo> datos, bool[] liquido)
        {
            var hondos = 0;
            // Goes down one chunk at a time and counts each cell until the first solid or Tope. A
            // missing chunk counts all of its cells as non-solid, so two missing chunks reach 32.
            for (var y = trozo.Y - 1; hondos < Tope; y--)
            {
                var debajo = datos(Trozos.Clave(trozo.X, y, trozo.Z));
                // Un trozo que no ha aparecido nunca está de aire, que no presiona.
                for (var i = Trozos.Lado - 1; i >= 0; i--)
                {
                    if (debajo != null && Solido(debajo.Tipo(x, i, z), liquido)) return hondos;
                    if (++hondos >= Tope) return Tope;
                }
            }
            return hondos;
        }

        /// <summary>
        /// A type beyond the table is not liquid.
        /// </summary>
        private static bool EsLiquido(ushort tipo, bool[] liquido)
            => tipo < liquido.Length && liquido[tipo];

        /// <summary>Lo que presiona: ni aire ni un líquido.</summary>
        private static bool Solido(ushort tipo, bool[] liquido)
            => tipo != Trozos.Aire && !EsLiquido(tipo, liquido);
    }
}
