/*
 * Data carriers for two printed enrolment-renewal reports, EB007 and EB017, and for the
 * sub-sections they embed: moral and religious education, school-exit authorisations, legend lines
 * and consents. Each report class passes its code to RelatorioBase and hands a filled Formula to
 * SetToReport. EB017 can instead hand over a Formula holding only the Id, which prints the blank
 * form. Each report Formula nests the sub-section Formula classes and holds lists of Legenda and
 * Consentimento, and it keeps a separate group of properties for the values the family asked to
 * change.
 */
using System.Collections.Generic;
using InovarMais.Reporting;

namespace Relatorios.Alunos.SubEducacaoMoralReligiosa
{
    /// <summary>The moral and religious education section of an enrolment form.</summary>
    public partial class Formula
    {
        /// <summary>
        /// These are four independent flags, and nothing here keeps them mutually exclusive.
        /// NomeOutraConfissao is the free text that goes with OutraConfissao.
        /// </summary>
        public bool EMRC { get; set; }
        public bool OutraConfissao { get; set; }
        public string NomeOutraConfissao { get; set; }
        public bool NaoTemEduMoralERelegiosa { get; set; }
    }
}

namespace Relatorios.Alunos.SubAutorizacaoSaidaDaEscola
{
    /// <summary>The school-exit authorisations of an enrolment form; Suprime_* hide an option.</summary>
    public partial class Formula
    {
        /// <summary>The weekdays the student may leave at lunch time.</summary>
        public partial class Dias
        {
            /// <summary>
            /// Six flags, Segunda to Sabado, with no Sunday. SaidasAlmoco in the services keys
            /// lunch exits by DayOfWeek instead, so any copy between the two needs an explicit day
            /// mapping.
            /// </summary>
            public bool Segunda { get; set; }
            public bool Terca { get; set; }
            public bool Quarta { get; set; }
            public bool Quinta { get; set; }
            public bool Sexta { get; set; }
            public bool Sabado { get; set; }
        }

        /// <summary>
        /// Each Suprime_ flag pairs with the option of the same name below, for six pairs
        /// (Suprime_Furos with Furos, and so on). The Suprime_ flag decides whether the option is
        /// shown, and its partner holds the answer.
        /// </summary>
        public bool Suprime_Acompanhado { get; set; }
        public bool Suprime_Furos { get; set; }
        public bool Suprime_HoraAlmoco { get; set; }
        public bool Suprime_Intervalos { get; set; }
        public bool Suprime_Livre { get; set; }
        public bool Suprime_UltimoTempo { get; set; }
        public bool Acompanhado { get; set; }
        public bool Furos { get; set; }
        public bool HoraAlmoco { get; set; }
        public bool Intervalos { get; set; }
        public bool Livre { get; set; }
        public bool UltimoTempo { get; set; }
        /// <summary>
        /// Has no initialiser, so it stays null until it is assigned.
        /// </summary>
        public List<Dias> lDias { get; set; }
    }
}

namespace Relatorios.Profissional.SubLegenda
{
    /// <summary>One line of a legend: a code and what it means.</summary>
    public partial class Legenda
    {
        /// <summary>
        /// Takes the code and its text in one call.
        /// </summary>
        public Legenda(string id, string descricao)
        {
            Id = id;
            Descricao = descricao;
        }

        public string Id { get; set; }
        public string Descricao { get; set; }
    }
}

namespace Relatorios.Profissional.SubConsentimentos
{
    /// <summary>A consent and whether it was given.</summary>
    public partial class Consentimento
    {
        /// <summary>
        /// Takes the consent text and whether it was given in one call.
        /// </summary>
        public Consentimento(string descricao, bool dado)
        {
            Descricao = descricao;
            Dado = dado;
        }

        public string Descricao { get; set; }
        public bool Dado { get; set; }
    }
}

namespace Relatorios.Alunos
{
    using Relatorios.Profissional.SubConsentimentos;
    using Relatorios.Profissional.SubLegenda;

    /// <summary>EB007: enrolment renewal form of pre-school and the 1st cycle.</summary>
    public partial class EB007 : RelatorioBase
    {
        /// <summary>
        /// Identifies the report to RelatorioBase by its code; EB017 does the same with its own
        /// code.
        /// </summary>
        public EB007() : base("EB007") { }

        /// <summary>
        /// Hands the formula over as it is; unlike EB017 there is no blank-form option.
        /// </summary>
        public void SetFormula(Formula formula) => SetToReport(formula);

        public partial class Formula
        {
            public string Id { get; set; }
            public string TituloExtra { get; set; }
            public bool BoletimNoTitulo { get; set; }
            public string Comentario { get; set; }
            public byte[] Foto { get; set; }
            public string AnoLectivoCorrente { get; set; }
            public string AnoLectivoSeguinte { get; set; }
            public string NivelFrequenta { get; set; }
            public string AnoFrequenta { get; set; }
            public string AnoAnterior { get; set; }
            public string TurmaAnterior { get; set; }
            /// <summary>
            /// Separate flags for the year being renewed, and nothing here makes them mutually
            /// exclusive.
            /// </summary>
            public bool PreEscolar { get; set; }
            public bool PriAno { get; set; }
            public bool SegAno { get; set; }
            public bool TerAno { get; set; }

