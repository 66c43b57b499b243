/*
 * Builds the CS03 student report as PDF bytes for one enrolment, turma and period. Get reads the
 * turma configuration and hands semester-based turmas to GetSemestres. Otherwise, both methods
 * load student, enrolment, guardian and level data and fetch a per-subject DataTable from an EB060
 * listing. They then read attendance values from its first row, fill an EB060 Construtor and
 * render through i9.relatorios.consulta.CS03 with a Configuracao. GetAvaliacaoGlobal supplies the
 * global-evaluation list that both paths attach before ToPDF is called.
 */
using i9.Services.AtividadesExtra.Services;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DataStructRegular;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.EnsinoBasico.ParametroAvaliacao;
using InovarServices.Semestres.Relatorios;
using Relatorios.Alunos.ParametroAvaliacao;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Holds no fields; each method creates the services and data objects it needs on every call.
    /// </summary>
    internal class CS03
    {
        /// <summary>
        /// Returns the PDF for a turma on the period scheme, where periodo is the number shown as
        /// "N.º Período" and passed as the period to every lookup; with incluirSinteses false the
        /// synthesis texts, ApreciacaoGlobal and MedidasApoio are all left blank.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            ConsultaAlunos.Models.Conf.Turma turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);

            // Semester turmas leave here, since their periods come from ConfigSemestres and use a
            // different EB060 listing; nothing below runs for them.
            if (turmaConf.Conf.UsaSemestres)
                return this.GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo, incluirSinteses);

            TurmaServiceNovoLayout turmaService = new TurmaServiceNovoLayout();
            ProfessorService professServ = new ProfessorService();
            IDadosExtraTurmaService dadosExtraTurmaSvc = new DadosExtraTurmaService();
            InovarServices.EnsinoBasico.Impressao.EB060 eb060 = new InovarServices.EnsinoBasico.Impressao.EB060();
            AnoLectivoService anoLecSvc = new AnoLectivoService();
            MatriculaService matrSvc = new MatriculaService();
            MatriculasNovoLayoutService mnlSvc = new MatriculasNovoLayoutService();

            string nivelesturma = turmaService.DaNivelEnsinoTurma(turmaId);
            EquipaPedagogicaSintese equpSintesxs = professServ.DaEquipaPedagogicaSinteses(matriculaId, periodo);

            // Counting lessons from summaries is a per-turma setting here, read before the listing
            // that receives it.
            bool calculaPelosSumarios = dadosExtraTurmaSvc.Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            IdentAluno aluno = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            InovarDal.DALENSINOBASICO.Turma turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            NomeAnoEscolar nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);

            DTOEncEducacao encEdu = matrSvc.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            Dictionary<NivelEnsino, bool> niveisEnsino = turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            // Period dates come from the school year's period list; DataInicio and DataTermo bound
            // the evaluation lookup below.
            DadosPeriodoParaPautas dtPeriodo = InovarServices.EnsinoBasico.Impressao.Helper.BuildDatasPeriodos(periodo, anoLecSvc.DaListaDatasPeriodos(anoLectivo), true);

            DataTable dataEB060EB3 = eb060.Listar(anoLectivo, turmaId, matriculaId, periodo, calculaPelosSumarios, false, false);

            // The table is passed by ref and completed in place for this student and date range;
            // the strings name the subject, synthesis, qualitative-evaluation and absence columns
            // it works on.
            ConsultaService.GetAvaliacaoParaReports(
                ref dataEB060EB3,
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
            int aPrevistas = 0;
            int aDadas = 0;
            int aAssistidas = 0;
            int fJustificadas = 0;
            int fInjustificadas = 0;

            // Only the first row supplies alíneas and attendance values; with an empty table every
            // count stays 0, alineas stays empty and no blanking is done.
            if (dataEB060EB3.Rows.Count > 0)
            {
                DataRow dr = dataEB060EB3.Rows[0];
                alineas = dr.Try("Alinea");
                aPrevistas = dr.Try("A_Previstas", 0);
                aDadas = dr.Try("A_Dadas", 0);
                aAssistidas = dr.Try("A_Assistidas", 0);
                fJustificadas = dr.Try("F_Justificadas", 0);
                fInjustificadas = dr.Try("F_InJustificadas", 0);

                // Blanks the synthesis column in every row so the PDF shows none; the DataRow
                // indexer throws if the table lacks that column.
                if (!incluirSinteses)
                {
                    for (int i = 0; i < dataEB060EB3.Rows.Count; i++)
                    {
                        dataEB060EB3.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }

            // Always passed to the builder, but the report only shows it when MostraTransita is
            // true, which here means period 3.
            string transita = mnlSvc.ListarMencaoByIdMatricula(matriculaId, turmaId);

            // Ano appends "º Ano" only when the level is above 1, e.g. Designacao 5 gives "5º
            // Ano"; AnoLetivo for 2023 becomes "2023/2024 " with a trailing space.
            Relatorios.Alunos.EB060.Construtor builder = new Relatorios.Alunos.EB060.Construtor
            {
                IDRelatorio = "CS03",
                A_Assistidas = aAssistidas.ToString(),
                A_Dadas = aDadas.ToString(),
                A_Previstas = aPrevistas.ToString(),
                Alineas = alineas,
                Ano = nomeAnoEscolar.Designacao + (nomeAnoEscolar.Fk_NivelEnsino > 1 ? "º Ano" : ""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)) + " ",
                ApreciacaoGlobal = incluirSinteses ? equpSintesxs.ApreciacaoGlobal : "",
                CicloEnsino = nivelesturma
            };

            // With CP4 1234, CP3 567 and locality L this gives "1234-567 L", while LocalidadeEE
            // below is set to an empty string.
            builder.CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEdu.CP4, encEdu.CP3, encEdu.Localidade);
            builder.EncEducacao = encEdu.Nome;
            builder.F_Injustificadas = fInjustificadas.ToString();
            builder.F_Justificadas = fJustificadas.ToString();
            // The total is computed here, not read from the table: 3 justified plus 2 unjustified
            // gives "5".
            builder.F_Total = (fJustificadas + fInjustificadas).ToString();
            builder.LocalidadeEE = "";
            builder.MedidasApoio = incluirSinteses ? equpSintesxs.MedidasApoio : "";
            builder.MoradaEE = encEdu.Residencia;
            // Second-cycle turmas get an empty Nivel, others the year designation; the dictionary
            // indexer needs the SegundoCiclo key to be present.
            builder.Nivel = niveisEnsino[NivelEnsino.SegundoCiclo] ? "" : nomeAnoEscolar.Designacao;
            builder.NomeAluno = aluno.Nome;
            builder.NProcesso = aluno.NumeroProcesso.ToString();
            builder.Periodo = "{0}.º Período".FormatWith(periodo);
            builder.TituloDocente = UtilService.GetDirectorDesignationMale(turma.Fk_Ano);
            builder.Turma = turma.Designacao;
            builder.Transita = transita;

            i9.relatorios.consulta.CS03 Rep1;

            // The transfer line is shown only in period 3, and AlunoDoPre is set when the level is
            // 1, the same value that drops "º Ano" above.
            Rep1 = new i9.relatorios.consulta.CS03(builder, new Relatorios.Alunos.EB060.Configuracao
            {
                MostraTransita = periodo == 3,
                Intercalar = false,
                PreenchePDA = true,
                MostraNotaDominio = true,
                MostraDominio = true,
                AlunoDoPre = nomeAnoEscolar.Fk_NivelEnsino == 1,
                MostraAvaliacaoGlobal = true,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            ((Relatorios.Alunos.EB060)Rep1).AddSource(dataEB060EB3);

            ((Relatorios.Alunos.EB060)Rep1).AddSourceToAvaliacaoGlobal(
                GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLectivo));

            // Both sources are attached to the report before rendering; ToPDF returns the finished
            // document bytes.
            return Rep1.ToPDF();
        }

        /// <summary>
        /// Same report for semester turmas: periodo is matched against the Id of the turma's
        /// ConfigSemestres entries, and the matching Key drives the listing, the period name and
        /// whether Transita is shown.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            TurmaServiceNovoLayout turmaService = new TurmaServiceNovoLayout();
            ProfessorService professServ = new ProfessorService();
            IDadosExtraTurmaService dadosExtraTurmaSvc = new DadosExtraTurmaService();
            InovarServices.Semestres.Relatorios.EB060 eb060 = new InovarServices.Semestres.Relatorios.EB060();
            AnoLectivoService anoLecSvc = new AnoLectivoService();
            MatriculaService matrSvc = new MatriculaService();
            MatriculasNovoLayoutService mnlSvc = new MatriculasNovoLayoutService();

            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);

            // Picks the first entry whose Key.Id equals periodo; the Key members used below expect
            // such an entry to exist.
            var periodoInfo = turmaConf.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            string nivelesturma = turmaService.DaNivelEnsinoTurma(turmaId);
            // The synthesis lookup here and GetAvaliacaoGlobal at the end still receive the raw
            // periodo, not the semester Key.
            EquipaPedagogicaSintese equpSintesxs = professServ.DaEquipaPedagogicaSinteses(matriculaId, periodo);

            bool calculaPelosSumarios = dadosExtraTurmaSvc.Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            IdentAluno aluno = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            InovarDal.DALENSINOBASICO.Turma turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            NomeAnoEscolar nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);

            DTOEncEducacao encEdu = matrSvc.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            var niveisEnsino = turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            // This listing takes the semester Key instead of a period number, and
            // GetAvaliacaoParaReports is not called on this path, so the table is used as Listar
            // returns it.
            DataTable dataEB060 = eb060.Listar(anoLectivo, turmaId, matriculaId, periodoInfo.Key,
                calculaPelosSumarios,
                false,
                false);

            var alineas = "";
            var aPrevistas = 0;
            var aDadas = 0;
            var aAssistidas = 0;
            var fJustificadas = 0;
            var fInjustificadas = 0;

            if (dataEB060.Rows.Count > 0)
            {
                DataRow dr = dataEB060.Rows[0];
                alineas = dr.Try("Alinea");
                aPrevistas = dr.Try("A_Previstas", 0);
                aDadas = dr.Try("A_Dadas", 0);
                aAssistidas = dr.Try("A_Assistidas", 0);
                fJustificadas = dr.Try("F_Justificadas", 0);
                fInjustificadas = dr.Try("F_InJustificadas", 0);

                if (!incluirSinteses)
                {
                    for (int i = 0; i < dataEB060.Rows.Count; i++)
                    {
                        dataEB060.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }

            // The period label comes from the semester Id instead of the "N.º Período" pattern
            // used by Get.
            string nomePeriodo = SemestresReportHelper.GetNomeMomento(periodoInfo.Key.Id);
            string transita = mnlSvc.ListarMencaoByIdMatricula(matriculaId, turmaId);

            Relatorios.Alunos.EB060.Construtor builder = new Relatorios.Alunos.EB060.Construtor
            {
                IDRelatorio = "CS03",
                A_Assistidas = aAssistidas.ToString(),
                A_Dadas = aDadas.ToString(),
                A_Previstas = aPrevistas.ToString(),
                Alineas = alineas,
                Ano = nomeAnoEscolar.Designacao + (nomeAnoEscolar.Fk_NivelEnsino > 1 ? "º Ano" : ""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)) + " ",
                ApreciacaoGlobal = incluirSinteses ? equpSintesxs.ApreciacaoGlobal : "",
                CicloEnsino = nivelesturma
            };

            builder.CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEdu.CP4, encEdu.CP3, encEdu.Localidade);
            builder.EncEducacao = encEdu.Nome;
            builder.F_Injustificadas = fInjustificadas.ToString();
            builder.F_Justificadas = fJustificadas.ToString();
            builder.F_Total = (fJustificadas + fInjustificadas).ToString();
            builder.LocalidadeEE = "";
            builder.MedidasApoio = incluirSinteses ? equpSintesxs.MedidasApoio : "";
            builder.MoradaEE = encEdu.Residencia;
            builder.Nivel = niveisEnsino[NivelEnsino.SegundoCiclo] ? "" : nomeAnoEscolar.Designacao;
            builder.NomeAluno = aluno.Nome;
            builder.NProcesso = aluno.NumeroProcesso.ToString();
            builder.Periodo = nomePeriodo;
            builder.TituloDocente = UtilService.GetDirectorDesignationMale(turma.Fk_Ano);
            builder.Turma = turma.Designacao;
            builder.Transita = transita;

            i9.relatorios.consulta.CS03 Rep1;

            // MostraTransita uses the semester's PeriodoClassico, so the transfer line appears
            // only for semesters mapped to classic period 3.
            Rep1 = new i9.relatorios.consulta.CS03(builder, new Relatorios.Alunos.EB060.Configuracao
            {
                MostraTransita = periodoInfo.Key.PeriodoClassico == 3,
                Intercalar = false,
                PreenchePDA = true,
                MostraNotaDominio = true,
                MostraDominio = true,
                AlunoDoPre = nomeAnoEscolar.Fk_NivelEnsino == 1,
                MostraAvaliacaoGlobal = true,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            ((Relatorios.Alunos.EB060)Rep1).AddSource(dataEB060);

            ((Relatorios.Alunos.EB060)Rep1).AddSourceToAvaliacaoGlobal(
                GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLectivo));

            return Rep1.ToPDF();
        }

        /// <summary>
        /// Turns each possible evaluation parameter of the enrolment in the given period into a
        /// Formula pairing parameter and grade description; turma and area are passed as 0 and
        /// every parameter type is requested.
        /// </summary>
        public List<Formula> GetAvaliacaoGlobal(int matriculaId, int periodo, int anoLetivo)
        {
            List<Formula> lst = new List<Formula>();

            // For school years before 2013 nothing is looked up and the empty list is returned, so
            // the report's global section gets no entries.
            if (anoLetivo < 2013)
                return lst;

            ParametroAvaliacaoService parAvaliacaoSvc = new ParametroAvaliacaoService();

            List<DTOParametroAvaliacaoNota> parametrosPossiveisMatricula = parAvaliacaoSvc.DaListaParametrosPossiveisMatricula(matriculaId, turmaId: 0, areaId: 0, tipo: TipoParametro.Todos, periodoId: periodo);

            foreach (var item in parametrosPossiveisMatricula)
            {
                lst.Add(new Formula { Nota = item.NotaDescricao, Parametro = item.Parametro });
            }

            return lst;
        }
    }
}
