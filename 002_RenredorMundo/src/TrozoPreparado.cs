using System.Collections.Generic;
using UnityEngine;

namespace Renredor.Mundo
{
    /// <summary>
    /// Un trozo ya mallado en un hilo de trabajo, listo para que el hilo principal lo haga objetos
    /// de Unity (ConstructorDeTrozos.Construir). Solo datos: no toca Unity.
    /// </summary>
    public sealed class TrozoPreparado
    {
        public long Clave;
        public int X, Y, Z;
        public DatosDeTrozo Datos;
        /// <summary>Qué pares de caras se ven a través del trozo (VisibilidadDeTrozos.Calcular).</summary>
        public ushort Visibilidad;
        public int CarasTapadas;
        public int Rectangulos;
        /// <summary>Null si no hubo datos o si falló; sin grupos vacíos.</summary>
        public GrupoPreparado[] Grupos;
        /// <summary>Null cuando solo se preparó el dibujo.</summary>
        public List<CajaDeTrozo> Cajas;
        public long Triangulos;
        /// <summary>Null si todo fue bien.</summary>
        public string Error;
        public double MilisegundosDeHilo;

        /// <summary>
        /// Nada que construir: ni dibujo, ni objetos, ni cajas de choque. Un trozo con solo un
        /// árbol, o enterrado del todo (sin caras pero con cajas), sí se construye.
        /// </summary>
        public bool Vacio =>
            Datos == null
            || (Grupos == null || Grupos.Length == 0) && Datos.Objetos.Count == 0 && (Cajas == null || Cajas.Count == 0);
    }

    /// <summary>Las mallas de un grupo de dibujo de un trozo, ya en tipos de Unity.</summary>
    public sealed class GrupoPreparado
    {
        /// <summary>Índice en PaletaDeTrozos.GruposDeDibujo.</summary>
        public int Grupo;
        public Vector3[] Vertices;
        public Vector3[] Normales;
        public Vector2[] Uvs;
        /// <summary>Null si el grupo no tiene líquido; si no, x = espesor del líquido (UV 1).</summary>
        public Vector2[] Profundidades;
        /// <summary>El material de la paleta de cada submalla, a la par de Indices.</summary>
        public int[] Materiales;
        /// <summary>Los triángulos de cada submalla.</summary>
        public int[][] Indices;
    }
}
