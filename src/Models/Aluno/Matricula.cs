/*
 * Builds a student's enrolment list across the school years that the administration settings
 * offer, limited to the teaching types the app makes available. For each matching enrolment,
 * GetMatriculas adds the secondary and vocational flags (Regular only), a changed-class label, the
 * age used for renewal, the school NIF, and whether a meeting with the class director can be
 * requested. GetMatriculasDoProcesso turns a process number into the student id and then delegates
 * to GetMatriculas. TemMatriculaNosAnosAtivos applies the same year and type filtering but only
 * reports whether any enrolment exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Controllers;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.Consulta.Atendimento;
using InovarServices.EnsinoBasico;
using MatriculaService = InovarServices.Consulta.MatriculaService;
using UtilizadoresService = InovarServices.GLOBAL_.UtilizadoresService;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.Mensagens;
using static InovarServices.Consulta.Administracao.Preferences;

namespace ConsultaAlunos.Models.Aluno
{
    public class Matricula
    {
        public string NIFEscola { get; set; }
        public int AlunoId { get; set; }
        public int MatriculaId { get; set; }
        public int TurmaId { get; set; }
        public int AnoLectivo { get; set; }
        public string Turma { get; set; }
        public DateTime DataMatricula { get; set; }
        public int TipoEnsino { get; set; }
        public bool IsVocacional { get; set; }
        public bool IsSecundario { get; set; }
        public bool AnoFinalCiclo { get; set; }
        public int AnoId { get; set; }
        public bool TransitaNaMatricula { get; set; }
        public int IdadeParaRenovacao { get; set; }
        public bool ETransferido { get; set; }
        public bool AnulouMatricula { get; set; }
        public bool DTPodeAtenderEE { get; set; } //este campo indica se tem um DT associado e se o DT está disponivel para receber pedidos de reunião
        public bool EEPodeSolicitarReuniaoDT { get; set; }
        public string Escalao { get; set; } = "";
        public string AnoLectivoDescricao { get; set; } = "";


        /// <summary>
        /// Requires both sides: the director must be reachable by email in the active year, and the
        /// class configuration must let the guardian ask for a meeting.
        /// </summary>
        public bool PodeSolicitarReuniaoDT => this.DTPodeAtenderEE && this.EEPodeSolicitarReuniaoDT;

        public string DataMatriculaDescricao
        {
            get { return DataMatricula.To_ddmmyyyy_ZeroPadded(); }
        }

        /// <summary>
        /// Resolves the process number to Pk_IdentAluno through AlunoService, then returns exactly
        /// what GetMatriculas returns for that id.
        /// </summary>
        public List<Matricula> GetMatriculasDoProcesso(int processo)
        {
            var aluno = new InovarServices.GLOBAL_.AlunoService();
            return this.GetMatriculas(aluno.DaDadosAluno(processo).Pk_IdentAluno);
        }

        /// <summary>
        /// Repeats the filtering used by GetMatriculas without building any Matricula objects. It
        /// collects the matching enrolment ids and returns true when at least one was found.
        /// </summary>
        public static bool TemMatriculaNosAnosAtivos(int alunoId)
        {
            var api = new API();
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            // Only years whose type is among the app's available teaching types are kept;
            // arrayTipos holds their distinct types and is passed to every per-year query.
            IEnumerable<TiposEnsino> tips = ConsultaAlunos.Models.TipoEnsino.GetTiposEnsinoDisponiveis().Select(x => x.Tipo);
            List<AnosLetvos> anos = api.Load().AnoLetivosDisponiveis.Where(x => tips.Contains(x.Tipo)).ToList();
            var arrayTipos = anos.Select(x => x.Tipo).Distinct();
            var matriculas = new List<int>();

            foreach (var anoLetvos in anos)
            {
                var mats = matriculaService.DaListaMatriculasAnoDiversosTipos(alunoId, anoLetvos.Ano, arrayTipos.ToArray()).ToList();
                foreach (var m in mats)
                {
                    // The query takes all types but only a year number, so enrolments of other
                    // types in that same year are dropped; each year entry is tied to one type.
                    if (m.TipoEnsino == anoLetvos.Tipo)
                    {
                        matriculas.Add(m.IDMatricula);
                    }
                }
            }

            return matriculas.Any();
        }
        
        public List<Matricula> GetMatriculas(int alunoId)
        {
            var matriculas = new List<Matricula>();

            var api = new API();
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var nivelEnsinoService = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout();
            var misi = new InovarServices.GLOBAL_.MISI.NivelEnsino();
            // NIF stays empty when the school lookup throws, because the exception is swallowed
            // and enrolments are still listed.
            var nif = "";
            try
            {
                nif = new EscolaService().Get_DadosEscola(1).Nif;
            }
            catch
            {}

            var nascimento = new InovarDal.DALIDENT.IdentAluno(alunoId).Nascimento;
            
            IEnumerable<TiposEnsino> tips = ConsultaAlunos.Models.TipoEnsino.GetTiposEnsinoDisponiveis().Select(x => x.Tipo);
            List<AnosLetvos> anos = api.Load().AnoLetivosDisponiveis.Where(x => tips.Contains(x.Tipo)).ToList();
            var arrayTipos = anos.Select(x => x.Tipo).Distinct();

            // Holds the active school year per teaching type on the server; a type missing from it
            // leaves anoLectivoServer at 0, which fails the year equality test below for any
            // non-zero enrolment year.
            var anosLetivosDoServer = AtendimentoService.GetDCAnoLetivoAtivo();
            
            var ano = new API();
            // Only Regular and Profissional get a list of loaded school years. For any other type,
            // TryGetValue sets anoss to null, which is why the check below tests anoss for null.
            var crsAnos = ano.LoadAnosLectivos(TiposEnsino.Regular).Select(x => x.Ano).ToList();
            var cltAnos = ano.LoadAnosLectivos(TiposEnsino.Profissional).Select(x => x.Ano).ToList();
            var tiposBusca = new Dictionary<TiposEnsino, List<int>>
            {
                {TiposEnsino.Regular, crsAnos },
                {TiposEnsino.Profissional, cltAnos }
            };
            
            foreach (var anoLetvos in anos)
            {
                var anoLectivoServer = 0;
                anosLetivosDoServer.TryGetValue(anoLetvos.Tipo, out anoLectivoServer);
                List<int>  anoss = new List<int>();
                // TryGetValue overwrites the new empty list with null when the type is absent, so
                // the initial list is never what gets used in that case.
                tiposBusca.TryGetValue(anoLetvos.Tipo, out anoss);
                var mats = matriculaService.DaListaMatriculasAnoDiversosTipos(alunoId, anoLetvos.Ano, arrayTipos.ToArray()).ToList();
                foreach (var mat in mats)
                {
                    if (mat.TipoEnsino == anoLetvos.Tipo)
                    {
                        var isVocacional = false;
                        var isSecundario = false;
                        // Secondary and vocational flags are only looked up for Regular classes,
                        // through the class's level map; all other types keep both flags false.
                        if (mat.TipoEnsino == TiposEnsino.Regular)
                        {
                            var niveis = nivelEnsinoService.VerificaAnoTurmaPelaTurma(mat.IDTurma);
                            isSecundario = niveis[NivelEnsino.Secundario];
                            isVocacional = niveis[NivelEnsino.CursosVocacionais];
                        }

                        var turmaDesignacao = mat.AnoTurmaDesignacao;
                        // Each teaching type has its own situation enum, so the changed-class
                        // value is checked per type before the label gets its suffix.
                        if ((mat.TipoEnsino == TiposEnsino.Profissional) && (mat.IDSituacao == (int) SituacaoMatriculaCLT.MudouTurma))
                        {
                            turmaDesignacao += " (Mudou de turma)";
                        }
                        if ((mat.TipoEnsino == TiposEnsino.Regular) && (mat.IDSituacao == (int) SituacaoMatricula.MudouTurma))
                        {
                            turmaDesignacao += " (Mudou de turma)";
                        }

                        var ang = new AppInfoController().GetIsAngola();
                        // In Angola the year shows as a single number, for example "2023";
                        // elsewhere it is "2023/2024".
                        var anoLetivoDescricao = ang ? mat.AnoLetivo.ToString() : string.Join("/", mat.AnoLetivo, (mat.AnoLetivo + 1));
                        // Age is computed at 15 September of the year after the year's start; for
                        // Ano 2023 that is 15 September 2024.
                        var idade = new InovarServices.GLOBAL_.UtilService().CalculaIdade(nascimento, new DateTime(anoLetvos.Ano + 1, 9, 15));

                        // Profissional classes use the professional extra-data service and
                        // AppItem.Clt to find the director; every other type uses the default
                        // service and AppItem.Crs.
                        IDadosExtraTurmaService dadosExtraTurmaService = new DadosExtraTurmaService();
                        var appItem = AppItem.Crs;
                        if (mat.TipoEnsino == TiposEnsino.Profissional)
                        {
                            dadosExtraTurmaService = new DadosExtraTurmaProfissionalService();
                            appItem = AppItem.Clt;
                        }
                        
                        //get director de turma permissao para aceitar notificacao de reunião
                        var idUtilizador = UtilizadoresService.GetIdUtilizador(InovarServices.GLOBAL_.TurmaService.GetIdDirectorTurma(appItem, mat.IDTurma));
                        var dictEmails = MensagensService.DaEMailPeloIdUtilizador(new[] { idUtilizador });
                        
                        var configTurmaSms = dadosExtraTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSMS>(mat.IDTurma);

                        //verificar se o director de turma tem a possibilidade de aceitar reunião atraves da app
                        var dtPodeAtenderEE = dictEmails.Any() 
                                              && !string.IsNullOrEmpty(dictEmails.First().Value) 
                                              && mat.AnoLetivo == anoLectivoServer 
                                              && anoss != null && anoss.Any(x => x == mat.AnoLetivo);
                        
                        // AnoFinalCiclo comes from the MISI level data for the enrolment's year
                        // id. EEPodeSolicitarReuniaoDT falls back to false when the class has no
                        // SMS configuration.
                        matriculas.Add(new Matricula
                        {
                            Escalao = mat.Escalao,
                            IdadeParaRenovacao = idade,
                            NIFEscola = nif,
                            MatriculaId = mat.IDMatricula,
                            AnoLectivo = mat.AnoLetivo,
                            TurmaId = mat.IDTurma,
                            Turma = turmaDesignacao,
                            DataMatricula = mat.DataMatricula,
                            TipoEnsino = (int)mat.TipoEnsino,
                            AlunoId = alunoId,
                            IsSecundario = isSecundario,
                            IsVocacional = isVocacional,
                            AnoFinalCiclo = misi.GetSeUltimoAnoDoCiclo(mat.IDAno),
                            AnoId = mat.IDAno,
                            TransitaNaMatricula = mat.Transita,
                            AnoLectivoDescricao = anoLetivoDescricao,
                            ETransferido = mat.IDSituacao == (int)SituacaoMatricula.Transferido,
                            AnulouMatricula = mat.IDSituacao ==
                                              (int)SituacaoMatricula.AnuladaAnoLectivo,
                            DTPodeAtenderEE = dtPodeAtenderEE,
                            EEPodeSolicitarReuniaoDT = configTurmaSms?.EEPodeSolicitarReuniaoComDT ?? false
                        });
                    }
                }
            }

            // Most recent enrolment date comes first, whatever order the years were queried in.
            var lst = matriculas.OrderByDescending(x => x.DataMatricula).ToList();
            return lst;
        }

    }
}
