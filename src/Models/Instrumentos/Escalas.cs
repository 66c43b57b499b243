/*
 * Returns a fixed three-band scale for an evaluation type id. Type 2, or type 6 with zeroVinte,
 * gives bands 0–9, 10–13 and 14–20. Type 3, or type 6 without it, gives 0–49, 50–69 and 70–100.
 * Type 4 gives 0–99, 100–139 and 140–200, and any other id gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models.Instrumentos
{
    internal class Escalas
    {
        /// <summary>
        /// Type 6 is the only one whose result depends on zeroVinte. For example, a 12 under type 2
        /// lies in the Ordem 2 band (10–13).
        /// </summary>
        public List<Escalas.Escala> GetEscalas(int tipoAvaliacaoId, bool zeroVinte)
        {
            if (tipoAvaliacaoId == 2
                || (tipoAvaliacaoId == 6 && zeroVinte == true))
            {
                return new List<Escala> {
                    new Escala { Ordem = 1, Minimo = 0, Maximo = 9 },
                    new Escala { Ordem = 2, Minimo = 10, Maximo = 13 },
                    new Escala { Ordem = 3, Minimo = 14, Maximo = 20 }
                }.ToList();
            }

            if (tipoAvaliacaoId == 3
                || (tipoAvaliacaoId == 6 && zeroVinte == false))
            {
                return new List<Escala> {
                    new Escala { Ordem = 1, Minimo = 0, Maximo = 49 },
                    new Escala { Ordem = 2, Minimo = 50, Maximo = 69 },
                    new Escala { Ordem = 3, Minimo = 70, Maximo = 100 }
                }.ToList();
            }

            if (tipoAvaliacaoId == 4)
            {
                return new List<Escala> {
                    new Escala { Ordem = 1, Minimo = 0, Maximo = 99 },
                    new Escala { Ordem = 2, Minimo = 100, Maximo = 139 },
                    new Escala { Ordem = 3, Minimo = 140, Maximo = 200 }
                }.ToList();
            }

            return new List<Escala>();
        }

        /// <summary>
        /// One band: Ordem runs from 1 for the lowest range to 3 for the highest, with Minimo and
        /// Maximo as its bounds.
        /// </summary>
        public class Escala
        {
            public double Minimo { get; set; }
            public double Maximo { get; set; }
            public int Ordem { get; set; }
        }
    }
}
