using System;
using System.Collections.Generic;
using InovarServices.AtualizarInformacaoRenovacaoService;

namespace InovarServices.DALDTOs
{
    /// <summary>A student's guardian as printed on the forms.</summary>
    public partial class DTOEncEducacao
    {
        /// <summary>The relationship to the student (1 Pai, 2 Mãe, ...).</summary>
        public int Tipo { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public DateTime? DataNascimento { get; set; }
        /// <summary>The identification document type (TipoIdentificacaoEnum) and number.</summary>
        public int IdTipoDoc { get; set; }
        public string DocIdent { get; set; }
        public string Niss { get; set; }
        public string Sns { get; set; }
        public string CodigoEnquadramento { get; set; }
        public string Residencia { get; set; }
        public int Fk_CodigoPostal { get; set; }
    }

    public partial class DTOMoradaNaturalidadeAluno_Residencia
    {
        public string Freguesia { get; set; }
    }

    public partial class DTOMoradaNaturalidadeAluno
    {
        public DTOMoradaNaturalidadeAluno_Residencia Residencia { get; set; }
    }

    public partial class DTOCursoTurma
    {
        public string Nome { get; set; }
    }

    /// <summary>The electronic-enrolment period of a curricular year ("5º"...): dates as yyyy-MM-dd, 1900-01-01 when not set.</summary>
    public partial class DTODatasMatElec
    {
        public string AnoCurricular { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public string FimAvaliacoes { get; set; }
    }

    public partial class PedidoAlteracaoIdentificacaoRenovacao
    {
        /// <summary>The data the guardian asks to change with the renewal.</summary>
        public DadosAlunoRenovacao DadosAluno { get; set; }
    }
}

namespace InovarServices.AtualizarInformacaoRenovacaoService
{
    /// <summary>The student's data as filled in the renewal: guardian, address and other contacts/permissions.</summary>
    public partial class DadosAlunoRenovacao
    {
        public InfoEncarregado InfoEE { get; set; }
        public InfoOutrosRenovacao InfoOutros { get; set; }
        public InfoMoradaRenovacao InfoMorada { get; set; }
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
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool Checked { get; set; }
    }

    public partial class InfoOutrosRenovacao
    {
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public bool AutorizaSairAcompanhado { get; set; }
        public bool AutorizaSairFuros { get; set; }
        public bool AutorizaSairIntervalos { get; set; }
        public bool AutorizaSairLivre { get; set; }
        public bool AutorizaSairTempo { get; set; }
        public bool AutorizaSairAlmoco { get; set; }
        public SaidasAlmoco SaidasAHoraDeAlmoco { get; set; }
    }

    /// <summary>For each weekday, whether the student may leave school at lunch time.</summary>
    public partial class SaidasAlmoco
    {
        public Dictionary<DayOfWeek, bool> SaidasParaAlmoco { get; set; } = new Dictionary<DayOfWeek, bool>();
    }

    public partial class InfoMoradaRenovacao
    {
        public string Residencia { get; set; }
        /// <summary>Postal code as "NNNN-NNN".</summary>
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
    }
}
