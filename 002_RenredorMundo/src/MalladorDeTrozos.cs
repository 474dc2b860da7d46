using System;
using System.Collections.Generic;

namespace Renredor.Mundo
{
    /// <summary>Un paquete de vértices que va entero con un material.</summary>
    public sealed class ParteParaMallar
    {
        /// <summary>Posiciones x,y,z.</summary>
        public float[] Posiciones = Array.Empty<float>();
        /// <summary>
        /// Three floats per vertex, parallel to Posiciones; Copiar appends them unchanged.
        /// </summary>
        public float[] Normales = Array.Empty<float>();
        /// <summary>
        /// Two floats per vertex.
        /// </summary>
        public float[] Uvs = Array.Empty<float>();
        /// <summary>
        /// Three per triangle, relative to this part's own vertices; they are shifted when appended
        /// to a group.
        /// </summary>
        public int[] Indices = Array.Empty<int>();
        /// <summary>Índice de material.</summary>
        public int Material;
        public int Vertices => Posiciones.Length / 3;
    }

    /// <summary>Una cara de un bloque, en uno o varios paquetes.</summary>
    public sealed class CaraParaMallar
    {
        /// <summary>Todos los paquetes de la cara.</summary>
        public ParteParaMallar[] Partes = Array.Empty<ParteParaMallar>();
    }

    /// <summary>
    /// Lo que hace falta saber de cada bloque para mallar un trozo: sus caras,
    /// cuáles llenan su lado de la celda y cuáles tapan al vecino.
    /// </summary>
    public sealed class AparienciaParaMallar
    {
        /// <summary>
        /// This is the tolerance for every float comparison in the flat-face check.
        /// </summary>
        const float Margen = 0.0001f;

        /// <summary>
        /// Las caras de cada bloque: las seis de sus lados y, en la séptima, el
        /// resto del modelo. null si el bloque no tiene nada a la vista.
        /// </summary>
        public CaraParaMallar[][] Caras = Array.Empty<CaraParaMallar[]>();

        /// <summary>Las caras que llenan su lado de la celda entero, por bits.</summary>
        public byte[] Completas = Array.Empty<byte>();

        /// <summary>Las caras por las que el bloque tapa a su vecino, por bits.</summary>
        public byte[] Tapas = Array.Empty<byte>();

        /// <summary>Grupo de malla de cada bloque.</summary>
        public int[] Grupo = Array.Empty<int>();

        /// <summary>Las caras opacas de cada bloque, por bits.</summary>
        public byte[] Opacas;
        /// <summary>La cobertura de las caras de cada bloque.</summary>
        public ulong[][] Cobertura;
        /// <summary>Qué bloques son líquidos.</summary>
        public bool[] Liquido;

        // --- Lo de las caras lisas (Preparar) -----------------------------
        /// <summary>
        /// La clave con la que se juntan caras lisas, por bloque y cara: 0 si
        /// esa cara no es lisa.
        /// </summary>
        public int[][] ClaveLisa = Array.Empty<int[]>();
        /// <summary>De cada clave, la cara que la dio.</summary>
        public List<CaraParaMallar> CaraDeClave = new List<CaraParaMallar>();
        /// <summary>De cada clave, el grupo de malla de su bloque.</summary>
        public List<int> GrupoDeClave = new List<int>();

        /// <summary>
        /// Saca las claves de las caras lisas: dos caras con la misma firma
        /// comparten clave. La clave 0 queda para "no lisa".
        /// </summary>
        public void Preparar()
        {
            var claves = new Dictionary<string, int>();
            // Slot 0 is a placeholder so key 0 can mean "not flat". From here on, a key is also
            // its index in CaraDeClave and GrupoDeClave.
            CaraDeClave = new List<CaraParaMallar> { null };
            GrupoDeClave = new List<int> { -1 };
            // Every block gets six slots, left at 0 when it has no faces. Grupo must be at least
            // as long as Caras.
            ClaveLisa = new int[Caras.Length][];
            for (int q = 0; q < Caras.Length; q++)
            {
                var clavesDeQ = ClaveLisa[q] = new int[6];
                var porCara = Caras[q];
                if (porCara == null) continue;
                for (int cara = 0; cara < 6; cara++)
                {
                    string firma = FirmaLisa(porCara[cara], cara, Grupo[q]);
                    if (firma == null) continue;
                    if (!claves.TryGetValue(firma, out int clave))
                        claves[firma] = clave = CaraDeClave.Count;
                    // This is true only when the firma was just added, so each key is recorded
                    // once, with the first face and group that produced it.
                    if (clave == CaraDeClave.Count)
                    {
                        CaraDeClave.Add(porCara[cara]);
                        GrupoDeClave.Add(Grupo[q]);
                    }
                    clavesDeQ[cara] = clave;
                }
            }
        }

