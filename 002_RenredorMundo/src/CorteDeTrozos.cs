using System.Collections.Generic;

namespace Renredor.Mundo
{
    /// <summary>
    /// Los trozos que toca una caja, los bloques que se le cortan y los datos que quedan
    /// tras cortar, que son una copia nueva sin tocar los anteriores.
    /// </summary>
    public static class CorteDeTrozos
    {
        /// <summary>
        /// Que un bloque se corte: todo lo que no sea aire ni líquido. Los líquidos nunca
        /// se cortan.
        /// </summary>
        public static bool SeCorta(ushort tipo, bool[] liquido)
            => tipo != Trozos.Aire && (liquido == null || tipo >= liquido.Length || !liquido[tipo]);

        /// <summary>
        /// Los datos de un trozo tras cortar en él. Si no hay nada que cortar se devuelve el
        /// mismo objeto.
        /// </summary>
        public static DatosDeTrozo Cortar(DatosDeTrozo trozo, CajaDeCeldas caja, bool[] liquido)
            => Cortar(trozo, new[] {caja}, liquido);

        /// <summary>Lo mismo, con varias cajas: se hace una sola copia de las celdas y se
        /// corta en ella cada caja.</summary>
        public static DatosDeTrozo Cortar(DatosDeTrozo trozo, IReadOnlyList<CajaDeCeldas> cajas, bool[] liquido)
        {
            if (trozo == null) return null;
            const int lado = Trozos.Lado;
            var caja = CajaDeCeldas.DeTrozo(trozo.X, trozo.Y, trozo.Z);
            // La copia de las celdas solo cuando hay algo que cortar.
            ushort[] celdas = null;
            foreach (var c in cajas)
            {
                // Clamped to this chunk. With no overlap the result is Nada and the loops do not
                // run.
                var metida = c.Con(caja);
                for (var y = metida.MinY; y <= metida.MaxY; y++)
                    for (var z = metida.MinZ; z <= metida.MaxZ; z++)
                        for (var x = metida.MinX; x <= metida.MaxX; x++)
                        {
                            // Cell numbers made local to the chunk, 0..15 on each axis.
                            var propio = x - trozo.X * lado;
                            var propioY = y - trozo.Y * lado;
                            var propioZ = z - trozo.Z * lado;
                            if (SeCorta(celdas != null ? celdas[Trozos.Indice(propio, propioY, propioZ)] : trozo.Tipo(propio, propioY, propioZ), liquido))
                            {
                                if (celdas == null) celdas = CopiaDeLasCeldas(trozo);
                                celdas[Trozos.Indice(propio, propioY, propioZ)] = Trozos.Aire;
                            }
                        }
            }
            // Nothing was cut, so the same object comes back and a reference comparison tells
            // whether anything changed.
            if (celdas == null) return trozo;
            // The new chunk keeps Version and Uniforme and shares the same Objetos reference as
            // the original.
            return new DatosDeTrozo
            {
                X = trozo.X, Y = trozo.Y, Z = trozo.Z, Version = trozo.Version,
                Celdas = celdas, Uniforme = trozo.Uniforme,
                Objetos = trozo.Objetos,
            };
        }

        /// <summary>Si en una caja hay bloques que se le corten.</summary>
        public static bool HayQueCortar(CajaDeCeldas caja, System.Func<int, int, int, ushort> tipo, bool[] liquido)
        {
            if (caja.Vacia) return false;
            for (var y = caja.MinY; y <= caja.MaxY; y++)
                for (var z = caja.MinZ; z <= caja.MaxZ; z++)
                    for (var x = caja.MinX; x <= caja.MaxX; x++)
                        if (SeCorta(tipo(x, y, z), liquido)) return true;
            return false;
        }

        /// <summary>Si en alguna de las cajas hay bloques que se le corten.</summary>
        public static bool HayQueCortar(IReadOnlyList<CajaDeCeldas> cajas, System.Func<int, int, int, ushort> tipo, bool[] liquido)
        {
            foreach (var caja in cajas)
                if (HayQueCortar(caja, tipo, liquido)) return true;
            return false;
        }

        /// <summary>
        /// Las claves de los trozos que toca la caja ampliada en una celda por cada lado.
        /// </summary>
        public static List<long> TrozosAfectados(CajaDeCeldas caja)
            => TrozosAfectados(new[] {caja});

