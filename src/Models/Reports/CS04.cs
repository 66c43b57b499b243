/*
 * Builds the CS04 student report as PDF bytes from an EB056 listing for one enrolment, turma and
 * period. Get sends semester-based turmas to GetSemestres. Both methods load student, enrolment,
 * guardian and school configuration, build the per-subject table and resolve the transfer record,
 * then fill an EB056 Construtor and render through i9.relatorios.consulta.CS04. GetAvaliacaoGlobal
 * provides the global-evaluation list attached before ToPDF. CS04c is a CS04a whose constructor
 * only changes two base settings.
 */
using TurmaService = InovarServices.EnsinoBasico.TurmaService;
using i9.Services.AtividadesExtra.Services;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.ParametroAvaliacao;
using InovarServices.GLOBAL_;
using InovarServices.Semestres.Relatorios;
using Relatorios.Alunos.ParametroAvaliacao;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Reuses CS04a with ComParametros turned off and its own report id; all other behaviour comes
    /// from CS04a.
    /// </summary>
    internal class CS04c : CS04a
    {
        public CS04c()
        {
            this.ComParametros = false;
            this.IDRelatorio = "CS04c";
        }
    }

    /// <summary>
    /// Holds no fields; every call creates its own services and data objects.
    /// </summary>
    internal class CS04
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            // Semester turmas are handled entirely by GetSemestres.
            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);

            if (turmaConf.Conf.UsaSemestres)
                return this.GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo, incluirSinteses);

            TurmaService turmaService = new TurmaService();
            TurmaServiceNovoLayout tSNovoLayout = new TurmaServiceNovoLayout();
            ProfessorService professServ = new ProfessorService();
            InovarServices.EnsinoBasico.Impressao.EB056 rep57 = new InovarServices.EnsinoBasico.Impressao.EB056();
            AnoLectivoService anoLecSvc = new AnoLectivoService();
            MatriculaService matrSvc = new MatriculaService();
            InovarServices.GLOBAL_.UtilService utilSvc = new InovarServices.GLOBAL_.UtilService();
            string nivelesturma = tSNovoLayout.DaNivelEnsinoTurma(turmaId);
            EquipaPedagogicaSintese equpSintesxs = professServ.DaEquipaPedagogicaSinteses(matriculaId, periodo);
            // School-wide configuration record 1; its UsaSumarios flag, not a per-turma setting,
            // decides whether lessons are counted from summaries.
            var configEscola = new InovarDal.DALENSINOBASICO.Configuracao(1);

            var aluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);

            var nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            var encEdu = matrSvc.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            var niveisEnsino = tSNovoLayout.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            // True only when school 1's NIF equals this fixed value; it is passed to Listar as one
            // of its flags.
            bool isLocPerco = new EscolaService().Get_DadosEscola(1).Nif == "500828628";
            bool inclDispsficha = true;
            var dtPeriodo = InovarServices.EnsinoBasico.Impressao.Helper.BuildDatasPeriodos(periodo, anoLecSvc.DaListaDatasPeriodos(anoLectivo), true);

            // The first argument tells the listing whether the level is third cycle; DataTermo and
            // DataMaxSituacaoEF are passed as the dtMax and dtEf limits.
            DataTable ds = rep57.Listar(niveisEnsino[NivelEnsino.TerceiroCiclo], turmaId, matriculaId, periodo,
                calculaSumarios: configEscola.UsaSumarios, true, false, isLocPerco, inclDispsficha,
                dtMax: dtPeriodo.DataTermo, dtEf: dtPeriodo.DataMaxSituacaoEF);

            string nomePeriodo = $"{periodo}.º Período";

            // Completes the named columns of ds in place, through ref, for this student and the
            // period's date range.
            ConsultaService.GetAvaliacaoParaReports(
                ref ds,
                alunoId,
                anoLectivo,
                periodo,
                dtPeriodo.DataInicio,
                dtPeriodo.DataTermo,
                incluirSinteses,
                "Disciplina",
                "SinteseDescritiva",
                "Avaliacao_Qualitativa",
                "F_Justificadas",
                "F_InJustificadas",
                "F_Total");

            string alineas = "";

            // Only the first row supplies alineas; an empty table leaves it empty and skips the
            // blanking.
            if (ds.Rows.Count > 0)
            {
                alineas = ds.Rows[0].Try("Alinea");

                // Blanks the synthesis column in every row when sínteses are excluded.
                if (!incluirSinteses)
                {
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        ds.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }

            // Starts as empty texts and no date, and third-cycle students keep this value because
            // the transfer record is fetched only for other levels.
            Tuple<string, string, DateTime?> transita = new Tuple<string, string, DateTime?>("", "", null);

            if (!niveisEnsino[NivelEnsino.TerceiroCiclo])
            {
                transita = matrSvc.ListarAverbamentoDoAluno(matriculaId, periodo);
            }

            Relatorios.Alunos.EB056.Construtor builder = new Relatorios.Alunos.EB056.Construtor
            {
                IDRelatorio = "CS04",
                Alineas = alineas,
                Ano = turmaService.DaNomeAnoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)),
                ApreciacaoGlobal = incluirSinteses ? equpSintesxs.ApreciacaoGlobal : "",
                CicloEnsino = nivelesturma
            };

            builder.CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEdu.CP4, encEdu.CP3, encEdu.Localidade);
            builder.EncEducacao = encEdu.Nome;

            builder.LocalidadeEE = "";
            builder.MedidasApoio = incluirSinteses ? equpSintesxs.MedidasApoio : "";
            builder.MoradaEE = encEdu.Residencia;
            // Pre-school and first-cycle students show "--" instead of the year designation.
            builder.Nivel = (niveisEnsino[NivelEnsino.PreEscolar] || niveisEnsino[NivelEnsino.PrimeiroCiclo]) ? "--" : nomeAnoEscolar.Designacao;

            builder.NomeAluno = utilSvc.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome);
            builder.NProcesso = aluno.NumeroProcesso.ToString();
            builder.Periodo = nomePeriodo;

            // The teacher title is chosen from the enrolment's level.
            builder.TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel);

            builder.Turma = turmaService.DaDesignacaoTurma(turmaId);
            // With Item2 "X" and a date that EData accepts, this gives "X - " followed by the
            // date's string form; without one it is just Item2.
            builder.Transita = transita.Item2 + (utilSvc.EData(transita.Item3) ? " - " + transita.Item3 : "");

            i9.relatorios.consulta.CS04 Rep1;

            // The transfer line follows its text: an empty Item2, as every third-cycle student
            // has, hides it.
            Rep1 = new i9.relatorios.consulta.CS04(builder, new Relatorios.Alunos.EB056.Configuracao
            {
                MostraTransita = transita.Item2 != "",
                Intercalar = false,
                MostraNotaDominio = true,
                MostraDominio = true,
                MostraAvaliacaoGlobal = true,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            ((Relatorios.Alunos.EB056)Rep1).AddSource(ds, "--", "--");
            ((Relatorios.Alunos.EB056)Rep1).AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLectivo));
            // The table goes in with two "--" strings, then the global-evaluation list, before
            // rendering.
            return Rep1.ToPDF();
        }

        /// <summary>
        /// Semester version: the matching ConfigSemestres Key supplies the listing period, Fim as
        /// the date limit, Id for the synthesis lookup and period name, and PeriodoClassico for the
        /// transfer record.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            TurmaService turmaService = new TurmaService();
            TurmaServiceNovoLayout tSNovoLayout = new TurmaServiceNovoLayout();
            ProfessorService professServ = new ProfessorService();
            InovarServices.Semestres.Relatorios.EB056 rep57 = new InovarServices.Semestres.Relatorios.EB056();
            AnoLectivoService anoLecSvc = new AnoLectivoService();
            MatriculaService matrSvc = new MatriculaService();
            InovarServices.GLOBAL_.UtilService utilSvc = new InovarServices.GLOBAL_.UtilService();

            var configEscola = new InovarDal.DALENSINOBASICO.Configuracao(1);

            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);
            // Expects periodo to equal the Id of one configured semester.
            var periodoInfo = turmaConf.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            string nivelesturma = tSNovoLayout.DaNivelEnsinoTurma(turmaId);
            EquipaPedagogicaSintese equpSintesxs = professServ.DaEquipaPedagogicaSinteses(matriculaId, periodoInfo.Key.Id);

            var aluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);

            var nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            var encEdu = matrSvc.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            var niveisEnsino = tSNovoLayout.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            bool isLocPerco = new EscolaService().Get_DadosEscola(1).Nif == "500828628";

            // The listing gets the semester Key and Key.Fim, and GetAvaliacaoParaReports is not
            // applied on this path.
            DataTable ds = rep57.Listar(niveisEnsino[NivelEnsino.TerceiroCiclo], turmaId, matriculaId, periodoInfo.Key,
                configEscola.UsaSumarios, true, false, isLocPerco, true, periodoInfo.Key.Fim);

            string alineas = "";

            if (ds.Rows.Count > 0)
            {
                alineas = ds.Rows[0].Try("Alinea");

                if (!incluirSinteses)
                {
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        ds.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }

            Tuple<string, string, DateTime?> transita = new Tuple<string, string, DateTime?>("", "", null);

            if (!niveisEnsino[NivelEnsino.TerceiroCiclo])
            {
                // The transfer record is looked up by the classic period number mapped to this
                // semester.
                transita = matrSvc.ListarAverbamentoDoAluno(matriculaId, periodoInfo.Key.PeriodoClassico);
            }

            string nomePeriodo = SemestresReportHelper.GetNomeMomento(periodoInfo.Key.Id);

            Relatorios.Alunos.EB056.Construtor builder = new Relatorios.Alunos.EB056.Construtor
            {
                IDRelatorio = "CS04",
                Alineas = alineas,
                Ano = turmaService.DaNomeAnoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)),
                ApreciacaoGlobal = incluirSinteses ? equpSintesxs.ApreciacaoGlobal : "",
                CicloEnsino = nivelesturma
            };

            builder.CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEdu.CP4, encEdu.CP3, encEdu.Localidade);
            builder.EncEducacao = encEdu.Nome;

            builder.LocalidadeEE = "";
            builder.MedidasApoio = incluirSinteses ? equpSintesxs.MedidasApoio : "";
            builder.MoradaEE = encEdu.Residencia;
            builder.Nivel = (niveisEnsino[NivelEnsino.PreEscolar] || niveisEnsino[NivelEnsino.PrimeiroCiclo]) ? "--" : nomeAnoEscolar.Designacao;
            builder.NomeAluno = utilSvc.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome);

            builder.NProcesso = aluno.NumeroProcesso.ToString();
            builder.Periodo = nomePeriodo;

            builder.TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel);
            builder.Turma = turmaService.DaDesignacaoTurma(turmaId);
            builder.Transita = transita.Item2 + (utilSvc.EData(transita.Item3) ? " - " + transita.Item3 : "");

            i9.relatorios.consulta.CS04 Rep1;

            Rep1 = new i9.relatorios.consulta.CS04(builder, new Relatorios.Alunos.EB056.Configuracao
            {
                MostraTransita = transita.Item2 != "",
                Intercalar = false,
                MostraNotaDominio = true,
                MostraDominio = true,
                MostraAvaliacaoGlobal = true,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            ((Relatorios.Alunos.EB056)Rep1).AddSource(ds, "--", "--");
            ((Relatorios.Alunos.EB056)Rep1).AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLectivo));
            // The global-evaluation list attached just above is fetched with the raw periodo, not
            // the semester Key.
            return Rep1.ToPDF();
        }

        /// <summary>
        /// Turns each possible evaluation parameter of the enrolment in the period into a Formula
        /// of grade description and parameter, with turma and area passed as 0.
        /// </summary>
        public List<Formula> GetAvaliacaoGlobal(int matriculaId, int periodo, int anoLetivo)
        {
            List<Formula> lst = new List<Formula>();

            // Years before 2013 return the empty list, so no global-evaluation entries are shown.
            if (anoLetivo < 2013)
                return lst;

            var parAvaliacaoSvc = new ParametroAvaliacaoService();

            var parametrosPossiveisMatricula = parAvaliacaoSvc.DaListaParametrosPossiveisMatricula(matriculaId, turmaId: 0, areaId: 0, tipo: TipoParametro.Todos, periodoId: periodo);

            foreach (var item in parametrosPossiveisMatricula)
            {
                lst.Add(new Formula { Nota = item.NotaDescricao, Parametro = item.Parametro });
            }

            return lst;
        }
    }
}
