/*
 * Builds one student's report as PDF bytes. It gathers a per-period attendance table for the
 * enrolment and class, the transition assessment, the guardian's contact details and the
 * pedagogical team summary, and fills an S15 Construtor with them. That Construtor is wrapped in a
 * CS08 report, which takes the attendance table as its data source, is prepared with SetToReport
 * and is rendered to PDF. Every call creates fresh service and data objects, and nothing is kept
 * between calls.
 */
using System.Data;
using ConsultaAlunos.Models.DadosPessoais;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALENSINOBASICO.Base;
using InovarDal.DALIDENT;
using InovarMais.Core.Ext;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Base;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using i9.relatorios.consulta;
using UtilService = InovarServices.EnsinoBasico.UtilService;
using Construtor = Relatorios.Alunos.S15.Construtor;
using TurmaService = InovarServices.EnsinoBasico.TurmaService;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;

namespace ConsultaAlunos.Models.Reports
{
    internal class CS08a
    {
        /// <summary>
        /// alunoId, matriculaId and turmaId load the student, enrolment and class records. periodo
        /// drives both the period label and whether the transition result is shown.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var ts = new TurmaServiceNovoLayout();
            var nivelpT = ts.VerificaAnoTurmaPelaTurma(turmaId);
            var nivelE = ts.DaNivelEnsinoTurma(turmaId);
            Configuracao configuracao = new Configuracao(1);
            AnoLectivoService alService = new AnoLectivoService();
            // The attendance table covers the class and enrolment for the given period. It uses
            // the configured per-period total of classes and absences, the school year's
            // intercalar period dates and the summaries setting. Its first row also carries the
            // Alinea text read below.
            DataTable freqT = new ImpressoesService().ImprimirMapa015a(turmaId, matriculaId, periodo, configuracao.TotalAulasFaltasPorPeriodo, alService.DaListaDatasPeriodosAnoLectivoIntercalar(anoLectivo), configuracao.UsaSumarios);
            TurmaService srv = new TurmaService();
            InovarServices.GLOBAL_.UtilService s = new InovarServices.GLOBAL_.UtilService();

            // Stays empty unless the query finds an assessment row linking this enrolment to this
            // class, in which case it holds that assessment's Avaliacao text.
            string transita = "";
            var avalMatric = InovarDal.DALENSINOBASICO.DB.Select()
                                .From(AvaliacaoMatriculaTurma.Schema)
                                .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId)
                                .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId)
                                .ExecuteSingle<AvaliacaoMatriculaTurma>();
            if (avalMatric != null)
            {
                transita = new AvaliacaoMatricula(avalMatric.Fk_AvaliacaoMatricula).Avaliacao;
            }

            IdentAluno a = new IdentAluno(alunoId);
            Matricula m = new Matricula(matriculaId);
            Turma t = new Turma(turmaId);
            var ano = new NomeAnoEscolar(m.Fk_AnoNaTurma);
            var nivel = new NomeAnoEscolar(m.Fk_Nivel);
            var anoDes = ano.Designacao;
            var turmaDes = t.Designacao;
            //encedu
            string encEdu = "";
            string morada = "";
            string localidade = "";
            string codPostal = "";
            DTOEncEducacao dadosEE = new MatriculaService().DaDadosEncarregadoEducacao(m.Fk_EncarregadoEducacao);
            encEdu = dadosEE.Nome;
            morada = dadosEE.Residencia;
            // The postal line is CP4, a hyphen, CP3, a space and the locality, so CP4 "1000", CP3
            // "001" and locality "X" give "1000-001 X".
            codPostal = dadosEE.CP4 + "-" + dadosEE.CP3 + " " + dadosEE.Localidade;
            string alinea = null;
            if (freqT.Rows.Count > 0)
            {
                alinea = freqT.Rows[0].Try("Alinea");
            }
            // Appending to a null string yields just the legend. With an empty attendance table
            // the text is the code legend with a leading space; otherwise the first row's Alinea
            // comes before it.
            alinea += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";
            EquipaPedagogicaSintese equipa = new ProfessorService().DaEquipaPedagogicaSinteses(matriculaId,periodo);
            var rep = new Construtor()
            {
                IDRelatorio = "CS08a",
                RelatorioS015F = true,
                EncEducacao = encEdu,
                Morada = morada,
                Localidade = localidade,
                CodPostal = codPostal,
                CicloEnsino = nivelE,
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                TituloDocente = UtilService.GetDirectorDesignation(t.Fk_Ano),
                Periodo = "{0}.º Período Interc".FormatWith(periodo),
                Ano = srv.DaNomeAnoTurma(turmaId),
                Turma = srv.DaDesignacaoTurma(turmaId),
                NomeAluno = s.ReduzNomeEColocaPriLetraMaiuscula(a.Nome),
                NumProcesso = a.NumeroProcesso.ToString(),
                Nivel = nivelpT[NivelEnsino.Pre] || nivelpT[NivelEnsino.Jardim] ? "--" : "",
                MedidasApoio = equipa.MedidasApoio,
                ApreciacaoGlobal = equipa.ApreciacaoGlobal,
                Alineas = alinea,
                Transita = transita,
                MostraTransita = periodo == 3
            };
            var report = new i9.relatorios.consulta.CS08(rep);
            // The attendance table is attached before SetToReport and ToPDF, so it is in place as
            // the rows the report renders.
            report.AddSource(freqT);
            report.SetToReport();
            return report.ToPDF();
        }
    }
}
