/*
 * Serves two authenticated GET endpoints that return a student's evaluation summaries as JSON.
 * Each route first checks that the end-of-period or interim evaluations menu item is visible for
 * the teaching type, then checks the current user against the enrollment, and only then builds the
 * result. The general route delegates to the Sinteses model. The professional route returns one
 * discipline's difficulty, strategy and observation text, choosing a period-based or
 * semester-based lookup from the class configuration. Every helper loads its own student, class
 * and service objects, so no state is shared between requests.
 */
using ConsultaAlunos.Models;
using InovarMais.Core.Nancy;
using InovarServices;
using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using System;
using System.Linq;
using InovarProfissionalDAL.DALDTOs;
using Enumeracoes = InovarServices.Enumeracoes;

namespace ConsultaAlunos.Controllers
{
    public class SinteseController : SecureNancyModule
    {
        /// <summary>
        /// Both routes are registered here. Nancy only matches a request whose segments satisfy the
        /// int and bool constraints in each path.
        /// </summary>
        public SinteseController()
        {
            Get["api/sintese/{matriculaId:int}/{turmaId:int}/{tipoEnsino:int}/{periodo:int}/{intercalar:bool}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int turmaId = p.turmaId;
                // The int-to-enum cast does no range check, so any integer in the URL passes
                // through as a TiposEnsino value.
                Enumeracoes.TiposEnsino tipoEnsino = (Enumeracoes.TiposEnsino) p.tipoEnsino;
                int periodo = p.periodo;
                bool intercalar = p.intercalar;

                // Exactly one of the two visibility checks runs, picked by the intercalar flag,
                // and it always runs before any data is read.
                if (!intercalar)
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesFimPeriodo,tipoEnsino);

                // avaliações intercalares
                if (intercalar)
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesIntercalares,tipoEnsino);

                // The return value is not used; this call matters only for its effect, and it must
                // come before the data lookup on the next line.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser,tipoEnsino);
                return Response.AsJson(GetSintese(matriculaId, turmaId, tipoEnsino, periodo, intercalar));
            };

