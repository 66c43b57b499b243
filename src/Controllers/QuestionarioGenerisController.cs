/*
 * Serves a student's generic questionnaires over HTTP. It lists them with their answered state,
 * lists the ones still pending, counts pending ones, returns one questionnaire with the current
 * user's answer, and saves a posted answer. Each route that takes an idAluno, from the URL or the
 * posted body, first passes it with the current user to AllowedStudent.ByIdAluno. The helpers then
 * build a UserApp from the UserIdentity, query QGenerisService, and turn every QGeneris into a
 * Models.QuestionarioGeneris through GetModel. Saving reloads the questionnaire from the service,
 * so availability and option texts come from stored data and not from the client.
 */
using System;
using System.Collections.Generic;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using InovarMais.Core.Extensions;
using System.Linq;
using InovarServices;
using static InovarServices.UtilzadoresService;
using InovarDal.QuestionariosCommonObjects;
using InovarServices.EnsinoBasico;

namespace ConsultaAlunos.Controllers {

    public class QuestionarioGenerisController : SecureNancyModule {

        /// <summary>
        /// Routes are registered here; Nancy runs each lambda per request, with the captured route
        /// segments in the dynamic p, and the ":int" constraints mean only integer segments reach
        /// the casts.
        /// </summary>
        public QuestionarioGenerisController() {

            Get["api/questionario/generis/{idAluno:int}/{anoLetivo:int}/"] = p => {
                var anoLetivo = (int)p.anoLetivo;
                var idAluno = (int)p.idAluno;

                var user = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(idAluno, user);

                return GetQuestionarios(idAluno, anoLetivo);
            };

            // Takes no student id; the helper covers every student of the current user for the
            // active school year.
            Get["api/questionario/generis/user/"] = p => {
                return GetQuestionariosUsers();
            };

            Get["api/questionario/generis/porResponder/{idAluno:int}/{anoLetivo:int}/"] = p => {
                var anoLetivo = (int)p.anoLetivo;
                var idAluno = (int)p.idAluno;

                var user = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(idAluno, user);

                return GetQuestionariosPorResponder(idAluno, anoLetivo);
            };


            // The school year is not in the URL; the helper reads the active one, and the
            // dictionary it returns is produced by the service.
            Get["api/questionario/generis/totalPorResponder/{idAluno:int}/"] = p => {

                var idAluno = (int)p.idAluno;

                var user = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(idAluno, user);

                return GetTotalQuestionariosPorResponderPorAlunos(user, idAluno);
            };


            // idQ has no type constraint, so any segment text is passed to the service as the
            // questionnaire id.
            Get["api/questionario/generis/single/{idQ}/{idAluno:int}/"] = p => {
                var idQ = (string)p.idQ;
                var idAluno = (int)p.idAluno;

                var user = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(idAluno, user);

                return GetQuestionario(idQ, idAluno);
            };

            Post["api/questionario/generis/saveQuestionario/"] = _ => {
                var user = (UserIdentity)Context.CurrentUser;

                var r = this.Bind<Models.QuestionarioGeneris>();

                // When binding yields nothing, the route returns null and no authorization or save
                // is attempted.
                if (r == null)
                    return null;

                // The posted idAluno gets the same authorization check as route ids, because the
                // body is the only source of the student here.
                AllowedStudent.ByIdAluno(r.idAluno, user);

                return SaveQuestionario(r, user.IdUser);
            };
        }


