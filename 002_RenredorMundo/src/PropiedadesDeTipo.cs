namespace Renredor.Mundo
{
    /// <summary>
    /// Lo que se sabe de un tipo de bloque sin cargar su modelo: qué caras cubre entero,
    /// cuáles son opacas, si se dibuja, su nombre y cómo choca.
    /// </summary>
    public sealed class PropiedadesDeTipo
    {
        /// <summary>
        /// One bit per face, 1 &lt;&lt; face, with faces numbered as in Trozos.PasoX.
        /// </summary>
        public byte Completas;
        public byte Opacas;
        public bool Dibuja;

        /// <summary>Las caras completas y opacas.</summary>
        public byte Tapas => (byte)(Completas & Opacas);

        /// <summary>
        /// Colisiones starts empty, so a type with no collisions has no groups and gives no
        /// collision boxes.
        /// </summary>
        public string Nombre = "";

        /// <summary>
        /// Las maneras de chocar que usa el tipo.
        /// </summary>
        public ColisionDeCelda[] Colisiones = new ColisionDeCelda[0];
    }

    /// <summary>Lo que se dibuja de una pieza: la malla y los materiales, y si tira o recibe sombra.</summary>
    public sealed class DibujoDePieza
    {
        public int Malla;
        public byte Sombras;
        public bool RecibeSombras;
        public int[] Materiales = new int[0];
    }

    /// <summary>
    /// Un colisionador de una pieza: su forma, sus medidas y su material físico.
    /// </summary>
    public sealed class ColisionadorDePieza
    {
        /// <summary>
        /// The possible values of Forma.
        /// </summary>
        public const byte Caja = 0;
        public const byte Esfera = 1;
        public const byte Capsula = 2;
        public const byte Malla = 3;

        public byte Forma;
        public bool Trigger;
        public float Radio;
        public float Alto;
        public byte Direccion;
        public bool Convexo;
        public short MaterialFisico = -1;
        public float[] Centro = new float[] { 0, 0, 0 };
        public float[] Tamano = new float[] { 0, 0, 0 };

        /// <summary>El número de la malla, o -1 si no tiene.</summary>
        public int NumeroDeMalla = -1;
    }

    /// <summary>
    /// Una pieza de un objeto: su nombre, su lugar, su dibujo y sus colisionadores.
    /// </summary>
    public sealed class PiezaDeObjeto
    {
        public string Nombre = "";
        public float[] Lugar = new float[] { 0, 0, 0, 0, 0, 0, 1, 1, 1, 1 };
        public DibujoDePieza Dibujo;
        public ColisionadorDePieza[] Colisionadores = new ColisionadorDePieza[0];

        /// <summary>La capa y la etiqueta de la pieza.</summary>
        public byte Capa;
        public short Etiqueta;
    }
}
