/*
 * Builds a student's class-period summary as PDF bytes, in one variant for numbered periods (Get)
 * and one for semester configurations (GetSemestres). Each method loads the class, enrolment,
 * student, class director and guardian records, and fetches a DataTable of subject rows. It takes
 * the lesson counts and Alinea text from the first row and fills an EB060b.Construtor header.
 * Header, a fixed EB060b.Configuracao and the table then go to CS03b, whose ToPDF output is
 * returned. The variants differ in the row source, the synthesis lookup and the period label.
 */
using System.Data;
using System.Linq;
using i9.relatorios.consulta;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.Semestres;
using Relatorios.Alunos;
using SubSonic;

namespace ConsultaAlunos.Models.Reports
{
    internal class ClassPeriodSummaryReport
    {
        /// <summary>
        /// Numbered-period variant. When incluirSinteses is false, synthesis text is blanked both
        /// in every table row and in the header's ApreciacaoGlobal and MedidasApoio before
        /// rendering.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId,int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            TurmaServiceNovoLayout turmaServiceNovoLayout = new TurmaServiceNovoLayout();
            AnoLectivoService anoLectivoService = new AnoLectivoService();
            ProfessorService profService = new ProfessorService();          
            DadosExtraTurmaService dadosExtraTurmaService = new DadosExtraTurmaService();
            InovarServices.EnsinoBasico.Impressao.EB060 services = new InovarServices.EnsinoBasico.Impressao.EB060();
            MatriculaService matriculaService = new MatriculaService();
            MatriculasNovoLayoutService matriculasNovoLayoutService = new MatriculasNovoLayoutService();           

            string cicloEnsino = turmaServiceNovoLayout.DaNivelEnsinoTurma(turmaId);
            var equipaPedagogicaSinteses = profService.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);
            // The class's ConfigTurmaSumario extra data supplies this flag, and it is passed into
            // ListarC, so the lesson counts in the table depend on that per-class setting.
            bool calculaAulasPelosSumarios = dadosExtraTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;

            IdentAluno studant = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            Turma turma = new Turma(turmaId);
            // ProfessorTitular is filled from the director referenced by the Turma record.
            Professor prof = new Professor(turma.Fk_ProfessorDirectorTurma);
            // NomeAnoEscolar is keyed by the enrolment's Fk_Nivel; its Fk_NivelEnsino drives both
            // the Ano suffix and the Secundario check for Nivel below.
            NomeAnoEscolar ano = new NomeAnoEscolar(matricula.Fk_Nivel);
            DTOEncEducacao encEducacao = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            var nivelEnsino = turmaServiceNovoLayout.VerificaNivel(ano.Fk_NivelEnsino);
            // This table is both the header's source (first row only) and the document body. It
            // must have a SinteseDescritiva column whenever incluirSinteses is false, because that
            // column is written through the row indexer directly.
            DataTable ss = services.ListarC(turmaId, matriculaId, matricula.Fk_Nivel, periodo, calculaAulasPelosSumarios, false);

            // These defaults are kept when the table has no rows: an empty Alineas line and lesson
            // counts printed as "0".
            string alineasTable = "";
            int total = 0;
            int dadas = 0;
            int assistidas = 0;

            
            if (ss.Rows.Count > 0)
            {
                // Only the first row supplies the Alinea text and the lesson counts for the
                // header; the other rows feed only the document body.
                var item = ss.Rows[0];

                alineasTable = item.Try("Alinea");
                total = item.Try("A_Previstas", 0);
                dadas = item.Try("A_Dadas", 0);
                assistidas = item.Try("A_Assistidas", 0);

                if (!incluirSinteses)
                {
                    // Blanking runs on every row after the first row has been read and before
                    // AddSource, so the rendered body carries no synthesis text. The DataRow
                    // indexer throws ArgumentException if the column is absent.
                    for(int index = 0; index < ss.Rows.Count; ++index) ss.Rows[index]["SinteseDescritiva"] = "";
                }
            }

            // This mention text becomes the header's Transita field.
            string mencaoQualitativa = matriculasNovoLayoutService.ListarMencaoByIdMatricula(matriculaId, turmaId);            

            // Ano example: Designacao "7" with Fk_NivelEnsino 2 gives "7º Ano", while
            // Fk_NivelEnsino 1 leaves just "7". Nivel is blank for the Secundario level and
            // otherwise repeats Designacao. With periodo 2, Periodo reads "2.º Período
            // Intercalar". AnoLetivo joins anoLectivo and the next year with a slash.
            var header = new EB060b.Construtor()
            {
                IDRelatorio = "CS03c",
                A_Assistidas = assistidas.ToString(),
                A_Dadas = dadas.ToString(),
                A_Previstas = total.ToString(),
                Alineas = alineasTable,
                Ano = ano.Designacao+(ano.Fk_NivelEnsino>1?"º Ano":""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogicaSinteses.ApreciacaoGlobal : "",
                CicloEnsino = cicloEnsino,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEducacao.CP4, encEducacao.CP3, encEducacao.Localidade),
                EncEducacao = encEducacao.Nome,
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogicaSinteses.MedidasApoio : "",
                MoradaEE = encEducacao.Residencia,
                Nivel = nivelEnsino[NivelEnsino.Secundario] ? "" : ano.Designacao,
                NomeAluno = studant.Nome,
                NProcesso = studant.NumeroProcesso.ToString(),
                Periodo = "{0}.º Período Intercalar".FormatWith(periodo),
                TituloDocente = UtilService.GetDirectorDesignation(turma.Fk_Ano),
                Turma = turma.Designacao,
                Transita = mencaoQualitativa,
                ProfessorTitular = prof.Nome,
                
            };