        /// <summary>
        /// La firma de una cara lisa, o null si no lo es: una sola parte de
        /// cuatro vértices y dos triángulos que llena su lado de la celda, con
        /// UV y normal iguales en los cuatro vértices. La firma junta grupo,
        /// material, cara, UV, normal, esquinas e índices.
        /// </summary>
        static string FirmaLisa(CaraParaMallar c, int cara, int grupo)
        {
            if (c == null || c.Partes.Length != 1) return null;
            var p = c.Partes[0];
            if (p.Vertices != 4 || p.Indices.Length != 6 || p.Uvs.Length != 8 || p.Normales.Length != 12)
                return null;
            // Faces pair up by axis: 0 and 1 on X, 2 and 3 on Y, 4 and 5 on Z. Even faces lie at 0
            // on that axis and odd ones at 1.
            int normal = cara >> 1;
            int i2 = (normal + 1) % 3, i3 = (normal + 2) % 3;

            // En el eje de la normal, el lado de la celda; en los otros dos, 0 o 1.
            float esperado = (cara & 1) == 0 ? 0f : 1f;
            int cubo = 0;
            var firma = new System.Text.StringBuilder();
            firma.Append(grupo).Append('|').Append(p.Material).Append('|')
                 .Append(cara).Append('|');
            // The round-trip format keeps the UV value in the key exact.
            firma.Append(p.Uvs[0].ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                 .Append(p.Uvs[1].ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append('|');
            // Normals are rounded to four decimals so float noise does not split keys.
            firma.Append(Redondo(p.Normales[0])).Append(',')
                 .Append(Redondo(p.Normales[1])).Append(',')
                 .Append(Redondo(p.Normales[2])).Append('|');
            for (int a = 0; a < 4; a++)
            {
                float eje = p.Posiciones[a * 3 + normal];
                float h2 = p.Posiciones[a * 3 + i2], h3 = p.Posiciones[a * 3 + i3];
                if (Math.Abs(eje - esperado) > Margen
                    || !CeroOUno(h2) || !CeroOUno(h3))
                    return null;
                // With one UV on all four corners, a merged rectangle of any size keeps that UV
                // without stretching the texture.
                if (Math.Abs(p.Uvs[a * 2] - p.Uvs[0]) > Margen
                    || Math.Abs(p.Uvs[a * 2 + 1] - p.Uvs[1]) > Margen)
                    return null;
                if (Math.Abs(p.Normales[a * 3] - p.Normales[0]) > Margen
                    || Math.Abs(p.Normales[a * 3 + 1] - p.Normales[1]) > Margen
                    || Math.Abs(p.Normales[a * 3 + 2] - p.Normales[2]) > Margen)
                    return null;
                // Each corner gets a code 0..3 from its two in-plane coordinates. cubo reaches 15
                // only when all four corners are present, so the quad covers the whole side.
                int bits = (h2 > .5f ? 1 : 0) | (h3 > .5f ? 2 : 0);
                cubo |= 1 << bits;
                // Corner order, and index order below, go into the key because a merged rectangle
                // reuses the first face's vertices and indices in that order.
                firma.Append(bits);
            }
            if (cubo != 15) return null;
            firma.Append('|');
            foreach (int i in p.Indices) firma.Append(i);
            return firma.ToString();
        }

        static bool CeroOUno(float v) => Math.Abs(v) <= Margen || Math.Abs(v - 1f) <= Margen;
        static string Redondo(float v) => Math.Round(v, 4)
            .ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Un trozo con una corona de una celda tomada de sus seis vecinos: lo
    /// que hace falta para saber qué caras quedan tapadas.
    /// </summary>
    public sealed class VecindadDeTrozo
    {
        /// <summary>
        /// 16 cells plus one halo layer on each side.
        /// </summary>
        public const int Lado = 18;
        /// <summary>
        /// The index is shifted by one so -1..16 map to 0..17, with x fastest, then z, then y.
        /// Indice(-1,-1,-1) is 0 and Indice(16,16,16) is 5831, the last of 18³.
        /// </summary>
        public static int Indice(int x, int y, int z) => x + 1 + Lado * (z + 1 + Lado * (y + 1));

        public readonly ushort[] Tipos = new ushort[Lado * Lado * Lado];

        public ushort Tipo(int x, int y, int z) => Tipos[Indice(x, y, z)];

        /// <summary>
        /// Monta la vecindad con las celdas de <paramref name="centro"/> y el
        /// borde de cada vecino; donde falta un vecino queda aire.
        /// </summary>
        public static VecindadDeTrozo Desde(DatosDeTrozo centro, DatosDeTrozo[] vecinos)
        {
            var v = new VecindadDeTrozo();
            for (int y = 0; y < 16; y++)
                for (int z = 0; z < 16; z++)
                    for (int x = 0; x < 16; x++)
                        v.Tipos[Indice(x, y, z)] = centro.Tipo(x, y, z);
            // Only the six face layers of the halo are filled; edge and corner cells of the 18³
            // block stay 0.
            for (int a = 0; a < 16; a++)
                for (int b = 0; b < 16; b++)
                {
                    // vecinos is indexed -X, +X, -Y, +Y, -Z, +Z, and a missing neighbour reads as
                    // air.
                    v.Tipos[Indice(-1, a, b)] = vecinos[0]?.Tipo(15, a, b) ?? 0;
                    v.Tipos[Indice(16, a, b)] = vecinos[1]?.Tipo(0, a, b) ?? 0;
                    v.Tipos[Indice(a, -1, b)] = vecinos[2]?.Tipo(a, 15, b) ?? 0;
                    v.Tipos[Indice(a, 16, b)] = vecinos[3]?.Tipo(a, 0, b) ?? 0;
                    v.Tipos[Indice(a, b, -1)] = vecinos[4]?.Tipo(a, b, 15) ?? 0;
                    v.Tipos[Indice(a, b, 16)] = vecinos[5]?.Tipo(a, b, 0) ?? 0;
                }
            return v;
        }
    }

    /// <summary>La malla de un trozo para un grupo, con sus índices por material.</summary>
    public sealed class MallaDeGrupo
    {
        public int Grupo;
        public int Vertices => Posiciones.Count / 3;
        public readonly List<float> Posiciones = new List<float>();
        public readonly List<float> Normales = new List<float>();
        public readonly List<float> Uvs = new List<float>();
        /// <summary>
        /// One value per vertex, alongside Posiciones.
        /// </summary>
        public readonly List<float> Profundidades = new List<float>();
        /// <summary>Índices de triángulos por material.</summary>
        public readonly SortedDictionary<int, List<int>> Indices = new SortedDictionary<int, List<int>>();
        /// <summary>Si alguna cara del grupo lleva espesor de líquido.</summary>
        public bool ConLiquido;
    }

    public sealed class MallaDeTrozo
    {
        public readonly List<MallaDeGrupo> Grupos = new List<MallaDeGrupo>();
        public int Vertices { get { int n = 0; foreach (var g in Grupos) n += g.Vertices; return n; } }
        public int Triangulos
        {
            get { int n = 0; foreach (var g in Grupos) foreach (var i in g.Indices.Values) n += i.Count / 3; return n; }
        }
        public int CarasCopiadas;
        /// <summary>Las caras lisas que se juntaron en rectángulos.</summary>
        public int CarasLisas;
        public int Rectangulos;
        public int CarasTapadas;
        public int Restos;

        /// <summary>
        /// Por cada rectángulo emitido: [cara, capa, u, v, ancho, alto, clave, profundidad].
        /// </summary>
        public List<int[]> RectangulosApuntados;
    }

    /// <summary>
    /// Convierte trozos en mallas: las caras tapadas por un vecino no salen,
    /// las caras lisas iguales se juntan en rectángulos y el resto se copia
    /// tal cual al grupo de su bloque.
    /// </summary>
    public static class MalladorDeTrozos
    {
        /// <summary>
        /// Flat-face keys must stay below 2^20 (1,048,576), or they run into the depth bits packed
        /// above them.
        /// </summary>
        const int BitsDeClave = 20;
        const int MascaraDeClave = (1 << BitsDeClave) - 1;

        /// <param name="apuntarRectangulos">
        /// Si se quiere un registro de cada rectángulo emitido en
        /// <see cref="MallaDeTrozo.RectangulosApuntados"/>.
        /// </param>
        /// <param name="espesor">
        /// El espesor del líquido en cada celda (índice de trozo).
        /// </param>
        public static MallaDeTrozo Mallar(VecindadDeTrozo vecindad, AparienciaParaMallar apariencia,
            bool apuntarRectangulos = false, float[] espesor = null)
        {
            var malla = new MallaDeTrozo();
            if (apuntarRectangulos) malla.RectangulosApuntados = new List<int[]>();
            var porGrupo = new Dictionary<int, MallaDeGrupo>();
            long[][] aCaras = null;

            // Block ids at or above Caras.Length have no appearance and are skipped.
            int tipos = apariencia.Caras.Length;   // lo que no tiene apariencia pasa de largo
            // b is y, c is z and d is x.
            for (int b = 0; b < 16; b++)
                for (int c = 0; c < 16; c++)
                    for (int d = 0; d < 16; d++)
                {
                    int tipo = vecindad.Tipo(d, b, c);
                    if (tipo == 0 || tipo >= tipos) continue;
                    var modelo = apariencia.Caras[tipo];
                    if (modelo == null) continue;
                    int grupo = apariencia.Grupo[tipo];
                    // Depth applies only to liquid blocks and only when espesor is given. espesor
                    // uses chunk indices, not halo ones.
                    float profundidad = espesor != null && apariencia.Liquido != null
                        && tipo < apariencia.Liquido.Length && apariencia.Liquido[tipo] ? espesor[Trozos.Indice(d, b, c)] : 0f;
                    // El resto del modelo, que no pertenece a ningún lado.
                    if (modelo[6] != null && modelo[6].Partes.Length != 0)
                    {
                        Copiar(modelo[6], d, b, c, profundidad, GrupoDe(malla, porGrupo, grupo));
                        malla.Restos++;
                    }
                    for (int cara = 0; cara < 6; cara++)
                    {
                        var cara2 = modelo[cara];
                        if (cara2 == null || cara2.Partes.Length == 0) continue;
                        // A position plus a step can reach -1 or 16, which the halo covers.
                        int vecino = vecindad.Tipo(
                            d + Trozos.PasoX[cara], b + Trozos.PasoY[cara], c + Trozos.PasoZ[cara]);
                        if (Tapada(apariencia, tipo, cara, vecino)) { malla.CarasTapadas++; continue; }
                        int clave = apariencia.ClaveLisa[tipo][cara];
                        if (clave > 0)
                        {
                            // Las lisas se apuntan en la rejilla de su cara y se juntan después.
                            if (aCaras == null) aCaras = new long[6][];
                            // 16 planes of 16 × 16.
                            if (aCaras[cara] == null) aCaras[cara] = new long[4096];
                            // The shift binds tighter than |, so the key sits in the low 20 bits
                            // and the depth's float bits above it, whole: a fractional depth is
                            // kept, as copied faces keep it, and faces with different depths
                            // never merge.
                            aCaras[cara][IndiceEnCara(cara, d, b, c)] = (uint)clave | (long)BitConverter.SingleToInt32Bits(profundidad) << BitsDeClave;
                            malla.CarasLisas++;
                        }
                        else
                        {
                            Copiar(cara2, d, b, c, profundidad, GrupoDe(malla, porGrupo, grupo));
                            malla.CarasCopiadas++;
                        }
                    }
                }

            // Merging waits for the whole chunk so that each plane is complete.
            if (aCaras != null)
                for (int cara = 0; cara < 6; cara++)
                {
                    var capa = aCaras[cara];
                    if (capa != null) JuntarLisas(capa, cara, apariencia, malla, porGrupo);
                }

            return malla;
        }

        /// <summary>
        /// ¿Le tapa su vecino la cara al bloque? Con cobertura, si la cara del
        /// vecino cubre la suya y es opaca (o son el mismo bloque o dos
        /// líquidos); si no, por las tapas del vecino o porque ambos llenan su
        /// lado de la celda.
        /// </summary>
        public static bool Tapada(AparienciaParaMallar apariencia, int tipo, int cara, int vecino)
        {
            // Air and ids without an appearance never cover a face.
            if (vecino == 0 || vecino >= apariencia.Tapas.Length) return false;
            // The neighbour meets this face with its opposite side.
            int tapada = Trozos.Opuesta(cara);
            // The same block, or two liquids, hide a shared face even when neither is opaque.
            bool tapaDeVerdad = vecino == tipo || DosLiquidos(apariencia, tipo, vecino);
            var cobV = apariencia.Cobertura?[vecino];
            var cobT = apariencia.Cobertura?[tipo];
            // Coverage decides only when both blocks have it and the opacity bits exist; otherwise
            // the Tapas and Completas bits decide.
            if (cobV != null && cobT != null && apariencia.Opacas != null)
            {
                if (!CarasDeBloque.Contiene(cobV, tapada, cobT, cara)) return false;
                // The shift binds tighter than &.
                return (apariencia.Opacas[vecino] & 1 << tapada) != 0 || tapaDeVerdad;
            }
            if ((apariencia.Tapas[vecino] & 1 << tapada) != 0) return true;
            return tapaDeVerdad && (apariencia.Completas[tipo] & 1 << cara) != 0
                                && (apariencia.Completas[vecino] & 1 << tapada) != 0;
        }

        static bool DosLiquidos(AparienciaParaMallar apariencia, int tipo, int vecino)
        {
            var liquido = apariencia.Liquido;
            return liquido != null && tipo < liquido.Length && vecino < liquido.Length
                && liquido[tipo] && liquido[vecino];
        }

        /// <summary>Posición dentro de la rejilla de una cara: los planos perpendiculares a su eje.</summary>
        static int IndiceEnCara(int cara, int x, int y, int z)
        {
            int eje = cara >> 1;
            // p is the coordinate on the face's axis, q is on axis (eje + 1) % 3 and r is on the
            // next one. JuntarLisas reads this layout with its r in the role of this q, so the u
            // and v it passes line up with e1 and e2 in EmitirRectangulo.
            int p = eje == 0 ? x : eje == 1 ? y : z, q = eje == 0 ? y : eje == 1 ? z : x, r = eje == 0 ? z : eje == 1 ? x : y;
            return q + 16 * (r + 16 * p);
        }

        /// <summary>
        /// Recorre cada plano de la rejilla fila a fila y junta las celdas con
        /// la misma clave en rectángulos.
        /// </summary>
        static void JuntarLisas(long[] rejilla, int cara, AparienciaParaMallar apariencia,
            MallaDeTrozo malla, Dictionary<int, MallaDeGrupo> porGrupo)
        {
            for (int p = 0; p < 16; p++)
            {
                int base2 = 256 * p;   // el plano, en su orden de recorrido
                for (int q = 0; q < 16; q++)
                    for (int r = 0; r < 16; r++)
                    {
                        long clave = rejilla[base2 + r + 16 * q];
                        if (clave == 0) continue;
                        int ancho = 1;
                        while (r + ancho < 16 && rejilla[base2 + r + ancho + 16 * q] == clave) ancho++;
                        int alto = 1;
                        while (q + alto < 16 && FilaIgual(rejilla, base2, r, ancho, q + alto, clave)) alto++;
                        for (int z = q; z < q + alto; z++)
                            for (int r2 = r; r2 < r + ancho; r2++)
                                rejilla[base2 + r2 + 16 * z] = 0;
                        // En los bits bajos va la clave de la cara; en los altos, el espesor del líquido.
                        int tipo = (int)(clave & MascaraDeClave);
                        // The shift gives back the depth's float bits stored by Mallar.
                        float profundidad = BitConverter.Int32BitsToSingle((int)(clave >> BitsDeClave));
                        EmitirRectangulo(apariencia.CaraDeClave[tipo], cara, p, r, q, ancho, alto,
                            profundidad, GrupoDe(malla, porGrupo, apariencia.GrupoDeClave[tipo]));
                        malla.Rectangulos++;
                        malla.RectangulosApuntados?.Add(new[] { cara, p, r, q, ancho, alto, tipo, (int)profundidad });
                    }
            }
        }

        static bool FilaIgual(long[] rejilla, int baseDeCapa, int u, int ancho, int v, long clave)
        {
            int fila = baseDeCapa + u + 16 * v;
            for (int i = 0; i < ancho; i++)
                if (rejilla[fila + i] != clave) return false;
            return true;
        }

        static void EmitirRectangulo(CaraParaMallar modelo, int cara, int capa, int u, int v,
            int ancho, int alto, float profundidad, MallaDeGrupo destino)
        {
            destino.ConLiquido |= profundidad > 0;
            // A flat face always has exactly one part, with four vertices.
            var paquete = modelo.Partes[0];       // de una lisa, una sola parte
            int eje = cara >> 1;
            int e1 = (eje + 1) % 3, e2 = (eje + 2) % 3;
            // This is read before appending, so the indices point at the vertices added below.
            int baseVertice = destino.Vertices;

            var p = new float[3];
            for (int i = 0; i < 4; i++)
            {
                // For odd faces the template sits at 1 on the axis, so the quad lies on the far
                // side of cell capa.
                p[eje] = capa + paquete.Posiciones[i * 3 + eje];
                // Template in-plane coordinates are 0 or 1, so scaling stretches the unit face.
                // For example, u = 3 and ancho = 4 put the edges at 3 and 7. UVs are copied
                // unscaled.
                p[e1] = u + paquete.Posiciones[i * 3 + e1] * ancho;
                p[e2] = v + paquete.Posiciones[i * 3 + e2] * alto;
                destino.Posiciones.Add(p[0]); destino.Posiciones.Add(p[1]); destino.Posiciones.Add(p[2]);
                destino.Normales.Add(paquete.Normales[i * 3]);
                destino.Normales.Add(paquete.Normales[i * 3 + 1]);
                destino.Normales.Add(paquete.Normales[i * 3 + 2]);
                destino.Uvs.Add(paquete.Uvs[i * 2]);
                destino.Uvs.Add(paquete.Uvs[i * 2 + 1]);
                destino.Profundidades.Add(profundidad);
            }

            var indices = IndicesDe(destino, paquete.Material);
            foreach (int i in paquete.Indices) indices.Add(baseVertice + i);
        }

        static void Copiar(CaraParaMallar c, int x, int y, int z, float profundidad, MallaDeGrupo destino)
        {
            destino.ConLiquido |= profundidad > 0;
            foreach (var paquete in c.Partes)
            {
                // The base is taken per part, since each part's indices start at 0.
                int baseVertice = destino.Vertices;
                for (int i = 0; i < paquete.Vertices; i++)
                {
                    // The template is only translated to the cell, never rotated or scaled.
                    destino.Posiciones.Add(x + paquete.Posiciones[i * 3]);
                    destino.Posiciones.Add(y + paquete.Posiciones[i * 3 + 1]);
                    destino.Posiciones.Add(z + paquete.Posiciones[i * 3 + 2]);
                    destino.Profundidades.Add(profundidad);
                }
                // Appended wholesale, these stay aligned only with three normals and two UVs per
                // vertex.
                destino.Normales.AddRange(paquete.Normales);
                destino.Uvs.AddRange(paquete.Uvs);
                var indices = IndicesDe(destino, paquete.Material);
                foreach (int i in paquete.Indices) indices.Add(baseVertice + i);
            }
        }

        static List<int> IndicesDe(MallaDeGrupo grupo, int material)
        {
            // SortedDictionary keeps materials in ascending order.
            if (!grupo.Indices.TryGetValue(material, out var indices))
                grupo.Indices[material] = indices = new List<int>();
            return indices;
        }

        static MallaDeGrupo GrupoDe(MallaDeTrozo malla, Dictionary<int, MallaDeGrupo> porGrupo, int grupo)
        {
            // Groups join malla.Grupos in first-use order.
            if (!porGrupo.TryGetValue(grupo, out var g))
            {
                porGrupo[grupo] = g = new MallaDeGrupo { Grupo = grupo };
                malla.Grupos.Add(g);
            }
            return g;
        }
    }

    public sealed class ParametrosDelRelleno
    {
        public int Fondo = -16;
        public float Pendiente = 1f / 3;
        public int ProfundidadMaxima = 12;
        public float Relieve = 1.5f;
        public float EscalaDelRelieve = 24;
        public int AnchoDelMar;
        public ushort TipoAgua, TipoArena, TipoTierra;
        public float OrillaSuave = 6;
        public int CapasDeArena = 3;
        public int Semilla = 20261024;
    }
}
