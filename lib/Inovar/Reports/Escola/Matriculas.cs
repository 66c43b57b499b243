using Sql = InovarMais.Core.SQL;
using System;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        /// <summary>An enrolment's student, class, year of schooling (Fk_Ano of the class) and school year.</summary>
        public partial class StudentDetail
        {
            public int AnoId { get; set; }
        }
    }
}
