using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices
{

    public static partial class NomeAnoEscolarService
    {
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>The electronic-enrolment dates of one curricular year ("5º"); dates as text, "1900" ones meaning unset.</summary>
    public partial class DTODatasMatElec
    {
    }

    /// <summary>The guardian of a student, as stored.</summary>
    public partial class DTOEncEducacao
    {
    }

    public partial class DTOMoradaNaturalidadeAluno
    {
    }

    public partial class DTOMoradaNaturalidadeAluno_Residencia
    {
    }
}

namespace InovarServices.Consulta
{
    /// <summary>Settings of the electronic enrolments: the active school year and each curricular year's dates.</summary>
    public partial class ConfMatriculasElectronicasService
    {


    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
    }

    public partial class API
    {
    }
}

namespace InovarServices.EnumsIgefe
{
    /// <summary>The guardian's employment framing (IGeFE codes), from the Enquadramento table.</summary>
    public partial class Enquadramento
    {

    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {

        /// <summary>True when the enrolment's year result is a pass (Transita).</summary>
        public bool VerificaAlunoTransitouPelaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Transita;
    }

    public partial class AlunoService
    {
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

    public partial class ImpressoesServiceNovoLayout
    {
    }
}
