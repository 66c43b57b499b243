/*
 * Writes a personal-data access log entry when a client reports opening one of the menus mapped in
 * RGPDHelper, and answers with a JSON boolean. The posted body is bound and the enrolment is
 * checked against the current user as basic education. The menu is then turned into a view name,
 * and the student's identity is read and saved with the user's name to the Membership database.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using MembershipRolesProfiles.RGPD;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers
{
    public class RGPDController : SecureNancyModule
    {
        public RGPDController()
        {
            Post["api/rgpd/registar"] = p =>
            {
                InfoRGPD info = this.Bind<InfoRGPD>();

                if (info == null)
                {
                    // A body that cannot be bound is the only case that returns false; every other
                    // path returns true.
                    return Response.AsJson(false);
                }

                AllowedStudent.ByIdMatricula(info.MatriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.Basico);

                string vista = "";

                // A null menu, or one missing from the map, writes no log but still returns true,
                // so the client cannot tell a logged call from a skipped one.
                if (info.Menu == null || !RGPDHelper.DCMenuVistas.TryGetValue(info.Menu, out vista))
                {
                    return Response.AsJson(true);
                }

                InovarDal.DALENSINOBASICO.Matricula matricula = new InovarDal.DALENSINOBASICO.Matricula(info.MatriculaId);
                int idAluno = matricula.Fk_Aluno;
                UserIdentity logado = (UserIdentity)Context.CurrentUser;
                RGPD_LOG_Entidade funcionario = new RGPD_LOG_Entidade("", "", "", "", "", "", 18, logado.UserName, "", 18);

                InovarDal.DALIDENT.IdentAluno aluno = new AlunoService().LerIdentificacao(idAluno);

                List<RGPD_LOG_Entidade> alunos = new List<RGPD_LOG_Entidade>();
                // Numeric identity fields are turned into strings for the log entity, and the list
                // holds only this enrolment's student.
                alunos.Add(new RGPD_LOG_Entidade(aluno.Nome, aluno.NFiscal.ToString(), aluno.Bi.ToString(), aluno.Passaporte, aluno.Cedula, aluno.OutroDocIdent, 18, aluno.NumeroProcesso.ToString(), "", 18));

                // The view name is used both as the log's view and as the only entry of its list.
                RGPD_Log log = new RGPD_Log("", DateTime.Now, RGPDHelper.Modulo, vista, alunos, funcionario, new List<string>() { vista });

                var connection = SQL.GetConnectionString(BdItem.Membership);
                RGPD_Logger rgpdLogger = new RGPD_Logger(connection);
                rgpdLogger.SaveLog(log);

                return Response.AsJson(true);
            };
        }

        /// <summary> Detalhes para registo de informação RGPD </summary>
        public class InfoRGPD
        {
            public int MatriculaId { get; set; }

            public string Menu { get; set; }
        }
    }
}
