/*
 * Reads the administration settings through API.Load and exposes only whether comparisons are
 * hidden, building a new Comparacao on each GetConf call.
 */
using InovarServices.Consulta.Administracao;
using InovarServices.Enumeracoes;

namespace ConsultaAlunos.Models.Admin.Conf
{
    public class Comparacoes
    {
        public Comparacao GetConf()
        {
            var api = new API();
            var load = api.Load();
            return new Comparacao()
            {
                OcultaComparacoes = load.OcultarComparacoes
            };
        }

        public class Comparacao
        {
            public bool OcultaComparacoes { get; set; }
        }
    }
}
