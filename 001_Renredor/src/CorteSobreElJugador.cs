using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Renredor.Mundo;
using UnityEngine;

/// <summary>
/// Corta los trozos del mundo alrededor y por encima del personaje para que se le vea.
/// <para>Los trozos afectados se vuelven a preparar en segundo plano sin las celdas que caen dentro de
/// las cajas de corte y se ponen en el hilo principal. Las cajas son la de la zona del personaje y las
/// de los grupos construidos que la tocan y están por encima de su cabeza.</para>
/// <para>Los objetos de los trozos cuyo centro cae dentro de esas cajas también se cortan y se
/// mantienen cortados mientras haga falta.</para>
/// </summary>
public sealed class CorteSobreElJugador
{
    /// <summary>
    /// Worker threads only read _datos and _apariencia. Everything else is touched only on the
    /// thread that calls Actualizar.
    /// </summary>
    private readonly ConcurrentDictionary<long, DatosDeTrozo> _datos;
    // Los que tengo vivos.
    private readonly Dictionary<long, TrozoConstruido> _construidos;
    private readonly AparienciaParaMallar _apariencia;

    private readonly ConstructorDeTrozos _constructor;

    /// <summary>
    /// Worker results are drained by Poner on the calling thread.
    /// </summary>
    private readonly ConcurrentQueue<Hecho> _hechos = new ConcurrentQueue<Hecho>();

    private readonly Func<int, int, int, ushort> _tipo;

    private readonly Dictionary<long, List<CajaDeCeldas>> _partes = new Dictionary<long, List<CajaDeCeldas>>();
    /// <summary>
    /// Per-chunk version. Any bump makes older queued results be discarded.
    /// </summary>
    private readonly Dictionary<long, int> _veces = new Dictionary<long, int>();
    private readonly HashSet<long> _conObjetosCortados = new HashSet<long>();
    /// <summary>
    /// Replaced, never modified, so the list handed to a worker stays a stable snapshot.
    /// </summary>
    private List<CajaDeCeldas> _cajas = new List<CajaDeCeldas>();
    private CajaDeCeldas _cajaDelTrigger = CajaDeCeldas.Nada;

    // La altura de los pies del personaje con la que se calcularon las cajas.
    private float _pies = float.NaN;

    /// <summary>
    /// Read from pool threads.
    /// </summary>
    private volatile bool _parado;
    /// <summary>
    /// Only the first failed cut is logged per instance.
    /// </summary>
    private bool _avisado;

    private struct Hecho
    {
        public long Clave;
        public int Vez;
        public TrozoPreparado Trozo;
    }

    /// <summary>A partir de qué altura sobre los pies del personaje se miran los grupos de encima.</summary>
    private const float PorEncimaDeLaCabeza = 2.5f;

    /// <summary>Holgura para decidir si dos cajas se tocan.</summary>
    private const float Margen = 0.05f;

    public CorteSobreElJugador(ConcurrentDictionary<long, DatosDeTrozo> datos, Dictionary<long, TrozoConstruido> construidos, AparienciaParaMallar apariencia, ConstructorDeTrozos constructor, Func<int, int, int, ushort> tipo)
    {
        _datos = datos;
        _construidos = construidos;
        _apariencia = apariencia;
        _constructor = constructor;
        _tipo = tipo;
    }
    
    /// <summary>Vuelve a repasar el corte con la zona del personaje y la altura de sus pies.</summary>
    /// <remarks>
    /// Solo se recalculan las cajas cuando cambia la caja de la zona o los pies se mueven; los trozos
    /// ya preparados se ponen siempre y los objetos cortados se mantienen cortados.
    /// </remarks>
    public void Actualizar(Bounds? zona, float pies)
    {
        CajaDeCeldas cajaDelTrigger = CajaDeCeldas.Nada;
        if (zona.HasValue)
        {
            Vector3 min = zona.Value.min;
            Vector3 max = zona.Value.max;
            cajaDelTrigger = CajaDeCeldas.QueToca(min.x, min.y, min.z, max.x, max.y, max.z);
        }
        // Los construidos no se mueven de un frame a otro: si la caja del trigger es la de antes y los
        // pies no se han movido, no hay nada que mirar.
        if (cajaDelTrigger != _cajaDelTrigger || !(Mathf.Abs(pies - _pies) < 0.1f))
        {
            _cajaDelTrigger = cajaDelTrigger;
            _pies = pies;
            // La zona del trigger y las cajas de los grupos de encima de la cabeza que la tocan.
            List<Bounds> hechasPorGrupos = new List<Bounds>();
            List<CajaDeCeldas> nuevas = new List<CajaDeCeldas>();
            if (zona.HasValue)
            {
                // The zone itself is entry 0. It is kept for cutting objects, but its cells come
                // from QueToca, so the loop starts at 1 and applies centre-inside cells only to
                // group boxes.
                hechasPorGrupos.Add(zona.Value);
                hechasPorGrupos.AddRange(CajasDeLosGrupos(zona.Value, pies + PorEncimaDeLaCabeza));
                nuevas.Add(cajaDelTrigger);
                for (int i = 1; i < hechasPorGrupos.Count; i++)
                {
                    Bounds b = hechasPorGrupos[i];
                    nuevas.Add(CajaDeCeldas.ConCentroDentro(b.min.x, b.min.y, b.min.z, b.max.x, b.max.y, b.max.z));
                }
            }
            // Boxes are compared after merging, so equivalent sets trigger no rebuild. A null zone
            // leaves the list empty, which removes every cut.
            nuevas = CorteDeTrozos.Juntas(nuevas);
            if (!CorteDeTrozos.Iguales(nuevas, _cajas))
            {
                _cajas = nuevas;
                Recalcular();
            }
            CortarObjetos(hechasPorGrupos);
        }
        // Runs every call, so finished work is placed even when nothing was recalculated.
        Poner();
        // Estén quietos o no.
        foreach (long clave in _conObjetosCortados)
        {
            if (_construidos.TryGetValue(clave, out TrozoConstruido trozo))
            {
                ConstructorDeTrozos.MantenerObjetosCortados(trozo);
            }
        }
    }

