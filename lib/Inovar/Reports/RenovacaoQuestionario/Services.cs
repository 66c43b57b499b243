using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>True when the enrolment's year result is a pass (Transita).</summary>
        public bool VerificaAlunoTransitouPelaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Transita;
    }

    public partial class TurmaService
    {
        /// <summary>The class's school year (NomeAnoEscolar) as printed, e.g. "5º Ano"; a pre-school year by its name alone.</summary>
        public string DaNomeAnoTurma(int idTurma)
        {
            var ano = new InovarDal.DALIDENT.NomeAnoEscolar(new InovarDal.DALENSINOBASICO.Turma(idTurma).Fk_Ano);
            return !ano.IsLoaded ? "" : ano.Designacao + (ano.Fk_NivelEnsino > 1 ? "º Ano" : "");
        }
    }
}