        /// <summary>
        /// Lo mismo para varias cajas, sin repetir trozos y en el orden en que salen.
        /// </summary>
        public static List<long> TrozosAfectados(IReadOnlyList<CajaDeCeldas> cajas)
        {
            var resultado = new List<long>();
            var vistos = new HashSet<long>();
            foreach (var caja in cajas)
            {
                if (caja.Vacia) continue;
                // Widened by one cell, so a box ending on a chunk's edge also lists the chunk next
                // to it. Cells 0..15 in X become -1..16, giving chunks -1, 0 and 1.
                var metida = caja.Ampliada(1);
                // TrozoDe shifts arithmetically, so negative cells round down: cell -1 is in chunk
                // -1.
                for (var y = Trozos.TrozoDe(metida.MinY); y <= Trozos.TrozoDe(metida.MaxY); y++)
                    for (var z = Trozos.TrozoDe(metida.MinZ); z <= Trozos.TrozoDe(metida.MaxZ); z++)
                        for (var x = Trozos.TrozoDe(metida.MinX); x <= Trozos.TrozoDe(metida.MaxX); x++)
                        {
                            var clave = Trozos.Clave(x, y, z);
                            if (vistos.Add(clave)) resultado.Add(clave);
                        }
            }
            return resultado;
        }

        /// <summary>La parte de la caja que cae en un trozo, con una celda de alrededor.</summary>
        public static CajaDeCeldas ParteDe(CajaDeCeldas caja, int x, int y, int z)
            => caja.Con(CajaDeCeldas.DeTrozo(x, y, z).Ampliada(1));

        /// <summary>
        /// Las partes de cada caja en un trozo, sin vacías ni repetidas y ordenadas.
        /// </summary>
        public static List<CajaDeCeldas> ParteDe(IReadOnlyList<CajaDeCeldas> cajas, int x, int y, int z)
        {
            // The same chunk-plus-one-cell zone that TrozosAfectados uses to pick the chunk.
            var zona = CajaDeCeldas.DeTrozo(x, y, z).Ampliada(1);
            var partes = new List<CajaDeCeldas>();
            foreach (var caja in cajas) partes.Add(caja.Con(zona));
            return Juntas(partes);
        }

        /// <returns>Las cajas sin las vacías ni las repetidas, en un orden fijo: por Y, Z y X
        /// del extremo menor y luego del mayor.</returns>
        public static List<CajaDeCeldas> Juntas(IEnumerable<CajaDeCeldas> cajas)
        {
            var resultado = new List<CajaDeCeldas>();
            foreach (var caja in cajas)
                if (!caja.Vacia && !resultado.Contains(caja)) resultado.Add(caja);
            resultado.Sort(Comparar);
            return resultado;
        }

        /// <summary>
        /// Y, Z and X of the low corner and then of the high one. Two lists with the same boxes
        /// sort alike.
        /// </summary>
        private static int Comparar(CajaDeCeldas a, CajaDeCeldas b)
        {
            var campos = new[] {a.MinY, a.MinZ, a.MinX, a.MaxY, a.MaxZ, a.MaxX};
            var otros = new[] {b.MinY, b.MinZ, b.MinX, b.MaxY, b.MaxZ, b.MaxX};
            for (var i = 0; i < campos.Length; i++)
            {
                var comparado = campos[i].CompareTo(otros[i]);
                if (comparado != 0) return comparado;
            }
            return 0;
        }

        /// <summary>Que dos listas de cajas digan lo mismo: misma longitud y mismas cajas por el mismo orden.</summary>
        public static bool Iguales(IReadOnlyList<CajaDeCeldas> a, IReadOnlyList<CajaDeCeldas> b)
        {
            // Order matters here. Lists built with Juntas are sorted, so the same set of boxes
            // compares equal.
            if (a.Count != b.Count) return false;
            for (var i = 0; i < a.Count; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        private static ushort[] CopiaDeLasCeldas(DatosDeTrozo trozo)
        {
            // A clone, so the original chunk's cells are never written.
            if (trozo.Celdas != null) return (ushort[]) trozo.Celdas.Clone();
            // A uniform chunk is expanded to a full array holding its single type.
            var celdas = new ushort[Trozos.CeldasPorTrozo];
            for (var i = 0; i < celdas.Length; i++) celdas[i] = trozo.Uniforme;
            return celdas;
        }
    }
}
