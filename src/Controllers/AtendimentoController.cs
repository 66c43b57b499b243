/*
 * Exposes HTTP endpoints to list, request, cancel and print meeting appointments (atendimentos)
 * for students. Most routes first read route values or a bound request body. They then pass the
 * current user to an AllowedStudent check for the student involved. Finally they delegate to
 * AtendimentoService and return JSON or a PDF. For an existing appointment, ownership is checked
 * by running DONO_ATENDIMENTO with the appointment id. Requesting an appointment also resolves the
 * class and student from the enrolment on the server. It then checks a per-class setting through
 * PodePedirAtendimento.
 */
using ConsultaAlunos.Models;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Consulta.Atendimento;
using InovarServices.Enumeracoes;
using InovarMais.Core.Shared;
using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers
{
    public class AtendimentoController : SecureNancyModule
    {
        /// <summary>The student an appointment is for; the user must be one of that student's.</summary>
        private const string DONO_ATENDIMENTO = "SELECT Fk_Aluno FROM AtendimentoDT WHERE Pk_AtendimentoDT = @p0";

        public AtendimentoController()
        {
            Get["api/atendimento/{turmaId:int}/{tipoEnsino:int}"] = p =>
            {
                int turmaId = p.turmaId;
                // The dynamic route value is unboxed to int before it is cast to the enum.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                return Response.AsJson(AtendimentoService.GetAtendimento(turmaId, tipoEnsino));
            };

            Get["api/atendimento/getatendimentosdt/{matriculaId:int}/{turmaId:int}/{tipoEnsino:int}/{incluirDatasPassadas:bool}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int turmaId = p.turmaId;
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                bool incluirDatasPassadas = p.incluirDatasPassadas;

                // The check runs before the service call, so no appointment data is built for a
                // user who is not linked to this enrolment.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);
                return Response.AsJson(AtendimentoService.GetAtendimentoDT(matriculaId, turmaId, tipoEnsino, incluirDatasPassadas, apenasMarcacoesDoUsuarioLogado: false, podeCancelarOutrosPedidos: false));
            };

            Get["api/atendimento/getatendimentodtdetalhe/{atendimentoID:int}"] = p =>
            {
                int atendimentoId = p.atendimentoID;

                // The query maps the appointment id to its student, and the current user must be
                // tied to that student.
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, BdItem.Ident, DONO_ATENDIMENTO, atendimentoId);
                return Response.AsJson(AtendimentoService.GetAtendimentoDTDetalhe(atendimentoId));
            };

            Post["api/atendimento/pedir"] = p =>
            {
                var dados = this.Bind<AtendimentoDTPedido>();
                // An empty or unbindable body returns JSON false instead of raising an error.
                if (dados == null)
                    return Response.AsJson(false);

                MatriculaService matriculaService = new MatriculaService();
                // The class and student ids are taken from this enrolment lookup, not from the
                // request body.
                var studentDetails = matriculaService.GetStudentDetails(dados.MatriculaID, dados.TipoEnsino);

                var identity = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(studentDetails.AlunoId, identity);

                // This throws when the class configuration does not allow requests, or when no
                // configuration exists for the class.
                MenuAuthorizer.ThrowIfNotVisibleByCondition(PodePedirAtendimento(studentDetails.TurmaId, dados.TipoEnsino), dados.TipoEnsino);

                // Any TurmaID or AlunoID sent by the client is overwritten with the
                // server-resolved values, so the request is saved against the student who was just
                // checked.
                dados.TurmaID = studentDetails.TurmaId;
                dados.AlunoID = studentDetails.AlunoId;
                // The flag is true when no time slot was given. For example, null, "" or "  " give
                // true, while "10:00" gives false.
                dados.DentroHorarioAtendimentoADataPedido = string.IsNullOrWhiteSpace(dados.HorarioAtendimento);

                var pedidoResult = AtendimentoService.Pedir(dados, identity.UserName, LoginController.GetCallerIP(Context));
                return Response.AsJson(pedidoResult);
            };

            Get["api/atendimento/cancelarpedida/{pkAtendimentoDT:int}"] = p =>
            {
                int idAtendimentoDT = p.pkAtendimentoDT;

                var identity = (UserIdentity)Context.CurrentUser;
                // This is the same ownership check as the detail route, run before the
                // cancellation changes anything.
                AllowedStudent.ByIdsAlunos(identity, BdItem.Ident, DONO_ATENDIMENTO, idAtendimentoDT);

                var pedidoResult = AtendimentoService.CancelarPedida(idAtendimentoDT, identity.UserName, LoginController.GetCallerIP(Context));
                return Response.AsJson(pedidoResult);
            };

            Get["api/atendimento/cancelaragendada/{pkAtendimentoDT:int}"] = p =>
            {
                int idAtendimentoDT = p.pkAtendimentoDT;

                var identity = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdsAlunos(identity, BdItem.Ident, DONO_ATENDIMENTO, idAtendimentoDT);

                var pedidoResult = AtendimentoService.CancelarAgendada(idAtendimentoDT, identity.UserName, LoginController.GetCallerIP(Context));
                return Response.AsJson(pedidoResult);
            };

            Post["api/atendimento/imprimirqrcode"] = p =>
            {
                var dadosAtendimento = this.Bind<AtendimentoDTReport>();
                // A missing body yields an empty PDF under the usual file name instead of a
                // failure.
                if (dadosAtendimento == null)
                    return new RelatoriosController().BuildResponse(new byte[0], "CodigoQRAcessoReuniao.pdf", new CustomResponse());
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, BdItem.Ident, DONO_ATENDIMENTO, dadosAtendimento.AtendimentoDTID);

                byte[] data = AtendimentoService.ImprimirQRCode(dadosAtendimento);
                return new RelatoriosController().BuildResponse(data, "CodigoQRAcessoReuniao.pdf", new CustomResponse());
            };

            Post["api/atendimento/enviarparaemailqrcode"] = p =>
            {
                var dadosAtendimento = this.Bind<AtendimentoDTReport>();
                // Without a body, the appointment id falls back to 0 for the ownership query.
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, BdItem.Ident, DONO_ATENDIMENTO, dadosAtendimento?.AtendimentoDTID ?? 0);
                List<string> emailsEnviados = AtendimentoService.EnviarParaEmailQRCode(dadosAtendimento);

                // The sent addresses are joined with HTML line breaks into one JSON string. For
                // example, two entries become "first<br>second".
                return Response.AsJson(string.Join("<br>", emailsEnviados));
            };
        }

        /// <summary>
        /// Profissional classes read their extra configuration from the vocational service, and
        /// every other teaching type uses the regular one. A missing configuration counts as not
        /// allowed.
        /// </summary>
        private bool PodePedirAtendimento(int idTurma, TiposEnsino tipoEnsino)
        {
            IDadosExtraTurmaService dadosExtraTurmaService = new DadosExtraTurmaService();
            if (tipoEnsino == TiposEnsino.Profissional)
                dadosExtraTurmaService = new DadosExtraTurmaProfissionalService();

            var dadosExtraTurma = dadosExtraTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSMS>(idTurma);
            return dadosExtraTurma?.EEPodeSolicitarReuniaoComDT ?? false;
        }
    }
}
