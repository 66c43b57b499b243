/*
 * Builds the CS08 period report as a PDF for one student's enrolment in a basic-education class.
 * Get first reads the class configuration: for semester-based classes it hands everything to
 * GetSemestres, and otherwise it builds the report itself. Both paths load a report dataset and
 * read the enrolment's final evaluation text, the guardian's details and the teachers' summaries.
 * They then fill a Construtor and pass it, with the dataset, to i9.relatorios.consulta.CS08. That
 * report must receive AddSource, then SetToReport, then ToPDF, in that order. The two paths differ
 * mainly in the dataset source and in how the period number is read.
 */
using Inovar.Framework.Abstracts;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DataStructRegular;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.ControlPanel.Database;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Model;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Model;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using InovarServices.Semestres;
using InovarServices.Semestres.Relatorios;
using i9.relatorios.consulta;
using Relatorios.Alunos.S15;
using SubSonic;
using System.Data;
using System.Linq;
using System.Web;
using TurmaService = InovarServices.EnsinoBasico.TurmaService;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;
using UtilService = InovarServices.GLOBAL_.UtilService;

namespace ConsultaAlunos.Models.Reports
{
    class CS08
    {        
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            // The class configuration is read before anything else because it picks the semester
            // branch and later decides, through CanShowSinteses, whether the summaries appear.
            var turmaEnsinoBasico = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico);

