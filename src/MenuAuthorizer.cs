/*
 * Gates API features by a menu-visibility configuration. The views list is loaded once in the
 * static constructor and replaced as a whole by ReloadViewsConfiguration. Each check looks up an
 * entry keyed by a menu item's Description code and a teaching type; a missing or hidden entry
 * means not visible. The Throw methods turn that into a 401 ConsultaAppException, which the error
 * hook returns as plain text.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarServices.Enumeracoes;
using Nancy;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;

internal static class MenuAuthorizer
{
    private static List<ConsultaAlunos.Models.Admin.Conf.Menus.View> views;

    static MenuAuthorizer()
    {
        views = LoadViewsConfiguration();
    }

    internal static void ReloadViewsConfiguration()
    {
        views = LoadViewsConfiguration();
    }

    private static List<ConsultaAlunos.Models.Admin.Conf.Menus.View> LoadViewsConfiguration()
    {
        var menus = new ConsultaAlunos.Models.Admin.Conf.Menus();
        return menus.GetViews(true);
    }

    /// <summary>
    /// Each member's Description is the code used to build its configuration key in IsVisible.
    /// </summary>
    internal enum Item
    {
        [Description("EA1E6B70")]
        Curriculos,
        [Description("BB259B05")]
        Agenda,
        [Description("F8F6FAD7")]
        Sumarios,
        [Description("3A902E3E")]
        Assiduidade,
        [Description("F143F190")]
        Comportamento,
        [Description("5115D337")]
        Manuais,
        [Description("AF932F59")]
        AvaliacaoGlobal,
        [Description("3AC73FE0")]
        ClassificacaoNotas,
        [Description("D80CDED0")]
        Habilitacoes,
        [Description("88A0A047")]
        Matricula,
        [Description("8295371B")]
        Notas,
        [Description("09485683")]
        AvaliacoesFimPeriodo,
        [Description("B4472C86")]
        AvaliacoesIntercalares,
        [Description("085708D8")]
        MudarPassword,
        [Description("8F55793A")]
        Reunioes,
        [Description("73452AD5")]
        RecolhaInicialDados,
        [Description("3CF992B1")]
        PAA,
        [Description("3211D075")]
        Faturacao,
        [Description("BG933G61")]
        EpocaRecuperacao,
        [Description("5011D075")]
        RegistoDiario,
        [Description("C121D7D9")]
        AtividadesExtra,
        [Description("D9A7C2CC")]
        Inclusao,
    }

    /// <summary>
    /// Lança excepção se o menu não estiver visível para qualquer um dos tipos de ensino
    /// </summary>
    internal static void ThrowIfNotVisible(Item menuId)
    {
        // Passes as soon as the item is visible for Basico, then Efa, then CursosProfissionais; it
        // throws only when none of the three has it visible.
        if (IsVisible(menuId, TiposEnsino.Basico))
        {
            return;
        }
        else if (IsVisible(menuId, TiposEnsino.Efa))
        {
            return;
        }
        else if (IsVisible(menuId, TiposEnsino.CursosProfissionais))
        {
            return;
        }

        throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized by configuration");
    }

    /// <summary>
    /// Same check, limited to one teaching type.
    /// </summary>
    internal static void ThrowIfNotVisible(Item menuId, TiposEnsino tipoEnsino)
    {
        if (IsVisible(menuId, tipoEnsino))
        {
            return;
        }

        throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized by configuration");
    }

    /// <summary>
    /// Throws the same 401 whenever the caller's own visibility flag is false.
    /// </summary>
    internal static void ThrowIfNotVisibleByCondition(bool visible, TiposEnsino tipoEnsino)
    {
        if (visible)
        {
            return;
        }

        throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized by configuration");
    }

    internal static bool MenuIsVisible(Item menuId, TiposEnsino tipoEnsino)
    {
        return IsVisible(menuId, tipoEnsino);
    }

    internal static bool IsVisible(Item menuId, TiposEnsino tipoEnsino)
    {
        // The key is the description code, two colons, then the enum's integer value; for a
        // teaching type whose value is 1 the key ends in ::1.
        string key = string.Join("::", menuId.GetDescription(), (int)tipoEnsino);
        // Ids are matched exactly; if several entries share a key, the first one decides.
        var viewConf = views.FirstOrDefault(x => x.Id == key);
        return viewConf != null && viewConf.Visible;
    }
}
