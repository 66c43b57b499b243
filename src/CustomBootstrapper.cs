/*
 * Configures the Nancy application at startup. The static files in App_Data/Public are served
 * under api/public. Cookie sessions and Elmah error logging to XML files are enabled, TLS 1.2 is
 * allowed, and database connection strings are registered before the schema updaters run.
 * Stateless JWT authentication is enabled, and paths under api/admin additionally require an
 * admin. Unhandled errors are logged and then returned as text, and CORS headers are added after
 * each request. Shared data is initialised last.
 */
using System;
using System.ComponentModel.Design;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using ConsultaAlunos.Controllers;
using Elmah;
using Faturacao;
using InovarDal;
using InovarDal.BDsUpdaterCommonObjects;
using InovarDal.SubSonicHelper.ConnString;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.Interfaces;
using InovarServices.SQL.Admin;
using JWT;
using MembershipRolesProfiles;
using Nancy;
using Nancy.Authentication.Stateless;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Elmah;
using Nancy.ModelBinding;
using Nancy.Security;
using Nancy.Session;
using Nancy.TinyIoc;
using Newtonsoft.Json;
using RestSharp;
using DbConfig = InovarMais.Core.SQL;

public class CustomBootstrapper : DefaultNancyBootstrapper
{
    /// <summary>
    /// Left empty, so the container keeps the registrations of DefaultNancyBootstrapper.
    /// </summary>
    protected override void ConfigureApplicationContainer(TinyIoCContainer container)
    {
    }

    protected override void ConfigureConventions(NancyConventions nancyConventions)
    {
        // Files under the root's App_Data/Public folder are served at URLs starting with
        // api/public; the base call afterwards keeps Nancy's default conventions.
        string publicDir = Path.Combine(new DefaultRootPathProvider().GetRootPath(), "App_Data", "Public");
        nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("api/public", publicDir));

