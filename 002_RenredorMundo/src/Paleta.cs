/*
 * Holds the per-type block appearance and the draw, mesh and physics assets in a palette, along
 * with the world header stored as bytes. ParaMallar turns the stored appearance into the parallel
 * per-type arrays used for meshing. Convertir flattens each part's vectors into float arrays along
 * the way. PonerCabecera and LeerCabecera round-trip the header through a BinaryWriter and a
 * BinaryReader. CalcularHuella hashes the type list and the material and mesh counts into one int.
 */
using System;
using System.IO;
using UnityEngine;

namespace Renredor.Mundo
{
    /// <summary>Una parte de la cara de un bloque, con su material.</summary>
    [Serializable]
    public class ParteDeCara
    {
        public int Material;
        public Vector3[] Posiciones = new Vector3[0];
        public Vector3[] Normales = new Vector3[0];
        public Vector2[] Uvs = new Vector2[0];
        public int[] Indices = new int[0];
    }

    [Serializable]
    public class CaraDeBloque
    {
        public ParteDeCara[] Partes = new ParteDeCara[0];
    }

    [Serializable]
    public class AparienciaDeBloque
    {
        /// <summary>La cobertura precalculada; solo se usa si tiene 96 valores.</summary>
        public long[] Cobertura = new long[0];

        public int Grupo;
        public byte Completas;
        public byte Opacas;
        public bool Liquido;
        public string Nombre = "";
        public CaraDeBloque[] Caras = new CaraDeBloque[0];
    }

    /// <summary>Los triángulos de una malla por submalla.</summary>
    [Serializable]
    public class TriangulosDeMalla
    {
        /// <summary>
        /// Sums the triangles of the first `materiales` submeshes, reusing the last entry when
        /// there are more materials than entries; for example, PorSubmalla {10, 4} with 3 materials
        /// gives 10 + 4 + 4 = 18, and an empty array gives 0.
        /// </summary>
        public long Dibujados(int materiales)
        {
            long suma = 0;
            for (int i = 0; i < materiales && PorSubmalla.Length > 0; i++)
                suma += PorSubmalla[Math.Min(i, PorSubmalla.Length - 1)];
            return suma;
        }

        public int[] PorSubmalla = new int[0];
    }

    /// <summary>Lo que marca cómo se dibujan unas caras: capa y sombras.</summary>
    [Serializable]
    public class GrupoDeDibujo
    {
        public int Capa;
        public int Sombras = 1;
        public bool RecibeSombras = true;
    }

    /// <summary>Lo que se ve de cada tipo, los materiales y mallas, y la cabecera del mundo.</summary>
    public class PaletaDeTrozos : ScriptableObject
    {
        /// <summary>La huella de los tipos con que se hizo; ver CalcularHuella.</summary>
        public int Huella;

        public AparienciaParaMallar ParaMallar()
        {
            int tipos = Bloques.Length;
            var bloques = new AparienciaParaMallar
            {
                Caras = new CaraParaMallar[tipos][],
                Completas = new byte[tipos], Tapas = new byte[tipos], Opacas = new byte[tipos],
                Cobertura = new ulong[tipos][], Liquido = new bool[tipos], Grupo = new int[tipos],
            };

            for (int t = 0; t < tipos; t++)
            {
                AparienciaDeBloque apariencia = Bloques[t];
                // A skipped type keeps zero flags and null faces and coverage in the output
                // arrays.
                if (apariencia == null || apariencia.Caras == null || apariencia.Caras.Length == 0) continue;

                bloques.Completas[t] = apariencia.Completas;
                // A face bit is set in Tapas only when it is both full and opaque; for example,
                // Completas 0b111111 with Opacas 0b000111 gives 0b000111.
                bloques.Tapas[t] = (byte)(apariencia.Completas & apariencia.Opacas);
                bloques.Opacas[t] = apariencia.Opacas;
                bloques.Liquido[t] = apariencia.Liquido;
                bloques.Grupo[t] = apariencia.Grupo;

                // La cobertura precalculada solo se copia si está completa.
                if (apariencia.Cobertura != null && apariencia.Cobertura.Length == 96)
                {
                    bloques.Cobertura[t] = new ulong[apariencia.Cobertura.Length];
                    // The cast keeps the bits of each long, so negative stored values become large
                    // unsigned ones.
                    for (int n = 0; n < apariencia.Cobertura.Length; n++) bloques.Cobertura[t][n] = (ulong)apariencia.Cobertura[n];
                }

                // There are seven face slots; any faces past the seventh in Caras are ignored.
                var caras = new CaraParaMallar[7];
                bool alguna = false;
                for (int c = 0; c < caras.Length && c < apariencia.Caras.Length; c++)
                {
                    CaraDeBloque cara = apariencia.Caras[c];
                    if (cara == null || cara.Partes == null || cara.Partes.Length == 0) continue;
                    var partes = new ParteParaMallar[cara.Partes.Length];
                    for (int p = 0; p < partes.Length; p++) partes[p] = Convertir(cara.Partes[p]);
                    caras[c] = new CaraParaMallar { Partes = partes };
                    alguna = true;
                }
                // A type whose faces are all null or empty is given null, the same as a skipped
                // type.
                bloques.Caras[t] = alguna ? caras : null;
            }

            bloques.Preparar();
            return bloques;
        }

