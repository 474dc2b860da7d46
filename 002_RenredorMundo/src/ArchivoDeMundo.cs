using System;
using System.Collections.Generic;
using System.IO;

namespace Renredor.Mundo
{
    /// <summary>
    /// <para><b>El formato del mundo en disco: todo en un solo archivo</b>: la cabecera, un
    /// índice comprimido y los trozos, comprimidos, uno detrás de otro.</para>
    /// </summary>
    public sealed class ArchivoDeMundo : IDisposable
    {
        /// <summary>«DMTZ»: para no leer por error un archivo cualquiera como si fuera un mundo.</summary>
        public const uint Firma = 0x5A544D44;

        /// <summary>
        /// Abrir rejects any other value, so a layout change needs a new number.
        /// </summary>
        public const int VersionDelFormato = 1;

        /// <summary>
        /// Returns the final file size. Chunk byte arrays are written as given; LeerTrozo later
        /// decodes them with DatosDeTrozo.Decodificar. Duplicate keys throw before anything on disk
        /// is touched.
        /// </summary>
        public static long Escribir(string ruta, CabeceraDelMundo cabecera, IList<KeyValuePair<long, byte[]>> trozos)
        {
            List<KeyValuePair<long, byte[]>> ordenados = new List<KeyValuePair<long, byte[]>>(trozos);
            // Sorting makes the deltas add back up to the keys in Abrir and lets it search the
            // keys by binary search.
            ordenados.Sort((a, b) => a.Key.CompareTo(b.Key));
            for (int i = 1; i < ordenados.Count; i++)
                if (ordenados[i].Key == ordenados[i - 1].Key)
                { Trozos.Descomponer(ordenados[i].Key, out int x, out int y, out int z); throw new ArgumentException($"El trozo ({x}, {y}, {z}) está dos veces."); }

            string carpeta = Path.GetDirectoryName(ruta);
            if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);

            // EL ÍNDICE, comprimido. Por trozo: la diferencia de clave con el anterior y cuánto
            // ocupa.
            byte[] indice;
            using (MemoryStream guardado = new MemoryStream())
            {
                using (var compresor = new System.IO.Compression.DeflateStream(guardado, System.IO.Compression.CompressionLevel.Optimal, true))
                {
                    long anterior = 0;
                    foreach (KeyValuePair<long, byte[]> trozo in ordenados)
                    {
                        // The first delta is taken from 0. Keys 100, 103, 110 store 100, 3, 7.
                        EscribirVariable(compresor, (ulong)(trozo.Key - anterior));
                        EscribirVariable(compresor, (ulong)trozo.Value.Length);
                        anterior = trozo.Key;
                    }
                }

                // Only valid after the compressor has been disposed, which writes its last block.
                // leaveOpen keeps guardado usable.
                indice = guardado.ToArray();
            }

            //==========================================================================================
            // Se escribe en «.escribiendo» y se cambia de nombre al final: si se va la luz a mitad,
            // el mundo a medias no queda con el nombre bueno.
            //==========================================================================================
            string final = ruta + ".escribiendo";
            // Create overwrites any .escribiendo left from an earlier attempt.
            using (FileStream archivo = new FileStream(final, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16))
            using (BinaryWriter salida = new BinaryWriter(archivo))
            {
                salida.Write(Firma);
                salida.Write(VersionDelFormato);
                cabecera.Escribir(salida);
                // After the header: count, index length, index, then chunk bytes in key order with
                // nothing between them; offsets come only from the lengths.
                salida.Write(ordenados.Count);
                salida.Write(indice.Length);
                salida.Write(indice);
                foreach (KeyValuePair<long, byte[]> trozo in ordenados) salida.Write(trozo.Value);
            }

            // File.Move throws if the target exists, so the old file is deleted first.
            if (File.Exists(ruta)) File.Delete(ruta);
            File.Move(final, ruta);
            return new FileInfo(ruta).Length;
        }

