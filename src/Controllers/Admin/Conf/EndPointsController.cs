/*
 * Shows and saves the global list of automatic-connection addresses through LigacoesAutoService
 * for AppItem.GLOBAL_. Before saving, each entry whose Chave holds the marker GERACHAVE gets a
 * freshly generated GUID as its key. The service validates while saving and returns the invalid
 * addresses. Any invalid address turns the reply into an error that lists them; otherwise the
 * reply is a success message.
 */
using ConsultaAlunos.Models;
using i9.endpoint.api;
using InovarMais.Core.Shared;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Linq;


namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class EndPointsController : SecureNancyModule
    {
        public EndPointsController() : base()
        {
            Get["api/admin/conf/endpoints/urls"] = p =>
                Response.AsJson(GetUrls());

            Post["api/admin/conf/endpoints"] = p =>
            {
                var data = this.Bind<LigacoesAutomaticas>();
                return Response.AsJson(SetEndPoints(data));
            };
        }

        private LigacoesAutomaticas GetUrls()
        {
            return LigacoesAutoService.GetEnderecos(AppItem.GLOBAL_);
        }

        private CustomResponse SetEndPoints(LigacoesAutomaticas data)
        {
            // Each marked entry gets its own new GUID, so two entries posted with the marker end
            // up with different keys.
            foreach (var url in data.lEnderecos)
            {
                if(url.Chave == "GERACHAVE")
                {
                    url.Chave = Guid.NewGuid().ToString();
                }
            }

            var invalidos = LigacoesAutoService.SaveEnderecosWithValidation(AppItem.GLOBAL_, data);

            // A null result and an empty result both count as success.
            if (invalidos != null && invalidos.Any()) {
                var warning = new CustomResponse()
                {
                    Status = InternalStatus.Error,
                    Aviso = $@"
                        Os seguintes endereços são inválidos e devem ser corrigidos ou eliminados: 
                        {Environment.NewLine}
                        {String.Join(Environment.NewLine, invalidos)}
                    "
                };
                return warning;
            } else
            {
                var result = new CustomResponse()
                {
                    Status = InternalStatus.Success,
                    Aviso = "Dados gravados com sucesso."
                };
                return result;
            }
        }
    }
}