            // This route carries no class or teaching-type segment. The teaching type is fixed to
            // Profissional in every check below, and the class is derived later from the student's
            // details.
            Get["api/sintese/profissional/{matriculaId:int}/{periodo:int}/{disciplinaId:int}/{intercalar:bool}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int periodo = p.periodo;
                int disciplinaId = p.disciplinaId;
                bool intercalar = p.intercalar;

                if (intercalar)
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesIntercalares,Enumeracoes.TiposEnsino.Profissional);
                else
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesFimPeriodo, Enumeracoes.TiposEnsino.Profissional);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, Enumeracoes.TiposEnsino.Profissional);
                // The interim and end-of-period results come from separate helpers, but both
                // return the same three-field shape.
                if (intercalar)
                    return Response.AsJson(GetSinteseEquipaPedagogicaProfissionalIntercalar(matriculaId, periodo, disciplinaId));

                return Response.AsJson(GetSinteseEquipaPedagogicaProfissional(matriculaId, periodo, disciplinaId));
            };
        }
        
        /// <summary>
        /// The interim branch does not use turmaId; only the end-of-period lookup receives it.
        /// </summary>
        private Models.Avaliacao.Sinteses.SinteseApreciacao GetSintese(int matriculaId, int turmaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino, int periodo, bool intercalar)
        {
            var obj = new Models.Avaliacao.Sinteses();
            if (intercalar)
            {
                return obj.GetSinteseIntercalar(matriculaId, tipoEnsino, periodo);
            }

            return obj.GetSintese(matriculaId, turmaId, tipoEnsino, periodo);
        }

        /// <summary>
        /// These defaults apply only when no initializer sets a field. Instances built below from
        /// null-propagated values can carry nulls instead. For example, a missing record serializes
        /// as nulls, while the fallback instance serializes as three empty strings.
        /// </summary>
        private class SinteseEquipaPedagogica
        {
            public string Dificuldade { get; set; } = "";
            public string Estrategia { get; set; } = "";
            public string Observacao { get; set; } = "";
        }

        /// <summary>
        /// This builds the end-of-period summary for one discipline. It takes the first data
        /// record, and if the class uses semesters it hands the whole request to the semester
        /// helper. Otherwise the class decides whether the period may be shown, and periods 1 to 3
        /// each map to their own numbered fields.
        /// </summary>
        private SinteseEquipaPedagogica GetSinteseEquipaPedagogicaProfissional(int matriculaId, int periodo, int disciplinaId)
        {
            var service = new InovarProfissionalDAL.DAL.ProfessorService();
            var sintesesEquipaPedagogica = service.DaDadosSintesesEquipaPedagogica(matriculaId, disciplinaId);

            // When the service returns no records this is null, and the ?. accessors below turn
            // every field into null instead of throwing.
            var dados = sintesesEquipaPedagogica.FirstOrDefault();

            var matriculaService = new MatriculaService();
            var student = matriculaService.GetStudentDetails(matriculaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);
            var turma = new Turma(student.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);

            if (turma.Conf.UsaSemestres)
                return GetSinteseEquipaPedagogicaProfissionalSemestres(matriculaId, periodo, disciplinaId);

            if (turma.CanShowSinteses(periodo))
            {
                // Any period other than 1, 2 or 3, such as 4, matches no case and falls through to
                // the empty result at the end.
                switch (periodo)
                {
                    case 1:
                        return new SinteseEquipaPedagogica
                            {
                                Dificuldade = dados?.Dificuldades1Periodo,
                                Estrategia = dados?.Estrategia1Periodo,
                                Observacao = dados?._Observacoes1Periodo
                            };
                    case 2:
                        return new SinteseEquipaPedagogica
                            {
                                Dificuldade = dados?.Dificuldades2Periodo,
                                Estrategia = dados?.Estrategia2Periodo,
                                Observacao = dados?._Observacoes2Periodo
                            };
                    case 3:
                        return new SinteseEquipaPedagogica
                            {
                                Dificuldade = dados?.Dificuldades3Periodo,
                                Estrategia = dados?.Estrategia3Periodo,
                                Observacao = dados?._Observacoes3Periodo
                            };
                }
            }

            // Reached when showing is not allowed or the period has no case. It returns the
            // instance with three empty strings.
            return new SinteseEquipaPedagogica();
        }

        /// <summary>
        /// This is the interim counterpart. It follows the same semester check and visibility gate,
        /// but reads from the interim service using the enrollment line of this discipline.
        /// </summary>
        private SinteseEquipaPedagogica GetSinteseEquipaPedagogicaProfissionalIntercalar(int matriculaId, int periodo, int disciplinaId)
        {
            var serviceIntercalar = new InovarProfissionalDAL.DAL.SintesesIntercalaresService();

            var matriculaService = new MatriculaService();
            var student = matriculaService.GetStudentDetails(matriculaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);
            var turma = new Turma(student.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);

            var serviceMatricula = new InovarProfissionalDAL.DAL.MatriculaService();
            // This line id links the enrollment to the discipline. It is wrapped into a
            // one-element list for each interim query below.
            var aux = serviceMatricula.DaIDLinhaMatriculaPelaMatriculaDisciplina(matriculaId, disciplinaId);

            if (turma.Conf.UsaSemestres)
                return GetSinteseEquipaPedagogicaProfissionalSemestresIntercalar(matriculaId, periodo, disciplinaId);
            
            if (turma.CanShowSintesesIntercalares(periodo))
            {
                if (periodo == 1)
                {
                    // The query gets the literal code "PERI#1" and this period's start and interim
                    // dates from the class configuration. Only the first returned row is used, and
                    // ?. yields null fields when there is none.
                    var intercalar = serviceIntercalar.GetSinteseIntercalarProfessor("PERI#1", new[] { aux }.ToList(), turma.Conf.Inicio1P, turma.Conf.Intercalar1P).FirstOrDefault();

                    return new SinteseEquipaPedagogica()
                    {
                        Estrategia = intercalar?._Estrategia,
                        Dificuldade = intercalar?._Dificuldade,
                        Observacao = intercalar?._Observacoes
                    };
                }
                            
                if (periodo == 2)
                {
                    var intercalar = serviceIntercalar.GetSinteseIntercalarProfessor("PERI#2", new[] { aux }.ToList(), turma.Conf.Inicio2P, turma.Conf.Intercalar2P).FirstOrDefault();

                    return new SinteseEquipaPedagogica()
                    {
                        Estrategia = intercalar?._Estrategia,
                        Dificuldade = intercalar?._Dificuldade,
                        Observacao = intercalar?._Observacoes
                    };
                }
                            
                if (periodo == 3)
                {
                    var intercalar = serviceIntercalar.GetSinteseIntercalarProfessor("PERI#3", new[] { aux }.ToList(), turma.Conf.Inicio3P, turma.Conf.Intercalar3P).FirstOrDefault();

                    return new SinteseEquipaPedagogica()
                    {
                        Estrategia = intercalar?._Estrategia,
                        Dificuldade = intercalar?._Dificuldade,
                        Observacao = intercalar?._Observacoes
                    };
                }
            }

            return new SinteseEquipaPedagogica();
        }

        /// <summary>
        /// This is the semester version of the end-of-period summary. The period number is matched
        /// against the Id of each semester key in the class configuration.
        /// </summary>
        private SinteseEquipaPedagogica GetSinteseEquipaPedagogicaProfissionalSemestres(int matriculaId, int periodo, int disciplinaId)
        {
            var service = new InovarProfissionalDAL.DAL.ProfessorService();
            var sintesesEquipaPedagogica = service.DaDadosSintesesEquipaPedagogica(matriculaId, disciplinaId);

            var matriculaService = new MatriculaService();
            var student = matriculaService.GetStudentDetails(matriculaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);
            var turma = new Turma(student.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);

            var periodoCalendarioAvaliacao = turma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
            
            // A period with no configured entry, or one not marked to publish summaries, gets the
            // empty result before any summary data is read.
            if (periodoCalendarioAvaliacao.Value == null || !periodoCalendarioAvaliacao.Value.PublicarSinteses)
                return new SinteseEquipaPedagogica();

            var serviceMatricula = new InovarProfissionalDAL.DAL.MatriculaService();
            // The summary is looked up by the enrollment-discipline line id, the matched semester
            // key and the student's school year. A null result leaves all three fields null.
            var info = InovarServices.SemestresProfissional.SintesesService.DaInformacaoSinteses(serviceMatricula.DaIDLinhaMatriculaPelaMatriculaDisciplina(matriculaId, disciplinaId), periodoCalendarioAvaliacao.Key, student.AnoLectivo);

            return new SinteseEquipaPedagogica()
            {
                Dificuldade = info?.Dificuldade,
                Estrategia = info?.Estrategia,
                Observacao = info?.Observacoes
            };
        }
        
        /// <summary>
        /// This is the interim version for semester classes. It uses the same per-semester publish
        /// gate as the end-of-period version above.
        /// </summary>
        private SinteseEquipaPedagogica GetSinteseEquipaPedagogicaProfissionalSemestresIntercalar(int matriculaId, int periodo, int disciplinaId)
        {
            var serviceMatricula = new InovarProfissionalDAL.DAL.MatriculaService();
            var aux = serviceMatricula.DaIDLinhaMatriculaPelaMatriculaDisciplina(matriculaId, disciplinaId);

            var matriculaService = new MatriculaService();
            var student = matriculaService.GetStudentDetails(matriculaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);
            var turma = new Turma(student.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);

            var periodoCalendarioAvaliacao = turma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            if (periodoCalendarioAvaliacao.Value == null || !periodoCalendarioAvaliacao.Value.PublicarSinteses)
                return new SinteseEquipaPedagogica();
            
            var serviceIntercalar = new InovarProfissionalDAL.DAL.SintesesIntercalaresService();
            var spAux = serviceIntercalar.GetDadosSinteseGlobalIntercalar("SEME#"+periodo, matriculaId, student.AlunoId, student.TurmaId, 1);
            
            // The code is built as "SEME#" followed by the period number, so period 2 gives
            // "SEME#2". Both date arguments are the current time.
            var dados = serviceIntercalar.GetSinteseIntercalarProfessor("SEME#" + periodo, new[] { aux }.ToList(), DateTime.Now, DateTime.Now).FirstOrDefault();
            
            return new SinteseEquipaPedagogica()
            {
                Dificuldade = dados?._Dificuldade,
                Estrategia = dados?._Estrategia,
                Observacao = dados?._Observacoes
            };
        }
    }
}