        public CabeceraDelMundo Cabecera;

        /// <summary>La cabecera y el índice: lo que se lee al abrir. Los bytes de los trozos:
        /// lo que pesan de verdad.</summary>
        public long BytesDeLaCabecera, BytesDelIndice, BytesDeLosTrozos;

        /// <summary>
        /// The _posiciones offsets are relative to this.
        /// </summary>
        private long _inicioDeLosTrozos;
        private FileStream _archivo;
        /// <summary>
        /// Serialises seek-and-read on the one shared stream, and Dispose against reads.
        /// </summary>
        private readonly object _cerrojo = new object();

        //==========================================================================================
        // ABRIR.
        //==========================================================================================
        public string Ruta = "";
        private long[] _claves = new long[0];        // ordenadas: es lo que permite buscar
        private long[] _posiciones = new long[0];    // en qué sitio empieza cada uno
        private int[] _largos = new int[0];          // cuánto ocupa comprimido

        /// <summary>
        /// <para>Abre un mundo: lee la cabecera y el índice; los trozos se leen luego, a petición.</para>
        /// </summary>
        public static ArchivoDeMundo Abrir(string ruta)
        {
            ArchivoDeMundo mundo = new ArchivoDeMundo { Ruta = ruta };
            // Others may read the file while it is open, but not write it.
            mundo._archivo = new FileStream(ruta, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16);
            try
            {
                BinaryReader entrada = new BinaryReader(mundo._archivo);

                // Que no se lea por error un archivo cualquiera, ni uno de otra versión del formato.
                if (entrada.ReadUInt32() != Firma) throw new InvalidDataException("El archivo no es un mundo por trozos (falta la firma DMTZ).");
                int version = entrada.ReadInt32();
                if (version != VersionDelFormato) throw new InvalidDataException($"El mundo es de la versión {version} del formato y este código lee la {VersionDelFormato}.");

                mundo.Cabecera = CabeceraDelMundo.Leer(entrada);
                // The stream position, so it includes the signature and version.
                mundo.BytesDeLaCabecera = mundo._archivo.Position;

                int total = entrada.ReadInt32();
                int largoDelIndice = entrada.ReadInt32();
                // ReadBytes returns fewer bytes at end of file instead of throwing.
                byte[] comprimido = entrada.ReadBytes(largoDelIndice);
                if (comprimido.Length != largoDelIndice) throw new InvalidDataException("El archivo del mundo se acaba en mitad del índice.");

                // A negative count makes these allocations throw; the catch below closes the file.
                mundo._claves = new long[total];
                mundo._posiciones = new long[total];
                mundo._largos = new int[total];
                using (var entrada2 = new System.IO.Compression.DeflateStream(new MemoryStream(comprimido), System.IO.Compression.CompressionMode.Decompress))
                {
                    long clave = 0, posicion = 0;
                    for (int i = 0; i < total; i++)
                    {
                        clave += (long)LeerVariable(entrada2);
                        mundo._claves[i] = clave;
                        // Offsets are a running sum of lengths, starting at 0.
                        mundo._posiciones[i] = posicion;
                        mundo._largos[i] = (int)LeerVariable(entrada2);
                        posicion += mundo._largos[i];
                    }
                }

                mundo._inicioDeLosTrozos = mundo._archivo.Position;
                // 8 covers the two ints before the index.
                mundo.BytesDelIndice = 8 + largoDelIndice;
                // Everything after the index counts, trailing bytes included.
                mundo.BytesDeLosTrozos = mundo._archivo.Length - mundo._inicioDeLosTrozos;
                return mundo;
            }
            // Se abrió y luego se cae la lectura: no puede quedar agarrado el archivo.
            catch { mundo.Dispose(); throw; }
        }

