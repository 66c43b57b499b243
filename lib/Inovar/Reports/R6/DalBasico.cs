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

    /// <summary>A class of the school.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {




    }

    /// <summary>The school's settings for basic and secondary education.</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {



    }

    /// <summary>A progression result (e.g. "Transita").</summary>
    public partial class AvaliacaoMatricula : ActiveRecord<AvaliacaoMatricula>
    {




    }

    /// <summary>The progression result given to an enrolment in a class.</summary>
    public partial class AvaliacaoMatriculaTurma : ActiveRecord<AvaliacaoMatriculaTurma>
    {




    }
}
