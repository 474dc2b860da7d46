/*
 * Turns chunk data into Unity objects and then switches their visibility. The static Preparar
 * methods read a chunk and its six neighbours through a supplied lookup, mesh it and copy the
 * result into plain vertex and index arrays, catching any failure into the result. Construir uses
 * that result to build a root GameObject, one renderer per drawing group, the template objects
 * and, if asked, box colliders. The later calls for cut drawing, visibility, cut objects and
 * Destruir all work on the same TrozoConstruido. They rely on its renderer list holding cell
 * renderers first and object renderers after, with SombrasOriginales kept at matching indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Renredor.Mundo
{
    public sealed class ConstructorDeTrozos
    {
        /// <summary>
        /// Looked up by index for drawing groups, materials, meshes, physics materials and tags;
        /// any index outside its array falls back to a default or null instead of throwing.
        /// </summary>
        private readonly PaletaDeTrozos _paleta;
        private readonly CabeceraDelMundo _cabecera;
        private readonly GruposDeChoque _choques;
        private readonly Transform _padre;
        /// <summary>
        /// Optional set shared with the owner: every collider created here is added to it and
        /// Destruir removes it again. All uses go through null checks, so null simply turns the
        /// tracking off.
        /// </summary>
        private readonly HashSet<Collider> _creados;
        /// <summary>
        /// Texts already logged, per instance, so that Avisar logs each distinct message only once.
        /// </summary>
        private readonly HashSet<string> _avisos = new HashSet<string>();

        public ConstructorDeTrozos(PaletaDeTrozos paleta, CabeceraDelMundo cabecera, GruposDeChoque choques, Transform padre, HashSet<Collider> creados)
        {
            _paleta = paleta;
            _cabecera = cabecera;
            _choques = choques;
            _padre = padre;
            _creados = creados;
        }

        /// <summary>
        /// Full preparation: also computes visibility and collision boxes, so choques must be
        /// usable here.
        /// </summary>
        public static TrozoPreparado Preparar(long clave, Func<long, DatosDeTrozo> datos, AparienciaParaMallar apariencia, GruposDeChoque choques)
            { return Preparar(clave, datos, apariencia, choques, true); }

        /// <summary>
        /// <para>El trozo, solo lo que hace falta para dibujarlo: sin visibilidad ni cajas de
        /// choque.</para>
        /// </summary>
        public static TrozoPreparado PrepararDibujo(long clave, Func<long, DatosDeTrozo> datos, AparienciaParaMallar apariencia)
            { return Preparar(clave, datos, apariencia, null, false); }

        private static TrozoPreparado Preparar(long clave, Func<long, DatosDeTrozo> datos, AparienciaParaMallar apariencia, GruposDeChoque choques, bool todo)
        {
            // The timing lands in the finally block, so it is recorded on early return and on
            // error as well.
            System.Diagnostics.Stopwatch reloj = System.Diagnostics.Stopwatch.StartNew();
            int x, y, z;
            Trozos.Descomponer(clave, out x, out y, out z);
            TrozoPreparado p = new TrozoPreparado { Clave = clave, X = x, Y = y, Z = z };
            try
            {
                p.Datos = datos(clave);
                // A missing chunk is not an error: the result keeps only its key and coordinates,
                // with no error text and no groups.
                if (p.Datos == null) return p;
                if (todo) p.Visibilidad = VisibilidadDeTrozos.Calcular(p.Datos, apariencia.Tapas);
                DatosDeTrozo[] vecinos = new DatosDeTrozo[6];
                // Neighbour i sits at the chunk coordinates plus PasoX/PasoY/PasoZ[i], so the
                // mesher can see the cells just across each face.
                for (int i = 0; i < 6; i++)
                    vecinos[i] = datos(Trozos.Clave(x + Trozos.PasoX[i], y + Trozos.PasoY[i], z + Trozos.PasoZ[i]));
                float[] espesores = EspesorDeLiquido.Calcular(p.Datos, datos, apariencia.Liquido);
                MallaDeTrozo malla = MalladorDeTrozos.Mallar(VecindadDeTrozo.Desde(p.Datos, vecinos), apariencia, false, espesores);
                p.CarasTapadas = malla.CarasTapadas;
                p.Rectangulos = malla.Rectangulos;
                List<GrupoPreparado> grupos = new List<GrupoPreparado>();
                foreach (MallaDeGrupo g in malla.Grupos)
                {
                    // Groups with no vertices produce no GrupoPreparado, so Construir never
                    // creates an empty renderer.
                    if (g.Vertices == 0) continue;
                    GrupoPreparado preparado = new GrupoPreparado
                    {
                        Grupo = g.Grupo,
                        Vertices = new Vector3[g.Vertices],
                        Normales = new Vector3[g.Vertices],
                        Uvs = new Vector2[g.Vertices],
                        Materiales = new int[g.Indices.Count],
                        Indices = new int[g.Indices.Count][],
                    };
                    // The depth array exists only for liquid groups; CrearDibujo uses it being
                    // non-null to decide whether to fill the second UV channel.
                    if (g.ConLiquido) preparado.Profundidades = new Vector2[g.Vertices];
                    for (int i = 0; i < g.Vertices; i++)
                    {
                        // The mesher gives flat arrays: three floats per vertex for position and
                        // normal, two for UV. Vertex 5, for example, reads positions 15, 16 and
                        // 17.
                        preparado.Vertices[i] = new Vector3(g.Posiciones[i * 3], g.Posiciones[i * 3 + 1], g.Posiciones[i * 3 + 2]);
                        preparado.Normales[i] = new Vector3(g.Normales[i * 3], g.Normales[i * 3 + 1], g.Normales[i * 3 + 2]);
                        preparado.Uvs[i] = new Vector2(g.Uvs[i * 2], g.Uvs[i * 2 + 1]);
                        // The depth goes in the x of a Vector2 with y left at 0, because it is
                        // uploaded as a UV channel.
                        if (preparado.Profundidades != null) preparado.Profundidades[i] = new Vector2(g.Profundidades[i], 0f);
                    }
                    int m = 0;
                    // Each entry becomes one submesh: its key is the material number and its list
                    // the triangle indices, so 30 indices count as 10 triangles.
                    foreach (KeyValuePair<int, List<int>> tanda in g.Indices)
                    {
                        preparado.Materiales[m] = tanda.Key;
                        preparado.Indices[m] = tanda.Value.ToArray();
                        p.Triangulos += tanda.Value.Count / 3;
                        m++;
                    }
                    grupos.Add(preparado);
                }
                p.Grupos = grupos.ToArray();
                if (todo) p.Cajas = CajasDeTrozo.Calcular(p.Datos, choques);
            }
            // Un error en un trozo cualquiera no puede tirar el mundo: al principal va lo que pasó.
            catch (Exception e) { p.Error = e.GetType().Name + ": " + e.Message; }
            finally { p.MilisegundosDeHilo = reloj.Elapsed.TotalMilliseconds; }
            return p;
        }

        /// <summary>
        /// Crea en Unity, de los datos ya mallados, un trozo entero: su dibujo, sus objetos, su
        /// sitio en el mundo y, si toca, sus choques.
        /// </summary>
        public TrozoConstruido Construir(TrozoPreparado p, bool conChoques)
        {
            // The root is placed at 16 units per chunk coordinate, so chunk (2, -1, 0) sits at
            // local (32, -16, 0) under the parent.
            TrozoConstruido t = new TrozoConstruido { Clave = p.Clave, X = p.X, Y = p.Y, Z = p.Z, Cajas = p.Cajas };
            t.Raiz = new GameObject($"Trozo {p.X},{p.Y},{p.Z}");
            t.Raiz.transform.SetParent(_padre, false);
            t.Raiz.transform.localPosition = new Vector3(p.X * 16, p.Y * 16, p.Z * 16);
            foreach (GrupoPreparado g in p.Grupos)
            {
                MeshRenderer dibujo = CrearDibujo(g, t.Raiz.transform, $"Trozo {p.X},{p.Y},{p.Z}", out Mesh malla, out long indices);
                t.Mallas.Add(malla);
                t.Vertices += g.Vertices.Length;
                // An estimate of 32 bytes per vertex (position 12, normal 12, UV 8) plus index
                // bytes: 1000 vertices and 3000 16-bit indices give 32000 + 6000 = 38000.
                t.BytesDeMalla += g.Vertices.Length * 32L + indices * (malla.indexFormat == IndexFormat.UInt32 ? 4 : 2);
                t.Renderizadores.Add(dibujo);
                // The shadow mode is saved at the same index as its renderer so Poner can restore
                // it after hiding.
                t.SombrasOriginales.Add(dibujo.shadowCastingMode);
            }
            // Los primeros renderizadores son los de las celdas; detrás van los de los objetos.
            t.RenderizadoresDeCeldas = t.Renderizadores.Count;
            t.Triangulos = p.Triangulos;
            // Objects come after the count of cell renderers is taken, so their renderers fall at
            // indices from RenderizadoresDeCeldas onward.
            if (p.Datos != null)
                foreach (ObjetoDelMundo o in p.Datos.Objetos) CrearObjeto(o, t);
            if (conChoques) CrearChoques(t);
            return t;
        }

        /// <summary>Un grupo mallado hecho objeto de Unity: su malla, sus materiales y sus sombras.
        /// Devuelve también la malla y cuántos índices lleva.</summary>
        private MeshRenderer CrearDibujo(GrupoPreparado g, Transform padre, string nombreDeLaMalla, out Mesh malla, out long indices)
        {
            GameObject objeto = new GameObject("Dibujo");
            // A group number outside the palette gets a default GrupoDeDibujo, with its default
            // layer and shadow settings.
            GrupoDeDibujo grupo = g.Grupo >= 0 && g.Grupo < _paleta.GruposDeDibujo.Length ? _paleta.GruposDeDibujo[g.Grupo] : new GrupoDeDibujo();
            objeto.layer = grupo.Capa;
            objeto.transform.SetParent(padre, false);
            malla = new Mesh { name = nombreDeLaMalla };
            // Con más de 65535 vértices no bastan índices de 16 bits.
            if (g.Vertices.Length > 65535) malla.indexFormat = IndexFormat.UInt32;
            malla.SetVertices(g.Vertices);
            malla.SetNormals(g.Normales);
            malla.SetUVs(0, g.Uvs);
            if (g.Profundidades != null) malla.SetUVs(1, g.Profundidades);
            // One submesh per material batch, in the order GrupoPreparado keeps them, so submesh i
            // uses material i.
            malla.subMeshCount = g.Indices.Length;
            Material[] mats = new Material[g.Indices.Length];
            indices = 0;
            for (int i = 0; i < g.Indices.Length; i++)
            {
                // Bounds are not recalculated on each submesh; RecalculateBounds runs once after
                // all of them.
                malla.SetTriangles(g.Indices[i], i, false);
                mats[i] = MaterialDe(g.Materiales[i]);
                indices += g.Indices[i].Length;
            }
            malla.RecalculateBounds();
            // Passing true frees the CPU-side copy of the mesh data, so the mesh cannot be read
            // back from script afterwards.
            malla.UploadMeshData(true);
            objeto.AddComponent<MeshFilter>().sharedMesh = malla;
            MeshRenderer dibujo = objeto.AddComponent<MeshRenderer>();
            dibujo.sharedMaterials = mats;
            dibujo.shadowCastingMode = (ShadowCastingMode)grupo.Sombras;
            dibujo.receiveShadows = grupo.RecibeSombras;
            return dibujo;
        }

        /// <summary>
        /// Only the cell renderers are reapplied; object cutting is left as it was.
        /// </summary>
        public static void QuitarCorte(TrozoConstruido t)
        {
            BorrarDibujoDelCorte(t);
            t.Cortado = false;
            AplicarVisibilidad(t, false);
        }

        /// <summary>Tira el dibujo cortado y con él sus mallas.</summary>
        private static void BorrarDibujoDelCorte(TrozoConstruido t)
        {
            // Meshes made with new are not destroyed along with their GameObject, so they are
            // destroyed one by one here.
            foreach (Mesh m in t.MallasDelCorte) if (m != null) UnityEngine.Object.Destroy(m);
            t.MallasDelCorte.Clear();
            t.RenderizadoresDelCorte.Clear();
            if (t.Corte != null) UnityEngine.Object.Destroy(t.Corte);
            t.Corte = null;
        }

        /// <summary>Enciende los choques del trozo, o los crea si aún no existían.</summary>
        public void CrearChoques(TrozoConstruido t)
        {
            // A second call only turns the existing colliders back on; the boxes are not rebuilt
            // even if Cajas has changed.
            if (t.Choques != null) { t.Choques.SetActive(true); return; }

            t.Choques = new GameObject("Choques");
            t.Choques.transform.SetParent(t.Raiz.transform, false);
            // Un objeto por grupo, para ponerles la capa y la etiqueta que toquen.
            Dictionary<int, GameObject> porGrupo = new Dictionary<int, GameObject>();
            foreach (CajaDeTrozo caja in t.Cajas)
            {
                GameObject hueco;
                if (!porGrupo.TryGetValue(caja.Grupo, out hueco))
                {
                    // Layer, tag and trigger flag are read only once, when the first box of a
                    // group creates its holder object.
                    ColisionDeCelda grupo = _choques.Grupos[caja.Grupo];
                    hueco = new GameObject(grupo.Trigger ? "Choques (trigger)" : "Choques (sólido)");
                    hueco.layer = (int)grupo.Capa;
                    PonerEtiqueta(hueco, grupo.Etiqueta);
                    hueco.transform.SetParent(t.Choques.transform, false);
                    porGrupo[caja.Grupo] = hueco;
                }
                ColisionDeCelda g = _choques.Grupos[caja.Grupo];
                BoxCollider c = hueco.AddComponent<BoxCollider>();
                // A box is stored as a corner and a size while BoxCollider wants a centre: X = 2
                // and AX = 4 give centre 4 and size 4, covering 2 to 6.
                c.center = new Vector3(caja.X + caja.AX * 0.5f, caja.Y + caja.AY * 0.5f, caja.Z + caja.AZ * 0.5f);
                c.size = new Vector3(caja.AX, caja.AY, caja.AZ);
                c.isTrigger = g.Trigger;
                c.sharedMaterial = MaterialFisicoDe(g.MaterialFisico);
                _creados?.Add(c);
                t.Colisionadores++;
            }
        }

        /// <summary>El dibujo de un trozo cortado: el trozo guarda sus mallas para tirarlas
        /// aparte.</summary>
        public void ConstruirCorte(TrozoConstruido t, TrozoPreparado p)
        {
            // Any earlier cut drawing is removed first, so calling this again replaces it instead
            // of stacking.
            BorrarDibujoDelCorte(t);
            if (t.Raiz == null) return;
            t.Corte = new GameObject("Dibujo cortado");
            t.Corte.transform.SetParent(t.Raiz.transform, false);
            foreach (GrupoPreparado g in p.Grupos)
            {
                MeshRenderer dibujo = CrearDibujo(g, t.Corte.transform, $"Trozo {p.X},{p.Y},{p.Z} (cortado)", out Mesh malla, out long _);
                t.MallasDelCorte.Add(malla);
                t.RenderizadoresDelCorte.Add(dibujo);
            }
            // With Cortado set, AplicarVisibilidad hides the uncut cell renderers and the cut
            // renderers show whenever the chunk is visible.
            t.Cortado = true;
            AplicarVisibilidad(t, false);
        }

        public static void PonerVisible(TrozoConstruido t, bool visible)
        {
            // Skips the work when nothing changes; otherwise both cell and object renderers are
            // reapplied.
            if (t.Visible == visible) return;
            t.Visible = visible;
            AplicarVisibilidad(t, true);
        }

        /// <summary>Enciende o apaga los renderizadores del trozo según esté visible y cortado.
        /// Los de los objetos solo si <paramref name="tambienObjetos"/>.</summary>
        private static void AplicarVisibilidad(TrozoConstruido t, bool tambienObjetos)
        {
            // The Math.Min guard keeps the loop inside the list when the stored count of cell
            // renderers exceeds the number of entries.
            int hasta = tambienObjetos ? t.Renderizadores.Count : Math.Min(t.RenderizadoresDeCeldas, t.Renderizadores.Count);
            for (int i = 0; i < hasta; i++)
            {
                Renderer r = t.Renderizadores[i];
                if (r == null) continue;
                bool deCeldas = i < t.RenderizadoresDeCeldas;
                // Cell renderers hide when the whole chunk is cut, object renderers when they are
                // in ObjetosCortados; all of them hide when the chunk is not visible.
                bool seVe = t.Visible && !(deCeldas ? t.Cortado : t.ObjetosCortados.Contains(r));
                Poner(r, t.SombrasOriginales[i], seVe);
            }
            foreach (Renderer r in t.RenderizadoresDelCorte)
                if (r != null) r.enabled = t.Visible;
        }

        /// <summary>Corta los objetos del trozo que diga <paramref name="cortar"/> y devuelve los
        /// que ya no lo están.</summary>
        public static void CortarObjetos(TrozoConstruido t, Func<Renderer, bool> cortar)
        {
            // Only object renderers are checked, and Poner is called only for those whose cut
            // state actually changes.
            for (int i = t.RenderizadoresDeCeldas; i < t.Renderizadores.Count; i++)
            {
                Renderer r = t.Renderizadores[i];
                if (r == null) continue;
                bool cortado = cortar(r);
                if (cortado == t.ObjetosCortados.Contains(r)) continue;
                if (cortado) t.ObjetosCortados.Add(r);
                else t.ObjetosCortados.Remove(r);
                Poner(r, t.SombrasOriginales[i], t.Visible && !cortado);
            }
        }

        /// <summary>Vuelve a esconder los objetos cortados que algo haya encendido de nuevo.</summary>
        public static void MantenerObjetosCortados(TrozoConstruido t)
        {
            foreach (Renderer r in t.ObjetosCortados)
            {
                // Renderers that are already off or shadow-only are left as they are; only ones
                // something has fully re-enabled are hidden again.
                if (r == null || !r.enabled || r.shadowCastingMode == ShadowCastingMode.ShadowsOnly) continue;
                int i = t.Renderizadores.IndexOf(r);
                // A renderer not found in the list is treated as originally casting shadows, so it
                // ends up shadow-only, not disabled.
                Poner(r, i >= 0 ? t.SombrasOriginales[i] : ShadowCastingMode.On, false);
            }
        }

        /// <summary>Lo que no se ve sigue dando sombra si la daba: se queda solo en sombra.</summary>
        private static void Poner(Renderer r, ShadowCastingMode original, bool seVe)
        {
            // Three outcomes: shown with the original mode; hidden and originally Off, so
            // disabled; otherwise enabled but shadows-only, e.g. original On hidden gives
            // ShadowsOnly.
            if (seVe) { r.enabled = true; r.shadowCastingMode = original; return; }
            if (original == ShadowCastingMode.Off) { r.enabled = false; return; }
            r.enabled = true;
            r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }

        /// <summary>Tira el trozo entero: mallas, objetos y choques.</summary>
        public void Destruir(TrozoConstruido t)
        {
            BorrarDibujoDelCorte(t);
            t.Cortado = false;
            t.ObjetosCortados.Clear();
            foreach (Mesh m in t.Mallas) if (m != null) UnityEngine.Object.Destroy(m);
            t.Mallas.Clear();
            if (t.Raiz != null)
            {
                // Colliders leave the shared set before the root goes, including those on inactive
                // objects, so the set keeps no destroyed entries.
                if (_creados != null)
                    foreach (Collider c in t.Raiz.GetComponentsInChildren<Collider>(true)) _creados.Remove(c);
                UnityEngine.Object.Destroy(t.Raiz);
            }
            t.Raiz = null;
            t.Choques = null;
        }

        private void CrearObjeto(ObjetoDelMundo o, TrozoConstruido t)
        {
            // A template number past the end of the list skips the object with a warning that is
            // logged once per number.
            if (o.Plantilla >= _cabecera.Plantillas.Count)
            { Avisar($"Un objeto usa la plantilla {o.Plantilla}, que no existe."); return; }

            PlantillaDeObjeto pl = _cabecera.Plantillas[(int)o.Plantilla];
            GameObject raiz = new GameObject(pl.Nombre);
            raiz.transform.SetParent(t.Raiz.transform, false);
            // SetPositionAndRotation takes world space, while the scale below is local to the new
            // parent.
            raiz.transform.SetPositionAndRotation(new Vector3(o.PX, o.PY, o.PZ), new Quaternion(o.GX, o.GY, o.GZ, o.GW));
            raiz.transform.localScale = new Vector3(o.EX, o.EY, o.EZ);
            t.Objetos++;

            // Si alguna pieza lleva dibujo, sus colisionadores no se apuntan como del grupo.
            bool piezasConDibujo = false;
            // If any piece of the template draws, none of its colliders go into
            // ColisionadoresDeGrupo.
            foreach (PiezaDeObjeto pieza in pl.Piezas) piezasConDibujo |= pieza.Dibujo != null;

            foreach (PiezaDeObjeto pieza in pl.Piezas)
            {
                GameObject objeto = new GameObject(pieza.Nombre);
                objeto.layer = (int)pieza.Capa;
                PonerEtiqueta(objeto, pieza.Etiqueta);
                objeto.transform.SetParent(raiz.transform, false);
                // Lugar holds ten floats: position at 0 to 2, rotation as x, y, z, w at 3 to 6,
                // scale at 7 to 9.
                float[] l = pieza.Lugar;
                objeto.transform.localPosition = new Vector3(l[0], l[1], l[2]);
                objeto.transform.localRotation = new Quaternion(l[3], l[4], l[5], l[6]);
                objeto.transform.localScale = new Vector3(l[7], l[8], l[9]);

                if (pieza.Dibujo != null)
                {
                    DibujoDePieza d = pieza.Dibujo;
                    MeshFilter filtro = objeto.AddComponent<MeshFilter>();
                    filtro.sharedMesh = MallaDe(d.Malla);
                    MeshRenderer dibujo = objeto.AddComponent<MeshRenderer>();
                    Material[] mats = new Material[d.Materiales.Length];
                    for (int i = 0; i < mats.Length; i++) mats[i] = MaterialDe(d.Materiales[i]);
                    dibujo.sharedMaterials = mats;
                    dibujo.shadowCastingMode = (ShadowCastingMode)d.Sombras;
                    dibujo.receiveShadows = d.RecibeSombras;
                    t.Renderizadores.Add(dibujo);
                    // La sombra de origen, para devolvérsela cuando deje de estar cortado.
                    t.SombrasOriginales.Add(dibujo.shadowCastingMode);
                    // Triangles are counted only when the mesh number is inside the palette and
                    // has a triangle table.
                    if (d.Malla >= 0 && d.Malla < _paleta.TriangulosDeLasMallas.Length
                     && _paleta.TriangulosDeLasMallas[d.Malla] != null)
                        t.TriangulosDeObjetos += _paleta.TriangulosDeLasMallas[d.Malla].Dibujados(d.Materiales.Length);
                }

                foreach (ColisionadorDePieza c in pieza.Colisionadores)
                {
                    Collider col = CrearColisionador(objeto, c);
                    // An unknown shape returns null, so it is neither tracked nor counted.
                    if (col != null)
                    {
                        _creados?.Add(col);
                        t.Colisionadores++;
                        if (!piezasConDibujo) t.ColisionadoresDeGrupo.Add(col);
                    }
                }
            }
        }

        private Collider CrearColisionador(GameObject objeto, ColisionadorDePieza c)
        {
            Collider col;
            switch (c.Forma)
            {
                // Shape codes: 0 box, 1 sphere, 2 capsule, 3 mesh.
                case 0:
                    BoxCollider caja = objeto.AddComponent<BoxCollider>();
                    caja.center = new Vector3(c.Centro[0], c.Centro[1], c.Centro[2]);
                    caja.size = new Vector3(c.Tamano[0], c.Tamano[1], c.Tamano[2]);
                    col = caja;
                    break;
                case 1:
                    SphereCollider esfera = objeto.AddComponent<SphereCollider>();
                    esfera.center = new Vector3(c.Centro[0], c.Centro[1], c.Centro[2]);
                    esfera.radius = c.Radio;
                    col = esfera;
                    break;
                case 2:
                    CapsuleCollider cap = objeto.AddComponent<CapsuleCollider>();
                    cap.center = new Vector3(c.Centro[0], c.Centro[1], c.Centro[2]);
                    cap.radius = c.Radio;
                    cap.height = c.Alto;
                    cap.direction = (int)c.Direccion;
                    col = cap;
                    break;
                case 3:
                    MeshCollider mc = objeto.AddComponent<MeshCollider>();
                    Mesh sustituta = c.NumeroDeMalla >= 0 && c.NumeroDeMalla < _paleta.MallasParaChocar.Length
                                   ? _paleta.MallasParaChocar[c.NumeroDeMalla] : null;
                    // A dedicated collision mesh with the same number is used first; otherwise the
                    // drawing mesh is used.
                    mc.sharedMesh = sustituta != null ? sustituta : MallaDe(c.NumeroDeMalla);
                    mc.convex = c.Convexo;
                    col = mc;
                    break;
                default:
                    Avisar($"Forma de colisionador desconocida: {c.Forma}.");
                    return null;
            }
            MeshCollider malla = col as MeshCollider;
            // Unity does not allow a non-convex mesh collider as a trigger, so the flag is applied
            // only to the other colliders.
            if (malla == null || malla.convex) col.isTrigger = c.Trigger;
            col.sharedMaterial = MaterialFisicoDe(c.MaterialFisico);
            return col;
        }

        private void PonerEtiqueta(GameObject objeto, int etiqueta)
        {
            if (etiqueta < 0 || etiqueta >= _paleta.Etiquetas.Length) return;
            string tag = _paleta.Etiquetas[etiqueta];
            // An empty tag and "Untagged" leave the object's tag alone.
            if (string.IsNullOrEmpty(tag) || tag == "Untagged") return;
            try { objeto.tag = tag; }
            catch (UnityException) { Avisar("La etiqueta «" + tag + "» no existe en el proyecto: esos objetos se quedan sin etiqueta."); }
        }

        private Material MaterialDe(int numero)
        {
            return numero >= 0 && numero < _paleta.Materiales.Length ? _paleta.Materiales[numero] : null;
        }

        private Mesh MallaDe(int numero)
        {
            return numero >= 0 && numero < _paleta.Mallas.Length ? _paleta.Mallas[numero] : null;
        }

        private PhysicMaterial MaterialFisicoDe(int numero)
        {
            return numero >= 0 && numero < _paleta.MaterialesFisicos.Length ? _paleta.MaterialesFisicos[numero] : null;
        }

        /// <summary>El mismo aviso no se repite: con cinco puertas de más, avisar cinco veces no
        /// dice nada distinto a una sola.</summary>
        private void Avisar(string texto)
        {
            // Messages are compared by exact text, so ones that carry different numbers are each
            // logged once.
            if (_avisos.Add(texto)) Debug.LogWarning("[MundoPorTrozos] " + texto);
        }
    }
}
