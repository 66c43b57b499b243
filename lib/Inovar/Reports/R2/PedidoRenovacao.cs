using System;
using System.Collections.Generic;

namespace InovarServices.AtualizarInformacaoRenovacaoService
{
    public partial class DadosAlunoRenovacao
    {
    }

    /// <summary>The guardian's data as requested; CP is "1234-567".</summary>
    public partial class InfoEERenovacao
    {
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
        public string Morada { get; set; }
        public string CP { get; set; }
        public string Localidade { get; set; }
        public List<ConsentimentoRenovacao> Consentimentos { get; set; } = new List<ConsentimentoRenovacao>();
    }

    public partial class ConsentimentoRenovacao
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>The student's contacts and leave-school permissions as requested.</summary>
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
        public SaidasAlmocoRenovacao SaidasAHoraDeAlmoco { get; set; } = new SaidasAlmocoRenovacao();
    }

    /// <summary>For each weekday, whether the student may leave at lunch time.</summary>
    public partial class SaidasAlmocoRenovacao
    {
        public Dictionary<DayOfWeek, bool> SaidasParaAlmoco { get; set; } = new Dictionary<DayOfWeek, bool>();
    }

    /// <summary>The student's address as requested; CodigoPostal is "1234-567".</summary>
    public partial class InfoMoradaRenovacao
    {
        public string Residencia { get; set; }
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
    }
}
