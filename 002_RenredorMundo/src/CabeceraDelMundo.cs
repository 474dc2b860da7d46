/*
 * Writes the world header to a binary stream and reads it back: name, origin, timestamp, palette
 * fingerprint, six cell bounds, the type palette with each type's collision boxes, and the object
 * templates with their pieces. The stream has no field tags. Escribir and Leer must therefore
 * visit fields in the same order and read each with the width it was written with. Only list
 * lengths are stored, and the reader uses them to know how many entries follow. EscribirPieza and
 * LeerPieza handle one piece each, including an optional drawing that is marked by a leading flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Renredor.Mundo
{
    /// <summary>
    /// La cabecera del mundo: nombre, origen, fecha, límites, la paleta de
    /// tipos y las plantillas de objeto.
    /// </summary>
    public sealed class CabeceraDelMundo
    {
        /// <summary>
        /// Null names are written as empty strings, so after a round trip through Escribir and
        /// Leer, Nombre and Origen are never null.
        /// </summary>
        public string Nombre = "";
        public string Origen = "";
        public long FechaUtcTicks;

        /// <summary>
        /// Escribir writes every element but Leer reads exactly six, so the array must keep length
        /// 6 for the rest of the stream to line up.
        /// </summary>
        public int[] Limites = new int[6];  // el mundo entero en celdas

        /// <summary>
        /// La paleta: el id de cada tipo guardado en los trozos es su posición.
        /// </summary>
        public List<PropiedadesDeTipo> Tipos = new List<PropiedadesDeTipo>();
        public int HuellaDeLaPaleta;

        /// <summary>Las plantillas de objeto, por su índice en <see cref="ObjetoDelMundo.Plantilla"/>.</summary>
        public List<PlantillaDeObjeto> Plantillas = new List<PlantillaDeObjeto>();

        /// <summary>
        /// Strings go out length-prefixed, as BinaryWriter writes them. The counts of Tipos and
        /// Plantillas go ahead of their entries as 32-bit ints, which tells Leer how many entries
        /// to read.
        /// </summary>
        public void Escribir(BinaryWriter escritor)
        {
            escritor.Write(Nombre ?? "");
            escritor.Write(Origen ?? "");
            escritor.Write(FechaUtcTicks);
            escritor.Write(HuellaDeLaPaleta);
            foreach (int limite in Limites)
            {
                escritor.Write(limite);
            }

            // Types are written in list order. A chunk stores a type as its position, so
            // reordering Tipos would change the meaning of every stored id.
            escritor.Write(Tipos.Count);
            foreach (PropiedadesDeTipo tipo in Tipos)
            {
                escritor.Write(tipo.Nombre ?? "");
                escritor.Write(tipo.Completas);
                escritor.Write(tipo.Opacas);
                escritor.Write(tipo.Dibuja);
                // The box count takes one byte and Leer reads it back with ReadByte, so the format
                // holds 0 to 255 boxes per type.
                escritor.Write((byte)tipo.Colisiones.Length);
                foreach (ColisionDeCelda caja in tipo.Colisiones)
                {
                    escritor.Write(caja.Trigger);
                    escritor.Write(caja.Capa);
                    escritor.Write(caja.Etiqueta);
                    escritor.Write(caja.MaterialFisico);
                }
            }

            escritor.Write(Plantillas.Count);
            foreach (PlantillaDeObjeto plantilla in Plantillas)
            {
                escritor.Write(plantilla.Nombre ?? "");
                // The template bounds have no stored length. Leer reads six floats, so this array
                // must hold six.
                foreach (float limite in plantilla.Limites)
                {
                    escritor.Write(limite);
                }
                escritor.Write(plantilla.Piezas.Length);
                foreach (PiezaDeObjeto pieza in plantilla.Piezas)
                {
                    EscribirPieza(escritor, pieza);
                }
            }
        }

        /// <summary>
        /// Rebuilds a header in the exact order Escribir produced. If the stream ends early,
        /// BinaryReader throws EndOfStreamException partway through.
        /// </summary>
        public static CabeceraDelMundo Leer(BinaryReader lector)
        {
            CabeceraDelMundo cabecera = new CabeceraDelMundo
            {
                Nombre = lector.ReadString(),
                Origen = lector.ReadString(),
                FechaUtcTicks = lector.ReadInt64(),
                HuellaDeLaPaleta = lector.ReadInt32()
            };
            for (int i = 0; i < 6; i++)
            {
                cabecera.Limites[i] = lector.ReadInt32();
            }

            int tipos = lector.ReadInt32();
            for (int i = 0; i < tipos; i++)
            {
                PropiedadesDeTipo propiedades = new PropiedadesDeTipo
                {
                    Nombre = lector.ReadString(),
                    Completas = lector.ReadByte(),
                    Opacas = lector.ReadByte(),
                    Dibuja = lector.ReadBoolean()
                };
                // Read as a single byte, which matches the byte count Escribir writes.
                int cajas = lector.ReadByte();
                propiedades.Colisiones = new ColisionDeCelda[cajas];
                for (int j = 0; j < cajas; j++)
                {
                    propiedades.Colisiones[j] = new ColisionDeCelda
                    {
                        Trigger = lector.ReadBoolean(),
                        Capa = lector.ReadByte(),
                        Etiqueta = lector.ReadInt16(),
                        MaterialFisico = lector.ReadInt16()
                    };
                }

                cabecera.Tipos.Add(propiedades);
            }

            int plantillas = lector.ReadInt32();
            for (int i = 0; i < plantillas; i++)
            {
                PlantillaDeObjeto plantilla = new PlantillaDeObjeto { Nombre = lector.ReadString() };
                for (int j = 0; j < 6; j++)
                {
                    plantilla.Limites[j] = lector.ReadSingle();
                }
                // The piece count is a 32-bit value read before the pieces, the same as the count
                // EscribirPieza's caller writes.
                plantilla.Piezas = new PiezaDeObjeto[lector.ReadInt32()];
                for (int j = 0; j < plantilla.Piezas.Length; j++)
                {
                    plantilla.Piezas[j] = LeerPieza(lector);
                }

                cabecera.Plantillas.Add(plantilla);
            }

            return cabecera;
        }

        /// <summary>
        /// Lugar, Centro and Tamano are written without lengths. The drawing comes after a boolean
        /// flag, and its fields follow only when that flag is true.
        /// </summary>
        private static void EscribirPieza(BinaryWriter escritor, PiezaDeObjeto pieza)
        {
            escritor.Write(pieza.Nombre ?? "");
            // Writes every element of Lugar. LeerPieza reads back as many floats as a new piece's
            // Lugar holds, so the two lengths must agree.
            foreach (float trozo in pieza.Lugar)
            {
                escritor.Write(trozo);
            }
            escritor.Write(pieza.Capa);
            escritor.Write(pieza.Etiqueta);

            escritor.Write(pieza.Dibujo != null);
            if (pieza.Dibujo != null)
            {
                escritor.Write(pieza.Dibujo.Malla);
                escritor.Write(pieza.Dibujo.Materiales.Length);
                foreach (int material in pieza.Dibujo.Materiales)
                {
                    escritor.Write(material);
                }
                escritor.Write(pieza.Dibujo.Sombras);
                escritor.Write(pieza.Dibujo.RecibeSombras);
            }

            escritor.Write(pieza.Colisionadores.Length);
            foreach (ColisionadorDePieza colisionador in pieza.Colisionadores)
            {
                escritor.Write(colisionador.Forma);
                escritor.Write(colisionador.Trigger);
                escritor.Write(colisionador.MaterialFisico);
                // Centro and Tamano each contribute exactly three floats, matching the three-step
                // loops in LeerPieza.
                for (int i = 0; i < 3; i++)
                {
                    escritor.Write(colisionador.Centro[i]);
                }
                for (int i = 0; i < 3; i++)
                {
                    escritor.Write(colisionador.Tamano[i]);
                }
                escritor.Write(colisionador.Radio);
                escritor.Write(colisionador.Alto);
                escritor.Write(colisionador.Direccion);
                escritor.Write(colisionador.NumeroDeMalla);
                escritor.Write(colisionador.Convexo);
            }
        }

        /// <summary>
        /// Mirrors EscribirPieza field for field. When the drawing flag is false, no drawing fields
        /// are read and Dibujo keeps what a new piece has.
        /// </summary>
        private static PiezaDeObjeto LeerPieza(BinaryReader lector)
        {
            PiezaDeObjeto pieza = new PiezaDeObjeto { Nombre = lector.ReadString() };
            for (int i = 0; i < pieza.Lugar.Length; i++)
            {
                pieza.Lugar[i] = lector.ReadSingle();
            }
            pieza.Capa = lector.ReadByte();
            pieza.Etiqueta = lector.ReadInt16();

            if (lector.ReadBoolean())
            {
                pieza.Dibujo = new DibujoDePieza { Malla = lector.ReadInt32() };
                pieza.Dibujo.Materiales = new int[lector.ReadInt32()];
                for (int i = 0; i < pieza.Dibujo.Materiales.Length; i++)
                {
                    pieza.Dibujo.Materiales[i] = lector.ReadInt32();
                }
                pieza.Dibujo.Sombras = lector.ReadByte();
                pieza.Dibujo.RecibeSombras = lector.ReadBoolean();
            }

            // The collider count is a 32-bit value. Each collider is then read in the order
            // EscribirPieza writes it: shape, trigger, material, centre, size, radius, height,
            // direction, mesh number, convex.
            pieza.Colisionadores = new ColisionadorDePieza[lector.ReadInt32()];
            for (int i = 0; i < pieza.Colisionadores.Length; i++)
            {
                ColisionadorDePieza colisionador = new ColisionadorDePieza
                {
                    Forma = lector.ReadByte(),
                    Trigger = lector.ReadBoolean(),
                    MaterialFisico = lector.ReadInt16()
                };
                for (int j = 0; j < 3; j++)
                {
                    colisionador.Centro[j] = lector.ReadSingle();
                }
                for (int j = 0; j < 3; j++)
                {
                    colisionador.Tamano[j] = lector.ReadSingle();
                }
                colisionador.Radio = lector.ReadSingle();
                colisionador.Alto = lector.ReadSingle();
                colisionador.Direccion = lector.ReadByte();
                colisionador.NumeroDeMalla = lector.ReadInt32();
                colisionador.Convexo = lector.ReadBoolean();
                pieza.Colisionadores[i] = colisionador;
            }

            return pieza;
        }
    }
}
