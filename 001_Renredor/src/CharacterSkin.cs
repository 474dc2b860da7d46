using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Aplica a un personaje las opciones "piel", "pelo" y "ojos" que el jugador elige en Opciones.
///
/// El modelo del personaje lleva una textura de paleta de 256x1: cada triángulo toma su color
/// muestreando dicha textura por los UV de su primer vértice. Cambiar el color es, por tanto,
/// reemplazar los colores de los casilleros de la paleta que pintan cada zona:
///
///   casillero 248 → piel
///   casillero 250 → sombra de la piel
///   casillero 232 → pelo
///   casillero 236 → segundo grupo de pelo
///   casillero 241 → ojo
///
/// Los triángulos de los ojos se buscan en la geometría (casilleros 78 y 234 dentro de la zona de
/// los ojos) y se mueven al casillero 241 en una copia de la malla.
/// </summary>
public static class CharacterSkin
{
    // Casilleros de la paleta (0..255) que colorean cada zona del cuerpo.
    public const int SkinPaletteIndex = 248;
    public const int ShadePaletteIndex = 250;
    public const int HairPaletteIndex = 232;
    /// <summary>Segundo grupo de pelo.</summary>
    public const int Hair2PaletteIndex = 236;
    public const int EyePaletteIndex = 241;

    // Casilleros en los que pueden caer los triángulos de los ojos en la paleta original.
    private const int DarkPaletteIndex = 78;
    private const int IrisPaletteIndex = 234;

    // Zona de los ojos, en coordenadas normalizadas respecto de los límites del modelo.
    private const float EyeHeightMin = 0.76f;

    private const float EyeHeightMax = 0.88f;

    private const float EyeSideMax = 0.1f;

    // Distancia máxima al plano medio con la que se toma la sombra de la piel al decidir el lado.
    private const float NoseSideMax = 0.05f;

    /// <summary>Tamaño de la textura de paleta del modelo.</summary>
    private const int PaletteWidth = 256;
    private const int PaletteHeight = 1;

    /// <summary>Propiedad del material en la que se coloca la paleta pintada.</summary>
    private const string PaletteProperty = "_MainTex";

    /// <summary>Tonos de piel que ofrece la opción "Piel" del menú, en orden. El primero es el
    /// de la textura original del modelo.</summary>
    private static readonly Color32[] SkinTones =
    {
        new Color32(0xFF, 0xCF, 0xAC, 0xFF), // clara
        new Color32(0xEF, 0xBD, 0x92, 0xFF), // crema
        new Color32(0xDC, 0xA4, 0x74, 0xFF), // media clara
        new Color32(0xBF, 0x86, 0x59, 0xFF), // media
        new Color32(0x9A, 0x68, 0x40, 0xFF), // media oscura
        new Color32(0x74, 0x49, 0x2C, 0xFF), // oscura
    };

    /// <summary>Sombra de cada tono de piel, para el casillero 250. Alineado con el orden de
    /// <see cref="SkinTones"/>.</summary>
    private static readonly Color32[] ShadeTones =
    {
        new Color32(0xFF, 0xB7, 0x7C, 0xFF), // sombra de la clara
        new Color32(0xE3, 0x9F, 0x64, 0xFF), // de la crema
        new Color32(0xD1, 0x8A, 0x4F, 0xFF), // de la media clara
        new Color32(0xB5, 0x71, 0x3D, 0xFF), // de la media
        new Color32(0x92, 0x57, 0x2C, 0xFF), // de la media oscura
        new Color32(0x6E, 0x3D, 0x1E, 0xFF), // de la oscura
    };

    /// <summary>Colores de pelo que ofrece la opción "Pelo", en orden.
    /// Índice 0 = el color original.</summary>
    private static readonly Color32[] HairTones =
    {
        new Color32(0xFF, 0xAA, 0x00, 0xFF), // dorado, original
        new Color32(0x2B, 0x2B, 0x2B, 0xFF), // negro
        new Color32(0x4A, 0x2F, 0x1D, 0xFF), // castaño oscuro
        new Color32(0x7A, 0x4B, 0x28, 0xFF), // castaño rojizo
        new Color32(0xA8, 0x6A, 0x32, 0xFF), // ocre marrón
        new Color32(0xE8, 0xC8, 0x60, 0xFF), // rubio
        new Color32(0xD6, 0xD3, 0xCC, 0xFF), // gris perla
        new Color32(0xB2, 0x3A, 0x2E, 0xFF), // rojo
    };

