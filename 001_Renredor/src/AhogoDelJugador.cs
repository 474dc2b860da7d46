using LiteNetLib;
using Networkshared.Packets.ClientServer;
using UnityEngine;

/// <summary>
/// Mientras la cabeza del jugador local está bajo la superficie de algún agua, pide al servidor que le quite 10 puntos
/// de vida cada 2 segundos y avisa una sola vez al entrar. El daño lo aplica el servidor (Net_DamageRequest).
/// </summary>
public class AhogoDelJugador : MonoBehaviour
{
    private const float SegundosEntreGolpes = 2f;
    private const int DanioPorGolpe = 10;

    // Causa del daño que se manda al servidor.
    private const string Causa = "Agua";

    // Hueso de la cabeza que se busca por nombre si ningún Animator humanoide lo da.
    private const string HuesoDeLaCabeza = "mixamorig:Head";

    // Altura sobre la posición del personaje que se mira cuando no se encuentra la cabeza.
    private const float CabezaSinHueso = 0.5f;

    private const string Aviso = "You cannot breathe underwater. Get out before you drown.";

    private Transform _jugador;
    private CharacterHealth _vida;
    private Transform _cabeza;

    // Centro del collider de la cabeza, en el espacio local del hueso.
    private Vector3 _centroDeLaCabeza;

    private float _bajoElAgua;  // cuánto lleva bajo el agua el ciclo que está abierto
    private bool _dentro;       // si estábamos bajo el agua el fotograma anterior, para avisar una sola vez al entrar.

    private void OnEnable() => PlayersManager.OnLocalPlayerReady += AlAparecerElJugador;

    private void OnDisable() => PlayersManager.OnLocalPlayerReady -= AlAparecerElJugador;

    /// <summary>
    /// Runs whenever the local player appears and resets all state, so nothing carries over from a
    /// previous character. A null player leaves the component idle.
    /// </summary>
    private void AlAparecerElJugador(Transform jugador)
    {
        _jugador = jugador;
        _vida = jugador != null ? jugador.GetComponent<CharacterHealth>() : null;
        _cabeza = null;
        _centroDeLaCabeza = Vector3.zero;
        _bajoElAgua = 0f;
        _dentro = false;

        if (jugador == null) return;

        // Inactive children are included. The first humanoid Animator that maps a head bone wins.
        // Otherwise the bone is looked up by name.
        foreach (Animator animador in jugador.GetComponentsInChildren<Animator>(true))
        {
            if (animador.isHuman && animador.GetBoneTransform(HumanBodyBones.Head) != null)
            {
                _cabeza = animador.GetBoneTransform(HumanBodyBones.Head);
                break;
            }
        }

        if (_cabeza == null) _cabeza = Buscar(jugador, HuesoDeLaCabeza);

        if (_cabeza == null)
        {
            Debug.LogWarning($"[Mundo] No se encuentra la cabeza del personaje: para el ahogo se mira {CabezaSinHueso} m por encima de su posición.");
            return;
        }

        Collider cabeza = _cabeza.GetComponent<Collider>();
        // Only these three collider types have a center. Any other collider, or none, keeps the
        // bone origin.
        if (cabeza is CapsuleCollider capsula) _centroDeLaCabeza = capsula.center;
        else if (cabeza is SphereCollider bola) _centroDeLaCabeza = bola.center;
        else if (cabeza is BoxCollider caja) _centroDeLaCabeza = caja.center;
    }

    private void Update()
    {
        // Leaving the water, or the world not being ready, resets the timer, so each new dive
        // waits a full 2 s before the first hit.
        if (_jugador == null || !CabezaBajoElAgua(out float hondura))
        {
            _bajoElAgua = 0f;
            _dentro = false;
            return;
        }

        // While dead, no damage is asked for, and the timer and flag stay as they are.
        if (_vida != null && _vida.Death) return;

        if (!_dentro)
        {
            _dentro = true;
            Debug.Log($"[Mundo] La cabeza del jugador está bajo el agua ({hondura:0.00} m): cada {SegundosEntreGolpes:0.#} s, {DanioPorGolpe} de vida.");
            if (Singleton<DebugManager>.Instance != null) Singleton<DebugManager>.Instance.ShowMessage(Aviso);
        }

        // Reaching 2 s sends one request and restarts from zero, dropping any overshoot, so with
        // uneven frames hits come slightly more than 2 s apart.
        _bajoElAgua += Time.deltaTime;
        if (_bajoElAgua < SegundosEntreGolpes) return;

        _bajoElAgua = 0f;
        PedirDanio();
    }

    // La hondura es cuánto está la cabeza por debajo de la superficie del agua, según MundoDelServidor.
    private bool CabezaBajoElAgua(out float hondura)
    {
        hondura = 0f;

        MundoDelServidor mundo = MundoDelServidor.Instancia;
        if (mundo == null || !MundoDelServidor.Listo) return false;

        // Transforming the center from bone space into world space makes the point follow
        // animation and bone scale.
        Vector3 cabeza = _cabeza != null ? _cabeza.TransformPoint(_centroDeLaCabeza) : _jugador.position + Vector3.up * CabezaSinHueso;

        hondura = mundo.HonduraEn(cabeza);
        // A depth of exactly zero, at the surface, does not count as underwater.
        return hondura > 0f;
    }

    private void PedirDanio()
    {
        NetworkClient red = NetworkClient.Instance;
        // Without a connection the hit is skipped, not queued. The timer has already restarted.
        if (red == null || !red.IsConnected) return;

        red.SendServer(new Net_DamageRequest
        {
            Id = Causa,
            DamageAmount = DanioPorGolpe,
            DamageType = DamageType.Normal,
            EntityType = EntityType.Character,
            CharacterId = red.LocalPlayerId
        }, DeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Depth-first search that returns the first transform with exactly this name, the root
    /// included.
    /// </summary>
    private static Transform Buscar(Transform padre, string nombre)
    {
        if (padre.name == nombre) return padre;
        for (int i = 0; i < padre.childCount; i++)
        {
            Transform encontrado = Buscar(padre.GetChild(i), nombre);
            if (encontrado != null) return encontrado;
        }
        return null;
    }
}