    /// <summary>Deja de preparar trozos en segundo plano.</summary>
    public void Parar()
    {
        _parado = true;
    }
    
    /// <summary>
    /// Las cajas (en mundo) de los grupos que tocan la zona: las de los que están por debajo de
    /// <paramref name="encima"/>, y por cada uno la unión de los grupos de encima que se tocan con él.
    /// </summary>
    private List<Bounds> CajasDeLosGrupos(Bounds zona, float encima)
    {
        List<Bounds> solapados = new List<Bounds>();
        List<Bounds> suelos = new List<Bounds>();
        Vector3 min = zona.min;
        Vector3 max = zona.max;
        CajaDeCeldas pisa = CajaDeCeldas.QueToca(min.x, min.y, min.z, max.x, max.y, max.z);
        // Se miran los grupos de los trozos de alrededor: los que empiezan por encima de la altura dada
        // y los que tocan la zona.
        foreach (long clave in CorteDeTrozos.TrozosAfectados(pisa.Ampliada(16)))
        {
            if (_construidos.TryGetValue(clave, out TrozoConstruido trozo))
            {
                foreach (Collider c in trozo.ColisionadoresDeGrupo)
                {
                    if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    Bounds caja = c.bounds;
                    if (caja.min.y >= encima - Margen)
                    {
                        suelos.Add(caja);
                    }
                    if (Solapan(caja, zona, 0f))
                    {
                        solapados.Add(caja);
                    }
                }
            }
        }
        List<Bounds> resultado = new List<Bounds>();
        bool[] pintado = new bool[suelos.Count];
        // pintado is shared across starting boxes, so each above-head group joins only one union.
        // A start that reaches only painted groups adds nothing.
        foreach (Bounds inicial in solapados)
        {
            if (inicial.min.y < encima - Margen)
            {
                resultado.Add(inicial);
            }
            bool conUna = false;
            Bounds unida = default(Bounds);
            Queue<Bounds> cola = new Queue<Bounds>();
            cola.Enqueue(inicial);
            while (cola.Count > 0)
            {
                Bounds b = cola.Dequeue();
                for (int i = 0; i < suelos.Count; i++)
                {
                    if (!pintado[i] && Solapan(b, suelos[i], Margen))
                    {
                        pintado[i] = true;
                        if (conUna)
                        {
                            // The union is one enclosing box and can cover space between the
                            // groups.
                            unida.Encapsulate(suelos[i]);
                        }
                        else
                        {
                            unida = suelos[i];
                            conUna = true;
                        }
                        cola.Enqueue(suelos[i]);
                    }
                }
            }
            if (conUna)
            {
                resultado.Add(unida);
            }
        }
        return resultado;
    }
    
    /// <summary> Si `a` y `b` se solapan en los 3 ejes, con la holgura dada </summary>
    private static bool Solapan(Bounds a, Bounds b, float margen)
    {
        // Strict comparisons mean that with zero slack, boxes sharing only a face do not overlap.
        // A slack of 0.05 lets faces up to 0.05 apart count.
        return a.min.x - margen < b.max.x && a.max.x + margen > b.min.x
            && a.min.y - margen < b.max.y && a.max.y + margen > b.min.y
            && a.min.z - margen < b.max.z && a.max.z + margen > b.min.z;
    }

