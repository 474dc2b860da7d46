using System.Collections.Generic;

namespace Renredor.Mundo
{
    /// <summary>
    /// De qué está lleno un trozo se saca a cuántas cajas de choque se junta.
    /// </summary>
    public static class CajasDeTrozo
    {
        /// <summary>
        /// Las cajas de un trozo: por cada grupo que usa, sus celdas juntas en cajas.
        /// </summary>
        public static List<CajaDeTrozo> Calcular(DatosDeTrozo trozo, GruposDeChoque grupos)
        {
            var cajas = new List<CajaDeTrozo>();
            // Null Celdas means every cell is of type Uniforme. A type beyond the DeTipo table has
            // no groups and gives no boxes.
            if (trozo.Celdas == null)
            {
                // Un solo tipo: una caja del trozo entero por cada grupo suyo.
                if (trozo.Uniforme < grupos.DeTipo.Length)
                    foreach (var grupo in grupos.DeTipo[trozo.Uniforme])
                        cajas.Add(new CajaDeTrozo
                        {
                            Grupo = grupo, AX = Trozos.Lado, AY = Trozos.Lado, AZ = Trozos.Lado,
                        });
                return cajas;
            }

            // Los grupos que usa algún tipo del trozo.
            var usados = new HashSet<int>();
            // Each distinct type's groups are added once, not once for each of the 4096 cells.
            var vistos = new HashSet<ushort>();
            foreach (var t in trozo.Celdas)
                if (t < grupos.DeTipo.Length && vistos.Add(t))
                    foreach (var grupo in grupos.DeTipo[t])
                        usados.Add(grupo);

            // One buffer serves every group. The loop below rewrites all of it before each Juntar,
            // so cells cleared by the previous group do not carry over.
            var llena = new bool[Trozos.CeldasPorTrozo];
            foreach (var grupo in usados)
            {
                for (var i = 0; i < Trozos.CeldasPorTrozo; i++)
                {
                    var t = trozo.Celdas[i];
                    // A cell counts as full for this group when its type lists the group among its
                    // own.
                    llena[i] = t < grupos.DeTipo.Length && System.Array.IndexOf(grupos.DeTipo[t], grupo) >= 0;
                }
                Juntar(llena, grupo, cajas);
            }
            return cajas;
        }

        /// <summary>
        /// De las celdas que están llenas se saca a cuántas cajas se juntan: cada caja crece
        /// primero en X, luego en Z y luego en altura. Las celdas usadas quedan vacías.
        /// </summary>
        public static void Juntar(bool[] llena, int grupo, List<CajaDeTrozo> cajas)
        {
            // The scan runs Y, then Z, then X, so every box starts at its lowest unused full cell.
            // A chunk full of one group gives a single 16×16×16 box.
            for (var y = 0; y < Trozos.Lado; y++)
                for (var z = 0; z < Trozos.Lado; z++)
                    for (var x = 0; x < Trozos.Lado; x++)
                    {
                        if (!llena[Trozos.Indice(x, y, z)]) continue;
                        var hastaX = x;
                        while (hastaX + 1 < Trozos.Lado && llena[Trozos.Indice(hastaX + 1, y, z)])
                            hastaX++;
                        // Se amplía en Z mientras toda la fila que se añade siga llena.
                        var hastaZ = z;
                        // Only the columns x..hastaX of the new row are checked, so the box stays
                        // rectangular.
                        while (hastaZ + 1 < Trozos.Lado && FilaLlena(llena, x, hastaX, y, hastaZ + 1))
                            hastaZ++;
                        // Y se amplía en altura mientras toda la cara que se añade siga llena.
                        var hastaY = y;
                        while (hastaY + 1 < Trozos.Lado && PlanoLleno(llena, x, hastaX, z, hastaZ, hastaY + 1))
                            hastaY++;
                        // The box's cells are cleared so later scan positions never start a box
                        // inside it. Boxes of one group never overlap.
                        for (var vy = y; vy <= hastaY; vy++)
                            for (var vz = z; vz <= hastaZ; vz++)
                                for (var vx = x; vx <= hastaX; vx++)
                                    llena[Trozos.Indice(vx, vy, vz)] = false;
                        cajas.Add(new CajaDeTrozo
                        {
                            Grupo = grupo, X = x, Y = y, Z = z,
                            AX = hastaX - x + 1, AY = hastaY - y + 1, AZ = hastaZ - z + 1,
                        });
                    }
        }

        private static bool FilaLlena(bool[] llena, int desdeX, int hastaX, int y, int z)
        {
            for (var x = desdeX; x <= hastaX; x++)
                if (!llena[Trozos.Indice(x, y, z)]) return false;
            return true;
        }

        private static bool PlanoLleno(bool[] llena, int desdeX, int hastaX, int desdeZ, int hastaZ, int y)
        {
            for (var z = desdeZ; z <= hastaZ; z++)
                if (!FilaLlena(llena, desdeX, hastaX, y, z)) return false;
            return true;
        }
    }
}
