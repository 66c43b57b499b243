/*
 * Returns one student's qualification record as JSON through a single GET route, after the menu
 * visibility check and the per-student check. GetHabilitacao gets its data from
 * AlunoService.DaHabilitacoesAlunoCEFTipo5e6 and maps it into private string view models. Medias
 * computes four values from that same record: the final course classification, the school
 * classification, the access average and the practical average. The other averages are copied from
 * the record. Each request builds its own service instance and result, so nothing is shared
 * between calls.
 */
using ConsultaAlunos.Models.Habilitacao;
using InovarMais.Core.Extensions;
using InovarServices.DALDTOs;
using InovarServices.GLOBAL_;
using Nancy;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao.CEF
{
    public class QuiSexController : SecureNancyModule
    {
        /// <summary>
        /// Carrega dados da Habilitação para o aluno indicado no parâmetro alunoId.
        /// </summary>
        public QuiSexController()
            : base()
        {
            Get["api/habilitacao/cef/quisex/{alunoId:int}"] = p =>
            {
                // The int constraint in the route template guarantees that p.alunoId holds an
                // integer before this conversion runs.
                int alunoId = p.alunoId;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes);
                // Both authorization calls come before GetHabilitacao, so the record is loaded
                // only after they complete.
                AllowedStudent.ByIdAluno(alunoId, Context.CurrentUser);

                return Response.AsJson(GetHabilitacao(alunoId));
            };
        }

        private Habilitacao GetHabilitacao(int alunoId)
        {
            var hab = new AlunoService().DaHabilitacoesAlunoCEFTipo5e6(alunoId, false);
            // Each subject carries two year grades and an exam grade. The year grades use
            // ToString, while the exam grade goes through ToEmptyIfZero.
            var lstDisciplinas = hab.Lista_Notas.Select(x => new Disciplina
            {
                NomeDisciplina = x.NomeDisciplina,
                Nota11 = x.Nota11Ano.ToString(),
                Nota12 = x.Nota12Ano.ToString(),
                NotaExame = x.NotaExame.ToEmptyIfZero()
            }).ToList();

            var habilitacao = new Habilitacao
            {
                Curso = hab.NomeCurso,
                MediaFinal = Medias.CalculaClassificacaoFinalCurso(hab).ToEmptyIfZero(),
                ClassEscolar = Medias.CalculaClassificacaoEscolar(hab).ToEmptyIfZero(),
                MediaAcesso = Medias.CalculaMediaAcesso(hab).ToEmptyIfZero(),
                MediaCientifica = hab.MediaCientifica.ToEmptyIfZero(),
                ECT = hab.ECT.ToString(),
                PAF = hab.PAF.ToString(),
                MediaPratica = Medias.CalculaMediaPratica(hab).ToEmptyIfZero(),
                MediaSociocultural = hab.MediaSociocultural.ToEmptyIfZero(),
                MediaTecnologica = hab.MediaTecnologica.ToEmptyIfZero(),
                DataConclusaoPrettyPrint = hab.DataConclusao.ToDate() == null || hab.DataConclusao.ToDate().Value.Year <= 1900 ? "" : hab.DataConclusao,
                DataDipliomaPrettyPrint = hab.DataDiploma.ToDate() == null || hab.DataDiploma.ToDate().Value.Year <= 1900 ? "" : hab.DataDiploma,
                Disciplinas = lstDisciplinas
            };

            return habilitacao;
        }

        #region ViewModels

        /// <summary>
        /// This type is nested and private, so inside this controller the name Habilitacao refers
        /// to it; its property names become the JSON keys.
        /// </summary>
        private class Habilitacao
        {
            public string Curso { get; set; }
            public string MediaSociocultural { get; set; }
            public string MediaCientifica { get; set; }
            public string MediaTecnologica { get; set; }
            public string MediaPratica { get; set; }
            public string ECT { get; set; }
            public string PAF { get; set; }
            public string MediaAcesso { get; set; }
            public string MediaFinal { get; set; }
            public string ClassEscolar { get; set; }
            public string DataConclusaoPrettyPrint { get; set; }
            public string DataDipliomaPrettyPrint { get; set; }

            public List<Disciplina> Disciplinas { get; set; }
        }

        /// <summary>
        /// Nota11 and Nota12 hold the two year grades as text, one entry per subject.
        /// </summary>
        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Nota11 { get; set; }
            public string Nota12 { get; set; }
            public string NotaExame { get; set; }
        }

        #endregion
    }
}