        public int NumeroDeTrozos { get { return _claves.Length; } }
        private long _bytesLeidos;
        /// <summary>Total de BYTES COMPRIMIDOS que se han leído del archivo.</summary>
        public long BytesLeidos { get { return System.Threading.Interlocked.Read(ref _bytesLeidos); } }
        private int _trozosLeidos;
        /// <summary>Total de TROZOS que se han leído del archivo.</summary>
        public int TrozosLeidos { get { return System.Threading.Volatile.Read(ref _trozosLeidos); } }

        public bool Tiene(long clave)
        {
            // Needs _claves ascending, which the sorted write and the delta sum give.
            return Array.BinarySearch(_claves, clave) >= 0;
        }

        public IReadOnlyList<long> Claves()
        {
            // The array itself, not a copy.
            return _claves;
        }

        /// <summary>
        /// <para><b>EL TROZO COMO BYTES, COMPRIMIDOS</b>, tal como están en el archivo (o null si
        /// no está). Las lecturas van de una en una: todas comparten el mismo archivo.</para>
        /// </summary>
        public byte[] LeerBytes(long clave)
        {
            // Searched outside the lock: the index arrays are not changed after Abrir.
            int i = Array.BinarySearch(_claves, clave);
            if (i < 0) return null;
            // A chunk of length 0 gives an empty array, not null.
            byte[] salida = new byte[_largos[i]];
            lock (_cerrojo)
            {
                // After Dispose this throws instead of a null reference.
                if (_archivo == null) throw new ObjectDisposedException("ArchivoDeMundo");
                _archivo.Position = _inicioDeLosTrozos + _posiciones[i];
                int leido = 0;
                // Read puede devolver menos de lo pedido: se lee hasta completar.
                while (leido < salida.Length)
                {
                    int r = _archivo.Read(salida, leido, salida.Length - leido);
                    if (r <= 0) throw new EndOfStreamException("El archivo del mundo se acaba antes de tiempo.");
                    leido += r;
                }
            }
            // Interlocked outside the lock, so the properties always read whole values.
            System.Threading.Interlocked.Add(ref _bytesLeidos, (long)salida.Length);
            System.Threading.Interlocked.Increment(ref _trozosLeidos);
            return salida;
        }

        /// <summary>Un trozo, ya leído y descomprimido (o null si no estaba).</summary>
        public DatosDeTrozo LeerTrozo(long clave)
        {
            byte[] b = LeerBytes(clave);
            if (b == null) return null;
            Trozos.Descomponer(clave, out int x, out int y, out int z);
            return DatosDeTrozo.Decodificar(b, x, y, z);
        }

        public int LargoDe(long clave)
        {
            int i = Array.BinarySearch(_claves, clave);
            // 0 both for a missing chunk and for an empty one.
            return i >= 0 ? _largos[i] : 0;
        }

        /// <summary>Número de largo variable: siete bits por byte, y el bit alto dice si sigue otro.</summary>
        private static void EscribirVariable(Stream salida, ulong valor)
        {
            // 300 is written as 0xAC (low seven bits 44, plus 128) then 0x02.
            while (valor >= 128) { salida.WriteByte((byte)(valor | 128)); valor >>= 7; }
            salida.WriteByte((byte)valor);
        }

        private static ulong LeerVariable(Stream entrada)
        {
            ulong valor = 0;
            // At most ten bytes (shifts 0 to 63); bits past 64 are dropped.
            for (int desplazamiento = 0; desplazamiento < 64; desplazamiento += 7)
            {
                int b = entrada.ReadByte();
                if (b < 0) throw new InvalidDataException("El índice del mundo se acaba antes de tiempo.");
                valor |= (ulong)(b & 127) << desplazamiento;
                if ((b & 128) == 0) return valor;
            }
            throw new InvalidDataException("Un número del índice del mundo es demasiado largo.");
        }

        public void Dispose()
        { lock (_cerrojo) { _archivo?.Dispose(); _archivo = null; } }
    }
}
