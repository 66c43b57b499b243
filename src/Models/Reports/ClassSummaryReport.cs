/*
 * Builds a PDF class summary for one student enrolment. GetDatasInicioFim first derives a start
 * and end date from the class's period configuration. The seven-argument Get then loads summary,
 * parameter and observation tables through either the semester or the classic-period data
 * provider, fills a header builder with course, class, year and director data, and hands both to
 * the report object that renders the bytes. The turma configuration's UsaSemestres flag decides
 * the branch in both methods, so they stay consistent.
 */
using AnoLectivo = InovarProfissionalDAL.DAL.AnoLectivo;
using TurmaService = InovarProfissionalDAL.DAL.TurmaService;
using InovarDal.DALIDENT;
using static InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarProfissionalDAL.DAL;
using InovarProfissionalDAL.DALDTOs;
using InovarServices;
using ConsultaAlunos.Models.Conf;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.Profissional;
using InovarServices.Semestres;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static InovarMais.Reporting.Extensions;


namespace ConsultaAlunos.Models.Reports
{
    class ClassSummaryReport
    {

        /// <summary>
        /// Devolve a versão pdf
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            // Delegates with apenasAnoLetivo false, so the date window keeps its 1900-01-01 start
            // instead of starting at the first published period.
            return Get(alunoId, matriculaId, anoLectivo, turmaId, periodo, false, incluirSinteses);
        }

        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool apenasAnoLetivo, bool incluirSinteses)
        {
            var _impressoesService = new ImpressoesService();
            var _cursoService = new CursoService();
            var _turmaService = new TurmaService();
            var _professorService = new ProfessorService();
            var _anoLetivoService = new AnoLectivoService();

            //Encontrar a configuração da Escola
            var escolaId = 1;   //Para Profissional só pode existir uma escola
            var configuracao = new InovarProfissionalDAL.DAL.Configuracao(InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola, escolaId);

            // Item1 is the window start and Item2 its end; in semester mode the end is replaced
            // below by the selected period's own end.
            Tuple<DateTime, DateTime> dadosAno = GetDatasInicioFim(anoLectivo, apenasAnoLetivo, turmaId);

            var dtInicio = dadosAno.Item1;
            var dtFim = dadosAno.Item2;

            bool arredondaMedias = true;

            //Carrega a informação do aluno
            var aluno = new InovarProfissionalDAL.Entidade();
            aluno.LoadAluno(alunoId);

            // Both data providers below receive this same discipline list and the same numeric
            // argument, so they work on one subject set.
            List<DTODisciplinasTurma> disciplinas = _turmaService.DaListaDisciplinasTurma(turmaId, 45d, false);

            var turmaConf = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.PROFISSIONAL);

            DataTable sinteses = new DataTable();
            DataTable parametros = new DataTable();
            string observacoes = "";

            // Default label for classic periods, so periodo 2 gives "2º Periodo"; semester
            // configurations overwrite it with the period's own designation.
            string periodoDesignacao = periodo + "º Periodo";

            var dadosComenplementarTurma = ProfisionalService.GetDadosAnosNomeEscolarTurma(turmaId, 0, true);
            var anoCurricularId = dadosComenplementarTurma.IdAno;
            var cursoId = dadosComenplementarTurma.IdCurso;

            if (turmaConf.Conf.UsaSemestres)
            {
                // periodo must match a configured period Id; with no match the pair's Key is null
                // and reading Designacao throws.
                var igsp = turmaConf.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                OrganizacaoPeriodo organizacaoPeriodo = igsp.Key;
                periodoDesignacao = organizacaoPeriodo.Designacao;
                // Only the window end changes here; dtInicio keeps the value from
                // GetDatasInicioFim.
                dtFim = MomentosAvaliacaoHelper.GetInicioMomentoAtivoFimProximo(organizacaoPeriodo, turmaId, AppItem.AnoLetivo).Item2;

                var turma = new InovarProfissionalDAL.DAL.Turma(turmaId);
                // incluirSinteses is passed in three flag positions, mirroring the classic call
                // below, so both providers fill Sinteses, Parametros and Observacoes under the
                // same switches.
                InovarServices.SemestresProfissional.P051.P051_Dados dadosSemestres = InovarServices.SemestresProfissional.P051.GetDados(turmaId, escolaId, alunoId, matriculaId, dtInicio, dtFim, configuracao.OrdemNaturalModulos, arredondaMedias, disciplinas, 45d, true, configuracao.AnoCurricular123, incluirSinteses, false, incluirSinteses, incluirSinteses, organizacaoPeriodo,turma.AnoLectivo, "", true, anoCurricularId);
                sinteses = dadosSemestres.Sinteses;
                parametros = dadosSemestres.Parametros;
                observacoes = dadosSemestres.Observacoes;

            }
            else
            {
                InovarServices.Profissional.P051.P051_Dados dadosClassicos = new InovarServices.Profissional.P051().GetDados(turmaId, escolaId, alunoId, matriculaId, periodo, dtInicio, dtFim, configuracao.OrdemNaturalModulos, arredondaMedias, disciplinas, 45d, true, configuracao.AnoCurricular123, incluirSinteses, false, incluirSinteses, incluirSinteses, "", true, anoCurricularId);
                sinteses = dadosClassicos.Sinteses;
                parametros = dadosClassicos.Parametros;
                observacoes = dadosClassicos.Observacoes;
            }

            var diretorTurma = _turmaService.DaDadosDirectorTurma(turmaId);

            // Only the first director row is used; an empty result makes First throw
            // InvalidOperationException.
            var professorDirectorTurma = new Professor(diretorTurma.First().PK_Professor);

            // prefere NomeReduzido, se não existir o campo usa o nome inteiro
            var nomeRelatorioProfessorDirectorTurma = professorDirectorTurma.NomeReduzido;
            if (String.IsNullOrEmpty(nomeRelatorioProfessorDirectorTurma))
                nomeRelatorioProfessorDirectorTurma = professorDirectorTurma.Nome;

            var diaAtendimentoTexto = diretorTurma.First().DiaAtendimentoTexto;
            var horaAtendimento = diretorTurma.First().HoraAtendimento;


            var escolaService = new EscolaService();
            var configuracaoLetras = escolaService.Get_DadosEscola(1);

            string titulo = "O(a) Diretor(a) de Turma,";
            // Only a school whose Nif equals this value gets the alternative signature title;
            // every other school keeps the director wording.
            if (configuracaoLetras.Nif == "509039812")
            {
                titulo = "O(a) Orientador(a) Educativo(a),";
            }

            var construtor = new Relatorios.Profissional.P51.Construtor();

            //Project fields
            construtor.NomeCurso = _cursoService.DaNomeCursoPelaTurma(turmaId); //Curso
            construtor.AnoInicioFim = _turmaService.DaAnoInicioFimCurso(turmaId); //Duração
            construtor.Turma = _turmaService.DaNomeDaTurma(turmaId, configuracao.AnoCurricular123); //Turma
            // Formats the school year as the start year and the following year separated by a
            // slash.
            construtor.AnoLetivoCorrente = string.Format("{0}/{1}", anoLectivo, anoLectivo + 1); //Ano Letivo
            construtor.Periodo = periodoDesignacao; //Periodo

            construtor.Observacoes = observacoes;

            construtor.DiretorTurma = nomeRelatorioProfessorDirectorTurma; //Diretor de Turma
            construtor.TituloDT = titulo;//Professor titulo

            construtor.NomeMod = "CS10";


            // MostraAvalQualitativa is true only when anoLectivo is below 2021, so the qualitative
            // evaluation section appears only for those years.
            i9.relatorios.consulta.ClassSummaryReport t = new i9.relatorios.consulta.ClassSummaryReport(construtor,
                new Relatorios.Profissional.P51.Configuracao()
                {
                    MostraAssinaturaEE = false,
                    MostraAvalQualitativa = anoLectivo<2021,
                    MostraDominio = true,
                    MostraNotaDominio = true,
                    MostraAvaliacaoGlobal= true
                });

            // Sinteses feed the main table and parametros the global qualitative evaluation; the
            // global evaluation always comes from the classic provider, even in semester mode.
            t.AddSource(sinteses);
            t.AddSourceAvaliacaoQualitativaGlobal(parametros);


            t.AddSourceToAvaliacaoGlobal(new InovarServices.Profissional.P051().GetAvaliacaoGlobal(matriculaId, turmaId, anoCurricularId, cursoId,false,periodo));


            //Build the report
            return t.ToPDF();
        }


        private Tuple<DateTime, DateTime> GetDatasInicioFim(int anoLectivo, bool apenasDoAnoLectivo, int turmaId)
        {
            var anoLetivo = new AnoLectivo(AnoLectivo.Columns.Ano, anoLectivo);

            // 1900-01-01 serves as an unset marker; the Year == 1900 checks below let only the
            // first published or visible period set the start.
            var dtInicio = new DateTime(1900, 1, 1);
            // When apenasDoAnoLectivo is false, the end starts at the first period's start date,
            // and any period processed below moves it later.
            var dtFim = apenasDoAnoLectivo ? new DateTime(1900, 1, 1) : anoLetivo.P1DataInicio;

            var config = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.PROFISSIONAL);

            if (config.Conf.UsaSemestres)
            {
                // Keeps periods with a real start date that are not intercalar and have a
                // configuration value, sorted by start.
                var periodosImpressao = config.Conf.ConfigSemestres.Where(x => x.Key.Inicio.Year > 1900 && !x.Key.Intercalar && (x.Value != null)).OrderBy(x => x.Key.Inicio).ToList();

                foreach (var kv in periodosImpressao.OrderBy(x => x.Key.Inicio))
                {
                    // Unpublished periods are skipped, so the window ends with the last published
                    // period.
                    if (kv.Value.Publicar)
                    {
                        if (apenasDoAnoLectivo && dtInicio.Year == 1900)
                        {
                            dtInicio = kv.Key.Inicio;
                        }

                        dtFim = kv.Key.Fim;

                        // A period mapped to classic period 3 extends the window to 31 August of
                        // Ano + 1.
                        if (kv.Key.PeriodoClassico == 3)
                        {
                            dtFim = new DateTime(anoLetivo.Ano + 1, 8, 31);
                        }
                        else
                        {
                            // Otherwise the end becomes the day before the next listed period
                            // starts, even if that period is unpublished; when there is no later
                            // period, the configured Fim stays.
                            var igsp = periodosImpressao.FirstOrDefault(x => x.Key.Inicio > kv.Key.Inicio);

                            if (igsp.Key != null)
                            {

                                dtFim = igsp.Key.Inicio.AddDays(-1);
                            }

                        }
                    }
                }
                return new Tuple<DateTime, DateTime>(dtInicio, dtFim);
            }
            else
            {
                // The checks run in order 1, 2, 3, so the last visible period sets the end and the
                // first sets the start; for example, with periods 1 and 2 visible, the end is the
                // day before P3DataInicio.
                if (config.CanShowScores(1))
                {
                    if (apenasDoAnoLectivo && dtInicio.Year == 1900)
                    {
                        dtInicio = config.Conf.Inicio1P;
                    }

                    dtFim = anoLetivo.P2DataInicio.AddDays(-1);
                }

                if (config.CanShowScores(2))
                {
                    if (apenasDoAnoLectivo && dtInicio.Year == 1900)
                    {
                        dtInicio = config.Conf.Inicio2P;
                    }
                    dtFim = anoLetivo.P3DataInicio.AddDays(-1);
                }

                if (config.CanShowScores(3))
                {
                    if (apenasDoAnoLectivo && dtInicio.Year == 1900)
                    {
                        dtInicio = config.Conf.Inicio3P;
                    }
                    dtFim = new DateTime(anoLetivo.Ano + 1, 8, 31);
                }

                return new Tuple<DateTime, DateTime>(dtInicio, dtFim);
            }
        }
    }
}