    /// <summary>Colores de iris que ofrece la opción "Ojos" del menú del juego, en orden. Índice 0 =
    /// el color original.</summary>
    private static readonly Color32[] EyeTones =
    {
        new Color32(0x4B, 0x4B, 0x4B, 0xFF), // pizarra
        new Color32(0x5A, 0x3A, 0x22, 0xFF), // marrón
        new Color32(0x3D, 0x7C, 0xC9, 0xFF), // azul
        new Color32(0x3E, 0x9A, 0x4F, 0xFF), // verde
        new Color32(0xC9, 0x92, 0x2E, 0xFF), // dorado
        new Color32(0x8C, 0x99, 0xA6, 0xFF), // plata
    };

    /// <summary>Paletas pintadas, por textura original y combinación de opciones.</summary>
    private static readonly Dictionary<long, Texture2D> Palettes = new Dictionary<long, Texture2D>();

    /// <summary>Copia con los ojos movidos al casillero 241, por malla original (null si no se pudo hacer).</summary>
    private static readonly Dictionary<Mesh, Mesh> EyeMeshes = new Dictionary<Mesh, Mesh>();

    /// <summary>Malla original de cada copia creada en <see cref="EyeMeshFor"/>.</summary>
    private static readonly Dictionary<Mesh, Mesh> Originals = new Dictionary<Mesh, Mesh>();

    public static int SkinCount => SkinTones.Length;
    public static int HairCount => HairTones.Length;
    public static int EyeCount => EyeTones.Length;

    /// <summary>
    /// Out-of-range choices fall back to 0, which is always the model's original colour.
    /// </summary>
    public static int OrDefault(int value, int count)
        => value >= 0 && value < count ? value : 0;

    /// <summary>Copia de las opciones de los colores en orden, para los botones del menú. El
    /// clon evita que un llamador escriba sobre las tablas fuente.</summary>
    public static Color32[] SkinSwatchColors() => (Color32[])SkinTones.Clone();
    public static Color32[] HairSwatchColors() => (Color32[])HairTones.Clone();
    public static Color32[] EyeSwatchColors() => (Color32[])EyeTones.Clone();

    /// <summary>
    /// Recolorea todas las mallas del personaje con las opciones elegidas por el jugador. Solo
    /// trata los renderers cuya textura es una paleta de 256x1; el resto se deja intacto.
    ///
    /// El recolor se hace sobre un <see cref="MaterialPropertyBlock"/>, así que no se modifica el
    /// <see cref="Material"/> compartido ni la textura original.
    ///
    /// <paramref name="hairColor2"/> colorea el segundo grupo de pelo (<see cref="Hair2PaletteIndex"/>).
    ///
    /// Para el color de ojos se usa una copia de la malla con los triángulos de los ojos movidos
    /// al casillero <see cref="EyePaletteIndex"/>.
    /// </summary>
    public static void Apply(GameObject character,
        int skinColor, int hairColor, int hairColor2, int eyeColor)
    {
        if (character == null) return;

        int skin = OrDefault(skinColor, SkinTones.Length);
        int hair = OrDefault(hairColor, HairTones.Length);
        int hair2 = OrDefault(hairColor2, HairTones.Length);
        int eye = OrDefault(eyeColor, EyeTones.Length);
        foreach (SkinnedMeshRenderer renderer in character.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            // Solo se pintan las texturas de paleta (256x1); el resto de texturas no se toca.
            Material material = renderer.sharedMaterial;
            Texture original = material != null ? material.mainTexture : null;
            // Renderers without a material or with a non-palette texture keep their mesh and
            // property block unchanged.
            if (original == null || !IsPaletteSize(original.width, original.height))
                continue;

            // Primero la malla: con un color de ojos elegido, la copia con los ojos en su
            // casillero; si no, la original.
            Mesh original_mesh = OriginalOf(renderer.sharedMesh);
            // With eye 0, no copy is built and the renderer is put back on the original mesh.
            Mesh eye_mesh = eye != 0 ? EyeMeshFor(original_mesh) : null;
            Mesh mesh = eye_mesh != null ? eye_mesh : original_mesh;
            if (renderer.sharedMesh != mesh)
                renderer.sharedMesh = mesh;

            // Sin ninguna elección, el renderer vuelve a usar la paleta original del material.
            if (skin == 0 && hair == 0 && hair2 == 0 && eye_mesh == null)
            {
                renderer.SetPropertyBlock(null);
                continue;
            }

            // Passes eye 0 when there is no copy, so cell 241 keeps its original colour and no
            // extra palette is cached.
            Texture2D palette = PaletteFor(original, skin, hair, hair2, eye_mesh != null ? eye : 0);
            if (palette == null)
            {
                // La paleta no se pudo leer: vuelta a la malla y a la paleta originales.
                renderer.sharedMesh = original_mesh;
                renderer.SetPropertyBlock(null);
                continue;
            }

            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // Reads the current block first so other properties already set on the renderer
            // survive.
            renderer.GetPropertyBlock(block);
            block.SetTexture(PaletteProperty, palette);
            renderer.SetPropertyBlock(block);
        }
    }

