/*
 * Groups schooling records into four levels, each with a list of per-subject rows and one summary
 * object. All eight members are public fields set up at construction. A new instance therefore has
 * empty lists, and summary objects whose properties are all null, instead of null references. The
 * row types differ mainly in how many year columns they carry: Disciplinas1Ciclo has Nota4ano,
 * Disciplinas2Ciclo years 5 and 6, Disciplinas3Ciclo years 7 to 9, and DisciplinasSecund years 10
 * to 12 plus final grade and completion data.
 */
using System.Collections.Generic;

namespace ConsultaAlunos.Models
{
    public class Habilitacoes
    {

        /// <summary>
        /// Lists and summaries with matching prefixes belong together: cont1ciclo rows pair with
        /// hab1ciclo, and likewise for the other levels.
        /// </summary>
        public List<Disciplinas1Ciclo> cont1ciclo = new List<Disciplinas1Ciclo>();
        public List<Disciplinas2Ciclo> cont2ciclo = new List<Disciplinas2Ciclo>();
        public List<Disciplinas3Ciclo> cont3ciclo = new List<Disciplinas3Ciclo>();
        public List<DisciplinasSecund> contSecund = new List<DisciplinasSecund>();
         
        public Habilitacao1ciclo hab1ciclo = new Habilitacao1ciclo();        
        public Habilitacao2ciclo hab2ciclo = new Habilitacao2ciclo();
        public Habilitacao3ciclo hab3ciclo = new Habilitacao3ciclo();
        public HabilitacaoSecundario habSecund = new HabilitacaoSecundario();


        /// <summary>
        /// Grades are strings, so blank or non-numeric marks are kept as given and no averaging
        /// happens in these types.
        /// </summary>
        public class Disciplinas1Ciclo
        {
            public string Disciplina { get; set; }
            public string Nota4ano { get; set; }
            public string Nota_Exame { get; set; }
            public string Curriculo { get; set; }
            public string Data_Conclusao { get; set; }
        }

        public class Disciplinas2Ciclo
        {
            public string Disciplina { get; set; }
            public string Nota5ano { get; set; }
            public string Nota6ano { get; set; }
            public string Nota_Exame { get; set; }
        }

        public class Disciplinas3Ciclo
        {
            public string Disciplina { get; set; }
            public string Nota7ano { get; set; }
            public string Nota8ano { get; set; }
            public string Nota9ano { get; set; }
            public string Nota_Exame { get; set; }
        }

        public class DisciplinasSecund
        {
            public string Disciplina { get; set; }
            public string Nota10ano { get; set; }
            public string Nota11ano { get; set; }
            public string Nota12ano { get; set; }
            public string Nota_Exame { get; set; }
            public string Nota_Final { get; set; }
            public string Conclusao { get; set; }
            public string Data_Conclusao { get; set; }
        }

        /// <summary>
        /// Each summary mirrors its level's year columns with one AnoConclusao property per year.
        /// </summary>
        public class Habilitacao1ciclo
        {
            public string AnoConclusao4 { get; set; }
            public string Curriculo { get; set; }
        }

        public class Habilitacao2ciclo
        {
            public string AnoConclusao5 { get; set; }
            public string AnoConclusao6 { get; set; }
            public string Curriculo { get; set; }
        }

        public class Habilitacao3ciclo
        {
            public string AnoConclusao7 { get; set; }
            public string AnoConclusao8 { get; set; }
            public string AnoConclusao9 { get; set; }
            public string Media { get; set; }
            public string Diploma { get; set; }
            public string Curriculo { get; set; }           
        }

        /// <summary>
        /// Only this level carries a second average, MediaAcesso, besides Media.
        /// </summary>
        public class HabilitacaoSecundario
        {
            public string AnoConclusao10 { get; set; }
            public string AnoConclusao11 { get; set; }
            public string AnoConclusao12 { get; set; }
            public string Media { get; set; }
            public string MediaAcesso { get; set; }
            public string Diploma { get; set; }
            public string Curriculo { get; set; }
        }
    }
}
