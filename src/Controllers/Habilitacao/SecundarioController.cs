/*
 * Serves two JSON endpoints for a student's secondary-education qualifications. Each route checks
 * menu visibility for Habilitacoes under the secondary teaching type and the user's access to the
 * student before reading data. The course list comes from the student's path in SecundarioService.
 * The detail for one course is read through AlunoService and enriched with component and group
 * labels from HabilitacoesService. GetHabilitacao also sets two display flags: one for averages
 * without EF, driven by the internal course code and PAFC, and one for access averages, driven by
 * the DL55 course check and the school's NIF.
 */
using ConsultaAlunos.Services;
using i9.Services.Utils;
using InovarDal.DALENSINOBASICO;
using InovarMais.Core.Extensions;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using E = InovarMais.Core.Extensions;

namespace ConsultaAlunos.Controllers.Habilitacao
{
    public class SecundarioController : SecureNancyModule
    {
        public SecundarioController()
        {
            // Data is read only after both checks have returned.
            Get["api/habilitacao/secundario/cursos/{alunoId:int}"] = p =>
            {
                var alunoId = (int)p.alunoId;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.Secundario);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetCursos(alunoId));
            };

            Get["api/habilitacao/secundario/{alunoId:int}/{cursoId:int}"] = p =>
            {
                var alunoId = (int)p.alunoId;
                var cursoId = (int)p.cursoId;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.Secundario);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetHabilitacao(alunoId, cursoId));
            };
        }

        /// <summary>
        /// Returns one entry per course in the student's path, using Pk_Curso as the Id.
        /// </summary>
        private List<Curso> GetCursos(int alunoId)
        {
            var service = new SecundarioService();
            var result =  service.DaListaDeCursosDoPercursoDoAluno(alunoId);
            return result.Select(x => new Curso { Id = x.Pk_Curso, Nome = x.Nome }).ToList();
        }

        /// <summary>
        /// Every request creates its own services, and the whole detail comes from a single
        /// DaHabilitacoesSecundario call.
        /// </summary>
        private Habilitacao GetHabilitacao(int alunoId, int cursoId)
        {
            var service = new InovarServices.GLOBAL_.AlunoService();
            var servicoHabilitacao = new HabilitacoesService();
            var result = service.DaHabilitacoesSecundario(alunoId, cursoId);

            // Each grade row becomes a Disciplina. The component and group labels are both derived
            // from Fk_TipoDisciplina, and a CIF of 0 becomes an empty string.
            var disciplinas = result.Lista_Notas
                .Select(x =>
                {
                    // The whitespace check also catches an empty or blank result from
                    // ToEmptyIfZero, so a missing exam grade always shows as "--".
                    var notaExame = x.Nota_Exame.ToEmptyIfZero("--");
                    if (string.IsNullOrWhiteSpace(notaExame)) notaExame = "--";
                    return new Disciplina()
                    {
                        NomeDisciplina = x.Nome_Disciplina,
                        AnoConclusao = FormatAnoConclusao(x.Conclusao),
                        CIF = x.CIF == 0 ? "" : x.CIF.ToString(),
                        Componente = servicoHabilitacao.DaComponenteDisciplina(x.Fk_TipoDisciplina),
                        Externo = x.externo,
                        Grupo = servicoHabilitacao.DaGrupoDisciplina(x.Fk_TipoDisciplina),
                        Nota10 = x.Nota10_Ano,
                        Nota11 = x.Nota11_Ano,
                        Nota12 = x.Nota12_Ano,
                        NotaExame = notaExame,
                        NotaFinal = x.NotaFinal
                    };
                })
                .ToList();

            // Averages without EF are hidden only when the internal code is 635 or higher and PAFC
            // is false. For example, code 640 with PAFC false hides them, while code 640 with PAFC
            // true, or code 600, shows them.
            bool showMediasSemEF = true;
            // The internal course code feeds both display checks below.
            int idCursoInterno = InovarServices.EnsinoBasico.CurriculosService.GetCodigoInternoCurso(cursoId);
            if (idCursoInterno >= 635 && !result.PAFC)
                showMediasSemEF = false;
            
            // A school year is kept only when it parses as a positive integer. "0", "" or any
            // other text empty both the year and its Texto label in the response.
            bool anoLectivo10 = result.AnoLectivo10_Ano.IsInteger() && Convert.ToInt32(result.AnoLectivo10_Ano) > 0;
            bool anoLectivo11 = result.AnoLectivo11_Ano.IsInteger() && Convert.ToInt32(result.AnoLectivo11_Ano) > 0;
            bool anoLectivo12 = result.AnoLectivo12_Ano.IsInteger() && Convert.ToInt32(result.AnoLectivo12_Ano) > 0;

            // Indica se é uma escola de teste... para mostrar/ocultar as Medias de acesso em caso de ser uma escola de teste.
            var infoEscola = new AppInfoController();
            // A new AppInfoController is created on every detail request just to read the school's
            // NIF.
            var info = infoEscola.GetInfoEscola();
            var esc_Nif = info.nif;
            bool esc_Nif_Teste = ("500000000" == esc_Nif); // Nif da Escola usada para os testes...
            
            // Access averages are shown only when VerificaCurso_E_DL55 is false for the course and
            // the school is not the test school.
            bool showMediasAcesso = !InovarServices.EnsinoSecundario.CurriculosService.VerificaCurso_E_DL55(idCursoInterno) && !esc_Nif_Teste;

            // CursoId is taken from FK_Curriculo in the result, not from the route's cursoId.
            // DataDiploma is returned unchanged when it parses to a date with a year after 1900,
            // and is empty otherwise.
            return new Habilitacao()
            {
                AnoLectivo10 = anoLectivo10 ? result.AnoLectivo10_Ano : "",
                AnoLectivo10Texto = anoLectivo10 ? result.AnoLectivo10Ano_Texto : "",
                AnoLectivo11 = anoLectivo11 ? result.AnoLectivo11_Ano : "",
                AnoLectivo11Texto = anoLectivo11 ? result.AnoLectivo11Ano_Texto : "",
                AnoLectivo12 = anoLectivo12 ? result.AnoLectivo12_Ano : "",
                AnoLectivo12Texto = anoLectivo12 ? result.AnoLectivo12Ano_Texto : "",
                CursoId = result.FK_Curriculo,
                DataDiploma = result.Data_Diploma.ToDate() == null || result.Data_Diploma.ToDate().Value.Year <= 1900 ? "" : result.Data_Diploma,
                Folha = result.Folha,
                Livro = result.Livro,
                MediaAcessoSemEF = result.NotaMediaAcessoSemEF.ToEmptyIfZero(""),
                MediaFinalSemEF = result.NotaMediaSemEF.ToEmptyIfZero(""),
                MediaAcessoComEF = result.NotaMediaAcessoComEF.ToEmptyIfZero(""),
                MediaFinalComEF = result.Nota_MediaComEF.ToEmptyIfZero(""),
                MediaPATPAA = result.PAT,
                Disciplinas = disciplinas,
                ShowMediasSemEF = showMediasSemEF,
                ShowMediasAcesso = showMediasAcesso
            };
        }

        /// <summary>
        /// Formats a school year as start/end. Null, empty, "0" or non-integer input gives an empty
        /// string. For a four-digit year, Substring(2, 2) keeps the last two digits of the next
        /// year, so "2019" gives "2019/20".
        /// </summary>
        private string FormatAnoConclusao(string anoConclusao)
        {
            if (string.IsNullOrEmpty(anoConclusao) || anoConclusao == "0" || !anoConclusao.IsInteger()) return string.Empty;

            var val = Convert.ToInt32(anoConclusao);
            var nextVal = (val + 1).ToString();

            if (nextVal.Length > 2)
                nextVal = nextVal.Substring(2, 2);

            return val.ToString() + "/" + nextVal;
        }


        private class Curso
        {
            public int Id { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// The Show flags tell the client which average columns to display. The year fields and
        /// their Texto labels are empty when the year is not a positive integer.
        /// </summary>
        private class Habilitacao
        {
            public int CursoId { get; set; }

            public string AnoLectivo10 { get; set; }
            public string AnoLectivo10Texto { get; set; }
            public string AnoLectivo11 { get; set; }
            public string AnoLectivo11Texto { get; set; }
            public string AnoLectivo12 { get; set; }
            public string AnoLectivo12Texto { get; set; }

            public string MediaFinalSemEF { get; set; }
            public string MediaAcessoSemEF { get; set; }
            public string MediaFinalComEF { get; set; }
            public string MediaAcessoComEF { get; set; }
            public string MediaPATPAA { get; set; }
            public string DataDiploma { get; set; }
            public string Livro { get; set; }
            public string Folha { get; set; }

            public List<Disciplina> Disciplinas { get; set; }
            public bool ShowMediasSemEF { get; set; }

            public bool ShowMediasAcesso { get; set; }
        }

        /// <summary>
        /// The per-year grades and NotaFinal are passed through as the service returns them, while
        /// NotaExame is never empty.
        /// </summary>
        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Componente { get; set; }
            public string Grupo { get; set; }
            public string Nota10 { get; set; }
            public string Nota11 { get; set; }
            public string Nota12 { get; set; }
            public string CIF { get; set; }
            public string NotaExame { get; set; }
            public string NotaFinal { get; set; }
            public string AnoConclusao { get; set; }
            public bool Externo { get; set; }
        }
    }
}