    /// <summary>Solo las texturas de 256x1 se tratan como paleta.</summary>
    public static bool IsPaletteSize(int width, int height) =>
        width == PaletteWidth && height == PaletteHeight;

    /// <summary>
    /// Recolorea en paleta sobre la muestra indicada, con los colores elegidos.
    /// </summary>
    public static Color32[] WithLook(Color32[] palette,
        int skinColor, int hairColor, int hairColor2, int eyeColor)
    {
        int skin = OrDefault(skinColor, SkinTones.Length);
        int hair = OrDefault(hairColor, HairTones.Length);
        int hair2 = OrDefault(hairColor2, HairTones.Length);
        int eye = OrDefault(eyeColor, EyeTones.Length);
        // Returns the input untouched unless it has exactly 256 entries. Otherwise it edits the
        // array in place and returns the same array.
        if (palette == null || palette.Length != PaletteWidth) return palette;

        if (skin != 0)
        {
            palette[SkinPaletteIndex] = SkinTones[skin];
            palette[ShadePaletteIndex] = ShadeTones[skin];
        }

        if (hair != 0)
        {
            palette[HairPaletteIndex] = HairTones[hair];
        }
        if (hair2 != 0) palette[Hair2PaletteIndex] = HairTones[hair2];
        if (eye != 0) palette[EyePaletteIndex] = EyeTones[eye];
        return palette;
    }

    /// <summary>
    /// Índices de los triángulos de una malla que corresponden a los ojos. Devuelve un arreglo
    /// vacío si no se encuentran o si la malla ya tiene triángulos en el casillero del ojo.
    /// </summary>
    public static int[] EyeTriangles(Vector3[] vertices, Vector2[] uvs, int[] triangles)
    {
        int[] sin_nada = new int[0];
        // UVs must match vertices one to one; otherwise no eyes are reported.
        if (vertices == null || uvs == null || triangles == null
            || vertices.Length == 0 || uvs.Length != vertices.Length) return sin_nada;

        // Indices past the last full group of three are ignored.
        int caras = triangles.Length / 3;
        int[] cajas = new int[caras];
        Vector3[] centros = new Vector3[caras];

        // Los límites del modelo.
        Vector3 min = vertices[0], max = vertices[0];
        foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }

        // Casillero y centro de cada triángulo.
        for (int cara = 0; cara < caras; cara++)
        {
            int a = triangles[3 * cara], b = triangles[3 * cara + 1], c = triangles[3 * cara + 2];
            // Only the first vertex's u counts, matching how the model samples its palette. The v
            // coordinate is ignored because the palette is one row high.
            cajas[cara] = PaletteBox(uvs[a].x);
            // Copies made by EyeMeshFor already use cell 241, so this keeps a copy from being
            // processed a second time.
            if (cajas[cara] == EyePaletteIndex) return sin_nada; // la malla ya tiene ojos en su casillero
            centros[cara] = (vertices[a] + vertices[b] + vertices[c]) / 3f;
        }

        // La posición media del pelo indica cuál es el eje vertical del modelo y su sentido.
        float[] pelo = MeanNormalized(centros, cajas, HairPaletteIndex, null, -1f, min, max);
        if (pelo == null) return sin_nada;

