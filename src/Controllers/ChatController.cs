/*
 * Serves chat routes through which an education guardian (EE) lists contacts for an enrolment's
 * class, reads a conversation with one recipient, and sends a message. Each route first passes the
 * enrolment and current user to AllowedStudent.ByIdMatricula, then acts on the data. In the two
 * POST routes, GetEmailEE resolves the enrolment's guardian email, which identifies the sender,
 * whose emitter type is fixed to EE.
 */
using InovarServices.Consulta.MensagensChat;
using Nancy;
using Nancy.ModelBinding;
using DalENSINO = InovarDal.DALENSINOBASICO;
using DalSGD = InovarDal.DALSGD;
using DalIDENT = InovarDal.DALIDENT;
using InovarServices;
using InovarServices.Enumeracoes;
using static InovarServices.SaveResult;
using System.Web;
namespace ConsultaAlunos.Controllers
{
    public class ChatController : SecureNancyModule
    {
        /// <summary>
        /// Request body bound by both POST routes; Destinatario with TipoDestinatario names the
        /// other party, and Mensagem is read only when sending.
        /// </summary>
        public class ContactoMensagem
        {
            public int MatriculaId { get; set; }
            public string Destinatario { get; set; }
            public TipoEmissorDestinatario TipoDestinatario { get; set; }
            public string Mensagem { get; set; }
        }
        public ChatController() : base()
        {
            Get["api/chat/contactos/{matriculaId:int}/{tipoEnsino:int}/{turmaId:int}"] = p =>
            {
                int matriculaIdEE = (int)p.matriculaId;
                int turmaId = (int)p.turmaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;
                // The enrolment must be of a student of the user, and the class the enrolment's.
                AllowedStudent.ByIdMatricula(matriculaIdEE, (UserIdentity)Context.CurrentUser, tipoEnsino);
                // For example, a route turmaId of 12 against an enrolment whose class is 15 ends
                // the request with 401.
                if (turmaId != InovarServices.Consulta.MatriculaService.GetIdTurma(matriculaIdEE, tipoEnsino))
                    throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
                return Response.AsJson(MensagensChatService.GetListaContactosEE(matriculaIdEE, turmaId, tipoEnsino));
            };

            Post["api/chat/mensagens"] = p =>
            {
                ContactoMensagem contact = this.Bind<ContactoMensagem>();
                AllowedStudent.ByIdMatricula(contact.MatriculaId, (UserIdentity)Context.CurrentUser);
                // The guardian's email is the emitter key the chat service uses to match the
                // conversation.
                string email = GetEmailEE(contact.MatriculaId);

                // 1 -> EE
                TipoEmissorDestinatario tipoEmissor = TipoEmissorDestinatario.EE;

                return Response.AsJson(MensagensChatService.GetMensagens(email, tipoEmissor, contact.Destinatario, contact.TipoDestinatario));
            };

            Post["api/chat/enviar"] = p =>
            {
                ContactoMensagem contact = this.Bind<ContactoMensagem>();
                AllowedStudent.ByIdMatricula(contact.MatriculaId, (UserIdentity)Context.CurrentUser);
                string email = GetEmailEE(contact.MatriculaId);

                // 1 -> EE
                TipoEmissorDestinatario tipoEmissor = TipoEmissorDestinatario.EE;

                UserIdentity currentUser = (UserIdentity)Context.CurrentUser;
                // The caller's IP and user name are stored along with the message.
                string ip = LoginController.GetCallerIP(Context);
                // Saving comes before reading, so the returned conversation already holds the new
                // message.
                MensagensChatService.Save(contact.Mensagem, email, tipoEmissor, contact.Destinatario, contact.TipoDestinatario, currentUser.UserName, ip);

                return Response.AsJson(MensagensChatService.GetMensagens(email, tipoEmissor, contact.Destinatario, contact.TipoDestinatario));
            };
        }

        /// <summary>
        /// Loads the enrolment, follows its guardian foreign key to load the guardian, and returns
        /// an empty string when Email is null.
        /// </summary>
        public string GetEmailEE(int matriculaId)
        {
            return new DalIDENT.EncarregadoEducacao(new DalENSINO.Matricula((int)matriculaId).Fk_EncarregadoEducacao)?.Email ?? "";
        }
    }
}