        /// <summary>
        /// Reads the active school year through GetAnoLectivoActivo(1), then queries once per
        /// student of the user. Each pair's Key is the questionnaire and its Value the answered
        /// flag. Value must overwrite Respondido because GetModel, given a null response, always
        /// sets it false. The student's name is added to every item so entries from several
        /// students can be told apart.
        /// </summary>
        private List<Models.QuestionarioGeneris> GetQuestionariosUsers() {
            var user = (UserIdentity)Context.CurrentUser;
            var s = new InovarServices.EnsinoBasico.AnoLectivoService();
            int anoLetivo = s.GetAnoLectivoActivo(1);

            List<Models.QuestionarioGeneris> result = new List<Models.QuestionarioGeneris>();
            var service = new InovarServices.QGenerisService();

            var alunos = user.GetIdsAlunos();

            foreach (var idAluno in alunos) {
                var userApp = GetUserAppFromUserIdentity(user, idAluno);
                var qCOnRespostas = service.GetQuestionariosComEstadoResposta(anoLetivo, userApp, false);
                foreach (var item in qCOnRespostas) {
                    var r = GetModel(item.Key, null, idAluno);
                    r.Respondido = item.Value;
                    var b = new InovarServices.EnsinoBasico.AlunoService();
                    r.Aluno = b.ListarNomeAluno(idAluno);
                    result.Add(r);
                }
            }

            // Open questionnaires come first, the closest deadline first; closed ones follow, the
            // latest deadline first. Example: open ones ending in 10 and 3 days come out as 3, 10;
            // closed ones that ended 5 and 40 days ago come out as 5, 40.
            var atuais = result.Where(x => x.Disponivel).OrderBy(x => x.Termo);
            var irrelevantes = result.Where(x => !x.Disponivel).OrderByDescending(x => x.Termo);

            return atuais.Concat(irrelevantes).ToList();

        }


        /// <summary>
        /// Everything the service returns here is treated as unanswered, so Respondido is forced to
        /// false and no stored response is looked up.
        /// </summary>
        private List<Models.QuestionarioGeneris> GetQuestionariosPorResponder(int idAluno, int anoLetivo) {

            var user = (UserIdentity)Context.CurrentUser;
            List<Models.QuestionarioGeneris> result = new List<Models.QuestionarioGeneris>();

            var service = new InovarServices.QGenerisService();
            var userApp = GetUserAppFromUserIdentityAluno(user, idAluno);

            var r = service.GetQuestionariosPorResponder(anoLetivo, userApp, true);

            foreach (var item in r) {
                var t = GetModel(item, null, idAluno);
                t.Respondido = false;
                result.Add(t);
            }

            return result;
        }

        /// <summary>
        /// Public, unlike the other helpers; it builds the UserApp the same way as the pending
        /// list, but always for the active school year.
        /// </summary>
        public Dictionary<int, int> GetTotalQuestionariosPorResponderPorAlunos(UserIdentity user, int idAluno) {
            var iduser = user.IdUser;

            var service = new InovarServices.QGenerisService();
            var userApp = GetUserAppFromUserIdentityAluno(user, idAluno);

            var s = new InovarServices.EnsinoBasico.AnoLectivoService();
            int anoLetivo = s.GetAnoLectivoActivo(1);

            return service.GetTotalQuestionariosPorResponderPorAluno(anoLetivo, userApp, true);
        }

        /// <summary>
        /// Same steps as GetQuestionariosUsers, but for a single student and the requested year,
        /// and without the student's name.
        /// </summary>
        private List<Models.QuestionarioGeneris> GetQuestionarios(int idAluno, int anoLetivo) {

            var user = (UserIdentity)Context.CurrentUser;

            int iduser = user.IdUser;

            List<Models.QuestionarioGeneris> result = new List<Models.QuestionarioGeneris>();
            var service = new InovarServices.QGenerisService();

            var userApp = GetUserAppFromUserIdentityAluno(user, idAluno);


            var r = service.GetQuestionariosComEstadoResposta(anoLetivo, userApp, false);
            foreach (var item in r) {
                var u = GetModel(item.Key, null, idAluno);

                u.Respondido = item.Value;
                result.Add(u);
            }

            // Colocar em primeira as perguntas abertas e dps as fechadas

            var atuais = result.Where(x => x.Disponivel).OrderBy(x => x.Termo);
            var irrelevantes = result.Where(x => !x.Disponivel).OrderByDescending(x => x.Termo);

            return atuais.Concat(irrelevantes).ToList();

        }

