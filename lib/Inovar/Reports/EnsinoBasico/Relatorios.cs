/*
 * Declares the header (Construtor) and layout-option (Configuracao) properties of several interim
 * report layouts, and two report classes, CS05 and CS03b, that each take such a pair. Each report
 * passes its fixed layout id and its header object to RelatorioBase and keeps the options object
 * in a get-only property. Every type here is partial, so these members merge with any other
 * declarations of the same types.
 */
using System.Collections.Generic;
using InovarMais.Reporting;

namespace Relatorios.Alunos
{
    /// <summary>The interim report CS03a's header and layout options.</summary>
    public partial class EB060
    {
        public partial class Construtor
        {
            public string AulasOuDias { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// Typed by the Enums.NumeroAluno enumeration, so only its members can be chosen.
            /// </summary>
            public Enums.NumeroAluno NumeroAluno { get; set; }
        }
    }

    /// <summary>The interim report CS03c's header (with the pass mention and the head teacher) and layout options.</summary>
    public static partial class EB060b
    {
        public partial class Construtor
        {
            /// <summary>
            /// Every header field is a string, including counts such as A_Previstas, so callers
            /// format any number before assigning it.
            /// </summary>
            public string IDRelatorio { get; set; }
            public string NomeAluno { get; set; }
            public string NProcesso { get; set; }
            public string Ano { get; set; }
            public string Nivel { get; set; }
            public string Turma { get; set; }
            public string CicloEnsino { get; set; }
            public string AnoLetivo { get; set; }
            public string Periodo { get; set; }
            public string EncEducacao { get; set; }
            public string MoradaEE { get; set; }
            public string CodigoPostalEE { get; set; }
            public string LocalidadeEE { get; set; }
            public string Alineas { get; set; }
            public string A_Previstas { get; set; }
            public string A_Dadas { get; set; }
            public string A_Assistidas { get; set; }
            public string ApreciacaoGlobal { get; set; }
            public string MedidasApoio { get; set; }
            public string TituloDocente { get; set; }
            public string Transita { get; set; }
            public string ProfessorTitular { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// Each option is a plain bool, so all of them start as false until the caller sets
            /// them.
            /// </summary>
            public bool MostraTransita { get; set; }
            public bool Intercalar { get; set; }
            /// <summary>Fill the lessons planned/given/attended columns.</summary>
            public bool PreenchePDA { get; set; }
            public bool MostraNotaDominio { get; set; }
            public bool MostraDominio { get; set; }
            public bool MostraAvaliacaoGlobal { get; set; }
            public bool DisciplinaNaMesmaPagina { get; set; }
            public bool MostraMorada { get; set; }
        }
    }

    /// <summary>The interim report CS15's header and layout options.</summary>
    public partial class EB061
    {
        public partial class Construtor
        {
        }

        public partial class Configuracao
        {
        }
    }
}

namespace i9.relatorios.consulta
{
    /// <summary>The period report card.</summary>
    public partial class CS05 : RelatorioBase
    {
        /// <summary>
        /// Get-only and set once by the constructor: the options object can't be swapped later,
        /// though its own properties stay settable.
        /// </summary>
        public Relatorios.Alunos.EB003.Configuracao Configuracao { get; }

        /// <summary>
        /// Only the layout id "CS05" and the header go to RelatorioBase; the options are kept here,
        /// not passed to the base.
        /// </summary>
        public CS05(Relatorios.Alunos.EB003.Construtor construtor, Relatorios.Alunos.EB003.Configuracao configuracao) : base("CS05", construtor)
        {
            Configuracao = configuracao;
        }

        /// <summary>The global evaluation parameters and their grades.</summary>
        public void AddSourceToAvaliacaoGlobal(List<Relatorios.Alunos.ParametroAvaliacao.Formula> parametros) => AddSource(parametros);
    }

    /// <summary>The interim report by subject and domain.</summary>
    public partial class CS03b : RelatorioBase
    {
        public Relatorios.Alunos.EB060b.Configuracao Configuracao { get; }

        /// <summary>
        /// Same pattern as CS05, with the EB060b types and the layout id "CS03b".
        /// </summary>
        public CS03b(Relatorios.Alunos.EB060b.Construtor construtor, Relatorios.Alunos.EB060b.Configuracao configuracao) : base("CS03b", construtor)
        {
            Configuracao = configuracao;
        }
    }
}
