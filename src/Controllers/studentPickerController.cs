/*
 * Serves three GET routes for a signed-in user who picks among the students tied to their login.
 * The picker route passes the user's student ids to GetInfo, which builds one summary per student
 * from that student's latest enrolment. The refresh route reloads the login's student links,
 * stores them on the user and returns it with a new access token. The picked route checks the
 * chosen id against the user. It then copies the user's identity into a fresh Auth carrying that
 * student id and, when valid, adds the student's identification, enrolments and permissions.
 */
using ConsultaAlunos.Models.Aluno;
using static InovarServices.UtilzadoresService;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Nancy;
using InovarServices;
using InovarDal;
using static ConsultaAlunos.Controllers.LoginController;
using InovarDal.DALIDENT;
using System.Web;
using i9.Services.AtividadesExtra.Services;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using static InovarServices.Consulta.Administracao.Preferences;
using InovarServices.Enumeracoes;
using InovarServices.Consulta.Atendimento;
using InovarServices.GLOBAL_.Mensagens;
using InovarMais.Core.Shared;

namespace ConsultaAlunos.Controllers
{
    public class studentPickerController : SecureNancyModule
    {
        public studentPickerController()
        {
            Get["/api/studentPicker/"] = p =>
            {
                var user = ((UserIdentity)Context.CurrentUser);

                return studentPickerController.GetInfo(user.GetIdsAlunos(), user);

            };

            Get["/api/refreshAlunos/"] = p =>
            {
                var user = (Auth)Context.CurrentUser;

                List<UserData> myUsers = RefreshAssociacaoLoginAoAluno(user.UserName, "InovarConsulta", GetCallerIP(Context));

                user.SetAlunos(myUsers);
                user.token = JWTCheck.CreateAccessToken(user);

                return user;

            };

            Get["/api/studentPicked/{AlunoId:int}"] = p =>
            {
                var alunoId = (int)p.AlunoId;
                var user = ((UserIdentity)Context.CurrentUser);

                // Validar aluno
                AllowedStudent.ByIdAluno(alunoId, user);

                // Only identity fields are copied here; Aluno, Matriculas and PermissoesAluno stay
                // unset unless the check below passes.
                Auth auth = new Auth
                {
                    IdUser = user.IdUser,
                    AlunoId = alunoId,
                    Claims = user.Claims,
                    IsAdmin = user.IsAdmin,
                    IsInovar = user.IsInovar,
                    IsValid = user.IsValid,
                    IsAcesso = user.IsAcesso,
                    UserName = user.UserName,
                    Alunos = user.Alunos,
                    IdsAlunos = user.IdsAlunos
                };

                // With an id of zero or less, or an invalid user, the Auth is still returned, just
                // without student data.
                if (auth.AlunoId > 0 && auth.IsValid)
                {
                    var info = new ConsultaAlunos.Models.Aluno.Identificacao();
                    var matriculas = new Matricula();

                    info.Load(auth.AlunoId, auth.UserName, true);//ja valido acima da maneira correta
                    var vMatric = matriculas.GetMatriculas(auth.AlunoId);

                    auth.Aluno = info;
                    auth.Matriculas = vMatric;
                    auth.PermissoesAluno = user.GetAluno(alunoId);
                }

                return auth;
            };
        }

