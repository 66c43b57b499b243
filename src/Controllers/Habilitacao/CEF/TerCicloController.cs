/*
 * Exposes one GET route that returns a student's qualification record as JSON once the menu
 * visibility check and the per-student check have run. GetHabilitacao reads the record from
 * AlunoService.DaHabilitacoesAluno3CicloCEF and converts the subjects and averages into private
 * string view models. It uses Medias to compute the final course classification, the school
 * classification and the practical average from that record. Every request builds a new service
 * object and result, so calls share no state.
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
    public class TerCicloController : SecureNancyModule
    {
        /// <summary>
        /// Carrega dados da Habilitação para o aluno indicado no parâmetro alunoId.
        /// </summary>
        public TerCicloController()
            : base()
        {
            Get["api/habilitacao/cef/terceiro/{alunoId:int}"] = p =>
            {
                // The route's int constraint ensures the dynamic parameter already holds an
                // integer when it is assigned here.
                int alunoId = p.alunoId;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes);
                // Authorization happens before GetHabilitacao, so the record is read only after
                // both checks return.
                AllowedStudent.ByIdAluno(alunoId, Context.CurrentUser);

                return Response.AsJson(GetHabilitacao(alunoId));
            };
        }

        private Habilitacao GetHabilitacao(int alunoId)
        {
            var hab = new AlunoService().DaHabilitacoesAluno3CicloCEF(alunoId, false);
            // Each subject maps to two year grades, written with ToString, and an exam grade,
            // passed through ToEmptyIfZero, so a zero year grade is still written as text.
            var lstDisciplinas = hab.Lista_Notas.Select(x => new Disciplina
            {
                NomeDisciplina = x.NomeDisciplina,
                Nota8 = x.Nota8Ano.ToString(),
                Nota9 = x.Nota9Ano.ToString(),
                NotaExame = x.NotaExame.ToEmptyIfZero()
            }).ToList();

            var habilitacao = new Habilitacao
            {
                Curso = hab.NomeCurso,
                ClassFinalCurso = Medias.CalculaClassificacaoFinalCurso(hab).ToEmptyIfZero(),
                ClassEscolar = Medias.CalculaClassificacaoEscolar(hab).ToEmptyIfZero(),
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
        /// Nested and private, this type shadows any outer Habilitacao name within the controller,
        /// and its property names become the JSON keys.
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
            public string ClassFinalCurso { get; set; }
            public string ClassEscolar { get; set; }
            public string DataConclusaoPrettyPrint { get; set; }
            public string DataDipliomaPrettyPrint { get; set; }

            public List<Disciplina> Disciplinas { get; set; }
        }

        /// <summary>
        /// One entry per subject, with the two year grades and the exam grade all held as text.
        /// </summary>
        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Nota8 { get; set; }
            public string Nota9 { get; set; }
            public string NotaExame { get; set; }
        }

        #endregion
    }
}
