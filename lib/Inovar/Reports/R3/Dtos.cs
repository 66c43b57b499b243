using System;
using System.Collections.Generic;
using InovarServices.AtualizarInformacaoRenovacaoService;

namespace InovarServices.DALDTOs
{
    /// <summary>A student's guardian as printed on the forms.</summary>
    public partial class DTOEncEducacao
    {
    }

    public partial class DTOMoradaNaturalidadeAluno_Residencia
    {
    }

    public partial class DTOMoradaNaturalidadeAluno
    {
    }

    public partial class DTOCursoTurma
    {
        public string Nome { get; set; }
    }

    /// <summary>The electronic-enrolment period of a curricular year ("5º"...): dates as yyyy-MM-dd, 1900-01-01 when not set.</summary>
    public partial class DTODatasMatElec
    {
    }

    public partial class PedidoAlteracaoIdentificacaoRenovacao
    {
    }
}

namespace InovarServices.AtualizarInformacaoRenovacaoService
{
    /// <summary>The student's data as filled in the renewal: guardian, address and other contacts/permissions.</summary>
    public partial class DadosAlunoRenovacao
    {
    }

    public partial class InfoEncarregado
    {
        /// <summary>The relationship to the student (1 Pai, 2 Mãe, ...).</summary>
        public int IDTipo { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public DateTime? DataNasc { get; set; }
        public int IdTipoDocIdent { get; set; }
        public string NumDocIdent { get; set; }
        public string Niss { get; set; }
        public string Sns { get; set; }
        public string Enquadramento { get; set; }
        public List<ConsentimentoRenovacao> Consentimentos { get; set; } = new List<ConsentimentoRenovacao>();
        public string Morada { get; set; }
        /// <summary>Postal code as "NNNN-NNN".</summary>
        public string CP { get; set; }
        public string Localidade { get; set; }
    }

    public partial class ConsentimentoRenovacao
    {
    }

    public partial class InfoOutrosRenovacao
    {
    }

    /// <summary>For each weekday, whether the student may leave school at lunch time.</summary>
    public partial class SaidasAlmoco
    {
    }

    public partial class InfoMoradaRenovacao
    {
    }
}
