using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Renredor.Mundo
{
    /// <summary>Un trozo tal como está en Unity: sus objetos, mallas, renderizadores y choques.</summary>
    public sealed class TrozoConstruido
    {
        public long Clave;
        public int X, Y, Z;
        public List<CajaDeTrozo> Cajas;
        public GameObject Raiz;
        /// <summary>Null hasta que se crean los choques.</summary>
        public GameObject Choques;
        /// <summary>El dibujo cortado encima del jugador, o null.</summary>
        public GameObject Corte;
        public readonly List<Mesh> Mallas = new List<Mesh>();
        public readonly List<Mesh> MallasDelCorte = new List<Mesh>();
        /// <summary>Primero los de las celdas (RenderizadoresDeCeldas), luego los de los objetos.</summary>
        public readonly List<Renderer> Renderizadores = new List<Renderer>();
        public readonly List<Renderer> RenderizadoresDelCorte = new List<Renderer>();
        /// <summary>La sombra de origen de cada renderizador, con su mismo índice.</summary>
        public readonly List<ShadowCastingMode> SombrasOriginales = new List<ShadowCastingMode>();
        public int RenderizadoresDeCeldas;
        public readonly HashSet<Renderer> ObjetosCortados = new HashSet<Renderer>();
        /// <summary>Los colisionadores de objetos sin dibujo.</summary>
        public readonly List<Collider> ColisionadoresDeGrupo = new List<Collider>();
        public long Vertices;
        public long Triangulos;
        public long BytesDeMalla;
        public long TriangulosDeObjetos;
        public int Objetos;
        public int Colisionadores;
        public bool Cortado;
        /// <summary>Empieza en true: los renderizadores se crean encendidos.</summary>
        public bool Visible = true;
    }
}
