/*
 * Serves four read-only JSON GET endpoints about one student enrolment: the final averbamento
 * text, per-subject grades, entry exams and external exams. Each route reads its integer route
 * values and passes them with the current user to AllowedStudent.ByIdMatricula before anything is
 * loaded. It then builds the response in a private helper. Grades are replaced by empty strings
 * unless the class configuration reports the matching period as showable. Classes that use
 * semesters go through their own grade method, and both exam lists share one score formatter. The
 * nested classes only shape the JSON that is sent back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Models;
using InovarDal.DALENSINOBASICO;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions;
using InovarServices;
using ConsultaAlunos.Models.Conf;
using InovarServices.Enumeracoes;
using InovarServices.Semestres.Consulta;
using Nancy;
using SubSonic;
using DTOTiposAvaliacao = InovarServices.DALDTOs.DTOTipoAvaliacao;

namespace ConsultaAlunos.Controllers.Avaliacao
{
    /// <summary>
    /// Every route is registered in the constructor as a Nancy GET handler, and each handler
    /// returns Response.AsJson of a helper result.
    /// </summary>
    public class GlobalController : SecureNancyModule
    {
        public GlobalController()
        {
            // The :int constraint means a non-integer segment does not match this route, so the
            // lambda always receives a convertible integer.
            Get["api/avaliacao/global/averbamentoFinal/{matriculaId:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                // The access check runs before any data is read, and this route always uses
                // TiposEnsino.BASICO whatever the enrolment is.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.BASICO);
                return Response.AsJson(GetAverbamentoMatricula(matriculaId));
            };
            
            Get["api/avaliacao/global/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                // The client's integer is cast straight to the enum, and the same value drives
                // both the access check and the grade loading.
                TiposEnsino tipoEnsino = (TiposEnsino)((int)p.tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);
                return Response.AsJson(GetAvaliacaoGlobal(matriculaId, tipoEnsino));
            };
            
            Get["api/avaliacao/global/examesingresso/{matriculaId:int}/{alunoId:int}/{anoLetivo:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int alunoId = p.alunoId;
                int anoLetivo = p.anoLetivo;
                // This overload also takes alunoId, so the check covers both ids, which are later
                // used separately to find the class and the exams.
                AllowedStudent.ByIdMatricula(matriculaId, alunoId, (UserIdentity)Context.CurrentUser, TiposEnsino.BASICO);
                return Response.AsJson(GetExamesIngresso(matriculaId, alunoId, anoLetivo));
            };

            Get["api/avaliacao/global/examesexternos/{matriculaId:int}/{alunoId:int}/{anoLetivo:int}"] = p =>
            {                
                int matriculaId = p.matriculaId;
                int alunoId = p.alunoId;
                int anoLetivo = p.anoLetivo;
                // Checked as SECUNDARIO, unlike the entry-exam route. matriculaId is used only
                // here, because GetExamesExternos looks exams up by student and year alone.
                AllowedStudent.ByIdMatricula(matriculaId, alunoId, (UserIdentity)Context.CurrentUser, TiposEnsino.SECUNDARIO);
                return Response.AsJson(GetExamesExternos(alunoId, anoLetivo));
            };
        }
        
        /// <summary>
        /// Returns a new AverbamentoAvaliacao at every exit, with both fields null when nothing may
        /// be shown. The caller always serialises an object, never null. A publication gate comes
        /// first, then the description is chosen by the enrolment's level.
        /// </summary>
        private AverbamentoAvaliacao GetAverbamentoMatricula(int matriculaId)
        {
            var averbamentoAvaliacao = new AverbamentoAvaliacao();
            Matricula matriculaDal = new Matricula(matriculaId);
            var turma = new ConsultaAlunos.Models.Conf.Turma(matriculaDal.Fk_Turma, TiposEnsino.BASICO);
            // For semester classes, publication comes from a ConfigTurmaAvaliacaoSemestres stored
            // as extra data for the class. It requires a period with PeriodoClassico 3 that has a
            // ConfigExtra entry with Publicar set, and any missing link yields the empty result.
            if (turma.Conf.UsaSemestres)
            {
                InovarServices.IDadosExtraTurmaService svc = new InovarServices.DadosExtraTurmaService();
                var configAvaliacaoSemesters = svc.Get<ConfigTurmaAvaliacaoSemestres>(matriculaDal.Fk_Turma);
                if (configAvaliacaoSemesters == null)
                    return averbamentoAvaliacao;
                
                // If several periods match, FirstOrDefault takes the first, and only that period's
                // ConfigExtra entry is consulted.
                var periodoObj = configAvaliacaoSemesters.Periodos.FirstOrDefault(x => x.PeriodoClassico == 3);
                if(periodoObj == null)
                    return averbamentoAvaliacao;

                var extra =
                    configAvaliacaoSemesters.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodoObj.Id);

                if (extra == null)
                    return averbamentoAvaliacao;

                if (!extra.Publicar)
                    return averbamentoAvaliacao;

            }
            else
            {
                //idperiodo 3 == anual
                if (!turma.CanShowScores(3))
                    return averbamentoAvaliacao;
            }
            
            // Levels 14, 15 and 16 read the text from the AvaliacaoMatriculaTurma row for this
            // enrolment and class. Every other level uses the enrolment's TransitaExtenso and
            // optional alinea.
            if (new[] {14, 15, 16}.Contains(matriculaDal.Fk_Nivel))
            {
                var averbamentoMatricula = DB.Select()
                    .From(AvaliacaoMatriculaTurma.Schema)
                    .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula)
                    .IsEqualTo(matriculaId)
                    .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma)
                    .IsEqualTo(matriculaDal.Fk_Turma).ExecuteSingle<AvaliacaoMatriculaTurma>();
                // When no row exists, control falls through to the final return with both fields
                // still null, because the else branch is not run.
                if (averbamentoMatricula != null)
                {
                    AvaliacaoMatricula avaliacaoMatricula = new AvaliacaoMatricula(averbamentoMatricula.Fk_AvaliacaoMatricula);
                    averbamentoAvaliacao.AverbamentoDescricao = avaliacaoMatricula.Avaliacao;
                    return averbamentoAvaliacao;
                }

            }
            else
            {
                var descricao = matriculaDal.TransitaExtenso;
                
                if (descricao == null)
                    return averbamentoAvaliacao;
                
                // The comparison is case-insensitive through ToUpper. Only for level 13 is the
                // text replaced by AverbamentoFinalNovoAno from the Configuracao loaded by
                // Fk_Escola equal to 1.
                if (descricao.ToUpper() == "ADMITIDO A EXAME" && matriculaDal.Fk_Nivel == 13)
                {
                    var config = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
                    descricao = config.AverbamentoFinalNovoAno;
                }
                
                averbamentoAvaliacao.AverbamentoDescricao = descricao;

                // An alinea id of 0 leaves AlineaDescricao null. Otherwise it becomes "Valor -
                // Descricao", so Valor "2" and Descricao "X" give "2 - X".
                int alineaId = matriculaDal.Fk_AlineaAverbamento;

                if (alineaId != 0)
                {
                    var alinea = InovarServices.EnsinoBasico.UtilService.GetAvaliacaoAlinea(alineaId);
                    
                    // A failed alinea lookup still returns the description already set, and
                    // AlineaDescricao stays null.
                    if (alinea == null)
                        return averbamentoAvaliacao;
        
                    averbamentoAvaliacao.AlineaDescricao = string.Format("{0} - {1}", alinea.Valor, alinea.Descricao);
                }
            } 
            
            return averbamentoAvaliacao;
        }

        /// <summary>
        /// Looks up the enrolment to find its class, sends semester classes to
        /// GetAvaliacaoGlobalSemestres, and for other classes masks each loaded classification by
        /// period visibility.
        /// </summary>
        private List<Disciplina> GetAvaliacaoGlobal(int matriculaId, TiposEnsino tipoEnsino)
        {
            var svc = new InovarServices.Consulta.MatriculaService();
            var studentData = svc.GetStudentDetails(matriculaId, tipoEnsino);

            var turmaCfg = new ConsultaAlunos.Models.Conf.Turma(studentData.TurmaId, tipoEnsino);

            // Semester-based classes take a separate path that applies the same per-period
            // visibility checks to their grades.
            if (turmaCfg.Conf.UsaSemestres)
            {
                // The semester method loads the student details and class configuration again from
                // matriculaId instead of reusing the ones built here.
                return GetAvaliacaoGlobalSemestres(matriculaId, tipoEnsino);
            }

            var loader = new InovarServices.Consulta.AvaliacoesPorDisciplinaLoader(tipoEnsino);
            var classificacoes = loader.LoadFromAll(studentData.Processo.ToString(), studentData.TurmaId, tipoEnsino, studentData.MatriculaId);

            // Visibility is computed once per request. Ex1, Ex2, NF and CIF follow period 3 like
            // P3, while Situacao and module names are always passed through.
            var showP1 = turmaCfg.CanShowScores(1);
            var showP2 = turmaCfg.CanShowScores(2);
            var showP3 = turmaCfg.CanShowScores(3);


            List<Disciplina> disciplinas = new List<Disciplina>();
            foreach (var classificacao in classificacoes)
            {
                // In each module, a hidden date becomes 1 January 1900, which DataPrettyPrint
                // shows as empty. A grade of "0" becomes empty. A percentage that is empty or "--"
                // becomes empty, and "85" becomes "85%". Every module field except name, year and
                // equivalence is checked against the module's own date.
                var disciplina = new Disciplina
                {
                    NomeDisciplina = classificacao.Disciplina,
                    Ex1 = showP3 ? classificacao.Ex1 : "",
                    Ex2 = showP3 ? classificacao.Ex2 : "",
                    NF = showP3 ? classificacao.NF : "",
                    P1 = showP1 ? classificacao.P1 : "",
                    P2 = showP2 ? classificacao.P2 : "",
                    P3 = showP3 ? classificacao.P3 : "",
                    CIF = showP3 ? classificacao.CIF : "",
                    Situacao = classificacao.Situacao,
                    Modulos =
                        classificacao.NotasPorModulo.Select(
                            y =>
                                new Modulo()
                                { 
                                    Ano = y.Ano, 
                                    Data = turmaCfg.CanShowScores(y.Data) ? y.Data : new DateTime(1900, 1, 1),
                                    Nota = turmaCfg.CanShowScores(y.Data) ? (y.Nota == "0" ? "" : y.Nota) : "",
                                    PercentagemSybenia = turmaCfg.CanShowScores(y.Data) ? (string.IsNullOrEmpty(y.PercentagemTerminaramModulo) || y.PercentagemTerminaramModulo == "--" ? "" : y.PercentagemTerminaramModulo + "%") : "",
                                    NomeModulo = y.Modulo,
                                    Equivalencia = y.NotaEquivalencia
                                }).ToList()
                };

                // True when at least one module shows a percentage, which means a visible value
                // that is neither empty nor "--".
                disciplina.TemPercentagens = disciplina.Modulos.Any(z => !string.IsNullOrEmpty(z.PercentagemSybenia));

                disciplinas.Add(disciplina);
            }

            return disciplinas;
        }

        /// <summary>
        /// Same mapping as GetAvaliacaoGlobal, plus the interim marks T1 to T4 and semester marks
        /// S1 and S2, each gated by its own configured period.
        /// </summary>
        private List<Disciplina> GetAvaliacaoGlobalSemestres(int matriculaId, TiposEnsino tipoEnsino)
        {
            var loader = new AvaliacoesPorDisciplinaLoader(tipoEnsino);

            var svc = new InovarServices.Consulta.MatriculaService();
            var studentData = svc.GetStudentDetails(matriculaId, tipoEnsino);

            var turmaCfg = new ConsultaAlunos.Models.Conf.Turma(studentData.TurmaId, tipoEnsino);

            var classificacoes = loader.LoadFromAll(studentData.Processo.ToString(),
                studentData.TurmaId, tipoEnsino, studentData.MatriculaId);

            var showP1 = turmaCfg.CanShowScores(1);
            var showP2 = turmaCfg.CanShowScores(2);
            var showP3 = turmaCfg.CanShowScores(3);
            // Exams, NF and CIF here depend on CanShowScores3Periodo rather than CanShowScores(3),
            // while P1 to P3 still use the classic period numbers.
            var showFinal = turmaCfg.CanShowScores3Periodo();

            // S1-S2 are the semesters' marks and T1-T4 the interims', each in start order; a mark
            // shows once its own period is published.
            var periodos = turmaCfg.Conf.ConfigSemestres.Keys.OrderBy(x => x.Inicio).ToList();
            // Picks the ordem-th period after filtering by the Intercalar flag. When fewer periods
            // exist, ElementAtOrDefault gives null, the pattern fails and the mark is empty. For
            // example, with two interims, T3 and T4 (indexes 2 and 3) are always "".
            string Publicada(string nota, bool intercalar, int ordem) =>
                periodos.Where(x => x.Intercalar == intercalar).ElementAtOrDefault(ordem) is OrganizacaoPeriodo periodo && turmaCfg.CanShowScores(periodo.Id) ? nota : "";

            List<Disciplina> disciplinas = new List<Disciplina>();
            foreach (var classificacao in classificacoes)
            {
                var disciplina = new Disciplina
                {
                    NomeDisciplina = classificacao.Disciplina,
                    Ex1 = showFinal ? classificacao.Ex1 : "",
                    Ex2 = showFinal ? classificacao.Ex2 : "",
                    NF = showFinal ? classificacao.NF : "",
                    P1 = showP1 ? classificacao.P1 : "",
                    P2 = showP2 ? classificacao.P2 : "",
                    P3 = showP3 ? classificacao.P3 : "",
                    T1 = Publicada(classificacao.T1, true, 0),
                    T2 = Publicada(classificacao.T2, true, 1),
                    T3 = Publicada(classificacao.T3, true, 2),
                    T4 = Publicada(classificacao.T4, true, 3),
                    S1 = Publicada(classificacao.S1, false, 0),
                    S2 = Publicada(classificacao.S2, false, 1),
                    CIF = showFinal ? classificacao.CIF : "",
                    Situacao = classificacao.Situacao,
                    Modulos =
                        classificacao.NotasPorModulo.Select(
                            y =>
                                new Modulo { Ano = y.Ano, 
                                    Data = turmaCfg.CanShowScores(y.Data) ? y.Data : new DateTime(1900, 1, 1),
                                    Nota = turmaCfg.CanShowScores(y.Data) ? (y.Nota == "0" ? "" : y.Nota) : "",
                                    PercentagemSybenia = turmaCfg.CanShowScores(y.Data) ? (string.IsNullOrEmpty(y.PercentagemTerminaramModulo) || y.PercentagemTerminaramModulo == "--" ? "" : y.PercentagemTerminaramModulo + "%") : "",
                                    NomeModulo = y.Modulo, Equivalencia = y.NotaEquivalencia}).ToList()
                };

                // Mirrors the flag set in GetAvaliacaoGlobal, using the same module visibility
                // rules.
                disciplina.TemPercentagens = disciplina.Modulos.Any(z => !string.IsNullOrEmpty(z.PercentagemSybenia));

                disciplinas.Add(disciplina);
            }

            return disciplinas;
        }

        /// <summary>
        /// The whole list stays empty unless CanShowScores3Periodo holds for the enrolment's class.
        /// matriculaId only locates that class, and the exams themselves are fetched by student and
        /// school year.
        /// </summary>
        private List<ClassificacaoExame> GetExamesIngresso(int matriculaId, int idAluno, int anoLetivo)
        {
            var svc = new InovarServices.Consulta.MatriculaService();
            var studentData = svc.GetStudentDetails(matriculaId, TiposEnsino.BASICO);

            var turmaCfg = new ConsultaAlunos.Models.Conf.Turma(studentData.TurmaId, TiposEnsino.BASICO);
            var exames = new List<ClassificacaoExame>();
            if (!turmaCfg.CanShowScores3Periodo())
                return exames;

            var svcExame = new InovarServices.EnsinoSecundario.ExamesSecundarioService();
            
            foreach (var exame in svcExame.DaExamesDoAluno(idAluno, anoLetivo))
            {
                exames.Add(new ClassificacaoExame(){
                    Disciplina = exame.NomeExame,
                    Fase1 = FormataNotaExame(exame.NotaExame1F),
                    Fase1Reapreciacao = FormataNotaExame(exame.Reapreciacao1F),
                    Fase2 = FormataNotaExame(exame.NotaExame2F),
                    Fase2Reapreciacao = FormataNotaExame(exame.Reapreciacao2F)
                });
            }

            return exames;
        }

        /// <summary>
        /// Unlike the entry-exam list, the result does not depend on any class publication setting.
        /// Every exam the service returns for the student and year is formatted and listed.
        /// </summary>
        private List<ClassificacaoExame> GetExamesExternos(int idAluno, int anoLetivo)
        {
            var svcExame = new InovarServices.EnsinoSecundario.ExamesSecundarioService();

            var resultado = svcExame.GetExamesExternosAluno(idAluno, anoLetivo);

            var exames = new List<ClassificacaoExame>();

            foreach (var exame in resultado)
            {
                exames.Add(new ClassificacaoExame()
                {
                    Disciplina = exame.Disciplina,
                    Fase1 = FormataNotaExame(exame.Fase1),
                    Fase1Reapreciacao = FormataNotaExame(exame.Fase1Reapreciacao),
                    Fase2 = FormataNotaExame(exame.Fase2),
                    Fase2Reapreciacao = FormataNotaExame(exame.Fase2Reapreciacao)
                });
            }

            return exames;

        }

        /// <summary>
        /// Maps a raw exam score string to display text. Blank or "0" gives empty, "-1" gives
        /// "Faltou" and "-3" gives "Suspensa". Any other parsable number is divided by 10 and shown
        /// with the raw points.
        /// </summary>
        private string FormataNotaExame(string nota)
        {
            if (string.IsNullOrWhiteSpace(nota) || nota == "0")
                return string.Empty;

            if (nota == "-1")
                return "Faltou";

            if (nota == "-3")
                return "Suspensa";

            // A string that does not parse as a double gives empty text instead of an error, so a
            // stray non-numeric code simply disappears.
            double? fromScore = ToDouble(nota);
            if (!fromScore.HasValue)
            {
                return string.Empty;
            }

            // Halves round away from zero: "145" gives 14.5, then 15, shown as "15 (145 pontos)".
            // "94" gives 9.4, then 9. The raw string is echoed unchanged in the brackets.
            var outOfTwenty = Math.Round(fromScore.Value / 10, 0, MidpointRounding.AwayFromZero);
            return string.Format("{0} ({1} pontos)", outOfTwenty, nota);
        }

        private double? ToDouble(string nota)
        {
            double numero = 0;
            // double.TryParse without a format provider uses the current thread culture, so which
            // decimal separator is accepted depends on that culture.
            bool res = double.TryParse(nota, out numero);

            if (res == false)
                return null;

            return numero;
        }

        /// <summary>
        /// Grade strings are empty when hidden. T1 to T4, S1 and S2 are set only on the semester
        /// path and stay null for other classes.
        /// </summary>
        class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string Situacao { get; set; }
            public string P1 { get; set; }
            public string P2 { get; set; }
            public string P3 { get; set; }
            public string S1 { get; set; }
            public string S2 { get; set; }
            public string T1 { get; set; }
            public string T2 { get; set; }
            public string T3 { get; set; }
            public string T4 { get; set; }
            public string CIF { get; set; }

            public string Ex1 { get; set; }
            public string Ex2 { get; set; }
            public string NF { get; set; }
            public List<Modulo> Modulos { get; set; }
            public bool TemPercentagens { get; set; }
        }

        class Modulo
        {
            public string NomeModulo { get; set; }
            public string Ano { get; set; }
            public string Nota { get; set; }
            public DateTime Data { get; set; }
            public bool Equivalencia { get; set; }
            public string PercentagemSybenia { get; set; }
            /// <summary>
            /// Returns empty for the 1900 sentinel and for the default DateTime. Any later date
            /// goes through To_ddmmyyyy_ZeroPadded.
            /// </summary>
            public string DataPrettyPrint
            {
                get { return Data.Year > 1900 ? Data.To_ddmmyyyy_ZeroPadded() : ""; }
            }
        }

        /// <summary>
        /// Both properties are null when the averbamento is not published or not found, and
        /// AlineaDescricao is also null when the enrolment has no alinea.
        /// </summary>
        class AverbamentoAvaliacao
        {
            public string AverbamentoDescricao { get; set; }
            public string AlineaDescricao { get; set; }
        }
    }
}
