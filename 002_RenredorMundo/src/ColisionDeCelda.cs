namespace Renredor.Mundo
{
    /// <summary>
    /// Cómo choca un bloque: si es trigger, su capa, su etiqueta y su material físico.
    /// </summary>
    public struct ColisionDeCelda : System.IEquatable<ColisionDeCelda>
    {
        public bool Trigger;
        public byte Capa;
        public short Etiqueta;
        public short MaterialFisico;

        /// <summary>
        /// All four fields take part, so types that differ in any of them get separate collision
        /// groups.
        /// </summary>
        public bool Equals(ColisionDeCelda otra) => Trigger == otra.Trigger && Capa == otra.Capa
            && Etiqueta == otra.Etiqueta && MaterialFisico == otra.MaterialFisico;

        public override bool Equals(object obj) => obj is ColisionDeCelda otra && Equals(otra);

        /// <summary>
        /// Equal values always hash alike. The fields overlap in the bits, so unequal values can
        /// collide, and dictionaries sort that out with Equals.
        /// </summary>
        public override int GetHashCode() => (Trigger ? 1 : 0) | (Capa << 1) | (Etiqueta << 6) | (MaterialFisico << 18);
    }
}
