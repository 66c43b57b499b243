/*
 * Extension helpers used by the controllers: blank-for-zero formatting, conversion of byte arrays
 * and request bodies, RestSharp helpers that send JSON and relay a downloaded body as a Nancy
 * response, and a module hook that requires authentication except on listed routes.
 */
using Nancy;
using System.IO;
using System.Linq;

using RestSharp;

using Nancy.Extensions;
using Nancy.ModelBinding;
using Nancy.Security;
using System;
using Nancy.IO;

namespace ConsultaAlunos.Controllers
{
    public static class Extensions
    {
        public static string ToEmptyIfZero(this int value)
        {
            return (value == 0) ? "" : value.ToString();
        }

        public static string ToEmptyIfZero(this double value, string replaceValue = "")
        {
            return (value == 0) ? replaceValue : value.ToString();
        }


        public static string ToEmptyIfZero(this string value, string replaceValue = "")
        {
            // Matches only these three exact spellings, covering dot and comma decimal separators;
            // "0.00" or " 0" come back unchanged.
            return (value == "0" || value == "0.0" || value == "0,0") ? replaceValue : value;
        }

        public static Stream ToStream(this byte[] data)
        {
            if (data == null)
                return null;

            return new MemoryStream(data);
        }

        public static string ReadAsString(this RequestStream requestStream)
        {
            // Disposing the reader also closes the request stream, so the body can be read this
            // way only once.
            using (StreamReader sr = new StreamReader(requestStream)) {
                return sr.ReadToEnd();
            }
        }

        public static Stream Download(this RestClient client, RestRequest request)
        {
            // DownloadData buffers the whole response in memory before it is wrapped.
            return client.DownloadData(request).ToStream();
        }

        public static void AddJson(this RestRequest request, string json)
        {
            request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;
        }

        public static Response RequestRest(this NancyModule module, RestClient client, RestRequest request)
        {
            Stream stream = client.Download(request);
            // The response is always labelled JSON, whatever the remote service returned.
            return module.Response.FromStream(stream, "application/json; charset=utf-8");
        }

        public static void RequiresAuthentication(this INancyModule module, string[] except)
        {
            module.AddBeforeHookOrExecute(ctx =>
            {
              Response possibleResponse = null;

                // Exceptions are matched exactly against the resolved route's template path, such
                // as "api/x/{id}", not the concrete request URL.
                if (!except.Contains(ctx.ResolvedRoute.Description.Path) && !ctx.CurrentUser.IsAuthenticated())
                {
                    possibleResponse = new Response()
                    {
                        StatusCode = HttpStatusCode.Unauthorized
                    };
                }

                // Null lets the request continue to the route; a response here stops it with 401.
                return possibleResponse;
            }, "Requires Authentication");
        }
    }
}
