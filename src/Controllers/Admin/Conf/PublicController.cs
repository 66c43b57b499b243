/*
 * Serves the highlights list read-only on the same path that DestaquesController uses for its GET.
 * It reuses that controller's GetDestaques, so the items come from the same stored document in the
 * same newest-first order.
 */
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta.Administracao;
using InovarServices.File;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.FileManager;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class PublicController : NoCacheNancyModule
    {
        private const string TABLE = "destaques.json";
        public PublicController() : base()
        {
            Get["api/admin/conf/destaques"] = p =>
            {
                // A new DestaquesController is built per request just to call GetDestaques; the
                // routes its constructor registers on that instance are not used here.
                return Response.AsJson(new DestaquesController().GetDestaques());
            };
        }
       
    }
}
