using System.ComponentModel;

namespace InovarMais.Core.Shared
{
    /// <summary>The school applications; the number is the AppId of their registered addresses.</summary>
    public enum AppItem
    {
        Inovar = 0,
        Alunos = 1,
        PAA = 2,
        Main = 3,
        Api = 4,
        ApiLigacoesAssincronas = 5,
        ConsultaAlunos = 6,
        Consulta = 6,
        Crs = 7,
        EnsinoBasico = 7,
        Regular = 7,
        BasicoSecundario = 7,
        Clt = 8,
        EnsinoSecundario = 8,
        CursosProfissionais = 8,
        Profissional = 8,
        IINovaProfissional = 8,
        AnoLetivo = 9,
        InovarApp = 10,
        InovarAppEnsinoSecundario = 11,
        /// <summary>No one app: the settings the whole school shares (e.g. the automatic links' addresses).</summary>
        GLOBAL_ = 12,
        Cantina = 13,
    }

    /// <summary>Profiles of the portal's admin accounts; the description is the role name.</summary>
    public static class AcessoMenusAlunos
    {
        public enum Perfis
        {
            [Description("Utilizador")]
            Utilizador,
            [Description("Administrador")]
            Administrador,
            [Description("GestorConteudos")]
            GestorConteudos,
        }
    }
}
