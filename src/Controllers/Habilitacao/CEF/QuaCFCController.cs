/*
 * Serves one GET endpoint that returns a student's qualification record as JSON, once the caller
 * has passed the menu check and the student check. The route handler reads the integer id, runs
 * both checks and passes the id to GetHabilitacao. GetHabilitacao loads the record from CEF_4eCFC
 * and copies the subjects and course averages into the private, string-only view models. It also
 * computes the school classification and practical average with Medias. No state is kept between
 * requests, because each call creates a new service object.
 */
using ConsultaAlunos.Models.Habilitacao;
using InovarMais.Core.Extensions;
using InovarServices.EnsinoBasico.Habilitacao;
using Nancy;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao.CEF
{
    public class QuaCFCController : SecureNancyModule
    {
        /// <summary>
        /// Carrega dados da Habilitação para o aluno indicado no parâmetro alunoId.
        /// </summary>
        public QuaCFCController()
            : base()
        {
            Get["api/habilitacao/cef/quacfc/{alunoId:int}"] = p =>
            {
                // The {alunoId:int} route constraint lets only integer segments reach this
                // handler, so the dynamic parameter can be converted to int here.
                int alunoId = p.alunoId;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes);
                // Both checks run before any record is read, so loading happens only after they
                // return.
                AllowedStudent.ByIdAluno(alunoId, Context.CurrentUser);

                return Response.AsJson(GetHabilitacao(alunoId));
            };
        }

        private Habilitacao GetHabilitacao(int alunoId)
        {
            var hab = new CEF_4eCFC().GetHabilitation(alunoId, 0, false);

            // Each source subject becomes one entry. NotaExame goes through ToEmptyIfZero, but
            // Nota uses plain ToString, so a zero grade is still written out as text.
            var lstDisciplinas = hab.Disciplinas.Select(x => new Disciplina
            {
                NomeDisciplina = x.Disciplina,
                Nota = x.Nota.ToString(),
                NotaExame = x.NotaExame.ToEmptyIfZero()
            }).ToList();

            // ECT and PAF use ToString, while the averages go through ToEmptyIfZero, so the two
            // groups can render a zero differently.
            var habilitacao = new Habilitacao
            {
                Curso = hab.Curso,
                MediaFinal = "",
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
        /// Response.AsJson writes these property names as the JSON keys, so renaming any property
        /// changes the keys that clients read.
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
            public string MediaFinal { get; set; }
            public string ClassEscolar { get; set; }
            public string DataConclusaoPrettyPrint { get; set; }
            public string DataDipliomaPrettyPrint { get; set; }

            public List<Disciplina> Disciplinas { get; set; }
        }

        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Nota { get; set; }
            public string NotaExame { get; set; }
        }
        
        #endregion
    }
}
