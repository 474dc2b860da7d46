using System.Collections.Generic;
namespace Renredor.Mundo
{
    /// <summary>
    /// Los distintos grupos de colisión que hay en una parte, y cuáles usa cada tipo
    /// de bloque. Un tipo puede tener varios y dos bloques que usan la misma manera
    /// de chocar usan el mismo grupo.
    /// </summary>
    public sealed class GruposDeChoque
    {
        public readonly List<ColisionDeCelda> Grupos = new List<ColisionDeCelda>();

        /// <summary>De cada tipo, los números de sus grupos. Tiene tantas filas como tipos.</summary>
        public int[][] DeTipo = new int[0][];

        /// <summary>
        /// Identical ColisionDeCelda values share one group number across all types. Numbers are
        /// given in first-seen order, type by type. A type with no collisions gets an empty row.
        /// </summary>
        public static GruposDeChoque Desde(IList<PropiedadesDeTipo> tipos)
        {
            var grupos = new GruposDeChoque {DeTipo = new int[tipos.Count][]};
            var indice = new Dictionary<ColisionDeCelda, int>();
            for (var t = 0; t < tipos.Count; t++)
            {
                var suyos = tipos[t].Colisiones;
                grupos.DeTipo[t] = new int[suyos.Length];
                for (var i = 0; i < suyos.Length; i++)
                {
                    // A value repeated within one type reuses the number it already has, so a row
                    // can hold the same number twice.
                    if (!indice.TryGetValue(suyos[i], out var numero))
                    {
                        numero = grupos.Grupos.Count;
                        indice[suyos[i]] = numero;
                        grupos.Grupos.Add(suyos[i]);
                    }
                    grupos.DeTipo[t][i] = numero;
                }
            }
            return grupos;
        }
    }
}
