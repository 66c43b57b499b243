/*
 * RealDate and PrettyDate are stored separately, and nothing here keeps the two consistent.
 */
using System;

namespace ConsultaAlunos.Models
{
    public class RegistoAgenda
    {
        public DateTime RealDate { get; set; }
        public string PrettyDate { get; set; }
        public string Professor { get; set; }
        public string Disciplina { get; set; }
        public string Evento { get; set; }
    }
}
