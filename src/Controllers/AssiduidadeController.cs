/*
 * Serves a GET endpoint that returns per-subject absence totals for one enrolment as JSON. The
 * route handler first runs the menu-visibility and student-access checks, and only then calls
 * GetAssiduidade. GetAssiduidade loads the enrolment's details and picks an absence loader by
 * teaching type. It then maps each loaded record to an Assiduidade row that also carries a link to
 * that subject's absence detail.
 */
using InovarMais.Core.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers
{
    public class AssiduidadeController : SecureNancyModule
    {
        public AssiduidadeController()
        {
            Get["api/assiduidade/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                var tipoEnsino = (InovarServices.Enumeracoes.TiposEnsino)(int)p.tipoEnsino;
                // Both checks run before any service is called, so data loading happens only after
                // they have been made for the current user.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Assiduidade, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);
                return Response.AsJson(GetAssiduidade(matriculaId, tipoEnsino));
            };
        }

        private List<Assiduidade> GetAssiduidade(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino)
        {
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var faltasService = new InovarServices.Consulta.FaltasPorDisciplinaLoader();

            // The details supply the TurmaId, AlunoId and AnoLectivo that the loaders below need.
            var matriculaDetails = matriculaService.GetStudentDetails(matriculaId, tipoEnsino);

            // Starting from an empty list means a teaching type not handled by the switch returns
            // an empty JSON array rather than null.
            var faltas = new List<InovarServices.FaltasPorDisciplina>();

            switch (tipoEnsino)
            {
                case InovarServices.Enumeracoes.TiposEnsino.Basico:
                    faltas = faltasService.LoadFromSession(matriculaDetails.TurmaId, matriculaId);
                    break;

                case InovarServices.Enumeracoes.TiposEnsino.Secundario:
                    faltas = faltasService.LoadFromSessionPro(matriculaDetails.AlunoId, matriculaDetails.TurmaId,
                        matriculaDetails.AnoLectivo, matriculaId);
                    break;

                case InovarServices.Enumeracoes.TiposEnsino.Profissional:
                    // The enrolments for the student's school year are gathered first, because the
                    // recurrent loader needs all of them.
                    var matriculas = matriculaService.DaPKMatriculaRecorrente(matriculaDetails.AlunoId,
                        matriculaDetails.AnoLectivo);
                    // The loader returns pairs whose Value is a sequence of records, and
                    // SelectMany flattens them into one list, so a subject present under several
                    // pairs gives several rows.
                    faltas =
                        faltasService.LoadFromSessionRecorrente(matriculaDetails.AlunoId, matriculaDetails.TurmaId,
                            matriculaDetails.AnoLectivo, matriculas)
                            .SelectMany(x => x.Value)
                            .ToList();
                    break;
            }

            // RequestDetails is built from the route values, so for matriculaId 15, tipoEnsino 2
            // and IdDisciplina 7 it becomes "api/faltas/15/2/7".
            return faltas.Select(x => new Assiduidade
            {
                Disciplina = x.Disciplina,
                DisciplinaId = x.IdDisciplina,
                DisciplinaryAbsences = x.FaltasDisciplinares,
                UnjustifiedAbsences = x.FaltasInjustificadas,
                JustifiedAbsences = x.FaltasJustificadas,
                MaterialAbsences = x.FaltasMaterial,
                PunctualityAbsences = x.Faltas_Pontualidade,
                MaxAbsences = x.MaximoFaltas,
                RecoveryIAbsences = x.Faltas_RecuperaI,
                RecoveryJAbsences = x.Faltas_RecuperaJ,
                HomeworkAbsences = x.Faltas_TPC,
                MaxUnjustifiedAbsences = x.MaximoFaltasInjustificadas,
                RequestDetails = "api/faltas/{0}/{1}/{2}".FormatWith(matriculaId, (int)tipoEnsino, x.IdDisciplina)
            }).ToList();
        }

        /// <summary>
        /// This is the JSON row shape, and its absence counts and limits are doubles copied as-is
        /// from the loaded records.
        /// </summary>
        class Assiduidade
        {
            public int DisciplinaId { get; set; }
            public string Disciplina { get; set; }
            public double UnjustifiedAbsences { get; set; }
            public double JustifiedAbsences { get; set; }
            public double MaterialAbsences { get; set; }
            public double DisciplinaryAbsences { get; set; }
            public double PunctualityAbsences { get; set; }
            public double HomeworkAbsences { get; set; }
            public double RecoveryIAbsences { get; set; }
            public double RecoveryJAbsences { get; set; }
            public double MaxUnjustifiedAbsences { get; set; }
            public double MaxAbsences { get; set; }

            public string RequestDetails { get; set; }
        }
    }
}
