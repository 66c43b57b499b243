/*
 * Builds a student's period results sheet (CS09) as PDF bytes. Get checks whether school record 1
 * uses semesters and, if so, hands the call to GetSemestres; otherwise it loads rows from
 * ImprimirMapa016. Both paths look up the enrolment's transita text for the class and append a
 * fixed legend to the first row's Alinea text. They ask the class configuration whether syntheses
 * may be shown, fill an S016F.Construtor header, and render it with the rows through CS09.
 */
using System.Data;
using System.Linq;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using ConsultaAlunos.Models.Conf;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using InovarServices.Semestres;
using Relatorios.Alunos;
using SubSonic;
using Turma = InovarDal.DALENSINOBASICO.Turma;
using TurmaService = InovarServices.EnsinoBasico.TurmaService;

namespace ConsultaAlunos.Models.Reports
{
    internal class PeriodResultsReport
    {
        /// <summary>
        /// This is the entry point for both calendar kinds. The UsaSemestres check means callers
        /// need not choose a variant, and all arguments are forwarded unchanged.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            if ((new Escola(1)).UsaSemestres)
            {
                return GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo);
            }

            string nivelEnsino = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);
            var t = new Turma(turmaId);
            Configuracao config = new Configuracao(1);
            // UsaSumarios from configuration record 1 is forwarded into ImprimirMapa016; the two
            // trailing flags are fixed at false.
            DataTable resultado = new ImpressoesService().ImprimirMapa016(matriculaId, periodo, turmaId, config.UsaSumarios, false, false);
            TurmaService ts = new TurmaService();
            InovarServices.GLOBAL_.UtilService us = new InovarServices.GLOBAL_.UtilService();

            string transita = "";
            // Fetches the single AvaliacaoMatriculaTurma row for this enrolment and class. When
            // there is none, transita stays empty and the header carries no outcome.
            var aback =
              InovarDal.DALENSINOBASICO.DB.Select()
              .From(AvaliacaoMatriculaTurma.Schema)
              .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId)
              .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId)
              .ExecuteSingle<AvaliacaoMatriculaTurma>();
            if (aback != null)
            {
                // The outcome text is the Avaliacao of the AvaliacaoMatricula record reached
                // through Fk_AvaliacaoMatricula.
                transita = new AvaliacaoMatricula(aback.Fk_AvaliacaoMatricula).Avaliacao;
            }

            IdentAluno student = new IdentAluno(alunoId);

            string alineasTable = "";
            if (resultado.Rows.Count > 0)
            {
                alineasTable = resultado.Rows[0].Try("Alinea");
            }
            // The legend is appended in every case, even for an empty table, so Alineas always
            // ends with the SP/NP/NA/A/P/AE key. The leading space separates the legend from the
            // row's own text.
            alineasTable += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";
            ProfessorService ps = new ProfessorService();
            var equipaPedagogicaSintese = ps.DaEquipaPedagogicaSinteses(matriculaId, periodo);
            var turmaConfNoSinteses =
                new ConsultaAlunos.Models.Conf.Turma(turmaId);
            // CanShowSinteses decides per period whether MedidasApoio and ApreciacaoGlobal are
            // printed. When it returns false, both fields are empty strings even though they were
            // fetched.
            var showSinteses = turmaConfNoSinteses.CanShowSinteses(periodo);
            var rb = new S016F.Construtor()
            {
                IDRelatorio = "CS09",
                CicloEnsino = nivelEnsino,
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo+1)),
                Periodo = "{0}.º Período".FormatWith(periodo),
                Ano = ts.DaNomeAnoTurma(turmaId),
                Turma = ts.DaDesignacaoTurma(turmaId),
                NomeAluno = us.ReduzNomeEColocaPriLetraMaiuscula(student.Nome),
                MedidasApoio = showSinteses?equipaPedagogicaSintese.MedidasApoio:"",
                ApreciacaoGlobal = showSinteses?equipaPedagogicaSintese.ApreciacaoGlobal:"",
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(t.Fk_Ano),
                Alineas = alineasTable,
                Transita = transita
            };

            // The outcome column is enabled only for period 3, and this numbered path always uses
            // the intercalar layout.
            Relatorios.Alunos.S016F.Configuracao config2 = new Relatorios.Alunos.S016F.Configuracao()
            {
                Intercalar = true,
                MostraTransita = periodo == 3
            };

            var doc = new i9.relatorios.consulta.CS09(rb, config2);
            doc.AddSource(resultado);
            return doc.ToPDF();
        }

        /// <summary>
        /// Semester path. The requested periodo is mapped to an OrganizacaoPeriodo from the class's
        /// ConfigSemestres, and from then on the mapped Key's Id, not periodo, drives the
        /// syntheses, the label and their visibility.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            string nivelEnsino = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);
            var t = new Turma(turmaId);
            Configuracao config = new Configuracao(1);
            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);
            var periodoConfigApurament = turmaConf.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
            InovarDal.IdentOrmModel.OrganizacaoPeriodo orgPeriodo = periodoConfigApurament.Key;

            // S16.Imprimir takes the OrganizacaoPeriodo in place of a period number.
            DataTable resultado = new InovarServices.Semestres.Relatorios.S16().Imprimir(matriculaId, turmaId, config.UsaSumarios, false, false, orgPeriodo);
            TurmaService ts = new TurmaService();
            InovarServices.GLOBAL_.UtilService us = new InovarServices.GLOBAL_.UtilService();

            string transita = "";
            var aback =
              InovarDal.DALENSINOBASICO.DB.Select()
              .From(AvaliacaoMatriculaTurma.Schema)
              .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId)
              .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId)
              .ExecuteSingle<AvaliacaoMatriculaTurma>();
            if (aback != null)
            {
                transita = new AvaliacaoMatricula(aback.Fk_AvaliacaoMatricula).Avaliacao;
            }

            IdentAluno student = new IdentAluno(alunoId);

            string alineasTable = "";
            if (resultado.Rows.Count > 0)
            {
                alineasTable = resultado.Rows[0].Try("Alinea");
            }
            alineasTable += " SP - Situação Pendente; NP - Não Progride; NA - Não Aprovado; A - Aprovado; P - Progride; AE - Admitido Exame";
            ProfessorService ps = new ProfessorService();
            var equipaPedagogicaSintese = ps.DaEquipaPedagogicaSinteses(matriculaId, periodoConfigApurament.Key.Id);
            string periodoTexto = SemestresReportHelper.GetNomeMomento(periodoConfigApurament.Key.Id);
            var showSinteses = turmaConf.CanShowSinteses(periodoConfigApurament.Key.Id);
            var rb = new S016F.Construtor()
            {
                IDRelatorio = "CS09",
                CicloEnsino = nivelEnsino,
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)),
                Periodo = periodoTexto,
                Ano = ts.DaNomeAnoTurma(turmaId),
                Turma = ts.DaDesignacaoTurma(turmaId),
                NomeAluno = us.ReduzNomeEColocaPriLetraMaiuscula(student.Nome),
                MedidasApoio = showSinteses?equipaPedagogicaSintese.MedidasApoio:"",
                ApreciacaoGlobal = showSinteses?equipaPedagogicaSintese.ApreciacaoGlobal:"",
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(t.Fk_Ano),
                Alineas = alineasTable,
                Transita = transita
            };

            // Unlike Get, Intercalar is false here. The outcome column follows the Key's
            // PeriodoClassico: the value 3 shows Transita, and any other value hides it.
            Relatorios.Alunos.S016F.Configuracao config2 = new Relatorios.Alunos.S016F.Configuracao()
            {
                Intercalar = false,
                MostraTransita = periodoConfigApurament.Key.PeriodoClassico == 3
            };

            var doc = new i9.relatorios.consulta.CS09(rb, config2);
            doc.AddSource(resultado);
            return doc.ToPDF();
        }


    }
}
