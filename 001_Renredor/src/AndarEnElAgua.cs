using System;
using System.Collections.Generic;
using Renredor.Mundo;
using UnityEngine;

/// <summary>
/// Frena a los personajes que andan por el agua según hasta dónde les llega, y al jugador local también
/// su ritmo de ataque cuando el agua le llega al pecho.
/// </summary>
public class AndarEnElAgua : MonoBehaviour
{
    // ---- Del agua al que anda ----

    // Hasta qué parte del cuerpo del jugador llega el agua en cada nivel. Por debajo de 0,73 el agua
    // solo llega a medias pantorrillas, a la rodilla o al muslo; por encima, ya le llega al pecho.
    private static readonly float[] BajoElAgua = { 0f, 0.20f, 0.48f, 0.73f };

    // De cuánto anda el jugador en cada nivel, despacio y sin parar hasta que el agua le llega al pecho:
    // se quedan los pies secos, con el agua a medias pantorrillas al 58 %; con el agua a la rodilla, al
    // 49 %, y con el agua al pecho, al 39 %.
    private static readonly float[] Queda = { 1f, 0.58f, 0.49f, 0.39f };

    // Cada cuánto se buscan personajes nuevos.
    private const float SegundosEntreBusquedas = 1f;

    // Desde qué parte del cuerpo bajo el agua se considera que le llega al pecho.
    private const float Pecho = 0.73f;

    private readonly List<Personaje> _personajes = new List<Personaje>();
    private PlayerMovement _movimiento;
    private CharacterAttack _ataque;
    private float _siguienteBusqueda;
    private bool _enElAgua;
    private bool _brazosEnElAgua;

    /// <summary>La velocidad con la que anda un personaje según hasta dónde le llega el agua.</summary>
    public static float Multiplicador(float bajoElAgua)
    {
        // Zero, negative or dry input means full speed.
        if (bajoElAgua <= 0f)
        {
            return 1f;
        }
        // BajoElAgua must rise strictly and match Queda in length. Between two levels the speed is
        // interpolated: 0.34 lies halfway between 0.20 and 0.48, so it gives Lerp(0.58, 0.49, 0.5)
        // = 0.535.
        for (int i = 1; i < BajoElAgua.Length; i++)
        {
            if (bajoElAgua <= BajoElAgua[i])
            {
                float t = (bajoElAgua - BajoElAgua[i - 1]) / (BajoElAgua[i] - BajoElAgua[i - 1]);
                return Mathf.Lerp(Queda[i - 1], Queda[i], t);
            }
        }
        // Anything above 0.73 stays at 0.39.
        return Queda[Queda.Length - 1];
    }

    private void OnEnable()
    {
        PlayersManager.OnLocalPlayerReady += AlAparecerElJugador;
    }

    private void OnDisable()
    {
        // Resets to full speed so disabling this component leaves no slowdown behind on the player
        // or the animators.
        PlayersManager.OnLocalPlayerReady -= AlAparecerElJugador;
        if (_movimiento != null)
        {
            _movimiento.SetSpeedMultiplier(1f);
        }
        if (_ataque != null)
        {
            _ataque.SetAttackSpeedMultiplier(1f);
        }
        foreach (Personaje p in _personajes)
        {
            PonerAnimacion(p, 1f);
        }
    }

    private void AlAparecerElJugador(Transform jugador)
    {
        _movimiento = jugador != null ? jugador.GetComponent<PlayerMovement>() : null;
        _ataque = jugador != null ? jugador.GetComponent<CharacterAttack>() : null;
        _enElAgua = false;
        _brazosEnElAgua = false;
        // Resetting the flags lets the enter and leave messages fire again, and a zero time forces
        // a search on the next Update so the new player is picked up.
        _siguienteBusqueda = 0f;
    }

    private void Update()
    {
        if (Time.time >= _siguienteBusqueda)
        {
            Buscar();
            _siguienteBusqueda = Time.time + SegundosEntreBusquedas;
        }
        foreach (Personaje p in _personajes)
        {
            // A destroyed character stays in the list until the next Buscar, so it is skipped
            // here.
            if (p.Movimiento == null)
            {
                continue;
            }
            float bajoElAgua = ParteBajoElAgua(p);
            float velocidad = Multiplicador(bajoElAgua);
            PonerAnimacion(p, velocidad);
            // Every character gets its animation slowed, but only the local player gets its
            // movement and attack slowed.
            if (p.Movimiento != _movimiento)
            {
                continue;
            }
            _movimiento.SetSpeedMultiplier(velocidad);
            bool enElAgua = velocidad < 1f;
            if (enElAgua != _enElAgua)
            {
                _enElAgua = enElAgua;
                Debug.Log(enElAgua
                    ? string.Format("[Mundo] El jugador entra en el agua (hasta el {0:P0} de su altura): anda al {1:P0} de su velocidad.", bajoElAgua, velocidad)
                    : "[Mundo] El jugador sale del agua: anda a su velocidad.");
            }
            // This is 1 below 0.73 and 0.39 from 0.73 up, so attack speed jumps straight between
            // the two.
            float ataque = MultiplicadorDeAtaque(bajoElAgua);
            if (_ataque != null)
            {
                _ataque.SetAttackSpeedMultiplier(ataque);
            }
            bool enLosBrazos = ataque < 1f;
            if (enLosBrazos != _brazosEnElAgua)
            {
                _brazosEnElAgua = enLosBrazos;
                Debug.Log(enLosBrazos
                    ? string.Format("[Mundo] El agua le llega al pecho al jugador: ataca al {0:P0} de su ritmo.", ataque)
                    : "[Mundo] Al jugador ya no le llega el agua al pecho: ataca a su ritmo.");
            }
        }
    }

