/*
 * Serves the first-cycle habilitação of one student. It runs the menu check for the Normal
 * teaching type and the student access check first. GetHabilitacao then reads a single DTO from
 * the GLOBAL_ student service and reshapes it into the curriculum name, a fixed list of four
 * school years and one grade row per subject.
 */
using Nancy;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao
{
    public class PriCicloController : SecureNancyModule
    {
        public PriCicloController() : base()
        {
            Get["api/habilitacao/primeiro/{alunoId:int}"] = p =>
            {
                int alunoId = (int)p.alunoId;
                // The Normal teaching type is checked here, where the professional route checks
                // Profissional.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, 
                    InovarServices.Enumeracoes.TiposEnsino.Normal);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetHabilitacao(alunoId), Nancy.HttpStatusCode.OK);
            };
        }

        private Habilitacao GetHabilitacao(int alunoId)
        {
            InovarServices.GLOBAL_.AlunoService _aluno = new InovarServices.GLOBAL_.AlunoService();
            InovarServices.DALDTOs.DTOHabilitacoes1Ciclo habilitacoes = _aluno.DaHabilitacoesAluno1Ciclo(alunoId);

            // There are always four entries in fixed order, one per year of the cycle. Each pairs
            // its label with that year's school-year value and text form taken straight from the
            // DTO, and no entry is dropped when a year is empty.
            List<AnoConclusao> anosConclusao = new List<AnoConclusao>
            {
                new AnoConclusao
                {
                    Designacao = "1.º Ano",
                    AnoLectivo = habilitacoes.AnoLectivo_1,
                    AnoLectivoTexto = habilitacoes.AnoLectivo1_Texto
                },
                new AnoConclusao
                {
                    Designacao = "2.º Ano",
                    AnoLectivo = habilitacoes.AnoLectivo_2,
                    AnoLectivoTexto = habilitacoes.AnoLectivo2_Texto
                },
                new AnoConclusao
                {
                    Designacao = "3.º Ano",
                    AnoLectivo = habilitacoes.AnoLectivo_3,
                    AnoLectivoTexto = habilitacoes.AnoLectivo3_Texto
                },
                new AnoConclusao
                {
                    Designacao = "4.º Ano",
                    AnoLectivo = habilitacoes.AnoLectivo_4,
                    AnoLectivoTexto = habilitacoes.AnoLectivo4_Texto
                }
            };

            // Each subject carries only its fourth-year grade (Nota4_Ano) and its exam result.
            List<Disciplina> disciplinas = habilitacoes.Lista_Notas.Select(x =>
            {
                // Whatever the helper returns, a null, empty or whitespace result is replaced by
                // "--" just below, so the client gets either an exam value or "--".
                string exame = Extensions.ToEmptyIfZero(x.Nota_Exame, "--");
                if (string.IsNullOrWhiteSpace(exame))
                {
                    exame = "--";
                }

                return new Disciplina
                {
                    NomeDisciplina = x.Nome_Disciplina,
                    Nota = x.Nota4_Ano,
                    Exame = exame
                };
            }).ToList();

            return new Habilitacao
            {
                Curso = habilitacoes.Nome_Curriculo,
                AnosConclusao = anosConclusao,
                Disciplinas = disciplinas
            };
        }

        /// <summary>
        /// JSON response shape returned by the route, so its property names are part of what the
        /// client reads.
        /// </summary>
        private class Habilitacao
        {
            public string Curso { get; set; }
            public List<Disciplina> Disciplinas { get; set; }
            public List<AnoConclusao> AnosConclusao { get; set; }
        }

        private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Nota { get; set; }
            public string Exame { get; set; }
        }

        private class AnoConclusao
        {
            public string Designacao { get; set; }
            public string AnoLectivo { get; set; }
            public string AnoLectivoTexto { get; set; }
        }
    }
}
