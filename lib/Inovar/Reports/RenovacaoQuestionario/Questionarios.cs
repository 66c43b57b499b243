using System.Collections.Generic;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;

namespace InovarDal.QuestionariosCommonObjects
{
    /// <summary>An answer to a question: the option chosen (ID) and its text.</summary>
    public partial class QResposta
    {
        public string ID { get; set; }
        public string ValorText { get; set; }
    }

    public partial class QOpcaoResposta
    {
        public string ID { get; set; }
        public string Valor { get; set; }
    }

    public partial class QPergunta
    {
        public List<QOpcaoResposta> OpcoesDeResposta { get; set; } = new List<QOpcaoResposta>();
    }
}

namespace InovarServices.MatriculaQuestionarios
{
    /// <summary>A student's answers to the enrolment questionnaire, by question id.</summary>
    public partial class MatriculaDadosExtra
    {
        public string IDQuestionario { get; set; }
        public Dictionary<string, List<QResposta>> Respostas { get; set; } = new Dictionary<string, List<QResposta>>();
    }

    /// <summary>The enrolment questionnaire: sections of questions.</summary>
    public partial class MatriculaDadosExtraQuestionario
    {
        /// <summary>The question of that id; null when the questionnaire has none.</summary>
        public QPergunta GetPergunta(string id) => GetPerguntas().FirstOrDefault(p => p.ID == id);
    }
}