            /// <summary>
            /// Current student data as it is printed, all as text.
            /// </summary>
            public string NomeAluno { get; set; }
            public string NumProcesso { get; set; }
            public bool AlunoNEE { get; set; }
            public string DistritoNaturalidade { get; set; }
            public string ConcelhoNaturalidade { get; set; }
            public string FreguesiaNaturalidade { get; set; }
            public string ResidenciaAluno { get; set; }
            public string LocalidadeAluno { get; set; }
            public string TelefoneAluno { get; set; }
            public string TelemovelAluno { get; set; }
            public string EmailAluno { get; set; }

            /// <summary>
            /// Current guardian-side data, kept apart from the requested values further down that
            /// end in Novo.
            /// </summary>
            public string NomeEE { get; set; }
            public string DataNascimentoEE { get; set; }
            public string TipoDocumentoEE { get; set; }
            public string NumeroDocumentoIdentificacaoEE { get; set; }
            public string NIFEE { get; set; }
            public string NISSEE { get; set; }
            public string SNSEE { get; set; }
            public string ResidenciaEE { get; set; }
            public string LocalidadeEE { get; set; }
            public string TelefoneEE { get; set; }
            public string TelemovelEE { get; set; }
            public string EmailEE { get; set; }

            /// <summary>
            /// There are exactly five school-choice slots, MudarEscola1 to MudarEscola5, and a
            /// sixth choice has no field. MudarDeEscola is the flag that goes with them.
            /// </summary>
            public bool MudarDeEscola { get; set; }
            public string MudarEscola1 { get; set; }
            public string MudarEscola2 { get; set; }
            public string MudarEscola3 { get; set; }
            public string MudarEscola4 { get; set; }
            public string MudarEscola5 { get; set; }
            public bool TemIrmaoNasEscolas { get; set; }
            public string NomeIrmao { get; set; }
            public string IdadeIrmao { get; set; }
            public string AnoEscolaridadeIrmao { get; set; }
            public string EscolaIrmao { get; set; }

            /// <summary>
            /// SuprimeMoral hides the section that moral fills. EB017 has no such flag and only
            /// carries its section, under the name EducacaoMoralReligiosa.
            /// </summary>
            public bool SuprimeMoral { get; set; }
            public SubEducacaoMoralReligiosa.Formula moral { get; set; }
            /// <summary>
            /// The Suprime* flags hide whole sections. The Mostra* flags show the consent and
            /// framing blocks that LegendaEnquadramento and ConsentimentosEENovo feed.
            /// </summary>
            public bool ApenasDadosAlunoEE { get; set; }
            public bool SuprimeAutorizacaoSaidaEscola { get; set; }
            public bool SuprimeAtualizacaoDados { get; set; }
            public SubAutorizacaoSaidaDaEscola.Formula AutorizacaoSaida { get; set; }
            public bool MostraConsentimentos { get; set; }
            public bool MostraEnquadramento { get; set; }
            public string TituloObservacoes { get; set; }
            public string Observacoes { get; set; }
            public string TituloTextoRodape { get; set; }
            public string TextoRodape { get; set; }

            // The values the family asked to change (empty when unchanged).
            public string NomeEENovo { get; set; }
            /// <summary>
            /// Each requested value here has the Novo suffix and sits beside the current value with
            /// the same stem (ResidenciaEE beside ResidenciaEENovo).
            /// </summary>
            public string ResidenciaEENovo { get; set; }
            public string LocalidadeEENovo { get; set; }
            public string DataNascimentoEENovo { get; set; }
            public string TipoDocumentoEENovo { get; set; }
            public string NumeroDocumentoIdentificacaoEENovo { get; set; }
            public string NISSEENovo { get; set; }
            public string SNSEENovo { get; set; }
            public string TelefoneEENovo { get; set; }
            public string TelemovelEENovo { get; set; }
            public string EnquadramentoEENovo { get; set; }
            /// <summary>
            /// The lines explaining the framing codes that EnquadramentoEENovo may hold. It is null
            /// unless it is set.
            /// </summary>
            public List<Legenda> LegendaEnquadramento { get; set; }
            /// <summary>
            /// One Consentimento per consent, with its text and whether it was given. It is null
            /// unless it is set.
            /// </summary>
            public List<Consentimento> ConsentimentosEENovo { get; set; }
            public string ResidenciaAlunoNovo { get; set; }
            public string LocalidadeAlunoNovo { get; set; }
            public string TelefoneAlunoNovo { get; set; }
            public string TelemovelAlunoNovo { get; set; }
            public string EmailAlunoNovo { get; set; }
            /// <summary>
            /// The requested place of birth, given as three names rather than codes.
            /// </summary>
            public string DistritoNaturalidadeNovo { get; set; }
            public string ConcelhoNaturalidadeNovo { get; set; }
            public string FreguesiaNaturalidadeNovo { get; set; }
        }
    }

    /// <summary>EB017: enrolment renewal form of the 4th to 8th years.</summary>
    public partial class EB017 : RelatorioBase
    {
        public EB017() : base("EB017") { }

