using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DataAcessFactorys;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarDal.IdentOrmModel
{
    /// <summary>An evaluation moment of the school's semester organisation: a semester, or an interim moment of one (IdOrganizacaoPeriodoBase).</summary>
    public partial class OrganizacaoPeriodo
    {
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The school's evaluation moments, from the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {



    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
        /// <summary>The (non-interim) moment a regular class uses for the classic term; null when the class doesn't use semesters.</summary>
        public static OrganizacaoPeriodo GetPeriodoFromClassicoSeUsaSemestres(int idTurma, int periodoClassico) =>
            new Consulta.Conf.Turma(idTurma).Conf.ConfigSemestres.Keys.Where(x => !x.Intercalar && x.PeriodoClassico == periodoClassico).OrderBy(x => x.Inicio).FirstOrDefault();
    }
}
