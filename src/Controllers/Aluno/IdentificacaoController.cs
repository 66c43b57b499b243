/*
 * Returns a student's identification data as JSON. The process-number and student-id routes pass
 * the id and the current user to AllowedStudent before anything is loaded. The header route takes
 * its ids from the user itself, and the photo route reads the user's AlunoId. GetIdentificacao
 * turns a process number into the student key that Identificacao.Load takes.
 */
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Aluno;
using InovarDal.DALIMAGENS;
using InovarMais.Core.Extensions;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using Nancy;
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers.Aluno
{
    public class IdentificacaoController : SecureNancyModule
    {
        private const string PARCIAL_LINK = "api/aluno/identificacao/{processo:int}";

        public IdentificacaoController()
        {
            // The :int constraint makes this route match only numeric process segments.
            Get[PARCIAL_LINK] = p =>
            {
                int processo = p.processo;
                AllowedStudent.ByIdProcesso(processo, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(this.GetIdentificacao(processo));
            };

            Get["api/aluno/identificacao/studentName/{idAluno:int}"] = p =>
            {
                int idAluno = p.idAluno;

                AllowedStudent.ByIdAluno(idAluno, (UserIdentity)Context.CurrentUser);

                var identificacao = new Identificacao();
                identificacao.Load(idAluno, "", false);

                return (Response.AsJson(identificacao));
            };

            Get["api/aluno/identificacao/studentscabecalho"] = p =>
            {
                UserIdentity user = (UserIdentity)Context.CurrentUser;

                List<Identificacao> listIdentificacao = new List<Identificacao>();

                foreach (int id in user.GetIdsAlunos())
                {
                    var identificacao = new Identificacao();
                    // Passes true as the last Load argument, whereas the single-student route
                    // passes false.
                    identificacao.Load(id, "", true);
                    listIdentificacao.Add(identificacao);
                }

                return (Response.AsJson(listIdentificacao));
            };
            
            Get["api/aluno/pic/"] = p =>
            {
                LoginController.Auth Auth = (LoginController.Auth)Context.CurrentUser;
                return Response.AsJson(new PhotoPayload<byte[]>(GetAvatar(Auth.AlunoId)));
            };
        }

        /// <summary>
        /// When DaFoto yields null or a zero-length array, the Avatars_Default resource bytes are
        /// returned instead. For example, an empty array from the service becomes the default
        /// avatar image.
        /// </summary>
        public byte[] GetAvatar(int alunoId)
        {
            InovarServices.EnsinoBasico.AlunoService service = new InovarServices.EnsinoBasico.AlunoService();
            byte[] foto = service.DaFoto(alunoId);

            if (foto == null || foto.Length == 0)
            {
                foto = MyResources.GetImage(MyResources.Images.Avatars_Default);
            }

            return foto;
        }

        private Identificacao GetIdentificacao(int processo)
        {
            // Written fully qualified because both imported namespaces hold an AlunoService; this
            // is the GLOBAL_ one, not the EnsinoBasico one that GetAvatar uses.
            InovarServices.GLOBAL_.AlunoService alunoService = new InovarServices.GLOBAL_.AlunoService();
            Identificacao identificacao = new Identificacao();

            // The process number is resolved to Pk_IdentAluno first, and the user name is passed
            // where the other routes pass an empty string.
            identificacao.Load(alunoService.DaDadosAluno(processo).Pk_IdentAluno, Context.CurrentUser.UserName, false);

            return identificacao;
        }
    }
}
