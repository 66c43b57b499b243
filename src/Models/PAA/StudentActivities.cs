/*
 * A data holder for one activity of a student in a school year, with the list of dates on which it
 * takes place.
 */
using System;
using System.Collections.Generic;

namespace ConsultaAlunos.Models.PAA
{
    public class StudentActivities
    {
        public string processo { get; set; }
        public int anoLetivo { get; set; }

        public string NomeAtividade { get; set; }

        public int IDAtividade { get; set; }

        public List<Data> lDatas { get; set; }

        /// <summary>
        /// The start and end times are kept as strings beside the date, not parsed.
        /// </summary>
        public class Data
        {
            public DateTime data { get; set; }

            public string inicio { get; set; }

            public string termo { get; set; }
        }
    }
}
