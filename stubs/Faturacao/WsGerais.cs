// Stand-in for the billing web service (a billing server is not rebuilt here): it answers that a school (by NIF) has no access
// to the billing menu, unless a test's own call has granted that NIF access.
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class WsGerais
    {
        private static readonly HashSet<string> nifsComAcesso = new HashSet<string>();

        /// <summary>For tests only: the billing service answers yes for this NIF from now on.</summary>
        public static void ConcedeAcessoParaTeste(string nif)
        {
            lock (nifsComAcesso) nifsComAcesso.Add(nif);
        }

        public bool NifTemAcessoMenuFaturacao(string nif)
        {
            lock (nifsComAcesso) return nifsComAcesso.Contains(nif);
        }
    }
}
