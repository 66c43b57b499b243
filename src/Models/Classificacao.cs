/*
 * Holds one subject's grades as strings plus an optional NotasPorModulo array of nested Modulos
 * pairs. Nothing parses or validates the values, and the array stays null unless assigned.
 */
namespace ConsultaAlunos.Models
{
    public class Classificacao
    {
        public string Disciplina { get; set; }
        public string Situacao { get; set; }
        public string Avaliacao1 { get; set; }
        public string Avaliacao2 { get; set; }
        public string Avaliacao3 { get; set; }
        public string Exame1 { get; set; }
        public string Exame2 { get; set; }
        public string NotaFinal { get; set; }
        public class Modulos
        {
            public string Modulo { get; set; }
            public string Nota { get; set; }
        }
        public Modulos[] NotasPorModulo { get; set; }
    }
}