        base.ConfigureConventions(nancyConventions);
    }


    protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
    {
        CookieBasedSessions.Enable(pipelines);
        ServiceCenter.Current = ElmahServiceProviderQueryHandler;

        // Connection strings must be set before RunUpdates, which tests connectivity and runs the
        // database updaters against them.
        SetConnectionString();

        RunUpdates();

        try
        {
            // The OR keeps the protocols that were already enabled and adds TLS 1.2; any failure
            // here is ignored and startup goes on.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
        }
        catch { /* nada a fazer */ }

        #region setup do stateless
        var configuration = new StatelessAuthenticationConfiguration(ctx =>
        {
            var slKey = ConsultaAlunos.Utils.Utils.CreateToken(DateTime.UtcNow.ToString("yyyyMMdd"), "SL_KEY_SECRET_PLACEHOLDER");

            // Yields the decoded token's user, or null when there is no Bearer token or it has
            // expired; null leaves the request anonymous.
            var validAuth = new ValidateAuth().ValidateUserJWT(ctx, container);


            // Any path containing api/admin needs an admin token: a valid non-admin user is turned
            // away by returning null.
            if (validAuth != null && ctx.Request.Url.Path.Contains("api/admin"))
            {
                if (!validAuth.IsAdmin)
                {
                    return null;
                }
            }

            return validAuth;
        });

        pipelines.OnError += (ctx, ex) =>
        {
            // Each unhandled exception is logged to Elmah first, then sent as plain text with the
            // status from a ConsultaAppException, or 400 otherwise.
            ErrorSignal.FromCurrentContext().Raise(ex);
            return ConsultaAlunos.Utils.Utils.EnviarMensagemErro(ex);
        };

        StatelessAuthentication.Enable(pipelines, configuration);

        Elmahlogging.Enable(pipelines, "elmah");

        EnableCORS(pipelines);

        #endregion

        Init.Refresh();
        ConsultaAlunos.Models.Reports.DadosComuns.InitDadosComunsProfissional();
    }

    private void SetConnectionString()
    {
        DbConfig.SetConnectionString(BdItem.sase, SubsonicProviderHelpers.Sase);
        DbConfig.SetConnectionString(BdItem.efa, SubsonicProviderHelpers.Efa);
        DbConfig.SetConnectionString(BdItem.fmodulares, SubsonicProviderHelpers.FModulares);
        DbConfig.SetConnectionString(BdItem.Mensagens, SubsonicProviderHelpers.Ident);
        DbConfig.SetConnectionString(BdItem.imagens, SubsonicProviderHelpers.Imagens);
        DbConfig.SetConnectionString(BdItem.misi, SubsonicProviderHelpers.Misi);
        DbConfig.SetConnectionString(BdItem.pessoal, SubsonicProviderHelpers.Pessoal);
        DbConfig.SetConnectionString(BdItem.profissional, SubsonicProviderHelpers.Profissional);
        DbConfig.SetConnectionString(BdItem.recorrentes, SubsonicProviderHelpers.Recorrente);
        DbConfig.SetConnectionString(BdItem.basico, SubsonicProviderHelpers.Basico);
        DbConfig.SetConnectionString(BdItem.utilizadores, BuildConnectionUtilizadores());
    }

    private string BuildConnectionUtilizadores()
    {
        // The connection string named cnnUsers wins; the appSettings key of the same name is used
        // when it is missing or blank, and the result is null if neither exists.
        var cnnUsers = System.Configuration.ConfigurationManager.ConnectionStrings["cnnUsers"]?.ConnectionString;
        if (string.IsNullOrWhiteSpace(cnnUsers))
        {
            cnnUsers = System.Configuration.ConfigurationManager.AppSettings["cnnUsers"];
        }

        return cnnUsers;
    }

    private void RunUpdates()
    {
        var lstBds = new System.Collections.Generic.List<BdItem>();

        // Mensagens is always updated; basico is only included when a connection to it succeeds,
        // so the updater never runs against an unreachable basico.
        lstBds.Add(BdItem.Mensagens);

        if (DbConfig.CanConnectTo(BdItem.basico))
        {
            lstBds.Add(BdItem.basico);
        }

        new BDsUpdater(SistemaEnum.AgrupamentosEscolas, lstBds.ToArray()).Run(0);
        new ConsultaAlunos.Models.Migrations.Menus.Runner().Run();
    }

    private void EnableCORS(IPipelines pipelines)
    {
        // Runs at the end of every request. Requests without an Origin header get no CORS headers;
        // otherwise the request's Origin values, joined with spaces, are echoed as the allowed
        // origin.
        pipelines.AfterRequest.AddItemToEndOfPipeline(ctx =>
        {
            if (ctx.Request.Headers.Keys.Contains("Origin"))
            {
                string allowedOrigin = string.Join(" ", ctx.Request.Headers["Origin"]) ?? "";
                ctx.Response.Headers["Access-Control-Allow-Origin"] = allowedOrigin;

                // handle CORS pre-flight requests: https://en.wikipedia.org/wiki/Cross-origin_resource_sharing#Preflight_example
                if (ctx.Request.Method == "OPTIONS")
                {
                    // Preflight answers list a fixed set of methods and echo back the headers the
                    // browser asked for, joined with commas.
                    ctx.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";

                    if (ctx.Request.Headers.Keys.Contains("Access-Control-Request-Headers"))
                    {
                        string allowedHeaders = string.Join(", ", ctx.Request.Headers["Access-Control-Request-Headers"]) ?? "";
                        ctx.Response.Headers["Access-Control-Allow-Headers"] = allowedHeaders;
                    }
                }
            }
        });
    }

    private System.IServiceProvider ElmahServiceProviderQueryHandler(object context)
    {
        // Each call wraps the given context as parent provider (null if it is not an
        // IServiceProvider) and supplies an XML file error log under the root's errors folder,
        // tagged CONSULTA_ALUNOS.
        var pathProvider = new DefaultRootPathProvider();

        var serviceContainer = new ServiceContainer(context as System.IServiceProvider);
        var errorLog = new Elmah.XmlFileErrorLog(Path.Combine(pathProvider.GetRootPath(), "errors"))
        {
            ApplicationName = "CONSULTA_ALUNOS"
        };
        serviceContainer.AddService(typeof(Elmah.ErrorLog), errorLog);
        return serviceContainer;
    }
}
