using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta
{
    /// <summary>The school years of each teaching type's database (its AnoLectivo table), by first calendar year.</summary>
    public static partial class AnosLetivosService
    {
        public static List<int> GetAnosLetivosRegular() => Anos(BdItem.Ident);

        public static List<int> GetAnosLetivosProfissional() => Anos(BdItem.profissional);

        public static List<int> GetAnosLetivosRecorrente() => Anos(BdItem.recorrentes);

        /// <summary>Marks whether the year is open on the portal in the year's own row (AnoLectivo.DisponivelConsulta).</summary>
        public static void AlteraDisponibilidadeAnoLeticoRegular(int ano, bool disponivel) => Altera(BdItem.Ident, ano, disponivel);

        public static void AlteraDisponibilidadeAnoLeticoProfissional(int ano, bool disponivel) => Altera(BdItem.profissional, ano, disponivel);

        private static List<int> Anos(BdItem bd) =>
            Sql.Q(bd, "SELECT DISTINCT Ano FROM AnoLectivo WHERE Ano IS NOT NULL ORDER BY Ano").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Ano"])).ToList();

        private static void Altera(BdItem bd, int ano, bool disponivel) =>
            Sql.Execute(bd, "UPDATE AnoLectivo SET DisponivelConsulta = @p1 WHERE Ano = @p0", ano, disponivel);
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
        public partial class AnosLetvos
        {
            /// <summary>Who made the year available ("user:ip").</summary>
            public string AlteradoPor { get; set; }
        }

        /// <summary>The class comparisons are hidden from students and guardians.</summary>
        public bool OcultarComparacoes { get; set; }
    }

    public partial class API
    {
        /// <summary>The years of a teaching type the portal makes available become the ones given; the other types' stay.</summary>
        public void SaveAnosLectivos(TiposEnsino tipo, List<int> anos, string alteradoPor)
        {
            var prefs = Load();
            prefs.AnoLetivosDisponiveis.RemoveAll(x => x.Tipo == tipo);
            prefs.AnoLetivosDisponiveis.AddRange(anos.Distinct().Select(ano => new Preferences.AnosLetvos { Ano = ano, Tipo = tipo, AlteradoPor = alteradoPor }));
            NewModelPersistence.SerializeModel(prefs, Chave);
        }

        public void SaveComparacoes(bool ocultarComparacoes)
        {
            var prefs = Load();
            prefs.OcultarComparacoes = ocultarComparacoes;
            NewModelPersistence.SerializeModel(prefs, Chave);
        }

        public void SaveReunioes(bool reunioesVisivel, bool usaValidacaoEmail)
        {
            var prefs = Load();
            prefs.ReunioesVisivel = reunioesVisivel;
            prefs.UsaValidacaoEmail = usaValidacaoEmail;
            NewModelPersistence.SerializeModel(prefs, Chave);
        }
    }
}
