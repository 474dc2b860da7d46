/*
 * Holds the cell ids and placed objects of one 16×16×16 chunk and turns them into a compact byte
 * array and back. Codificar writes a body made of the chunk version, a cell-layout byte, the cells
 * and then the objects. It Deflate-compresses that body, keeps whichever form is shorter, and
 * prefixes one byte carrying the coding version and a compression flag. Decodificar reverses each
 * step and checks the version, the layout byte and every palette index. The chunk coordinates are
 * not stored in the bytes; the caller passes them to Decodificar. Only a null Celdas is written as
 * uniform, so Compactar should run first on chunks that may be all one type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Renredor.Mundo
{
    /// <summary>
    /// Las celdas y los objetos de un trozo de 16 x 16 x 16 celdas.
    ///
    /// Un trozo cuyas celdas son todas iguales se guarda como
    /// <see cref="Uniforme"/>; los demás llevan una paleta de tipos.
    /// </summary>
    public sealed class DatosDeTrozo
    {
        /// <summary>
        /// Kept in the upper seven bits of the first encoded byte. Decodificar rejects any other
        /// value.
        /// </summary>
        public const byte VersionDeCodificacion = 1;

        private const byte Uniforme1 = 0;
        private const byte ConPaleta1 = 1;
        private const byte ConPaleta2 = 2;

        /// <summary>La versión de los datos del trozo.</summary>
        public uint Version = 1;

        /// <summary>
        /// Chunk coordinates. Decodificar takes them from its arguments, not from the bytes.
        /// </summary>
        public int X, Y, Z;

        /// <summary>
        /// Los ids de las 4.096 celdas en el orden de <c>Trozos.Indice</c>.
        /// <c>null</c> si todo el trozo vale lo mismo.
        /// </summary>
        public ushort[] Celdas;

        /// <summary>
        /// El id de todas las celdas cuando <see cref="Celdas"/> es <c>null</c>.
        /// </summary>
        public ushort Uniforme;

        public List<ObjetoDelMundo> Objetos = new List<ObjetoDelMundo>();

        public long Clave => Trozos.Clave(X, Y, Z);

        /// <summary>El id de la celda con coordenadas dentro del trozo.</summary>
        public ushort Tipo(int x, int y, int z)
        {
            // A uniform chunk answers every position with Uniforme, so it never needs a 4096-entry
            // array.
            return Celdas != null ? Celdas[Trozos.Indice(x, y, z)] : Uniforme;
        }

        /// <summary>Sin ninguna celda ocupada ni objetos: el trozo es aire.</summary>
        public bool Vacio => Celdas == null && Uniforme == 0 && Objetos.Count == 0;

        /// <summary>
        /// Baja el caso a <see cref="Uniforme"/> cuando todas las celdas coinciden.
        /// </summary>
        public void Compactar()
        {
            if (Celdas == null)
            {
                return;
            }

            // Example: 4096 cells all holding 7 become Uniforme 7 with a null Celdas. One cell
            // holding anything else returns early and leaves the array as it is.
            ushort primero = Celdas[0];
            for (int i = 1; i < Celdas.Length; i++)
            {
                if (Celdas[i] != primero)
                {
                    return;
                }
            }

            Uniforme = primero;
            Celdas = null;
        }

        /// <summary>
        /// Codifica el trozo. El primer byte lleva la versión de codificación y
        /// si el resto está comprimido; tras la versión del trozo, un byte dice
        /// cómo están las celdas (0 uniforme, 1 paleta de bytes, 2 paleta de ushort).
        /// Además devuelve el tamaño sin comprimir para los informes.
        /// </summary>
        public byte[] Codificar(out int sinComprimir)
        {
            byte[] cuerpo;
            using (MemoryStream datos = new MemoryStream())
            using (BinaryWriter escritor = new BinaryWriter(datos))
            {
                // The body always starts with the 32-bit chunk version, ahead of the layout byte.
                escritor.Write(Version);

                if (Celdas == null)
                {
                    // Layout 0 stores only the single shared id, two bytes.
                    escritor.Write((byte)0);
                    escritor.Write(Uniforme);
                }
                else
                {
                    // La paleta se ordena siempre: el mismo trozo da los mismos
                    // bytes sea cual sea el orden en que aparecen sus tipos.
                    List<ushort> tipos = new List<ushort>();
                    Dictionary<ushort, int> indices = new Dictionary<ushort, int>();
                    foreach (ushort id in Celdas)
                    {
                        if (!indices.ContainsKey(id))
                        {
                            // A placeholder that only marks the id as seen. The real palette index
                            // is assigned after sorting.
                            indices[id] = 0;
                            tipos.Add(id);
                        }
                    }

                    tipos.Sort();
                    for (int i = 0; i < tipos.Count; i++)
                    {
                        indices[tipos[i]] = i;
                    }

                    // Up to 256 distinct ids give indices 0 to 255, which fit in a byte. From 257
                    // ids on, each index takes two bytes. Example: 3 types give layout 1 with 4096
                    // index bytes; 300 types give layout 2 with 8192.
                    bool anchos = tipos.Count > 256;
                    escritor.Write(anchos ? (byte)2 : (byte)1);
                    // A chunk has 4096 cells, so the number of distinct ids always fits in a
                    // ushort.
                    escritor.Write((ushort)tipos.Count);
                    foreach (ushort id in tipos)
                    {
                        escritor.Write(id);
                    }

                    // Cells follow in Celdas order with no count, because Decodificar always reads
                    // exactly 4096 indices.
                    foreach (ushort id in Celdas)
                    {
                        if (anchos)
                        {
                            escritor.Write((ushort)indices[id]);
                        }
                        else
                        {
                            escritor.Write((byte)indices[id]);
                        }
                    }
                }

                // Each object is then written as a template index, ten floats and a state byte,
                // which is 43 bytes as Decodificar reads them.
                escritor.Write((ushort)Objetos.Count);
                foreach (ObjetoDelMundo objeto in Objetos)
                {
                    escritor.Write(objeto.Plantilla);
                    escritor.Write(objeto.PX);
                    escritor.Write(objeto.PY);
                    escritor.Write(objeto.PZ);
                    escritor.Write(objeto.GX);
                    escritor.Write(objeto.GY);
                    escritor.Write(objeto.GZ);
                    escritor.Write(objeto.GW);
                    escritor.Write(objeto.EX);
                    escritor.Write(objeto.EY);
                    escritor.Write(objeto.EZ);
                    escritor.Write(objeto.Estado);
                }

                cuerpo = datos.ToArray();
            }

            // The count includes the header byte, so it equals the final size the chunk would have
            // if stored uncompressed.
            sinComprimir = cuerpo.Length + 1;

            byte[] comprimido;
            using (MemoryStream salida = new MemoryStream())
            {
                // The leaveOpen argument keeps salida usable after the Deflate stream is disposed.
                // Disposing it first flushes the last compressed block, which ToArray needs.
                using (DeflateStream deflate = new DeflateStream(salida, CompressionLevel.Optimal, true))
                {
                    deflate.Write(cuerpo, 0, cuerpo.Length);
                }

                comprimido = salida.ToArray();
            }

            // Compression is kept only when it is strictly shorter. A uniform chunk without
            // objects has a 9-byte body (4 + 1 + 2 + 2), and Deflate output may not beat that; the
            // body is then stored raw.
            bool estaComprimido = comprimido.Length < cuerpo.Length;
            byte[] guardado = estaComprimido ? comprimido : cuerpo;

            byte[] bytes = new byte[guardado.Length + 1];
            // With version 1 the first byte is 2 for a raw body and 3 for a compressed one.
            bytes[0] = (byte)(((int)VersionDeCodificacion << 1) | (estaComprimido ? 1 : 0));
            Buffer.BlockCopy(guardado, 0, bytes, 1, guardado.Length);
            return bytes;
        }

        /// <summary>Lee lo que escribe <see cref="Codificar"/>.</summary>
        public static DatosDeTrozo Decodificar(byte[] bytes, int x, int y, int z)
        {
            if (bytes == null || bytes.Length < 2)
            {
                throw new InvalidDataException("Un trozo necesita al menos dos bytes.");
            }

            // Bit 0 is the compression flag, so shifting it away leaves only the coding version.
            int version = bytes[0] >> 1;
            if (version != VersionDeCodificacion)
            {
                throw new InvalidDataException(string.Format(
                    "El trozo es de la versión de codificación {0} y este código lee la {1}.",
                    version, VersionDeCodificacion));
            }

            byte[] cuerpo;
            if ((bytes[0] & 1) != 0)
            {
                // Skips the header byte and inflates the rest. Corrupt Deflate data makes the
                // stream throw.
                using (MemoryStream entrada = new MemoryStream(bytes, 1, bytes.Length - 1))
                using (DeflateStream deflate = new DeflateStream(entrada, CompressionMode.Decompress))
                using (MemoryStream salida = new MemoryStream())
                {
                    deflate.CopyTo(salida);
                    cuerpo = salida.ToArray();
                }
            }
            else
            {
                cuerpo = new byte[bytes.Length - 1];
                Buffer.BlockCopy(bytes, 1, cuerpo, 0, cuerpo.Length);
            }

            DatosDeTrozo datos = new DatosDeTrozo { X = x, Y = y, Z = z };
            using (BinaryReader lector = new BinaryReader(new MemoryStream(cuerpo)))
            {
                datos.Version = lector.ReadUInt32();
                byte tipoDeCeldas = lector.ReadByte();
                if (tipoDeCeldas == 0)
                {
                    datos.Uniforme = lector.ReadUInt16();
                }
                else if (tipoDeCeldas == 1 || tipoDeCeldas == 2)
                {
                    int cuantos = lector.ReadUInt16();
                    ushort[] paleta = new ushort[cuantos];
                    for (int i = 0; i < cuantos; i++)
                    {
                        paleta[i] = lector.ReadUInt16();
                    }

                    // Layouts 1 and 2 always produce a full array, even when the palette has a
                    // single type. Compactar can fold it back to uniform.
                    datos.Celdas = new ushort[4096];
                    for (int i = 0; i < 4096; i++)
                    {
                        int indice = tipoDeCeldas == 2 ? lector.ReadUInt16() : lector.ReadByte();
                        // An index outside the palette is rejected. Example: with a palette of 3,
                        // a stored index of 5 throws for that cell.
                        if (indice >= cuantos)
                        {
                            throw new InvalidDataException(string.Format(
                                "La celda {0} apunta al tipo {1} de una lista de {2}.", i, indice, cuantos));
                        }

                        datos.Celdas[i] = paleta[indice];
                    }
                }
                else
                {
                    throw new InvalidDataException(string.Format(
                        "Clase de trozo desconocida: {0}.", tipoDeCeldas));
                }

                // Objects are read in stored order, which is the order Iguales later compares them
                // in.
                int objetos = lector.ReadUInt16();
                datos.Objetos = new List<ObjetoDelMundo>(objetos);
                for (int i = 0; i < objetos; i++)
                {
                    datos.Objetos.Add(new ObjetoDelMundo
                    {
                        Plantilla = lector.ReadUInt16(),
                        PX = lector.ReadSingle(), PY = lector.ReadSingle(), PZ = lector.ReadSingle(),
                        GX = lector.ReadSingle(), GY = lector.ReadSingle(), GZ = lector.ReadSingle(), GW = lector.ReadSingle(),
                        EX = lector.ReadSingle(), EY = lector.ReadSingle(), EZ = lector.ReadSingle(),
                        Estado = lector.ReadByte()
                    });
                }
            }

            return datos;
        }

        /// <summary>
        /// Compara dos trozos y describe la primera diferencia que encuentra.
        /// </summary>
        public static bool Iguales(DatosDeTrozo a, DatosDeTrozo b, out string diferencia)
        {
            // Set before any check, so it stays empty when the method returns true.
            diferencia = "";
            // Differing coordinates or version end the comparison at once. The message shows only
            // a's coordinates.
            if (a.X != b.X || a.Y != b.Y || a.Z != b.Z || a.Version != b.Version)
            {
                diferencia = string.Format(
                    "las coordenadas o la versión del trozo ({0}, {1}, {2})", a.X, a.Y, a.Z);
                return false;
            }

            for (int y = 0; y < 16; y++)
            for (int z = 0; z < 16; z++)
            for (int x = 0; x < 16; x++)
            {
                // Going through Tipo lets a uniform chunk equal an expanded one that has the same
                // ids. The y, z, x loop order only decides which difference is reported first.
                if (a.Tipo(x, y, z) != b.Tipo(x, y, z))
                {
                    diferencia = string.Format(
                        "la celda ({0}, {1}, {2}) del trozo ({3}, {4}, {5}): {6} y {7}",
                        x, y, z, a.X, a.Y, a.Z, a.Tipo(x, y, z), b.Tipo(x, y, z));
                    return false;
                }
            }

            if (a.Objetos.Count != b.Objetos.Count)
            {
                diferencia = string.Format(
                    "el número de objetos del trozo ({0}, {1}, {2}): {3} y {4}",
                    a.X, a.Y, a.Z, a.Objetos.Count, b.Objetos.Count);
                return false;
            }

            // Objects are compared by position, so the same objects in a different order count as
            // a difference.
            for (int i = 0; i < a.Objetos.Count; i++)
            {
                if (!a.Objetos[i].Equals(b.Objetos[i]))
                {
                    diferencia = string.Format(
                        "el objeto {0} del trozo ({1}, {2}, {3})", i, a.X, a.Y, a.Z);
                    return false;
                }
            }

            return true;
        }
    }
}
