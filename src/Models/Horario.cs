/*
 * Start and end dates are DateTime values but the hours are plain strings, so times are not
 * validated here.
 */
using System;

namespace ConsultaAlunos.Models
{
    public class Horario
    {
        public DateTime DataInicio { get; set; }
        public DateTime DataTermo { get; set; }
        public string HoraInicio { get; set; }
        public string HoraFim { get; set; }
        public string Celula { get; set; }
        public string Sala { get; set; }
    }
}
