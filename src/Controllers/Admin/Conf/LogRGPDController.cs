/*
 * Writes a GDPR (RGPD) log entry recording that the current user simulated a given student. The
 * route's process number is resolved to the student's key, and the student's identification is
 * read. That identification fills one entity record; a second record for the operator holds only
 * the user name. Both go into an RGPD_Log that RGPD_Logger saves to the GLOBAL_ database. The
 * route replies true once SaveLog returns.
 */
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using Nancy;
using Nancy.Security;
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class LogRGPDController : SecureNancyModule
    {
        public LogRGPDController() : base()
        {
            Get["api/log/{processo:int}"] = p =>
            {               
                // por causa de processos com zeros à esquerda, foi alterado o parâmetro processo para int no Nancy, parece estar a dar resultado
                return Response.AsJson(LogRGPDSimulacao((int)p.processo));
            };
        }

        private bool LogRGPDSimulacao(int processo)
        {
            // The operator record carries only the current user's name; every other text field is
            // left empty, and the numeric arguments match those of the student record.
            var user = ((UserIdentity)Context.CurrentUser);

            var operador = new MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade(
                                    "",
                                    "",
                                    "",
                                    "",
                                    "",
                                    "",
                                    18,
                                    user.UserName,
                                    "",
                                    18);

            // Maps the visible process number to the internal student key that the GLOBAL_
            // AlunoService needs to read identification.
            int a = new InovarServices.EnsinoBasico.AlunoService().GetPKAluno(processo);

            var ident = new InovarServices.GLOBAL_.AlunoService().LerIdentificacao(a);

            List<MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade> entidades = new List<MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade>();

            // The student record carries name and identity document numbers, with the process
            // number in the position where the operator record has the user name.
            entidades.Add(new MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade(
                                    ident.Nome,
                                    ident.NFiscal.ToString(),
                                    ident.Bi.ToString(),
                                    ident.Passaporte,
                                    ident.Cedula,
                                    ident.OutroDocIdent,
                                    18,
                                    processo.ToString(),
                                    "",
                                    18));

            // Tags the entry with the application name InovarConsultaHTML and the action
            // SimularAluno, with the student list and the operator attached.
            var log = new MembershipRolesProfiles.RGPD.RGPD_Log("", "InovarConsultaHTML", "SimularAluno", entidades, operador);

            SaveRGPDLog(log);

            return true;
        }

        /// <summary>
        /// Creates a new logger per call from the GLOBAL_ connection string; nothing is kept
        /// between requests.
        /// </summary>
        private static void SaveRGPDLog(MembershipRolesProfiles.RGPD.RGPD_Log log)
        {
            var logger = new MembershipRolesProfiles.RGPD.RGPD_Logger(SQL.GetConnectionString(BdItem.GLOBAL_));
            logger.SaveLog(log);
        }
    }
}