            // GetSemestres passes exactly the same flags. A layout change made here has to be
            // repeated there to keep both variants alike.
            CS03b doc = new CS03b(header, new EB060b.Configuracao()
            {
                MostraTransita = false,
                Intercalar = true,
                PreenchePDA = true,
                MostraNotaDominio = true,
                MostraDominio = true,
                MostraAvaliacaoGlobal = false,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            // The table given to AddSource is the one already blanked above. ToPDF renders header
            // plus rows into the returned byte array.
            doc.AddSource(ss);
            return doc.ToPDF();
        }


        /// <summary>
        /// Semester variant. Here periodo is matched against the Id of each Key in the class's
        /// ConfigSemestres, and the matched Key, not periodo itself, selects the rows.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            TurmaServiceNovoLayout turmaServiceNovoLayout = new TurmaServiceNovoLayout();
            AnoLectivoService anoLectivoService = new AnoLectivoService();
            ProfessorService profService = new ProfessorService();
            DadosExtraTurmaService dadosExtraTurmaService = new DadosExtraTurmaService();
            MatriculaService matriculaService = new MatriculaService();
            MatriculasNovoLayoutService matriculasNovoLayoutService = new MatriculasNovoLayoutService();
            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId);                
            // FirstOrDefault takes the first entry whose Key.Id equals periodo; only that entry's
            // Key is used afterwards.
            var periodoConfigApurament = turmaConf.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);            
            var services = new InovarServices.Semestres.Relatorios.EB060a();            

            string cicloEnsino = turmaServiceNovoLayout.DaNivelEnsinoTurma(turmaId);
            // Unlike Get, the syntheses come from DaEquipaPedagogicaSinteses rather than
            // DaEquipaPedagogicaSintesesIntercalar, still keyed by the raw periodo.
            var equipaPedagogicaSinteses = profService.DaEquipaPedagogicaSinteses(matriculaId, periodo);
            bool calculaAulasPelosSumarios = dadosExtraTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;

            IdentAluno studant = new IdentAluno(alunoId);
            Matricula matricula = new Matricula(matriculaId);
            Turma turma = new Turma(turmaId);
            Professor prof = new Professor(turma.Fk_ProfessorDirectorTurma);
            NomeAnoEscolar ano = new NomeAnoEscolar(matricula.Fk_Nivel);
            DTOEncEducacao encEducacao = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            var nivelEnsino = turmaServiceNovoLayout.VerificaNivel(ano.Fk_NivelEnsino);
            // ListarA takes no period number; the period reaches it only through the configuration
            // Key.
            DataTable ss = services.ListarA(turmaId, matriculaId, matricula.Fk_Nivel, calculaAulasPelosSumarios, false, periodoConfigApurament.Key);

            string alineasTable = "";
            int total = 0;
            int dadas = 0;
            int assistidas = 0;


            if (ss.Rows.Count > 0)
            {
                var item = ss.Rows[0];

                alineasTable = item.Try("Alinea");
                total = item.Try("A_Previstas", 0);
                dadas = item.Try("A_Dadas", 0);
                assistidas = item.Try("A_Assistidas", 0);

                if (!incluirSinteses)
                {
                    // This is the same blanking as in Get: every row loses its SinteseDescritiva
                    // text before AddSource.
                    for (int index = 0; index < ss.Rows.Count; ++index) ss.Rows[index]["SinteseDescritiva"] = "";
                }
            }

            string mencaoQualitativa = matriculasNovoLayoutService.ListarMencaoByIdMatricula(matriculaId, turmaId);

            // The period label comes from GetNomeMomento(periodo) instead of the numbered format
            // used in Get; the rest of the header is filled identically.
            var nomeMomento = SemestresReportHelper.GetNomeMomento(periodo);
            var header = new EB060b.Construtor()
            {
                IDRelatorio = "CS03c",
                A_Assistidas = assistidas.ToString(),
                A_Dadas = dadas.ToString(),
                A_Previstas = total.ToString(),
                Alineas = alineasTable,
                Ano = ano.Designacao + (ano.Fk_NivelEnsino > 1 ? "º Ano" : ""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogicaSinteses.ApreciacaoGlobal : "",
                CicloEnsino = cicloEnsino,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEducacao.CP4, encEducacao.CP3, encEducacao.Localidade),
                EncEducacao = encEducacao.Nome,
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogicaSinteses.MedidasApoio : "",
                MoradaEE = encEducacao.Residencia,
                Nivel = nivelEnsino[NivelEnsino.Secundario] ? "" : ano.Designacao,
                NomeAluno = studant.Nome,
                NProcesso = studant.NumeroProcesso.ToString(),
                Periodo = nomeMomento,
                TituloDocente = UtilService.GetDirectorDesignation(turma.Fk_Ano),
                Turma = turma.Designacao,
                Transita = mencaoQualitativa,
                ProfessorTitular = prof.Nome,

            };

            CS03b doc = new CS03b(header, new EB060b.Configuracao()
            {
                MostraTransita = false,
                Intercalar = true,
                PreenchePDA = true,
                MostraNotaDominio = true,
                MostraDominio = true,
                MostraAvaliacaoGlobal = false,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false
            });

            doc.AddSource(ss);
            return doc.ToPDF();
        }

    }
}
