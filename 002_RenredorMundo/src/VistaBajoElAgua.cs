using UnityEngine;

namespace Renredor.Mundo
{
    /// <summary>
    /// Lo que pasa cuando la cámara mete la cabeza en agua.
    ///
    /// La <i>hondura</i> es el espesor de agua sobre un punto, y de ella
    /// nacen las dos cosas: el color del agua dentro y la niebla que oculta
    /// lo lejano.
    ///
    /// La niebla es la del propio motor, activa solo mientras se pinta la
    /// cámara que está bajo el agua y leída de su punto más bajo. Al terminar
    /// de pintar se devuelve como estaba.
    /// </summary>
    public sealed class VistaBajoElAgua
    {
        private readonly System.Func<Vector3, float> _hondura;
        private readonly Material _agua;

        //  Estado de la niebla de escena mientras se pinta la cámara de
        //  adentro. El motor solo sabe de UNA niebla y la misma la pintan las
        // dos cámaras, así que hay que recordarla y devolverla al terminar:
        // si no, la niebla del agua se quedaría mirando por fuera también.
        private bool _cambiada;
        private bool _niebla;
        private FogMode _modo;
        private float _densidad;
        private Color _color;

        public VistaBajoElAgua(System.Func<Vector3, float> hondura, Material agua)
        {
            _hondura = hondura;
            _agua = agua;
        }

        /// <summary>Espesor de agua en un punto.</summary>
        public float Hondura(Vector3 punto) => _hondura(punto);

        /// <summary>
        /// Hondura del punto más bajo del plano cercano de la cámara: se
        /// toman sus cuatro esquinas y se queda la de menor altura.
        /// </summary>
        public float HonduraDeLaCamara(Camera camara)
        {
            float z  = camara.nearClipPlane;
            Vector3 lo_más_bajo = camara.ViewportToWorldPoint(new Vector3(0f, 0f, z));
            for (int i = 1; i < 4; i++)
            {
                // Corners (i & 1, i >> 1) for i = 1..3 are (1,0), (0,1) and (1,1); (0,0) was taken
                // above.
                Vector3 esquina = camara.ViewportToWorldPoint(new Vector3(i & 1, i >> 1, z));
                if (esquina.y < lo_más_bajo.y) lo_más_bajo = esquina;
            }
            return _hondura(lo_más_bajo);
        }

        /// <summary>
        /// Densidad de la niebla exponencial a partir de la transmitancia
        /// del material: −ln(t) / 2.
        /// </summary>
        public float Densidad()
        {
            // Example: the default transmittance of 0.6 gives −ln 0.6 / 2 ≈ 0.255; the clamp
            // bounds give about 1.50 to 0.005.
            return -Mathf.Log(Transmitancia()) * 0.5f;
        }

        /// <summary>
        /// Transmitancia del material de agua, o la de por defecto si no la
        /// trae, acotada para que la densidad no se vaya a infinito.
        /// </summary>
        private float Transmitancia()
        {
            // The lower bound keeps Log finite, since a transmittance of 0 would give infinite
            // density.
            return Mathf.Clamp(
                _agua != null && _agua.HasProperty("_Transmitancia")
                    ? _agua.GetFloat("_Transmitancia")
                    : TransmitanciaPorDefecto,
                0.05f,
                0.99f);
        }

        private const float TransmitanciaPorDefecto = 0.6f;

        //  Cuánto se oscurece el color a máxima hondura cuando el material
        // no trae _Oscuridad.
        private const float OscuridadPorDefecto = 0.6f;

        /// <summary>
        /// Color del agua a esa hondura: el color de dentro del material
        /// (o el de por defecto), oscurecido por 1 − o·(1 − e^(−d·h)), con o
        /// la oscuridad. Alpha 1: dentro del agua nunca se deja ver lo que
        /// hay detrás.
        /// </summary>
        public Color ColorA(float hondura)
        {
            // Negative depth counts as zero, so a stays at or below 1 and the colour never
            // brightens.
            float a = Mathf.Exp(-Densidad() * Mathf.Max(0f, hondura));
            float o = _agua != null && _agua.HasProperty("_Oscuridad")
                ? Mathf.Clamp01(_agua.GetFloat("_Oscuridad"))
                : OscuridadPorDefecto;
            Color c = _agua != null && _agua.HasProperty("_ColorDentro")
                    ? _agua.GetColor("_ColorDentro")
                    : ColorPorDefecto;
            // Example: with o = 0.6, m goes from 1 at the surface towards 0.4 at great depth.
            float m = 1f - o * (1f - a);
            return new Color(c.r * m, c.g * m, c.b * m, 1f);
        }

        /// <summary>
        /// Si la cámara pintada (de juego o de escena) está bajo el agua,
        /// guarda la niebla de escena y le pone la del agua; si no, no toca
        /// nada. Va ANTES de pintar porque el motor solo mira la niebla al
        /// pintar.
        /// </summary>
        public void AntesDePintar(Camera camara)
        {
            // While fog is already swapped, a second call must not save the water fog over the
            // real one.
            if (_cambiada || camara == null
                || (camara.cameraType != CameraType.Game
                    && camara.cameraType != CameraType.SceneView)) return;
            float h = HonduraDeLaCamara(camara);
            // Above water nothing is saved or flagged, so the matching restore does nothing.
            if (h <= 0f) return;
            // Saved before any overwrite, because these four values are the only copy of the scene
            // fog.
            _niebla = UnityEngine.RenderSettings.fog;
            _modo = UnityEngine.RenderSettings.fogMode;
            _densidad = UnityEngine.RenderSettings.fogDensity;
            _color = UnityEngine.RenderSettings.fogColor;
            UnityEngine.RenderSettings.fog = true;
            UnityEngine.RenderSettings.fogMode = FogMode.Exponential;
            UnityEngine.RenderSettings.fogDensity = Densidad();
            UnityEngine.RenderSettings.fogColor = ColorA(h);
            _cambiada = true;
        }

        /// <summary>Deja la niebla como estaba y la cámara queda limpia.</summary>
        public void DespuesDePintar(Camera camara)
        {
            // Restores only what this object changed, never fog it did not save.
            if (!_cambiada) return;
            UnityEngine.RenderSettings.fog = _niebla;
            UnityEngine.RenderSettings.fogMode = _modo;
            UnityEngine.RenderSettings.fogDensity = _densidad;
            UnityEngine.RenderSettings.fogColor = _color;
            // Cleared so the next underwater camera saves the scene fog afresh.
            _cambiada = false;
        }

        private static readonly Color ColorPorDefecto
            = new Color(0.26f, 0.27f, 0.51f, 1f);
    }
}