        public CabeceraDelMundo LeerCabecera()
        {
            if (Cabecera == null || Cabecera.Length == 0) return null;
            // Disposing the reader also closes the memory stream over Cabecera.
            using (var lector = new BinaryReader(new MemoryStream(Cabecera))) return CabeceraDelMundo.Leer(lector);
        }

        public void PonerCabecera(CabeceraDelMundo cabecera)
        {
            using (var memoria = new MemoryStream())
            {
                // The writer is disposed first so its data is flushed; MemoryStream.ToArray still
                // works after the stream is closed.
                using (var escritor = new BinaryWriter(memoria)) cabecera.Escribir(escritor);
                Cabecera = memoria.ToArray();
            }
        }

        /// <summary>El material del agua, si lo hay: el primero de las caras de un tipo líquido.</summary>
        public Material MaterialDelAgua()
        {
            // Scans types, faces and parts in order and returns the first material index that is
            // in range and not null, or null when none matches.
            foreach (AparienciaDeBloque apariencia in Bloques)
            {
                if (apariencia == null || !apariencia.Liquido || apariencia.Caras == null) continue;
                foreach (CaraDeBloque cara in apariencia.Caras)
                {
                    if (cara == null || cara.Partes == null) continue;
                    foreach (ParteDeCara parte in cara.Partes)
                        if (parte.Material >= 0 && parte.Material < Materiales.Length && Materiales[parte.Material] != null)
                            return Materiales[parte.Material];
                }
            }
            return null;
        }

        private static ParteParaMallar Convertir(ParteDeCara p)
        {
            // The normal and UV arrays are sized by the position count, not by their own lengths.
            // Indices are cloned so the output does not share the stored array.
            var salida = new ParteParaMallar
            {
                Material = p.Material,
                Posiciones = new float[p.Posiciones.Length * 3],
                Normales = new float[p.Posiciones.Length * 3],
                Uvs = new float[p.Posiciones.Length * 2],
                Indices = (int[])p.Indices.Clone(),
            };
            for (int n = 0; n < p.Posiciones.Length; n++)
            {
                salida.Posiciones[n * 3] = p.Posiciones[n].x;
                salida.Posiciones[n * 3 + 1] = p.Posiciones[n].y;
                salida.Posiciones[n * 3 + 2] = p.Posiciones[n].z;
                // A missing normal defaults to up and a missing UV to zero, and any extra normals
                // or UVs are dropped; for example, two positions with one normal give normals
                // {n.x, n.y, n.z, 0, 1, 0}.
                Vector3 normal = n < p.Normales.Length ? p.Normales[n] : Vector3.up;
                salida.Normales[n * 3] = normal.x; salida.Normales[n * 3 + 1] = normal.y; salida.Normales[n * 3 + 2] = normal.z;
                Vector2 uv = n < p.Uvs.Length ? p.Uvs[n] : Vector2.zero;
                salida.Uvs[n * 2] = uv.x; salida.Uvs[n * 2 + 1] = uv.y;
            }
            return salida;
        }

        /// <summary>Un número para saber de qué son los tipos: si lo que hay no casa, no se usa y se reconstruye.
        /// Sale de los nombres, las caras, las colisiones y el número de materiales y mallas.</summary>
        public static int CalcularHuella(System.Collections.Generic.IList<PropiedadesDeTipo> tipos, int materiales, int mallas)
        {
            // These are the 32-bit FNV-1a offset basis and prime: each byte is XORed in and then
            // multiplied.
            uint h = 2166136261;
            void Mezclar(int valor)
            {
                // Every value is mixed as four bytes, low byte first, so a character adds four
                // bytes even though its high bytes are zero.
                for (int b = 0; b < 4; b++) { h = (uint)((h ^ (byte)(valor >> (b * 8))) * 16777619); }
            }
            Mezclar(tipos.Count);
            Mezclar(materiales);
            Mezclar(mallas);

            foreach (PropiedadesDeTipo tipo in tipos)
            {
                string nombre = tipo.Nombre ?? "";
                for (int i = 0; i < nombre.Length; i++) Mezclar(nombre[i]);
                // Completas goes in the low bits, Opacas is shifted left by 8, and Dibuja sets bit
                // 16, so a change to any of them changes the hash.
                Mezclar(tipo.Completas | (tipo.Opacas << 8) | (tipo.Dibuja ? 1 << 16 : 0));
                // The result depends on the GetHashCode of each collision and on their order.
                foreach (ColisionDeCelda c in tipo.Colisiones) Mezclar(c.GetHashCode());
            }
            // The cast keeps the bits of the unsigned hash, so the result may be negative.
            return (int)h;
        }

        /// <summary>
        /// Holds the header bytes written by PonerCabecera; when it is empty, LeerCabecera returns
        /// null.
        /// </summary>
        public byte[] Cabecera = new byte[0];
        public AparienciaDeBloque[] Bloques = new AparienciaDeBloque[0];
        public GrupoDeDibujo[] GruposDeDibujo = new GrupoDeDibujo[0];
        public Material[] Materiales = new Material[0];
        public Mesh[] Mallas = new Mesh[0];
        public TriangulosDeMalla[] TriangulosDeLasMallas = new TriangulosDeMalla[0];
        public Mesh[] MallasParaChocar = new Mesh[0];
        public string[] Etiquetas = new string[0];
        public PhysicMaterial[] MaterialesFisicos = new PhysicMaterial[0];
    }
}
