using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.Angola
{
    /// <summary>When the annotation is made: at a term's end, at the year's end or at the end of a cycle.</summary>
    public enum MomentoAverbamento { Periodica = 1, Final = 2, FinalDeCiclo = 3 }

    /// <summary>The annotations of the Angolan reports; the description is the printed text.</summary>
    public enum AverbAngola
    {
        [Description("Transita")] TransitaAngola = 1,
        [Description("Não Transita")] NaoTransitaAngola = 2,
        /// <summary>No annotation recorded, on the 0-100 scale.</summary>
        [Description("")] Cem = 100,
    }

    /// <summary>Angola's rule: the student moves on when every subject's grade reaches half the scale.</summary>
    public partial class CalculoDeAverbamentosAngola
    {
        /// <summary>The annotation recorded for the enrolment in the class at that moment; the given one when none is recorded.</summary>
        public AverbAngola GetAverbamento(int idMatricula, int idTurma, MomentoAverbamento momento, AverbAngola averbamento)
        {
            var valor = Sql.Scalar(BdItem.basico, "SELECT Averbamento FROM AverbamentoAngola WHERE Fk_Matricula = @p0 AND Fk_Turma = @p1 AND Momento = @p2", idMatricula, idTurma, (int)momento);
            return valor == null ? averbamento : (AverbAngola)Convert.ToInt32(valor);
        }
    }
}
