/*
 * Answers a GET request for one student's qualification record and returns it as JSON. The handler
 * converts the route id, runs the menu visibility and student checks, and then calls
 * GetHabilitacao. GetHabilitacao loads the record through
 * AlunoService.DaHabilitacoesAluno2CicloCEF and copies it into private string view models. It
 * computes only the final course classification with Medias and takes every other value from the
 * record.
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
    public class SegCicloController : SecureNancyModule
    {
        /// <summary>
        /// Carrega dados da Habilitação para o aluno indicado no parâmetro alunoId.
        /// </summary>
        public SegCicloController()
            : base()
        {
            Get["api/habilitacao/cef/segundo/{alunoId:int}"] = p =>
            {
                // The {alunoId:int} constraint in the route means only integer ids reach this
                // conversion.
                int alunoId = p.alunoId;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes);
                // The checks run before the data load, so GetHabilitacao is called only after both
                // return.
                AllowedStudent.ByIdAluno(alunoId, Context.CurrentUser);

                return Response.AsJson(GetHabilitacao(alunoId));
            };
        }

        private Habilitacao GetHabilitacao(int alunoId)
        {
            var hab = new AlunoService().DaHabilitacoesAluno2CicloCEF(alunoId, false);

            // Each subject keeps its two year grades exactly as the source gives them, without
            // ToString, and these subjects have no exam grade.
            var lstDisciplinas = hab.Lista_Notas.Select(x => new Disciplina
            {
                NomeDisciplina = x.Nome_Disciplina,
                Nota5 = x.Nota5_Ano,
                Nota6 = x.Nota6_Ano
            }).ToList();

            var habilitacao = new Habilitacao
            {
                Curso = hab.NomeCurso,
                ClassFinalCurso = Medias.CalculaClassificacaoFinalCurso(hab).ToEmptyIfZero(),
                MediaCientifica = hab.MediaCientifica.ToEmptyIfZero(),
                ECT = hab.ECT.ToString(),
                PAF = hab.PAF.ToString(),
                MediaPratica = hab.ECT.ToEmptyIfZero(),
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
        /// Response.AsJson turns each property name into a JSON key, so renaming a property changes
        /// the response shape.
        /// </summary>
        private class Habilitacao
        {
            public string Curso { get; set; }
            public string MediaSociocultural { get; set; }
            public string MediaCientifica { get; set; }
            public string MediaTecnologica { get; set; }
            public string MediaECT { get; set; }
            public string MediaPratica { get; set; }
            public string ECT { get; set; }
            public string PAF { get; set; }
            public string ClassFinalCurso { get; set; }
            public string DataConclusaoPrettyPrint { get; set; }
            public string DataDipliomaPrettyPrint { get; set; }

            public List<Disciplina> Disciplinas { get; set; }
        }

        /// <summary>
        /// Only a subject name and two year grades are sent for each subject.
        /// </summary>
        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Nota5 { get; set; }
            public string Nota6 { get; set; }
        }

        #endregion
    }
}
