/*
 * Forwards questionnaire requests to the PAA service. The GET handler checks access to the given
 * process number and obtains a RestSharp client for AppItem.PAA. It calls
 * api/questionary/{process}/{year} and returns the remote body unchanged. The POST handler passes
 * the raw request body to api/questionary through Models.Request.Post.
 */
using Nancy;
using System;
 

namespace ConsultaAlunos.Controllers.PAA
{
    public class QuestionariosController : SecureNancyModule
    {
        public QuestionariosController()
        {
            Get["api/paa/questionario/{processo:int}/{anoLetivo:int}"] = p =>
            {
                int processo = p.processo;
                int anoLetivo = p.anoLetivo;
                AllowedStudent.ByIdProcesso(processo, (UserIdentity)Context.CurrentUser); 
                var client = Models.Request.GetClient(InovarMais.Core.Shared.AppItem.PAA);
                // Without a PAA client the endpoint still answers 200, with no body.
                if (client == null)
                    return HttpStatusCode.OK;


                var request = new RestSharp.RestRequest("api/questionary/{idprocesso}/{anoletivo}".Replace("{idprocesso}", processo.ToString()).Replace("{anoletivo}", anoLetivo.ToString()));

                return client.Execute(request).Content;
            };

            Post["api/paa/questionario"] = p =>
            {
                return PostQuestionario(Request.Body.ReadAsString());
            };            
        }
        private Response getquestionario(int processo ,int anolectivo)
        {
            return Models.Request.GetHybrid(this, InovarMais.Core.Shared.AppItem.PAA, string.Format("api/questionary/{0}/{1}", processo, anolectivo));
        }

        

        private Response PostQuestionario(string json)
        {     
            return Models.Request.Post(this, InovarMais.Core.Shared.AppItem.PAA, "api/questionary", json);
        }
    }
}
