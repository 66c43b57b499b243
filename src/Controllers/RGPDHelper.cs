/*
 * Holds the module name written into personal-data logs and the map from client menu paths to the
 * view names that RGPDController records.
 */
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers
{
    public class RGPDHelper
    {
        public const string Modulo = "InovarConsultaHTML";

        public class Vistas
        {
            public const string ConsultaQuestionarios_AtualizacaoDados = "Questionários-AtualizaçãoDados";

            public const string ConsultaQuestionarios_Caracterizacao = "Questionários-Caracterização";

            public const string ConsultaMatriculaEletronicas_RenovacaoMatricula = "MatrículasEletrónicas-RenovaçãoMatrícula";
        }

        /// <summary>
        /// Keys use the default case-sensitive comparison, so "/atualizacaoDados" must keep its
        /// capital D while the other paths are all lowercase.
        /// </summary>
        public static readonly Dictionary<string, string> DCMenuVistas = new Dictionary<string, string>
        {
            { "/atualizacaoDados", Vistas.ConsultaQuestionarios_AtualizacaoDados },
            { "/caracterizacao", Vistas.ConsultaQuestionarios_Caracterizacao },
            { "/renovacaomatricula", Vistas.ConsultaMatriculaEletronicas_RenovacaoMatricula }
        };
    }
}
