// Rename to .cs once lib/Inovar/Namespaces.cs declares PedidoAlteracaoIdentificacaoRenovacao partial.
using InovarServices.AtualizarInformacaoRenovacaoService;

namespace InovarServices.DALDTOs
{
    public partial class PedidoAlteracaoIdentificacaoRenovacao
    {
    }
}
