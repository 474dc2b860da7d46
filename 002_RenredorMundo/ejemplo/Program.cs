// Example: generates a small world into a file with GeneradorDeMundo, opens it and prints what it made.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Renredor.Mundo;

static class Program
{
    const int Alto = 64;   // world height in cells, from -32 to 31

    static int Main(string[] args)
    {
        // Takes size and seed, with an optional file; size must be at least 1. Bad arguments
        // return 2, a generation error 1, success 0.
        if (args.Length < 2 || args.Length > 3 || !int.TryParse(args[0], out int lado) || lado < 1
            || !int.TryParse(args[1], out int semilla))
        {
            Console.Error.WriteLine("Uso: EjemploDelMundo <tamaño> <semilla> [archivo]");
            return 2;
        }
        // Without a third argument the world is written to mundo.bin in the system temp folder.
        string ruta = args.Length == 3 ? args[2] : Path.Combine(Path.GetTempPath(), "mundo.bin");

        // Type ids are positions in Tipos: 0 air, 1 stone, 2 water (mundo.md 4.4).
        var cabecera = new CabeceraDelMundo { Nombre = "Ejemplo", Origen = "EjemploDelMundo", FechaUtcTicks = DateTime.UtcNow.Ticks };
        cabecera.Tipos.Add(new PropiedadesDeTipo { Nombre = "Aire" });
        cabecera.Tipos.Add(new PropiedadesDeTipo { Nombre = "Piedra", Completas = 63, Opacas = 63, Dibuja = true,
            Colisiones = new[] { new ColisionDeCelda { MaterialFisico = -1 } } });
        cabecera.Tipos.Add(new PropiedadesDeTipo { Nombre = "Agua", Completas = 63, Dibuja = true });

        // Hills scaled to a small world; caves kept at least 3 deep (mundo.md 6).
        var p = new ParametrosDelGenerador
        {
            Semilla = semilla, MinX = -lado / 2, MinY = -Alto / 2, MinZ = -lado / 2, Ancho = lado, Alto = Alto, Fondo = lado,
            Colinas = 16f, EscalaDeColinas = 32f, Montanas = 0f, AlturaDeCumbre = 1000, ProfundidadDeCuevas = 16, EscalaDeCuevas = 12f,
            TipoAgua = 2, TipoSuperficie = 1, TipoHierba = 1, TipoArena = 1, TipoTierra = 1, TipoPiedra = 1, TipoCumbre = 1,
        };
        // Generar fills this object as it works; an empty Error afterwards means success, and its
        // counters feed the report below.
        var estado = new EstadoDelGenerador();
        GeneradorDeMundo.Generar(p, cabecera, ruta, estado, CancellationToken.None);
        if (estado.Error != "")
        {
            Console.Error.WriteLine("Error: " + estado.Error);
            return 1;
        }

        Console.WriteLine($"Generado {ruta} en {estado.Segundos:F2} s");
        Console.WriteLine($"  columnas {estado.ColumnasHechas}/{estado.Columnas}, trozos: aire {estado.TrozosDeAire}, uniformes {estado.TrozosUniformes}, " +
            $"mezclados {estado.TrozosMezclados}, con objetos {estado.TrozosConObjetos}");
        Console.WriteLine($"  árboles {estado.Arboles}, celdas de agua {estado.CeldasDeAgua}, de cueva {estado.CeldasDeCueva}, " +
            $"alturas {estado.AlturaMinima}..{estado.AlturaMaxima}");
        Console.WriteLine($"  bytes: sin comprimir {estado.BytesSinComprimir}, trozos {estado.BytesDeTrozos}, archivo {estado.BytesDelArchivo}; terminado {estado.Terminado}");

        // Opened in a using block so the file is released before Main returns.
        using (ArchivoDeMundo mundo = ArchivoDeMundo.Abrir(ruta))
        {
            int[] l = mundo.Cabecera.Limites;
            Console.WriteLine($"Abierto: {mundo.NumeroDeTrozos} trozos, límites ({l[0]}, {l[1]}, {l[2]})..({l[3]}, {l[4]}, {l[5]})");

            // The centre column, bottom to top; a chunk not in the file is all air.
            int cx = p.MinX + lado / 2, cz = p.MinZ + lado / 2;
            var linea = new StringBuilder();
            int desde = p.MinY;
            ushort anterior = 0;
            DatosDeTrozo trozo = null;
            // Runs one step past MaxY so the last run is flushed: at MaxY + 1 no cell is read, and
            // the pending run is printed.
            for (int y = p.MinY; y <= p.MaxY + 1; y++)
            {
                ushort tipo = 0;
                if (y <= p.MaxY)
                {
                    // A chunk is fetched only when y enters a new chunk row; a missing chunk is
                    // replaced by an empty one for that row, so the next cells reuse it too.
                    if (trozo == null || trozo.Y != Trozos.TrozoDe(y))
                        trozo = mundo.LeerTrozo(Trozos.Clave(Trozos.TrozoDe(cx), Trozos.TrozoDe(y), Trozos.TrozoDe(cz)))
                            ?? new DatosDeTrozo { Y = Trozos.TrozoDe(y) };
                    tipo = trozo.Tipo(Trozos.LocalDe(cx), Trozos.LocalDe(y), Trozos.LocalDe(cz));
                }
                // The first cell only sets anterior. After that a run closes when the type changes
                // or on the extra step; for instance stone from -32 to 5 then air to 31 prints
                // "-32..5 Piedra, 6..31 Aire".
                if (y > p.MinY && (tipo != anterior || y > p.MaxY))
                {
                    // An id past the end of the header's type list is shown as # and its number.
                    string nombre = anterior < mundo.Cabecera.Tipos.Count ? mundo.Cabecera.Tipos[anterior].Nombre : "#" + anterior;
                    // A one-cell run prints a single y, a longer one a range, with commas between
                    // runs.
                    linea.Append(linea.Length == 0 ? "" : ", ").Append(desde == y - 1 ? $"{desde}" : $"{desde}..{y - 1}").Append(' ').Append(nombre);
                    desde = y;
                }
                anterior = tipo;
            }
            Console.WriteLine($"Columna ({cx}, {cz}), de abajo arriba: y {linea}");
        }
        return 0;
    }
}
