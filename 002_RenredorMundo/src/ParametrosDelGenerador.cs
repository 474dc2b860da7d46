namespace Renredor.Mundo
{
    /// <summary>
    /// Cómo es el mundo que el generador va a crear, en celdas.
    /// </summary>
    public sealed class ParametrosDelGenerador
    {
        public int Semilla = 20261024;

        // Por donde empieza el mundo y cuánto mide, en celdas.
        public int MinX = -500, MinY = -500, MinZ = -500;
        public int Ancho = 1000, Alto = 1000, Fondo = 1000;

        /// <summary>
        /// Max values are inclusive. MinX -500 with Ancho 1000 gives MaxX 499, which is 1,000
        /// cells.
        /// </summary>
        public int MaxX => MinX + Ancho - 1;
        public int MaxY => MinY + Alto - 1;
        public int MaxZ => MinZ + Fondo - 1;

        public int NivelDelMar = 0;
        public float AlturaBase;
        public float Colinas = 40f;
        public float EscalaDeColinas = 220f;  // lo largas que son las colinas
        public float Montanas = 260f;
        public float EscalaDeMontanas = 700f;
        public int AlturaDeCumbre = 140;

        public int ProfundidadDeCuevas = 96;  // hasta dónde pueden ir
        public float EscalaDeCuevas = 36f;    // lo anchas que son
        public float GrosorDeCuevas = 0.085f; // cuánto aire dejan
        public ushort TipoAgua;

        public ushort TipoSuperficie = 1;
        public ushort TipoHierba = 1;
        public ushort TipoArena = 1;
        public ushort TipoTierra = 1;
        public ushort TipoPiedra = 1;
        public ushort TipoCumbre = 1;

        /// <summary>
        /// These two arrays are parallel, with one entry of LimitesDeArbol for each template index.
        /// </summary>
        public ushort[] PlantillasDeArbol = new ushort[0];   // índices de plantilla de los árboles
        public float[][] LimitesDeArbol = new float[0][];    // los límites de cada plantilla
        public int RejillaDeArboles = 6;   // celdas entre un árbol y el siguiente
        public float ProbabilidadDeArbol = 0.36f;
    }
}