    /// <summary>El ritmo de ataque según hasta dónde llega el agua: si no llega al pecho, ataca a su ritmo.</summary>
    /// <remarks>Con el agua al pecho o más arriba ataca al mismo ritmo con el que anda.</remarks>
    public static float MultiplicadorDeAtaque(float bajoElAgua)
    {
        return bajoElAgua >= Pecho ? Multiplicador(bajoElAgua) : 1f;
    }

    /// <summary>Quita los personajes que ya no están y añade los nuevos.</summary>
    private void Buscar()
    {
        // Colliders and animators are captured only when a character is first found. Anything
        // added to it later is not seen.
        _personajes.RemoveAll(delegate (Personaje p) { return p.Movimiento == null; });
        PlayerMovement[] encontrados = FindObjectsOfType<PlayerMovement>();
        for (int i = 0; i < encontrados.Length; i++)
        {
            PlayerMovement movimiento = encontrados[i];
            if (_personajes.Exists(delegate (Personaje p) { return p.Movimiento == movimiento; }))
            {
                continue;
            }
            _personajes.Add(new Personaje
            {
                Movimiento = movimiento,
                Cuerpo = Array.FindAll(movimiento.GetComponentsInChildren<Collider>(), delegate (Collider c) { return !c.isTrigger; }),
                Animadores = movimiento.GetComponentsInChildren<Animator>(true)
            });
        }
    }

    /// <summary>Pone la velocidad de animación; solo toca los animadores que siguen con la velocidad puesta antes.</summary>
    private static void PonerAnimacion(Personaje p, float velocidad)
    {
        // Only animators still at the last speed set here are changed. Paused ones (speed 0) and
        // ones changed elsewhere are left alone.
        if (Mathf.Approximately(velocidad, p.Puesto))
        {
            return;
        }
        foreach (Animator animador in p.Animadores)
        {
            if (animador != null && animador.speed != 0f && Mathf.Approximately(animador.speed, p.Puesto))
            {
                animador.speed = velocidad;
            }
        }
        // Recorded even when no animator matched, so the same value is not retried each frame.
        p.Puesto = velocidad;
    }

    /// <summary>
    /// Hasta qué altura del cuerpo del personaje llega el agua: del 0 % (los pies aún secos) al 100 %
    /// (todo el cuerpo bajo el agua).
    /// </summary>
    private static float ParteBajoElAgua(Personaje p)
    {
        MundoDelServidor mundo = MundoDelServidor.Instancia;
        if (mundo == null || !MundoDelServidor.Listo)
        {
            return 0f;
        }
        float bajo = float.MaxValue;
        float alto = float.MinValue;
        foreach (Collider c in p.Cuerpo)
        {
            if (c == null || !c.enabled)
            {
                continue;
            }
            Bounds caja = c.bounds;
            bajo = Mathf.Min(bajo, caja.min.y);
            alto = Mathf.Max(alto, caja.max.y);
        }
        // With no enabled solid collider, alto and bajo keep their start values and this returns
        // 0.
        if (alto <= bajo)
        {
            return 0f;
        }
        Vector3 pies = p.Movimiento.transform.position;
        // Depth is sampled 0.05 above the lowest body point, at the character's horizontal
        // position.
        float hondura = mundo.HonduraEn(new Vector3(pies.x, bajo + 0.05f, pies.z));
        // Also rejects NaN.
        if (!(hondura > 0f))
        {
            return 0f;
        }
        // The 0.05 is added back to measure from the bottom of the body. For a body 1.8 tall with
        // depth 0.85, this gives 0.9 / 1.8 = 0.5.
        return Mathf.Clamp01((hondura + 0.05f) / (alto - bajo));
    }

    /// <summary>Un personaje que anda por el agua.</summary>
    private sealed class Personaje
    {
        public PlayerMovement Movimiento;
        public Collider[] Cuerpo;
        public Animator[] Animadores;
        /// <summary>
        /// Starts at 1 to match the default animator speed.
        /// </summary>
        public float Puesto = 1f;
    }
}