        // Se queda el eje en el que el pelo está más lejos del centro.
        int eje = 0;
        // The vertical axis is the one where the mean hair position is farthest from 0.5. For
        // example, a mean of (0.5, 0.92, 0.48) picks Y, and positivo is true.
        for (int a = 1; a < 3; a++)
            if (Mathf.Abs(pelo[a] - 0.5f) > Mathf.Abs(pelo[eje] - 0.5f)) eje = a;
        bool positivo = pelo[eje] > 0.5f;
        int rel = (eje == 0 ? 1 : 0);
        int lat = (eje == 2 ? 1 : 2);
        // Of the two remaining axes, the one with the longer extent becomes nariz; a tie goes to
        // rel.
        int nariz = (max[rel] - min[rel] >= max[lat] - min[lat]) ? rel : lat;
        int ancho = nariz == rel ? lat : rel;

        // La sombra de la piel cerca del plano medio decide el lado de la cara; sin ella se toma
        // el lado positivo.
        float[] cabeza = MeanNormalized(centros, cajas, ShadePaletteIndex, nariz, NoseSideMax, min, max);
        // 1 keeps the half where ancho ≥ 0.5, and 0 mirrors it. It is also 1 when no shade
        // triangle lies within 0.05 of the mid-plane.
        int subir = cabeza == null || cabeza[ancho] >= 0.5f ? 1 : 0;

        List<int> globos = new List<int>();
        bool viene_iris = false;
        for (int cara = 0; cara < caras; cara++)
        {
            if (cajas[cara] != DarkPaletteIndex && cajas[cara] != IrisPaletteIndex) continue;

            float altura = Normalized(centros[cara][eje], min[eje], max[eje]);
            float perfil = Mathf.Abs(Normalized(centros[cara][nariz], min[nariz], max[nariz]) - 0.5f);
            float costado = Normalized(centros[cara][ancho], min[ancho], max[ancho]);
            // Flips height so it is always measured towards the hair end. The 0.76..0.88 band then
            // works for models whose hair points either way.
            if (!positivo) altura = 1 - altura;
            if (subir == 0) costado = 1 - costado;

            if (altura >= EyeHeightMin && altura <= EyeHeightMax
                && perfil <= EyeSideMax && costado >= 0.5f)
            {
                globos.Add(cara);
                viene_iris |= cajas[cara] == IrisPaletteIndex;
            }
        }