        /// <summary>
        /// Returns null when the id is unknown. Otherwise the current user's stored answer for this
        /// student is loaded, so the model arrives with Respondido, IDResposta and the filled-in
        /// answers.
        /// </summary>
        private Models.QuestionarioGeneris GetQuestionario(string idQ, int idAluno) {

            var service = new InovarServices.QGenerisService();

            var r = service.GetQuestionario(idQ);
            if (r == null)
                return null;

            var user = (UserIdentity)Context.CurrentUser;
            var iduser = user.IdUser;


            var qRespostas = service.GetResposta(idQ, iduser, idAluno);

            return GetModel(r, qRespostas, idAluno);
        }

        /// <summary>
        /// Rejects the save, returning false, when any of these holds: the body lacks an ID or
        /// sections, the questionnaire does not exist, it is not open at this moment, or the
        /// model's own validation fails. The client's Disponivel or Readonly flags play no part.
        /// </summary>
        private bool SaveQuestionario(Models.QuestionarioGeneris r, int idUser) {
            if (r == null || r.ID == null || r.Seccoes == null)
                return false;

            var service = new InovarServices.QGenerisService();
            var questionario = service.GetQuestionario(r.ID);
            if (questionario == null || !questionario.IsDisponivelParaResposta()) {
                return false;
            }

            if (!r.ValidateQuestionario()) {
                return false;
            }

            // The stored questionnaire is rebuilt as a model only to get each question's
            // OpcoesResposta, flattened across sections that have questions.
            var modelo = GetModel(questionario, null, r.idAluno);
            var perguntasQuestionario = modelo.Seccoes != null
                ? modelo.Seccoes.Where(x => x.Perguntas != null).SelectMany(x => x.Perguntas).ToList()
                : new List<Models.Perguntas>();

            // An earlier answer by the same user for the same student is looked up so its Id can
            // be carried onto the new response before saving.
            var respostaExistente = service.GetResposta(r.ID, idUser, r.idAluno);
            var resposta = new QGenerisResponse(idUser, r.idAluno, r.ID);

            var Respostas = new Dictionary<string, List<QResposta>>();

            foreach (var s in r.Seccoes) {
                foreach (var p in s.Perguntas) {

                    var respondidas = new List<QResposta>();
                    // Options come from the stored question with the same ID; a posted question ID
                    // with no match leaves opcoes null.
                    var opcoes = perguntasQuestionario.Where(x => x.ID == p.ID).Select(x => x.OpcoesResposta).FirstOrDefault();

                    foreach (var a in p.Respostas) {
                        var d = new QResposta();
                        d.ID = a.IDResposta;
                        // With an option id, the saved text is that option's stored Valor, e.g.
                        // IDResposta "2" among {1: Sim, 2: Não} saves "Não". An id that matches no
                        // option leaves ValorText unset. Without an id, the posted free text is
                        // kept.
                        if (!String.IsNullOrEmpty(d.ID)) {
                            var t = opcoes != null ? opcoes.FirstOrDefault(x => x.ID == d.ID) : null;
                            if (t != null)
                                d.ValorText = t.Valor;
                        }
                        else
                            d.ValorText = a.Valor;

                        respondidas.Add(d);
                    }
                    // Answers are keyed by question ID, so a question ID posted twice keeps only
                    // the last set.
                    Respostas[p.ID] = respondidas;
                }
            }

            ((QQuestionarioRespostas)resposta).IDQuestionario = r.ID;
            ((QQuestionarioRespostas)resposta).Respostas = Respostas;
            // Reusing the existing Id makes SaveResposta receive the same identity as the stored
            // answer.
            if (respostaExistente != null)
                resposta.Id = respostaExistente.Id;

            service.SaveResposta(resposta);
            return true;
        }

