/*
 * Counters and totals for a generation run: column progress, chunk and cell tallies, byte sizes,
 * elapsed time, completion and error text.
 */
namespace Renredor.Mundo
{
    public sealed class EstadoDelGenerador
    {
        public int ColumnasHechas;
        public int Columnas;

        public long TrozosDeAire;
        public long TrozosUniformes;
        public long TrozosMezclados;
        public long TrozosConObjetos;
        public long Arboles;
        public long CeldasDeAgua;
        public long CeldasDeCueva;

        public long BytesSinComprimir;
        public long BytesDeTrozos;
        public long BytesDelArchivo;
        public double Segundos;
        public bool Terminado;
        public string Error = "";

        /// <summary>
        /// Both start at the extreme int values, so the first recorded height replaces each.
        /// </summary>
        public int AlturaMinima = int.MaxValue;
        public int AlturaMaxima = int.MinValue;
    }
}
