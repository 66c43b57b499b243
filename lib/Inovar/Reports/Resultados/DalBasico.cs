using System;
using System.Data;
using SubSonic;

// Basic-education tables the term reports read.
namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The school year (NomeAnoEscolar) the student attends in the class.</summary>
        public int Fk_AnoNaTurma => GetColumnValue<int>("Fk_AnoNaTurma");
    }
}