        /// <summary>
        /// Marked obsolete with error true, so any call to it fails to compile. Its rules: a
        /// mandatory question needs at least one answer, and for TipoResposta 6 the first answer's
        /// Valor must pass IsOnlyNumeric.
        /// </summary>
        [Obsolete("Usar a função própria do objecto Questionario", true)]
        private bool ValidateQuestionario(Models.QuestionarioGeneris r) {

            var perguntas = r.Seccoes.SelectMany(x => x.Perguntas);

            foreach (var item in perguntas) {
                if (item.Obrigatoria) {
                    if (item.Respostas == null || !item.Respostas.Any())
                        return false;
                }


                if (item.TipoResposta == 6 && !item.Respostas.First().Valor.IsOnlyNumeric()) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Availability is evaluated now through IsDisponivelParaResposta, and Readonly is always
        /// its inverse. The info text shows Termo as dd-MM-yyyy, and the anonymity note is added
        /// only while the questionnaire is open. Respondido is true exactly when a response object
        /// is passed. FillPerguntasERespostas then fills the sections from the questionnaire and
        /// that response.
        /// </summary>
        private Models.QuestionarioGeneris GetModel(InovarServices.QGeneris qPerguntas, InovarServices.QGenerisResponse qRespostas, int idAluno) {

            var q = new Models.QuestionarioGeneris();
            q.ID = ((QQuestionario)qPerguntas).ID;
            q.Nome = ((QQuestionario)qPerguntas).Titulo;
            q.idAluno = idAluno;
            q.Inicio = qPerguntas.Inicio;
            q.Termo = qPerguntas.Termo;
            q.Disponivel = qPerguntas.IsDisponivelParaResposta();
            q.Anonimo = qPerguntas.Anonimo;
            q.Readonly = !q.Disponivel;

            if (q.Disponivel) {
                q.DisponivelInfo = String.Format("Este questionário está disponível até {0}", q.Termo.ToString("dd-MM-yyyy"));
                if (q.Anonimo)
                    q.DisponivelInfo += " e é de resposta anónima";
            }
            else {
                q.DisponivelInfo = String.Format("O prazo para responder a este questionário terminou em {0}", q.Termo.ToString("dd-MM-yyyy"));
            }

            q.Respondido = qRespostas != null;
            if (qRespostas != null)
                q.IDResposta = qRespostas.Id;

            q.FillPerguntasERespostas(qPerguntas, qRespostas);

            return q;
        }



        /// <summary>
        /// Returns -1 when there is no current user.
        /// </summary>
        private int GetUserID() {

            var user = (UserIdentity)Context.CurrentUser;
            if (user == null)
                return -1;

            return user.IdUser;
        }


        /// <summary>
        /// Keeps the real user id and lists only the matching student. When idAluno is not among
        /// the user's students the permissions are left as created, and a user with no students
        /// gets an empty UserApp.
        /// </summary>
        private UserApp GetUserAppFromUserIdentity(UserIdentity user, int idAluno) {
            var result = new UserApp();
            if (!user.TemAlunos())
                return result;

            result.UserId = user.IdUser;

            var student = user.GetAluno(idAluno);
            if (student != null) {
                result.PermissoesAlunos = new List<UserData>() { student };
            }

            return result;
        }

        /// <summary>
        /// Presents the request as coming from the student: every entry is marked IsAluno true and
        /// IsEE false. Admins get a made-up entry for any idAluno and no UserId. Users without
        /// students get an empty UserApp. Everyone else gets UserId 0 and one entry, taken from
        /// GetAluno or made up when GetAluno returns null.
        /// </summary>
        private UserApp GetUserAppFromUserIdentityAluno(UserIdentity user, int idAluno) {
            var result = new UserApp();

            if (user.IsAdmin) {
                var s = new UserData();
                s.idAluno = idAluno;
                s.IsAluno = true;
                s.IsEE = false;

                result.PermissoesAlunos.Add(s);
                return result;
            }

            if (!user.TemAlunos())
                return result;

            result.UserId = 0;
            var student = user.GetAluno(idAluno);

            var kk = new List<UserData>();

            if (student == null) {
                student = new UserData();
                student.idAluno = idAluno;
                student.IsAluno = true;
                student.IsEE = false;
                kk.Add(student);
            }
            else {
                student.IsAluno = true;
                student.IsEE = false;
                kk.Add(student);
            }

            result.PermissoesAlunos = kk;
            return result;
        }


        /// <summary>
        /// Builds ten sample questionnaires, i from 1 to 10. Even i are answered and end a month
        /// ahead, odd i are unanswered and ended a month ago. Example: i = 2 starts two months ago
        /// and ends in one month, so Disponivel is true.
        /// </summary>
        List<Models.QuestionarioGeneris> DummyGet() {
            var r = new List<Models.QuestionarioGeneris>();

            for (int i = 1; i < 11; i++) {
                var q = new Models.QuestionarioGeneris();
                q.ID = i.ToString();
                q.anoLetivo = 2017;
                q.Nome = "Questionário " + i.ToString();
                q.Inicio = DateTime.Now.AddMonths(-2);

                if (i % 2 == 0) {
                    q.Respondido = true;
                    q.Termo = DateTime.Now.AddMonths(1);
                }
                else {
                    q.Respondido = false;
                    q.Termo = DateTime.Now.AddMonths(-1);
                }

                // Availability is computed locally from the dates, not through the service.
                q.Disponivel = q.Inicio.Date <= DateTime.Now.Date && q.Termo >= DateTime.Now.Date;
                q.Readonly = !q.Disponivel;

                if (q.Disponivel) {
                    q.DisponivelInfo = String.Format("Este questionário está disponível para edição até {0}", q.Termo.ToString("dd-MM-yyyy"));
                }
                else {
                    q.DisponivelInfo = String.Format("O prazo para responder a este questionário terminou em {0}", q.Termo.ToString("dd-MM-yyyy"));
                }

                q.Seccoes = new List<Models.Seccoes>();

                r.Add(q);
            }

            return r;
        }

        /// <summary>
        /// Odd or even is decided by Convert.ToInt32(id), so an id that is not numeric throws a
        /// FormatException.
        /// </summary>
        Models.QuestionarioGeneris DummyGetSingle(string id) {
            var q = new Models.QuestionarioGeneris();
            q.ID = id;
            q.Nome = "Questionario " + id;
            q.Inicio = DateTime.Now.AddMonths(-2);
            q.Seccoes = new List<Models.Seccoes>();

            if (Convert.ToInt32(id) % 2 == 0) {
                q.Respondido = true;
                q.Termo = DateTime.Now.AddMonths(1);
            }
            else {
                q.Respondido = false;
                q.Termo = DateTime.Now.AddMonths(-1);
            }

            q.Disponivel = q.Inicio.Date <= DateTime.Now.Date && q.Termo >= DateTime.Now.Date;
            q.Readonly = !q.Disponivel;

            if (q.Disponivel) {
                q.DisponivelInfo = String.Format("Este questionário está disponível para edição até {0}", q.Termo.ToString("dd-MM-yyyy"));
            }
            else {
                q.DisponivelInfo = String.Format("O prazo para responder a este questionário terminou em {0}", q.Termo.ToString("dd-MM-yyyy"));
            }

            var opcoesSN = new List<Models.OpcaoResposta>() {
                new Models.OpcaoResposta(){ ID = "1", Valor = "Sim" },
                new Models.OpcaoResposta(){ ID = "2", Valor = "Não" }
            };

            var opcoes = new List<Models.OpcaoResposta>() {
                new Models.OpcaoResposta(){ ID = "1", Valor = "Sim" },
                new Models.OpcaoResposta(){ ID = "2", Valor = "Não" },
                new Models.OpcaoResposta(){ ID = "3", Valor = "Talvez" }
            };

            // The only preset answer, empty in both fields, belongs to the free-text question with
            // ID "3".
            var respostas = new List<Models.Resposta>() { new Models.Resposta() { IDResposta = "", Valor = ""} };

            var s = new Models.Seccoes() {
                Perguntas = new List<Models.Perguntas>() {
                    new Models.Perguntas(){ ID="1", Pergunta = "Pergunta 1", OpcoesResposta = opcoesSN, Obrigatoria = true, TipoResposta =3, Respostas = new List<Models.Resposta>() }
                    ,new Models.Perguntas(){ ID="2", Pergunta = "Pergunta 1", OpcoesResposta = opcoes, Obrigatoria = true, TipoResposta =4, Respostas = new List<Models.Resposta>()  }
                    ,new Models.Perguntas(){ ID="3", Pergunta = "Pergunta 2", OpcoesResposta = null, Obrigatoria = true, TipoResposta =1, Respostas = respostas}
                }
            };

            q.Seccoes.Add(s);

            return q;
        }

    }
}
