/*
 * Base modules whose responses all get Cache-Control: no-cache and Expires: -1 after each route;
 * SecureNancyModule also requires authentication.
 */
using ConsultaAlunos.Controllers;
using Nancy;
using Nancy.Conventions;
using System.Collections.Generic;

public class SecureNancyModule : NancyModule
{
    public SecureNancyModule() :
        base()
    {
        // The authentication requirement is given one path, api/config/ultimoano, as its argument.
        this.RequiresAuthentication(new List<string>() { "api/config/ultimoano" }.ToArray());

        this.After += ctx =>
        {
            ctx.Response.Headers.Add("Cache-Control", "no-cache");
        };

        this.After += ctx =>
        {
            ctx.Response.Headers.Add("Expires", "-1");
        };
    }
}

public class NoCacheNancyModule : NancyModule
{
    public NoCacheNancyModule() : 
        base()
    {
        this.After += ctx =>
        {
            ctx.Response.Headers.Add("Cache-Control", "no-cache");
        };

        this.After += ctx =>
        {
            ctx.Response.Headers.Add("Expires", "-1");
        };
    }
}
