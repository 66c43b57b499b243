/*
 * Builds an intercalar-period report for one student as PDF bytes using the S016F Construtor. It
 * loads the attendance table for the enrolment and class, the transition assessment, the student's
 * name and the pedagogical team summary, then fills the Construtor. The Construtor goes with an
 * intercalar configuration to a CS09 report, which takes the attendance table as its data source
 * before rendering.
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
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Base;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using UtilService = InovarServices.EnsinoBasico.UtilService;
using Construtor = Relatorios.Alunos.S016F.Construtor;
using TurmaService = InovarServices.EnsinoBasico.TurmaService;
using i9.relatorios.consulta;

namespace ConsultaAlunos.Models.Reports
{
    internal class CS09a
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var nivelE = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);
            Turma t = new Turma(turmaId);

            Configuracao configuracao = new Configuracao(1);
            AnoLectivoService alService = new AnoLectivoService();
            // The attendance table covers the enrolment and class in the given period. It uses the
            // configured per-period totals, the school year's period dates and the summaries
            // setting. Its first row supplies the Alinea text used below.
            DataTable freqT = new ImpressoesService().ImprimirMapa016a(matriculaId, periodo, configuracao.TotalAulasFaltasPorPeriodo, alService.DaListaDatasPeriodosAnoLectivo(anoLectivo), turmaId, configuracao.UsaSumarios,false);
            TurmaService srv = new TurmaService();
            InovarServices.GLOBAL_.UtilService s = new InovarServices.GLOBAL_.UtilService();
            // Stays empty unless an assessment row links this enrolment to this class; then it
            // holds that assessment's Avaliacao text.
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
            string alinea = null;
            if (freqT.Rows.Count > 0)
            {
                alinea = freqT.Rows[0].Try("Alinea");
            }
            // Appending to a null string yields just the legend, so with no attendance rows the
            // text is the code legend with a leading space.
            alinea += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";

            EquipaPedagogicaSintese equipa = new ProfessorService().DaEquipaPedagogicaSinteses(matriculaId,periodo);
            var rep = new Construtor()
            {
                IDRelatorio = "CS09a",
                CicloEnsino = nivelE,
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                Periodo = "{0}.º Período Intercalar".FormatWith(periodo),
                Ano = srv.DaNomeAnoTurma(turmaId),
                Turma = srv.DaDesignacaoTurma(turmaId),
                NomeAluno = s.ReduzNomeEColocaPriLetraMaiuscula(a.Nome),
                MedidasApoio = equipa.MedidasApoio,
                ApreciacaoGlobal = equipa.ApreciacaoGlobal,
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(t.Fk_Ano),
                Alineas = alinea,
                Transita = transita
            };
            
            // The configuration marks the report as intercalar and shows the transition result
            // only when periodo is 3.
            var report = new CS09(rep, new Relatorios.Alunos.S016F.Configuracao(){Intercalar = true,MostraTransita = (periodo == 3)});
            
            // The attendance table is added before ToPDF so the rendered report has its rows.
            report.AddSource(freqT);
            return report.ToPDF();
        }
    }
}