        /// <summary>
        /// Builds one Student per id in input order, but skips any id with no enrolment, so the
        /// result can be shorter than the input; an empty list gives an empty result.
        /// </summary>
        public static List<Student> GetInfo(List<int> lIdAluno, UserIdentity user)
        {
            List<Student> studentsResult = new List<Student>();

            // Maps each teaching type to its active school year; it is looked up per student
            // further down.
            var anosLetivosDataCaptacao = AtendimentoService.GetDCAnoLetivoAtivo();

            var anosLetivosAPI = new API();
            // Only basic and secondary years are loaded, so a professional-course student finds no
            // entry in this dictionary.
            var lLcAnosLec = anosLetivosAPI.LoadAnosLectivos(TiposEnsino.ENSINO_BASICO).Select(x => x.Ano).ToList();
            var ecAnosLec = anosLetivosAPI.LoadAnosLectivos(TiposEnsino.ENSINO_SECUNDARIO).Select(x => x.Ano).ToList();

            Dictionary<TiposEnsino, List<int>> anosLetivosPermitidosReuniao = new Dictionary<TiposEnsino, List<int>>()
            {
                { TiposEnsino.ENSINO_BASICO, lLcAnosLec },
                { TiposEnsino.ENSINO_SECUNDARIO, ecAnosLec }
            };

            foreach (int entry in lIdAluno)
            {
                IdentAluno identificacaoBase = new IdentAluno(entry);
                var identificacao = new ConsultaAlunos.Models.Aluno.Identificacao();
                var matriculas = new Matricula();

                identificacao.Load(identificacaoBase.Pk_IdentAluno, user.UserName, identificacaoBase.NumeroProcesso, true);//ja valido acima da maneira correta
                var vMatric = matriculas.GetMatriculas(identificacaoBase.Pk_IdentAluno);
                // The newest enrolment by DataMatricula drives every later lookup: teaching type,
                // class, school year and absences.
                Matricula matriculaMaisRecente = vMatric.OrderByDescending(x => x.DataMatricula).FirstOrDefault();
                if (matriculaMaisRecente != null)
                {
                    // Starts as basic and is overridden only for secondary or professional; any
                    // other TipoEnsino value keeps EnsinoBasico.
                    AppItem appItemQueripido = AppItem.EnsinoBasico;
                    if (matriculaMaisRecente.TipoEnsino == (int)TiposEnsino.ENSINO_SECUNDARIO)
                    {
                        appItemQueripido = AppItem.EnsinoSecundario;
                    }
                    if (matriculaMaisRecente.TipoEnsino == (int)TiposEnsino.PROFISSIONAL)
                    {
                        appItemQueripido = AppItem.CursosProfissionais;
                    }

                    var tipoEnsino = (TiposEnsino)matriculaMaisRecente.TipoEnsino;
                    FaltasLoader.TotaisFaltas TotaisFaltasAlunoMatricula = FaltasLoader.GetTotaisFaltas(matriculaMaisRecente.MatriculaId, (TiposEnsino)matriculaMaisRecente.TipoEnsino);

                    // Finds the class director of the latest enrolment's class and turns that into
                    // a user id, whose email is fetched below.
                    var idUtilizadorDT = InovarServices.EnsinoBasico.UtilizadoresService.GetIdUtilizador(InovarServices.GLOBAL_.TurmaService.GetIdDirectorTurma(appItemQueripido, matriculaMaisRecente.TurmaId));
                    var myUserData = user.GetAluno(entry);
                    var eMailDT = MensagensService.DaEMailPeloIdUtilizador(new int[] { idUtilizadorDT });

                    int anoDataCaptacao = 0;
                    // When the type has no entry, TryGetValue leaves 0, so the school-year
                    // comparison in DTPodeAtenderEE fails for any real year.
                    anosLetivosDataCaptacao.TryGetValue(tipoEnsino, out anoDataCaptacao);

                    //Busca anos perm
                    List<int> lAnosPerm = new List<int>();
                    // A missing type sets lAnosPerm to null, overwriting the empty list, which is
                    // why the null check below is needed.
                    anosLetivosPermitidosReuniao.TryGetValue(tipoEnsino, out lAnosPerm);

                    //Atividades extra
                    ConfigInovarAlunosManager configInovarAlunosService = new ConfigInovarAlunosManager(AppItem.EnsinoBasico);
                    if (configInovarAlunosService.UsaAtividadesExtra())
                    {
                        // Adds extra-activity absences to the enrolment totals; for example 5
                        // total and 1 unjustified, plus 2 and 1 here, gives 7 and 2.
                        TotalFaltas TotaisFaltasAlunoMatriculaAtvExtra = ConsultaFaltasService.GetTotaisFaltas(matriculaMaisRecente.AnoLectivo, matriculaMaisRecente.AlunoId);
                        TotaisFaltasAlunoMatricula.Total += TotaisFaltasAlunoMatriculaAtvExtra.Total;
                        TotaisFaltasAlunoMatricula.Injustificadas += TotaisFaltasAlunoMatriculaAtvExtra.TotalFI;

                    }

                    // Only the first email entry is checked for a non-empty value.
                    bool temMailDT = eMailDT.Any() && !string.IsNullOrEmpty(eMailDT.First().Value);

                    // DTTemMail also needs podeJustificarFaltas from the user's link to this
                    // student, and is false when that link is missing.
                    Student student = new Student
                    {
                        idAluno = identificacaoBase.Pk_IdentAluno,
                        nome = identificacaoBase.Nome,
                        processo = identificacaoBase.NumeroProcesso.ToString(),
                        foto = identificacao.Avatar,
                        TotalQuestionarios = 0,
                        TotalFaltas = TotaisFaltasAlunoMatricula.Total,
                        TotalInjustificadas = TotaisFaltasAlunoMatricula.Injustificadas,
                        DTTemMail = temMailDT && (myUserData != null ? myUserData.podeJustificarFaltas : false),
                        DTPodeAtenderEE = temMailDT && matriculaMaisRecente.AnoLectivo == anoDataCaptacao && (lAnosPerm != null ? lAnosPerm.Any(x => x == matriculaMaisRecente.AnoLectivo) : false),
                        IsEE = myUserData != null ? myUserData.IsEE : false,
                        EEPodeSolicitarReuniaoDT = matriculaMaisRecente.EEPodeSolicitarReuniaoDT
                    };

                    studentsResult.Add(student);
                }
            }

            return studentsResult;
        }

        /// <summary>
        /// Summary row per student returned by the picker route.
        /// </summary>
        public class Student
        {
            public int idAluno { get; set; }
            public string nome { get; set; }
            public string processo { get; set; }
            public byte[] foto { get; set; }
            public int TotalQuestionarios { get; set; }
            public bool DTTemMail { get; set; }
            public bool DTPodeAtenderEE { get; set; }
            public bool IsEE { get; set; }
            public int TotalFaltas { get; set; }
            public int TotalInjustificadas { get; set; }
            public bool EEPodeSolicitarReuniaoDT { get; set; }
            /// <summary>
            /// True only when all three flags hold; for example, a director who can see parents and
            /// a meeting allowed by the enrolment still give false when IsEE is false.
            /// </summary>
            public bool PodeSolicitarReuniaoDT
            {
                get
                {
                    return this.DTPodeAtenderEE && this.EEPodeSolicitarReuniaoDT && this.IsEE;
                }
            }
        }
    }
}