        // Si en la zona hay algún triángulo del casillero del iris se toman solo esos; si no,
        // los del casillero oscuro.
        int casilla_de_ojo = viene_iris ? IrisPaletteIndex : DarkPaletteIndex;
        return globos.FindAll(t => cajas[t] == casilla_de_ojo).ToArray();
    }

    /// <summary>Casilla (0-255) de la paleta que colorea un punto al muestrearla en su UV.</summary>
    private static int PaletteBox(float u) =>
        Mathf.Clamp(Mathf.FloorToInt(u * PaletteWidth), 0, PaletteWidth - 1);

    /// <summary>Coordenada de un punto respecto de los límites del modelo, de 0 a 1.</summary>
    private static float Normalized(float value, float min, float max) =>
        max > min ? (value - min) / (max - min) : 0.5f;

    /// <summary>
    /// Media, en coordenadas normalizadas, de los centros de los triángulos de una caja. Si
    /// <paramref name="nearAxis"/> se indica, solo cuentan los que están a no más de
    /// <paramref name="nearMax"/> del plano medio en ese eje.
    /// </summary>
    private static float[] MeanNormalized(Vector3[] centers, int[] boxes, int box, int? nearAxis, float nearMax, Vector3 min, Vector3 max)
    {
        float[] sum = new float[3];
        int n = 0;
        for (int f = 0; f < centers.Length; f++)
        {
            if (boxes[f] != box) continue;
            if (nearAxis.HasValue && Mathf.Abs(Normalized(centers[f][nearAxis.Value], min[nearAxis.Value], max[nearAxis.Value]) - 0.5f) > nearMax) continue;
            for (int a = 0; a < 3; a++) sum[a] += Normalized(centers[f][a], min[a], max[a]);
            n++;
        }
        // No triangle in the box gives null. EyeTriangles then returns an empty array.
        if (n == 0) return null;
        for (int a = 0; a < 3; a++) sum[a] /= n;
        return sum;
    }

    /// <summary>
    /// La malla original de una copia creada por <see cref="EyeMeshFor"/>, o la misma malla si no
    /// es una copia.
    /// </summary>
    private static Mesh OriginalOf(Mesh mesh) =>
        mesh != null && Originals.TryGetValue(mesh, out Mesh original) ? original : mesh;

    /// <summary>
    /// Copia de la malla con los UV de los triángulos de los ojos movidos al casillero
    /// <see cref="EyePaletteIndex"/>. Se crea una vez por malla original.
    /// </summary>
    private static Mesh EyeMeshFor(Mesh original)
    {
        if (original == null) return null;
        if (EyeMeshes.TryGetValue(original, out Mesh saved)) return saved;

        Mesh eyed = null;
        // An unreadable mesh is warned about once; its null result is cached below.
        if (!original.isReadable)
        {
            Debug.LogWarning("[CharacterSkin] La malla " + original.name + " no se puede leer: activa Read/Write en la importación de su modelo para poder cambiar el color de los ojos.");
        }
        else
        {
            Vector2[] uvs = original.uv;
            int[] tris = original.triangles;
            int[] anatomy = EyeTriangles(original.vertices, uvs, tris);
            if (anatomy.Length > 0)
            {
                // Uses the centre of the texel so PaletteBox floors back to 241: (241 + 0.5) / 256
                // ≈ 0.9434, and 0.9434 × 256 = 241.5 floors to 241.
                float xij = (EyePaletteIndex + 0.5f) / PaletteWidth;   // centro del casillero del ojo
                foreach (int cara in anatomy)
                    for (int j = 0; j < 3; j++)
                    {
                        int v = tris[3 * cara + j];
                        uvs[v] = new Vector2(xij, uvs[v].y);
                    }

                // Only the clone receives the edited UVs.
                eyed = UnityEngine.Object.Instantiate(original);
                eyed.name = original.name + " (ojos)";
                eyed.uv = uvs;
                // Lets OriginalOf map the clone back to its source.
                Originals[eyed] = original;
            }
        }

        // Lo que no se pudo hacer tampoco se reintenta.
        EyeMeshes[original] = eyed;
        return eyed;
    }

    /// <summary>Textura de paleta pintada, creada una vez por cada textura original y combinación
    /// de opciones.</summary>
    private static Texture2D PaletteFor(Texture original,
        int skin, int hair, int hair2, int eyes)
    {
        // Packs the texture and the four choices into one key. Each choice gets 4 bits, so every
        // count must stay below 16 (they are 6, 8, 8 and 6). For example skin 2, hair 1, hair2 0,
        // eyes 3 fills the low 16 bits with 0x2103.
        long key = ((long)original.GetInstanceID() << 16) | ((long)skin << 12)
            | ((long)hair << 8) | ((long)hair2 << 4) | eyes;
        // A texture destroyed elsewhere compares equal to null in Unity, so it is rebuilt and the
        // entry overwritten.
        if (Palettes.TryGetValue(key, out Texture2D made) && made != null) return made;

        Color32[] colors = ReadColors(original);
        if (colors == null) return null;

        // Same size as the original, which Apply has already checked is 256x1. Filter and wrap
        // modes are copied so sampling matches the original.
        Texture2D palette = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false)
        {
            name = string.Format("{0} (piel {1}, pelo {2}/{3}, ojos {4})",
                original.name, skin, hair, hair2, eyes),
            filterMode = original.filterMode,
            wrapMode = original.wrapMode
        };
        palette.SetPixels32(WithLook(colors, skin, hair, hair2, eyes));
        // The second argument drops the CPU copy, so this palette can no longer be read. Later
        // reads always go to the original texture.
        palette.Apply(false, true);

        Palettes[key] = palette;
        return palette;
    }

    private static Color32[] ReadColors(Texture original)
    {
        // Una textura legible se lee directamente; si no, se copia a una render texture y se
        // lee de ahí.
        if (original is Texture2D readable && readable.isReadable)
            return readable.GetPixels32();

        // A temporary target in sRGB mode, so the copy goes through the same colour conversion as
        // the original.
        RenderTexture target = RenderTexture.GetTemporary(
            original.width, original.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        // Saved so the finally block can restore the active target, even when the return happens
        // inside try.
        RenderTexture previous = RenderTexture.active;
        Texture2D copy = null;
        try
        {
            Graphics.Blit(original, target);
            RenderTexture.active = target;
            copy = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false);
            copy.ReadPixels(new Rect(0, 0, original.width, original.height), 0, 0, false);
            copy.Apply(false);
            return copy.GetPixels32();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[CharacterSkin] No se pudo leer la paleta " + original.name + ": " + e.Message);
            return null;
        }
        finally
        {
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
            // The pixels have already been copied into the returned array, so the helper texture
            // can go.
            if (copy != null) UnityEngine.Object.Destroy(copy);
        }
    }
}
