/*
 * Serves one authenticated JSON route that returns a student's per-discipline assessment for a
 * school year. The route checks access to the student first. GetAvaliacaoTrimestre then loads the
 * student's disciplines and asks the student's class which of three trimesters may show scores. It
 * copies each discipline into an output item whose score fields are filled only for the trimesters
 * that are allowed.
 */
using System.Collections.Generic;
using System.Web;
using ConsultaAlunos.Models.Avaliacao;
using InovarServices.Angola;
using ConsultaAlunos.Models.Conf;
using Nancy;
using ConsultaAlunos.Models.Angola;
using DisciplinaAvaliar = ConsultaAlunos.Models.Angola.DisciplinaAvaliar;

namespace ConsultaAlunos.Controllers.Avaliacao
{
    public class AvaliacaoAngolaController:SecureNancyModule
    {
        public AvaliacaoAngolaController()
        {
            Get["api/angola/avaliacao/{alunoId:int}/{anoLetivo:int}"] = p =>
            {
                int alunoId = p.alunoId;
                int anoLetivo = p.anoLetivo;
                // This runs before any assessment data is read, and its return value is ignored
                // here, so any refusal has to come from inside this call.
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)this.Context.CurrentUser);
                return Response.AsJson(GetAvaliacaoTrimestre(alunoId,anoLetivo));
            };
        }

        private List<DisciplinaAvaliar> GetAvaliacaoTrimestre(int idAluno, int anoLetivo)
        {
            var alun= new AvaliacaoPorAluno().GetAluno(idAluno, anoLetivo);
            // The teaching type is fixed to Primario here rather than read from the student.
            var t = new Turma(alun.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Primario);
            // Each trimester's permission is asked once, outside the loop, so every discipline
            // gets the same visibility.
            var canT1 = t.CanShowScores(1);
            var canT2 = t.CanShowScores(2);
            var canT3 = t.CanShowScores(3);
            List<DisciplinaAvaliar> _result = new List<DisciplinaAvaliar>();
            foreach (var disc in alun.Disciplinas)
            {
                // The FI and FJ fields are copied for all three trimesters regardless of
                // permissions; only the score fields below are gated.
                var itemCurr=new DisciplinaAvaliar
                {
                    Componente = disc.Componente,
                    Disciplina = disc.Disciplina,
                    FI1 = disc.FI1,
                    FI2=disc.FI2,
                    FI3=disc.FI3,
                    FJ1=disc.FJ1,
                    FJ2=disc.FJ2,
                    FJ3=disc.FJ3,
                };
                // A hidden trimester leaves its score fields at the item's defaults. For example,
                // with canT1 true and canT2 false, CPP1 is set but CPP2 stays unset.
                if(canT1)
                {
                    itemCurr.CPP1 = disc.CPP1.ToString();
                    itemCurr.MAC1 = disc.MAC1.ToString();
                    itemCurr.CT1 = disc.CT1;
                }
                if (canT2)
                {
                    itemCurr.CPP2 = disc.CPP2.ToString();
                    itemCurr.MAC2 = disc.MAC2.ToString();
                    itemCurr.CT2 = disc.CT2;
                }
                if (canT3)
                {
                    // The third trimester carries more fields than the first two: CAP3, CF3 and
                    // CPE3 besides CPP3, MAC3 and CT3.
                    itemCurr.CAP3 = disc.CAP3.ToString();
                    itemCurr.CF3 = disc.CF3.ToString();
                    itemCurr.CPE3 = disc.CPE3.ToString();
                    itemCurr.CPP3 = disc.CPP3.ToString();
                    itemCurr.CT3 = disc.CT3;
                    itemCurr.MAC3 = disc.MAC3.ToString();
                }
                _result.Add(itemCurr);
            }
                return _result;
        }
    }
}
