/*
 * Builds the island on the client from map data sent by the server. It then hides chunks the
 * camera cannot see and tints the view under water. When scene "01_Main" loads it creates itself
 * on a new object, holds physics in script mode, loads the palette and asks the server for the
 * map, repeating until a map info message is accepted. Chunks are decoded into a concurrent
 * dictionary, and once decoded plus broken chunks reach the announced count, worker threads
 * prepare them into a queue that Update drains within a per-frame time budget. After every decoded
 * chunk is handled, physics resumes, Listo is set and MundoListo fires; from then on the camera's
 * chunk drives visibility and the player's vision area drives the cut.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Renredor.Client.PacketHandlers;
using Renredor.Mundo;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;

public class MundoDelServidor : MonoBehaviour
{
    private const string RutaDeLaPaleta = "PaletaDelMundo";
    /// <summary>
    /// Interval between repeated map requests while no map info has been accepted.
    /// </summary>
    private const float SegundosParaVolverAPedir = 5f;
    /// <summary>
    /// After this many seconds without map info, a single warning is logged.
    /// </summary>
    private const float SegundosParaAvisar = 20f;
    /// <summary>
    /// Time budget per frame for turning prepared chunks into built ones.
    /// </summary>
    private const float MilisegundosPorFrame = 8f;
    /// <summary>
    /// Subtracted from the player's y to give the height passed to the cut.
    /// </summary>
    private const float PiesBajoLaPosicion = 1f;

    private PaletaDeTrozos _paleta;
    private CabeceraDelMundo _cabecera;
    private AparienciaParaMallar _apariencia;
    private GruposDeChoque _choques;
    private ConstructorDeTrozos _constructor;
    private float[] _altosDeLiquido;
    private VistaBajoElAgua _bajoElAgua;

    /// <summary>
    /// Read by the worker threads between chunks; volatile so they see the value OnDestroy sets.
    /// </summary>
    private volatile bool _parar;
    /// <summary>
    /// Chunks whose decoding threw; they count toward the announced total so a bad chunk cannot
    /// stall the start.
    /// </summary>
    private int _rotos;
    /// <summary>
    /// Prepared chunks taken off the queue, failed ones included, compared with the decoded count
    /// to finish.
    /// </summary>
    private int _hechos;
    /// <summary>
    /// Set once the workers start; later chunks are ignored and Update drains the results.
    /// </summary>
    private bool _preparando;
    /// <summary>
    /// Set when the map cannot be used; stops repeated requests and makes incoming map messages be
    /// ignored.
    /// </summary>
    private bool _sinSalida;
    private bool _avisado;
    private float _empezo;

    private SimulationMode _simulacionDeAntes;
    /// <summary>
    /// Guards PararFisica and ReanudarFisica so the saved mode is neither overwritten nor restored
    /// twice.
    /// </summary>
    private bool _fisicaParada;

    /// <summary>
    /// Camera whose background is tinted under water, with its original flags and color to put
    /// back.
    /// </summary>
    private Camera _camaraDelFondo;
    private CameraClearFlags _fondoOriginal;
    private Color _colorDeFondoOriginal;

    public static event Action MundoListo;

    public static bool Listo { get; private set; }

    public static MundoDelServidor Instancia { get; private set; }

    /// <summary>
    /// Runs before the first scene load; removing the handler before adding keeps a single
    /// subscription.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Apuntarse()
    {
        SceneManager.sceneLoaded -= AlCargarEscena;
        SceneManager.sceneLoaded += AlCargarEscena;
    }

    static void AlCargarEscena(Scene escena, LoadSceneMode modo)
    {
        // Only scene "01_Main" gets the object, and only when no instance exists.
        if (escena.name != "01_Main" || Instancia != null)
        {
            return;
        }
        var yo = new GameObject("Mundo del servidor");
        SceneManager.MoveGameObjectToScene(yo, escena);
        yo.AddComponent<MundoDelServidor>();
    }

    void Awake()
    {
        Instancia = this;
        Listo = false;
        _empezo = Time.realtimeSinceStartup;

        // Physics stays in script mode until the island's colliders exist, so nothing falls before
        // the ground is built.
        PararFisica();
        gameObject.AddComponent<AhogoDelJugador>();
        gameObject.AddComponent<AndarEnElAgua>();

        RaicesDelMapa.Quitar(
            gameObject.scene,
            false,
            out List<GameObject> quitadas,
            out List<GameObject> quedadas);
        if (quitadas.Count > 0)
        {
            UnityEngine.Debug.LogWarning($"[Mundo] Apagadas {quitadas.Count} raíces del mapa que había en la escena ({string.Join(", ", quitadas.ConvertAll(r => r.name))}): la isla se crea en Renredor.World y llega del servidor.");
        }

        // Subscribed before the first request so the reply cannot be missed.
        OnMapInfoHandler.OnMapInfo += AlLlegarInfo;
        OnMapChunkHandler.OnMapChunk += AlLlegarTrozo;

        // Without a usable palette no request is sent; SinMapa has set _sinSalida, so Update does
        // not ask again.
        if (!PrepararPaleta())
        {
            return;
        }
        Pedir();
    }

    void OnEnable()
    {
        // Render callbacks and player events are tied to enable state, and disabling also restores
        // a tinted background.
        Camera.onPreRender += AntesDePintar;
        Camera.onPostRender += DespuesDePintar;
        PlayersManager.OnLocalPlayerReady += AlAparecerElJugador;
    }

    void OnDisable()
    {
        Camera.onPreRender -= AntesDePintar;
        Camera.onPostRender -= DespuesDePintar;
        PlayersManager.OnLocalPlayerReady -= AlAparecerElJugador;
        RecuperarFondo();
    }

    private void AlAparecerElJugador(Transform jugador)
    {
        _jugador = jugador;
        // Clears the cached collider so ZonaDeVision looks it up again on the new player.
        _vision = null;
    }

    void OnDestroy()
    {
        // Workers stop at their next check; each join waits at most 200 ms, and the threads are
        // background threads.
        _parar = true;
        _corte?.Parar();
        foreach (Thread hilo in _hilos)
        {
            hilo.Join(200);
        }
        OnMapInfoHandler.OnMapInfo -= AlLlegarInfo;
        OnMapChunkHandler.OnMapChunk -= AlLlegarTrozo;
        // Restores physics if the island never finished.
        ReanudarFisica();

        // Statics are cleared only while they still point at this instance.
        if (Instancia == this)
        {
            Instancia = null;
            Listo = false;
        }
    }

    void Update()
    {
        // The request loop runs only until map info is accepted, because _esperados stays -1 until
        // then.
        if (!Listo && !_sinSalida && _esperados < 0)
        {
            float ahora = Time.realtimeSinceStartup;
            if (NetworkClient.Instance == null)
            {
                _sinSalida = true;
                UnityEngine.Debug.LogWarning("[Mundo] No hay isla: no hay conexión con el servidor (¿se le dio a Play directamente en 01_Main, sin entrar por el login?). El cliente solo construye la isla que le manda el servidor.");
                return;
            }
            if (!_avisado && ahora - _empezo >= SegundosParaAvisar)
            {
                _avisado = true;
                UnityEngine.Debug.LogWarning($"[Mundo] El servidor no ha mandado el mapa en {SegundosParaAvisar:0} s (¿es un servidor de antes?): se le sigue pidiendo cada {SegundosParaVolverAPedir:0} s.");
            }
            // Awake's request sets _pedido, so with a request at 0 s Update sends the next one at
            // 5 s, then at 10 s, and so on.
            if (ahora - _pedido >= SegundosParaVolverAPedir)
            {
                Pedir();
            }
        }

        // Each frame drains part of the prepared queue until the island is finished.
        if (_preparando && !Listo)
        {
            ConstruirLoPreparado();
        }

        Camera camara = Camera.main;
        if (Listo && camara != null && _construidos.Count > 0)
        {
            Vector3 p = camara.transform.position;
            var trozo = new Vector3Int(
                Trozos.TrozoDe(Mathf.FloorToInt(p.x)),
                Trozos.TrozoDe(Mathf.FloorToInt(p.y)),
                Trozos.TrozoDe(Mathf.FloorToInt(p.z)));
            // Visibility is recomputed only when the camera enters another chunk.
            if (trozo != _trozoDeLaCamara)
            {
                CalcularVisibles(trozo);
                _trozoDeLaCamara = trozo;
            }
        }

        if (Listo && _corte != null && _construidos.Count > 0)
        {
            // With no player the cut gets no area and a height of 0.
            _corte.Actualizar(ZonaDeVision(), _jugador != null ? _jugador.position.y - PiesBajoLaPosicion : 0f);
        }
    }

    /// <summary>Área que ve el jugador (su trigger de visión), o null sin jugador</summary>
    private Bounds? ZonaDeVision()
    {
        if (_jugador == null)
        {
            return null;
        }
        // The child "VisionTrigger" collider is cached; while it is missing, the lookup repeats
        // each call.
        if (_vision == null)
        {
            Transform trigger = _jugador.Find("VisionTrigger");
            _vision = trigger != null ? trigger.GetComponent<BoxCollider>() : null;
            if (_vision == null)
            {
                return null;
            }
        }
        // A disabled or inactive trigger counts as no area.
        if (!_vision.enabled || !_vision.gameObject.activeInHierarchy)
        {
            return null;
        }
        return _vision.bounds;
    }

    void LateUpdate()
    {
        Camera camara = Camera.main;
        // Depth is 0 with no main camera or before the underwater view exists.
        float hondura = camara != null && _bajoElAgua != null ? _bajoElAgua.HonduraDeLaCamara(camara) : 0f;

        // The background is restored when out of water, or when the main camera changed so the old
        // camera gets its own values back.
        if (hondura <= 0f || (_camaraDelFondo != null && _camaraDelFondo != camara))
        {
            RecuperarFondo();
        }
        if (hondura <= 0f)
        {
            return;
        }
        // Originals are saved only once, so later frames cannot save the tinted values.
        if (_camaraDelFondo == null)
        {
            _camaraDelFondo = camara;
            _fondoOriginal = camara.clearFlags;
            _colorDeFondoOriginal = camara.backgroundColor;
        }
        camara.clearFlags = CameraClearFlags.SolidColor;
        camara.backgroundColor = _bajoElAgua.ColorA(hondura);
    }

    private bool PrepararPaleta()
    {
        // A missing palette or one without a header leaves the header null.
        _paleta = Resources.Load<PaletaDeTrozos>(RutaDeLaPaleta);
        _cabecera = _paleta != null ? _paleta.LeerCabecera() : null;
        if (_cabecera is null)
        {
            SinMapa(
                $"falta la paleta del mundo (Resources/{RutaDeLaPaleta}), o es de antes y no lleva la cabecera: convierte la isla en Renredor.World («Renredor > Mundo > Convertir la isla y mandarla al servidor y al cliente»), que manda la paleta a este cliente",
                "The map could not be loaded. Please download the latest version of the game.");
            return false;
        }
        _apariencia = _paleta.ParaMallar();
        _choques = GruposDeChoque.Desde(_cabecera.Tipos);
        // The cut receives the live chunk dictionaries and so sees data as it arrives; the
        // underwater view reads depth through HonduraEn.
        _constructor = new ConstructorDeTrozos(_paleta, _cabecera, _choques, transform, null);
        _corte = new CorteSobreElJugador(_datos, _construidos, _apariencia, _constructor, (x, y, z) => TipoEn(x, y, z));
        _altosDeLiquido = EspesorDeLiquido.Altos(_apariencia);
        _bajoElAgua = new VistaBajoElAgua((p) => HonduraEn(p), _paleta.MaterialDelAgua());
        return true;
    }

    private void Pedir()
    {
        // The time is stored even when not connected, so Update waits a full interval before
        // trying again.
        _pedido = Time.realtimeSinceStartup;
        if (NetworkClient.Instance == null || !NetworkClient.Instance.IsConnected)
        {
            return;
        }
        NetworkClient.Instance.SendServer(new Net_MapRequest(), DeliveryMethod.ReliableOrdered);
    }

    private void AlLlegarInfo(Net_OnMapInfo mensaje)
    {
        // Only the first accepted info counts; later ones, or any after a failure, are ignored.
        if (_esperados >= 0 || _sinSalida || _paleta == null)
        {
            return;
        }

        // The server's map must have been converted with this palette's fingerprint, otherwise the
        // map is refused.
        if (mensaje.PaletteFingerprint != _paleta.Huella)
        {
            SinMapa(
                $"el mapa del servidor se convirtió con otra paleta (huella {mensaje.PaletteFingerprint}; la de este cliente es {_paleta.Huella}): vuelve a convertir la isla en Renredor.World y publica el servidor y el cliente juntos",
                "The map of the server does not match this version of the game. Please download the latest version.");
            return;
        }

        // A negative count becomes 0; with no chunks received, EmpezarSiEstanTodos then finishes
        // at once.
        _esperados = Math.Max(0, mensaje.Chunks);
        // Bounds are kept only as six values, min x, y, z then max x, y, z as CalcularVisibles
        // reads them; otherwise they stay zeros.
        if (mensaje.Bounds != null && mensaje.Bounds.Length == 6)
        {
            _limites = mensaje.Bounds;
        }
        UnityEngine.Debug.Log($"[Mundo] El servidor manda {_esperados} trozos del mapa.");
        EmpezarSiEstanTodos();
    }

    private void AlLlegarTrozo(Net_OnMapChunk mensaje)
    {
        // Chunks may arrive before the info and are kept; after preparation starts they are
        // ignored.
        if (_preparando || _sinSalida)
        {
            return;
        }
        try
        {
            // A repeated key overwrites the earlier data and is not counted twice.
            Trozos.Descomponer(mensaje.Key, out int x, out int y, out int z);
            _datos[mensaje.Key] = DatosDeTrozo.Decodificar(mensaje.Data, x, y, z);
        }
        catch (Exception e)
        {
            _rotos++;
            UnityEngine.Debug.LogWarning($"[Mundo] Un trozo del mapa no se pudo leer y se queda vacío: {e.Message}");
        }
        EmpezarSiEstanTodos();
    }

    private void EmpezarSiEstanTodos()
    {
        // Example: with 10 announced, 8 decoded and 2 broken reach 10 and preparation starts.
        if (_preparando || _esperados < 0 || _datos.Count + _rotos < _esperados)
        {
            return;
        }
        _preparando = true;

        if (_datos.Count == 0)
        {
            Terminar();
            return;
        }

        // The workers share one queue of keys and capture locals; the lookup lets Preparar read
        // any decoded chunk.
        var pendientes = new ConcurrentQueue<long>(_datos.Keys);
        var datos = _datos;
        var apariencia = _apariencia;
        var choques = _choques;
        // Two cores are left free, with between 1 and 8 threads: 4 cores give 2 threads, 2 cores
        // give 1, and 16 give 8.
        int total = Mathf.Clamp(Environment.ProcessorCount - 2, 1, 8);
        _hilos = new Thread[total];
        for (int i = 0; i < total; i++)
        {
            _hilos[i] = new Thread(() =>
            {
                while (!_parar && pendientes.TryDequeue(out long clave))
                {
                    _preparados.Enqueue(ConstructorDeTrozos.Preparar(clave, c => datos.TryGetValue(c, out DatosDeTrozo d) ? d : null, apariencia, choques));
                }
            })
            { IsBackground = true, Name = $"Mundo {i + 1}" };
            _hilos[i].Start();
        }
    }

    private void ConstruirLoPreparado()
    {
        var contador = Stopwatch.StartNew();
        // The budget is checked before each chunk, so one slow build can run past 8 ms.
        while (contador.Elapsed.TotalMilliseconds < MilisegundosPorFrame && _preparados.TryDequeue(out TrozoPreparado preparado))
        {
            // Counted even on error, so a failed chunk does not block finishing.
            _hechos++;
            if (preparado.Error != null)
            {
                UnityEngine.Debug.LogWarning($"[Mundo] No se pudo preparar el trozo ({preparado.X}, {preparado.Y}, {preparado.Z}): {preparado.Error}");
                continue;
            }

            // Visibility is stored for empty chunks too, but only non-empty ones are built.
            _visibilidad[preparado.Clave] = preparado.Visibilidad;
            if (!preparado.Vacio)
            {
                try
                {
                    _construidos[preparado.Clave] = _constructor.Construir(preparado, true);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning($"[Mundo] No se pudo construir el trozo ({preparado.X}, {preparado.Y}, {preparado.Z}): {e.GetType().Name}: {e.Message}");
                }
            }
        }

        // Finishes once every decoded chunk has been handled, whether it was built or failed.
        if (_hechos >= _datos.Count)
        {
            Terminar();
        }
    }

    private void Terminar()
    {
        // El suelo tiene que estar en el choque antes de que el jugador se mueva
        Physics.SyncTransforms();
        ReanudarFisica();
        Listo = true;
        UnityEngine.Debug.Log($"[Mundo] Isla construida en {Time.realtimeSinceStartup - _empezo:0.0} s: {_datos.Count} trozos del servidor, {_construidos.Count} con algo que construir{(_rotos > 0 ? $", {_rotos} rotos" : "")}.");
        MundoListo?.Invoke();
    }

    private void SinMapa(string motivo, string aviso)
    {
        // The detailed reason goes to the log; the short English message is shown only if a
        // DebugManager exists.
        _sinSalida = true;
        UnityEngine.Debug.LogError($"[Mundo] No se puede usar el mapa del servidor: {motivo}.");
        if (Singleton<DebugManager>.Instance != null)
        {
            Singleton<DebugManager>.Instance.ShowMessage(aviso);
        }
    }

    private void CalcularVisibles(Vector3Int camara)
    {
        // The search box is the server bounds in chunks, padded by one chunk on each side and
        // stretched to include the camera's chunk.
        int minX = Math.Min(Trozos.TrozoDe(_limites[0]) - 1, camara.x);
        int minY = Math.Min(Trozos.TrozoDe(_limites[1]) - 1, camara.y);
        int minZ = Math.Min(Trozos.TrozoDe(_limites[2]) - 1, camara.z);
        int maxX = Math.Max(Trozos.TrozoDe(_limites[3]) + 1, camara.x);
        int maxY = Math.Max(Trozos.TrozoDe(_limites[4]) + 1, camara.y);
        int maxZ = Math.Max(Trozos.TrozoDe(_limites[5]) + 1, camara.z);

        // The callback gives -1 outside the box, the stored value for prepared chunks, and 32767
        // for chunks inside the box that have none.
        HashSet<long> visibles = VisibilidadDeTrozos.Visibles(camara.x, camara.y, camara.z, (clave, x, y, z) =>
        {
            if (x < minX || x > maxX || y < minY || y > maxY || z < minZ || z > maxZ)
            {
                return -1;
            }
            return _visibilidad.TryGetValue(clave, out ushort distancia) ? distancia : 32767;
        });

        // Each built chunk is shown only if it is in the visible set.
        foreach (TrozoConstruido construido in _construidos.Values)
        {
            ConstructorDeTrozos.PonerVisible(construido, visibles.Contains(construido.Clave));
        }
    }

    private void AntesDePintar(Camera camara)
    {
        _bajoElAgua?.AntesDePintar(camara);
    }

    private void DespuesDePintar(Camera camara)
    {
        _bajoElAgua?.DespuesDePintar(camara);
    }

    private void RecuperarFondo()
    {
        if (_camaraDelFondo == null)
        {
            return;
        }
        _camaraDelFondo.clearFlags = _fondoOriginal;
        _camaraDelFondo.backgroundColor = _colorDeFondoOriginal;
        _camaraDelFondo = null;
    }

    /// <summary>Lo hondo que está el agua en una posición del mundo</summary>
    public float HonduraEn(Vector3 p)
    {
        // Returns 0 until the palette is loaded and some chunk data exists.
        if (_apariencia is null || _datos.IsEmpty)
        {
            return 0f;
        }
        return EspesorDeLiquido.Hondura(p.x, p.y, p.z, TipoEn, _apariencia.Liquido, _altosDeLiquido);
    }

    private ushort TipoEn(int x, int y, int z)
    {
        // Splits a world block position into a chunk key and local coordinates; a missing chunk
        // reads as type 0.
        long clave = Trozos.Clave(Trozos.TrozoDe(x), Trozos.TrozoDe(y), Trozos.TrozoDe(z));
        return _datos.TryGetValue(clave, out DatosDeTrozo datos) ? datos.Tipo(Trozos.LocalDe(x), Trozos.LocalDe(y), Trozos.LocalDe(z)) : (ushort)0;
    }

    private void PararFisica()
    {
        if (_fisicaParada)
        {
            return;
        }
        // If the mode was already Script, FixedUpdate is saved instead, so resuming leaves physics
        // running.
        _simulacionDeAntes = Physics.simulationMode == SimulationMode.Script ? SimulationMode.FixedUpdate : Physics.simulationMode;
        Physics.simulationMode = SimulationMode.Script;
        _fisicaParada = true;
    }

    private void ReanudarFisica()
    {
        if (!_fisicaParada)
        {
            return;
        }
        Physics.simulationMode = _simulacionDeAntes;
        _fisicaParada = false;
    }

    /// <summary>
    /// Read by the worker threads through the lookup in EmpezarSiEstanTodos.
    /// </summary>
    private readonly ConcurrentDictionary<long, DatosDeTrozo> _datos = new ConcurrentDictionary<long, DatosDeTrozo>();
    /// <summary>
    /// Filled by the worker threads and drained on the main thread.
    /// </summary>
    private readonly ConcurrentQueue<TrozoPreparado> _preparados = new ConcurrentQueue<TrozoPreparado>();
    private readonly Dictionary<long, TrozoConstruido> _construidos = new Dictionary<long, TrozoConstruido>();
    private readonly Dictionary<long, ushort> _visibilidad = new Dictionary<long, ushort>();
    private Thread[] _hilos = Array.Empty<Thread>();
    /// <summary>
    /// -1 means no map info has been accepted yet.
    /// </summary>
    private int _esperados = -1;
    private int[] _limites = new int[6];
    /// <summary>
    /// Negative infinity until Awake's first request sets it.
    /// </summary>
    private float _pedido = float.NegativeInfinity;
    // Para que la primera vez se calcule
    private Vector3Int _trozoDeLaCamara = new Vector3Int(int.MinValue, 0, 0);

    private CorteSobreElJugador _corte;
    private Transform _jugador;
    private BoxCollider _vision;
}