            if (turmaEnsinoBasico.Conf.UsaSemestres)
            {
                return GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo);
            }

            var tsmc = new TurmaServiceNovoLayout();
            // The result is indexed by NivelEnsino values further down: if either third-cycle flag
            // is true, the Nivel field shows "--"; otherwise it is empty.
            var retNivelEnsinoTurma = tsmc.VerificaAnoTurmaPelaTurma(turmaId);
            var nivelEnsinoTurma = tsmc.DaNivelEnsinoTurma(turmaId);

            // Configuracao(1) supplies TotalAulasFaltasPorPeriodo and UsaSumarios to the dataset
            // call below.
            Configuracao configuracao = new Configuracao(1);
            AnoLectivoService als = new AnoLectivoService();

            // The dataset is filtered by class, enrolment and period, and gets the academic year's
            // list of period dates. Its first row also feeds the legend text built below.
            var ds = new ImpressoesService().ImprimirMapa015(turmaId, matriculaId, periodo, configuracao.TotalAulasFaltasPorPeriodo, als.DaListaDatasPeriodosAnoLectivo(anoLectivo), configuracao.UsaSumarios, false);


            var tserv = new TurmaService();
            var utispro = new UtilService();
            var alinea = "";

            // Looks up at most one evaluation link for this enrolment in this class. If there is
            // none, alinea stays empty and the report's Transita field is blank.
            AvaliacaoMatriculaTurma amt = InovarDal.DALENSINOBASICO.DB.Select().From(AvaliacaoMatriculaTurma.Schema).
               Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId).
               And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId).
               ExecuteSingle<AvaliacaoMatriculaTurma>();

            if (amt != null)
            {
                alinea = new AvaliacaoMatricula(amt.Fk_AvaliacaoMatricula).Avaliacao;
            }


            IdentAluno aluno = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            InovarDal.DALENSINOBASICO.Turma turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            NomeAnoEscolar anoTurma = new NomeAnoEscolar(matricula.Fk_AnoNaTurma);
            NomeAnoEscolar nivel = new NomeAnoEscolar(matricula.Fk_Nivel);

            string desAnoTurma = anoTurma.Designacao;
            string nomeDesignacaoTurma = turma.Designacao;

            string encEducacao = "";
            string Morada = "";
            string Localidade = "";
            string CodPostal = "";

            // The guardian's postcode and locality are merged into CodPostal: for example, CP4
            // "1234", CP3 "567" and locality "Vila" give "1234-567 Vila". Localidade itself stays
            // empty, and the address is not shown because MostraMorada is false.
            DTOEncEducacao encEduc = new MatriculaService().DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            encEducacao = encEduc.Nome;
            Morada = encEduc.Residencia;
            CodPostal = encEduc.CP4 + "-" + encEduc.CP3 + " " + encEduc.Localidade;

            // fixo
            string Descricao = "";
            // The legend starts with the "Alinea" column of the first dataset row, if there is
            // one. The fixed list of codes is always appended. With no rows, the text begins with
            // a leading space.
            if (ds.Rows.Count > 0)
            {
                Descricao = DataRows.Try(ds.Rows[0], "Alinea");
            }
            Descricao += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";

            var profService = new ProfessorService();
            // The summaries are always fetched for the period, but they only reach the report when
            // CanShowSinteses allows it; otherwise both fields are empty strings.
            var sinteses = profService.DaEquipaPedagogicaSinteses(matriculaId, periodo);

            bool semestreCanShowSinteses = turmaEnsinoBasico.CanShowSinteses(periodo);

            // AnoLetivo joins the year and the following year, so N gives "N/N+1". For example,
            // periodo 2 gives Periodo "2.º Período". The transition result is shown only when
            // periodo is 3.
            Construtor cons = new Construtor()
            {
                IDRelatorio = "CS08",
                RelatorioS015F = true,
                EncEducacao = encEducacao,
                Morada = Morada,
                Localidade = Localidade,
                CodPostal = CodPostal,
                CicloEnsino = nivelEnsinoTurma,
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                Periodo = "{0}.º Período".FormatWith(periodo),
                Ano = tserv.DaNomeAnoTurma(turmaId),
                Turma = tserv.DaDesignacaoTurma(turmaId),
                NomeAluno = utispro.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome),
                NumProcesso = aluno.NumeroProcesso.ToString(),
                Nivel = retNivelEnsinoTurma[NivelEnsino.ENSINO_BASICO_SECUNDARIO_3CICLO] || retNivelEnsinoTurma[NivelEnsino.ENSINO_BASICO_3_CICLO] ? "--" : "",
                MedidasApoio = semestreCanShowSinteses ? sinteses.MedidasApoio : "",
                ApreciacaoGlobal = semestreCanShowSinteses ? sinteses.ApreciacaoGlobal : "",
                Alineas = Descricao,
                Transita = alinea,
                MostraTransita = periodo == 3,
                MostraMorada = false
            };

            // The dataset must be attached before SetToReport, and ToPDF is called last to render
            // the bytes.
            var report = new i9.relatorios.consulta.CS08(cons);
            report.AddSource(ds);
            report.SetToReport();
            return report.ToPDF();



        }


        /// <summary>
        /// In GetSemestres, periodo is matched against the Key.Id of the class's semester
        /// configuration entries. The matching entry gives the display name, the classic period
        /// number used for the summaries and the transition check, and the Id used for
        /// CanShowSinteses.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var tsmc = new TurmaServiceNovoLayout();
            var retNivelEnsinoTurma = tsmc.VerificaAnoTurmaPelaTurma(turmaId);
            var nivelEnsinoTurma = tsmc.DaNivelEnsinoTurma(turmaId);

            Configuracao configuracao = new Configuracao(1);
            AnoLectivoService als = new AnoLectivoService();

            var infoTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico);
            var periodoInfo = infoTurma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            // Unlike Get, this dataset call receives no period and no list of period dates, so the
            // dataset is not filtered by the selected semester.
            var ds = new S15().Imprimir(turmaId, matriculaId, configuracao.UsaSumarios, false, false);


            var tserv = new TurmaService();
            var utispro = new UtilService();
            var alinea = "";

            AvaliacaoMatriculaTurma amt = InovarDal.DALENSINOBASICO.DB.Select().From(AvaliacaoMatriculaTurma.Schema).
               Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId).
               And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId).
               ExecuteSingle<AvaliacaoMatriculaTurma>();

            if (amt != null)
            {
                alinea = new AvaliacaoMatricula(amt.Fk_AvaliacaoMatricula).Avaliacao;
            }


            IdentAluno aluno = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            InovarDal.DALENSINOBASICO.Turma turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            NomeAnoEscolar anoTurma = new NomeAnoEscolar(matricula.Fk_AnoNaTurma);
            NomeAnoEscolar nivel = new NomeAnoEscolar(matricula.Fk_Nivel);

            string desAnoTurma = anoTurma.Designacao;
            string nomeDesignacaoTurma = turma.Designacao;

            string encEducacao = "";
            string Morada = "";
            string Localidade = "";
            string CodPostal = "";

            // The guardian's postcode follows the same "CP4-CP3 Localidade" format as in Get, and
            // Localidade and the address are handled the same way.
            DTOEncEducacao encEduc = new MatriculaService().DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            encEducacao = encEduc.Nome;
            Morada = encEduc.Residencia;
            CodPostal = encEduc.CP4 + "-" + encEduc.CP3 + " " + encEduc.Localidade;

            // fixo
            string Descricao = "";
            if (ds.Rows.Count > 0)
            {
                Descricao = DataRows.Try(ds.Rows[0], "Alinea");
            }
            Descricao += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";

            var profService = new ProfessorService();
            // The summaries are looked up by the entry's classic period number, while the printed
            // period name comes from its Id.
            var sinteses = profService.DaEquipaPedagogicaSinteses(matriculaId, periodoInfo.Key.PeriodoClassico);
            var nomePeriodo = SemestresReportHelper.GetNomeMomento(periodoInfo.Key.Id);

            bool semestreCanShowSinteses = infoTurma.CanShowSinteses(periodoInfo.Key.Id);

            // MostraTransita depends on the entry's classic period rather than on the semester Id:
            // any semester entry whose PeriodoClassico is 3 shows the transition result.
            Construtor cons = new Construtor()
            {
                IDRelatorio = "CS08",
                RelatorioS015F = true,
                EncEducacao = encEducacao,
                Morada = Morada,
                Localidade = Localidade,
                CodPostal = CodPostal,
                CicloEnsino = nivelEnsinoTurma,
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                Periodo = nomePeriodo,
                Ano = tserv.DaNomeAnoTurma(turmaId),
                Turma = tserv.DaDesignacaoTurma(turmaId),
                NomeAluno = utispro.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome),
                NumProcesso = aluno.NumeroProcesso.ToString(),
                Nivel = retNivelEnsinoTurma[NivelEnsino.ENSINO_BASICO_SECUNDARIO_3CICLO] || retNivelEnsinoTurma[NivelEnsino.ENSINO_BASICO_3_CICLO] ? "--" : "",
                MedidasApoio = semestreCanShowSinteses ? sinteses.MedidasApoio : "",
                ApreciacaoGlobal = semestreCanShowSinteses ? sinteses.ApreciacaoGlobal : "",
                Alineas = Descricao,
                Transita = alinea,
                MostraTransita = periodoInfo.Key.PeriodoClassico == 3,
                MostraMorada = false
            };

            // The render order is the same as in Get: AddSource, then SetToReport, then ToPDF.
            var report = new i9.relatorios.consulta.CS08(cons);
            report.AddSource(ds);
            report.SetToReport();
            var retd = report.ToPDF();

            return retd;
        }
    }
}
