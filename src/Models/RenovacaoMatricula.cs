/*
 * Carries an enrolment renewal request as a flat set of properties, plus a small log record with a
 * code. Choices such as schools, courses and options are stored as strings and string arrays, with
 * no validation or defaults.
 */
namespace ConsultaAlunos.Models
{
    public class renovacaoMatricula
    { 
        public int idAluno { get; set; }
        public int idMatricula { get; set; }
        public int anoLetivoRenovacao { get; set; }
        public string idCurso { get; set; }
        public string idAno { get; set; }
        public bool eMudancaCurso { get; set; }
        public bool eTransferencia { get; set; }
        public bool eRenovacao { get; set; }
        /// <summary>
        /// The five school choices are separate properties rather than a list, so a sixth choice
        /// would need a new property.
        /// </summary>
        public string escola1 { get; set; }
        public string escola2 { get; set; }
        public string escola3 { get; set; }
        public string escola4 { get; set; }
        public string escola5 { get; set; }
        public int tipoEE { get; set; }
        public string telefoneEE { get; set; }
        public string nomeEE { get; set; }
        public string moradaEE { get; set; }
        public string codPostalEE { get; set; }
        public string localidadeEE { get; set; }
        public string LEBasico2 { get; set; }
        public string OfertaEscola { get; set; }
        public string OfertaComplementar { get; set; }
        public string LESecundario { get; set; }   //   Lingua Estrangeira | Ensino Secundario
        /// <summary>
        /// Both array properties start null, not empty.
        /// </summary>
        public string[] OpcaoBienal { get; set; }
        public string[] OpcaoAnual { get; set; }
        public string OutrosCursos { get; set; }
    }


    public class LogRenovacaoMatricula
    {
        public int id { get; set; }
        public string codigo { get; set; }
        /// <summary>
        /// The creation time is a string, so this type does no date parsing or ordering.
        /// </summary>
        public string createdOn { get; set; }
    }
}
