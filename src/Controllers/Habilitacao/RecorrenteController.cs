/*
 * Serves two JSON endpoints for a student's recurrent professional-course qualifications. One
 * lists the courses found in the student's qualification records, and the other builds the detail
 * for one course. Each route checks menu visibility for Habilitacoes under the recurrent
 * professional teaching type, then checks the current user against the student, and only then
 * reads data. Both helpers create a new HabilitacoesServiceNew and reload the student's full
 * qualification list on every request, so no state is shared between calls.
 */
using ConsultaAlunos.Services;
using i9.Services.Utils;
using InovarMais.Core.Extensions;
using InovarServices.Enumeracoes;
using Nancy;
using RecorrenteService.DALDTOs;
using RecorrenteService.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using E = InovarMais.Core.Extensions;

namespace ConsultaAlunos.Controllers.Habilitacao
{
    public class RecorrenteController : SecureNancyModule
    {
        public RecorrenteController()
        {
            // The two checks run before GetCursos, so data is loaded only after both have
            // returned.
            Get["api/habilitacao/recorrente/cursos/{alunoId:int}"] = p =>
            {
                var alunoId = (int)p.alunoId;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.ProfissionalRecorrente);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetCursos(alunoId));
            };

            Get["api/habilitacao/recorrente/{alunoId:int}/{cursoId:int}"] = p =>
            {
                var alunoId = (int)p.alunoId;
                var cursoId = (int)p.cursoId;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.ProfissionalRecorrente);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetHabilitacao(alunoId, cursoId));
            };
        }

        /// <summary>
        /// Maps each qualification record to an id/name pair; nothing is deduplicated, so a course
        /// with several records appears once per record.
        /// </summary>
        private List<Curso> GetCursos(int alunoId)
        {
            var service = new HabilitacoesServiceNew();
            var result = service.DaListaHabilitacoesDoAluno(alunoId);
            return result.Select(x => new Curso { Id = x.FK_Curso, Nome = x.NomeCurso }).ToList();
        }

        /// <summary>
        /// Picks the first record for the requested course from the whole list. An unknown cursoId
        /// gives an empty Habilitacao, with CursoId 0 and null fields, rather than an error.
        /// </summary>
        private Habilitacao GetHabilitacao(int alunoId, int cursoId)
        {
            var service = new HabilitacoesServiceNew();
            var lista = service.DaListaHabilitacoesDoAluno(alunoId);
            DTOHabilitacaoDoAluno result =  lista.FirstOrDefault(x => x.FK_Curso == cursoId);
            if (result == null) return new Habilitacao();

            // Disciplines are sorted by Ordem, while modules keep the order the service returned
            // them in; a module date with year 1900 or earlier becomes an empty string.
            var disciplinas = result.ListaDisciplinasHabilitacao
                .OrderBy(x => x.Ordem)
                .Select(x => new Disciplina()
                {
                    NomeDisciplina = x.NomeDisciplina,
                    Formacao = DaFormacao(x.FK_Componente),
                    ClassFinal = x.ClassificacaoFinal.ToString(),
                    Modulos = x.ListaModulos.Select(y => new Modulo()
                    {
                        Data = y.DataNota.Year <= 1900? "" : y.DataNota.To_ddmmyyyy_ZeroPadded(),
                        NomeModulo = y.NomeModulo,
                        Nota = y.Nota.ToString(),
                        NotaEquivalencia = y.NotaEquivalencia,
                        AprovacaoAdm = y.AprovacaoAdm
                    }).ToList()
                })
                .ToList();

            // AnoLectivoConclusao joins the year with the following year, so "2019" gives
            // "2019/2020". A non-integer value still gets the separator, so "" gives "/". The
            // course letter date uses the same 1900 cutoff as the module dates.
            return new Habilitacao()
            {
                CursoId = cursoId,
                AnoLectivoConclusao = string.Join("/", result.AnoLectivoConclusao, result.AnoLectivoConclusao.IsInteger() ? (Convert.ToInt32(result.AnoLectivoConclusao) + 1).ToString() : ""),
                DataCartaCurso = result.DataCartaCurso.Year <= 1900 ? "" : result.DataCartaCurso.To_ddmmyyyy_ZeroPadded(),
                Livro = result.TermoLivro.ToString(),
                Folha = result.TermoFolha.ToString(),
                MediaFinalCurso = result.MediaCurso.ToEmptyIfZero(""),
                MediaFinalCursoPontos = result.MediaAcessoES.ToEmptyIfZero(""),
                Disciplinas = disciplinas
            };
        }

        /// <summary>
        /// Component id 1 gives "G" and 2 gives "E"; every other id, including 0, gives an empty
        /// string.
        /// </summary>
        private string DaFormacao(int componenteId)
        {
            if (componenteId == 1) return "G";
            else if (componenteId == 2) return "E";

            return "";
        }


        /// <summary>
        /// Shape of the course list; Id carries FK_Curso from the qualification record.
        /// </summary>
        private class Curso
        {
            public int Id { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// Response body for one course; apart from CursoId and Disciplinas, every value is a
        /// preformatted string, so an unset value reaches the client as text rather than a number.
        /// </summary>
        private class Habilitacao
        {
            public int CursoId { get; set; }
            public string MediaFinalCurso { get; set; }
            public string MediaFinalCursoPontos { get; set; }

            public string AnoLectivoConclusao { get; set; }
            public string DataCartaCurso { get; set; }
            public string Livro { get; set; }
            public string Folha { get; set; }
            public List<Disciplina> Disciplinas { get; set; }
        }

        /// <summary>
        /// Formacao holds the letter from DaFormacao, and ClassFinal is ClassificacaoFinal
        /// converted to text.
        /// </summary>
        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Formacao { get; set; }
            public string ClassFinal { get; set; }
            public List<Modulo> Modulos { get; set; }
        }

        /// <summary>
        /// Data is empty when the service date has a year of 1900 or earlier; Nota is the service
        /// grade as text.
        /// </summary>
        private class Modulo
        {
            public string NomeModulo { get; set; }
            public string Nota { get; set; }
            public string Data { get; set; }
            public bool NotaEquivalencia { get; set; }
            public bool AprovacaoAdm { get; set; }
        }
    }
}