        /// <param name="emBranco">true prints the blank form, without the student's data.</param>
        public void SetFormula(Formula formula, bool emBranco) => SetToReport(emBranco ? new Formula { Id = formula.Id } : formula);

        public partial class Formula
        {
            /// <summary>
            /// Id is the only value that survives a blank print.
            /// </summary>
            public string Id { get; set; }
            public string TituloExtra { get; set; }
            public bool BoletimNoTitulo { get; set; }
            public string Comentario { get; set; }
            public byte[] Foto { get; set; }
            public string AnoLectivo { get; set; }
            public string AnoLectivoSeguinte { get; set; }
            public string AnoAnterior { get; set; }
            public string AnoSeguinte { get; set; }
            public string TurmaAnterior { get; set; }
            /// <summary>
            /// MostraAnoTurma is a display switch, separate from the year flags QuartoAno to
            /// Vocacional, which are not mutually exclusive either.
            /// </summary>
            public bool MostraAnoTurma { get; set; }
            public bool QuartoAno { get; set; }
            public bool SextoAno { get; set; }
            public bool OitavoAno { get; set; }
            public bool OpoCidAno { get; set; }
            public bool Vocacional { get; set; }

            public string NomeAluno { get; set; }
            public string NumProcesso { get; set; }
            public string NumBI { get; set; }
            public string DataValidade { get; set; }
            public string DataNascimento { get; set; }
            public string NIF { get; set; }
            public string NISS { get; set; }
            public bool NEE { get; set; }
            public string Naturalidade { get; set; }
            public string NomePai { get; set; }
            public string NomeMae { get; set; }
            public string ResidenciaAluno { get; set; }
            /// <summary>
            /// The postal code is split into two fields, named by their digit counts.
            /// </summary>
            public string CodigoPostal4 { get; set; }
            public string CodigoPostal3 { get; set; }
            public string LocalidadeAluno { get; set; }
            public string TelefoneAluno { get; set; }
            public string TelemovelAluno { get; set; }
            public string Email { get; set; }

            /// <summary>
            /// One flag per language, plus the text names LEI and LEII. DaDadosParaEB017eEB100
            /// returns entries under the same two keys, with "" for an unset language.
            /// </summary>
            public bool Ingles { get; set; }
            public bool Frances { get; set; }
            public bool Espanhol { get; set; }
            public bool Alemao { get; set; }
            public string LEI { get; set; }
            public string LEII { get; set; }
            public string OfertaEscola { get; set; }
            public bool SuprimeAEC { get; set; }

            /// <summary>
            /// The counterparts of EB007's fields have different names here (NomeEscola1 for
            /// MudarEscola1, AnoEscolariedadeIrmao for AnoEscolaridadeIrmao), so copying between
            /// the two Formulas has to map them by name.
            /// </summary>
            public bool MudarDeEscola { get; set; }
            public string NomeEscola1 { get; set; }
            public string NomeEscola2 { get; set; }
            public string NomeEscola3 { get; set; }
            public string NomeEscola4 { get; set; }
            public string NomeEscola5 { get; set; }
            public string NomeIrmao { get; set; }
            public string IdadeIrmao { get; set; }
            public string AnoEscolariedadeIrmao { get; set; }
            public string EscolaIrmao { get; set; }

            /// <summary>
            /// The same section type that EB007 exposes as moral.
            /// </summary>
            public SubEducacaoMoralReligiosa.Formula EducacaoMoralReligiosa { get; set; }
            public bool ApenasDadosAlunoEE { get; set; }
            public bool SuprimeAutorizacaoSaidaEscola { get; set; }
            public SubAutorizacaoSaidaDaEscola.Formula AutorizacaoSaida { get; set; }
            public bool MostraConsentimentos { get; set; }
            public bool MostraEnquadramento { get; set; }
            public string TituloObservacoes { get; set; }
            public string Observacoes { get; set; }
            public string TituloTextoRodape { get; set; }
            public string TextoRodape { get; set; }

            // The values the family asked to change (empty when unchanged).
            public string Parentesco { get; set; }
            public string NomeEE { get; set; }
            public string MoradaEE { get; set; }
            public string DataNascimentoEE { get; set; }
            public string TipoDocumentoIdentificacaoEE { get; set; }
            public string NumeroDocumentoIdentificacaoEE { get; set; }
            public string NISSEE { get; set; }
            public string SNSEE { get; set; }
            public string TelefoneEE { get; set; }
            public string TelemovelEE { get; set; }
            public string EnquadramentoEE { get; set; }
            public List<Legenda> LegendaEnquadramento { get; set; }
            /// <summary>
            /// Consent lines for the guardian, null unless they are set.
            /// </summary>
            public List<Consentimento> ConsentimentosEE { get; set; }
            /// <summary>
            /// The requested student address and phones; there is no requested e-mail field here,
            /// unlike EB007.
            /// </summary>
            public string MoradaAluno { get; set; }
            public string TelefoneAtualizacaoDadosAluno { get; set; }
            public string TelemovelAtualizacaoDadosAluno { get; set; }
        }
    }
}