    /// <summary>Pone a cada grupo qué corresponde según las cajas que le tocan y qué tiene puesto ya.</summary>
    private void Recalcular()
    {
        // Chunks that are cut now are included so that those no longer touched get their cut
        // removed.
        HashSet<long> aMirar = new HashSet<long>(_partes.Keys);
        aMirar.UnionWith(CorteDeTrozos.TrozosAfectados(_cajas));
        foreach (long clave in aMirar)
        {
            Trozos.Descomponer(clave, out int x, out int y, out int z);
            List<CajaDeCeldas> partes = CorteDeTrozos.ParteDe(_cajas, x, y, z);
            if (partes.Count == 0 || !_construidos.ContainsKey(clave) || !CorteDeTrozos.HayQueCortar(partes, _tipo, _apariencia.Liquido))
            {
                Quitar(clave);
                continue;
            }
            if (_partes.TryGetValue(clave, out List<CajaDeCeldas> actuales) && CorteDeTrozos.Iguales(actuales, partes))
            {
                continue;
            }
            _partes[clave] = partes;
            // Versions start at 1 and keep growing, because Quitar bumps them instead of removing
            // them.
            int vez = (_veces.TryGetValue(clave, out int v) ? v : 0) + 1;
            _veces[clave] = vez;
            // The whole box list is passed because the mesher can ask for other chunk keys, and
            // those are cut with the same boxes.
            Pedir(clave, _cajas, vez);
        }
    }

    /// <summary>
    /// Corta los objetos de los trozos afectados cuyo centro cae dentro de alguna de las cajas
    /// escondidas, y apunta qué trozos tienen objetos cortados.
    /// </summary>
    private void CortarObjetos(List<Bounds> escondido)
    {
        // Previously cut chunks are revisited so they are re-evaluated once they leave the boxes.
        // Chunks no longer built are dropped.
        HashSet<long> pasados = new HashSet<long>(_conObjetosCortados);
        pasados.UnionWith(CorteDeTrozos.TrozosAfectados(_cajas));
        foreach (long clave in pasados)
        {
            if (!_construidos.TryGetValue(clave, out TrozoConstruido trozo))
            {
                _conObjetosCortados.Remove(clave);
                continue;
            }
            // Se corta el renderer cuyo centro cae dentro de una de las cajas.
            ConstructorDeTrozos.CortarObjetos(trozo, delegate (Renderer r)
            {
                Vector3 centro = r.bounds.center;
                foreach (Bounds b in escondido)
                {
                    if (b.Contains(centro))
                    {
                        return true;
                    }
                }
                return false;
            });
            if (trozo.ObjetosCortados.Count > 0)
            {
                _conObjetosCortados.Add(clave);
            }
            else
            {
                _conObjetosCortados.Remove(clave);
            }
        }
    }
    
    /// <summary> Prepara en segundo plano el trozo cortado por las cajas dadas. </summary>
    private void Pedir(long clave, List<CajaDeCeldas> cajas, int vez)
    {
        ThreadPool.QueueUserWorkItem(delegate (object _)
        {
            if (_parado)
            {
                return;
            }
            TrozoPreparado preparado = ConstructorDeTrozos.PrepararDibujo(clave, delegate (long k)
            {
                if (!_datos.TryGetValue(k, out DatosDeTrozo datos))
                {
                    // Missing chunk data yields null for the mesher.
                    return null;
                }
                return CorteDeTrozos.Cortar(datos, cajas, _apariencia.Liquido);
            }, _apariencia);
            // Results with an error are queued too. Poner decides what to do with them.
            _hechos.Enqueue(new Hecho { Clave = clave, Vez = vez, Trozo = preparado });
        });
    }

    /// <summary> Pongo a los que estaban pedidos; se descartan las versiones viejas. </summary>
    private void Poner()
    {
        while (_hechos.TryDequeue(out Hecho h))
        {
            long clave = h.Clave;
            // Skipped if the chunk is no longer cut, a newer request or Quitar has bumped its
            // version, or it is no longer built.
            if (!_partes.ContainsKey(clave) || !_veces.TryGetValue(clave, out int vez) || vez != h.Vez || !_construidos.TryGetValue(clave, out TrozoConstruido trozo))
            {
                continue;
            }
            if (h.Trozo.Error != null)
            {
                if (!_avisado)
                {
                    _avisado = true;
                    Debug.LogWarning(string.Format("[Mundo] No se pudo cortar el trozo ({0}, {1}, {2}) encima del jugador: {3}", h.Trozo.X, h.Trozo.Y, h.Trozo.Z, h.Trozo.Error));
                }
                // On error the chunk keeps whatever it already shows.
                continue;
            }
            _constructor.ConstruirCorte(trozo, h.Trozo);
        }
    }

    /// <summary> Quita el corte del trozo y descarta lo que estuviera pedido para él. </summary>
    private void Quitar(long clave)
    {
        if (!_partes.Remove(clave))
        {
            return;
        }
        // The bump makes Poner drop any result still in flight for this chunk.
        _veces[clave] = (_veces.TryGetValue(clave, out int v) ? v : 0) + 1;
        if (_construidos.TryGetValue(clave, out TrozoConstruido trozo))
        {
            ConstructorDeTrozos.QuitarCorte(trozo);
        }
    }
}
