/*
 * Declares two enums: severity levels with display texts, and a three-value status.
 */
using ConsultaAlunos.Auxiliares;
using ConsultaAlunos.Controllers;

using i9.API.InovarAlunos.BlazorRequests;
using i9.Services.AtividadesExtra.Types;
using i9.relatorios.consulta.Types;

using InovarMais.Core;
using InovarMais.Core.Shared;

using InovarServices.Enumeracoes;
using InovarServices;
using InovarServices.Objetos.Entities.Results;
using InovarServices.Objetos.Entities.Student;
using InovarServices.Settings;

using Nancy;

using Relatorios.Alunos.Bll;

using RestSharp;

using System.Web;

using System.ComponentModel;



namespace ConsultaAlunos.Models
{
    /// <summary>
    /// Assembly-internal; after na, the values 1 to 6 follow the order of declaration.
    /// </summary>
    enum Grau
    {
        /// <summary>
        /// The default member na has an empty description, so an unset severity displays as blank.
        /// </summary>
        [Description("")]
        na,

        [Description("Regular")]
        Regular,

        [Description("Pouco Grave")]
        PoucoGrave,

        [Description("Aceitável/Médio")]
        Media,

        [Description("Grave")]
        Grave,

        [Description("Preoucupante")]
        Preoucupante,

        [Description("Muito Grave")]
        MuitoGrave
    }
    
    /// <summary>
    /// Values start at 1, so default(InternalStatus), which is 0, matches no named member.
    /// </summary>
    public enum InternalStatus
    {
        Error = 1,
        Warning = 2,
        Success = 3,
    }
}
