using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DataAcessFactorys;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.Enumeracoes;

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The school's evaluation moments, from the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {
        /// <summary>The organisation's (non-interim) moment under way today, else the last one begun, else its first; 0 when it has none.</summary>
        public static int GetIdPeriodoAtivo(int idOrganizacao)
        {
            var id = Sql.Scalar(BdItem.Ident, "SELECT Pk_OrganizacaoPeriodo FROM OrganizacaoPeriodo WHERE Fk_Organizacao = @p0 AND NOT Intercalar " +
                "ORDER BY (Inicio <= @p1) DESC, CASE WHEN Inicio <= @p1 THEN Inicio END DESC, Inicio LIMIT 1", idOrganizacao, DateTime.Today);
            return id == null ? 0 : Convert.ToInt32(id);
        }
    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
        /// <summary>The (non-interim) moment a regular class uses for the classic term; null when the class doesn't use semesters.</summary>
        public static OrganizacaoPeriodo GetPeriodoFromClassicoSeUsaSemestres(int idTurma, int periodoClassico) =>
            PeriodosDaTurma(idTurma, AppItem.Regular).Where(x => !x.Intercalar && x.PeriodoClassico == periodoClassico).OrderBy(x => x.Inicio).FirstOrDefault();

        /// <summary>The school (Escola 1) works in semesters from its first semester year (AnoInicialSemestres) on.</summary>
        public static bool VerificaConfiguracaoUsaSemestres(int anoLetivo)
        {
            var escola = Sql.Q(BdItem.Ident, "SELECT UsaSemestres, AnoInicialSemestres FROM Escola WHERE Pk_Escola = 1");
            return escola.Rows.Count > 0 && (bool)escola.Rows[0]["UsaSemestres"] && anoLetivo >= Convert.ToInt32(escola.Rows[0]["AnoInicialSemestres"]);
        }

        /// <summary>
        /// The moments of the organisation a class follows (its ConfigMomentosAvTurma); none when the class's school year
        /// is not in semesters or the class follows no organisation. The vocational apps (Clt, AnoLetivo) read the vocational database.
        /// </summary>
        internal static List<OrganizacaoPeriodo> PeriodosDaTurma(int idTurma, AppItem app)
        {
            app = app == AppItem.AnoLetivo ? AppItem.Clt : app;
            var ano = Sql.Scalar(app == AppItem.Clt ? BdItem.profissional : BdItem.basico, "SELECT AnoLectivo FROM Turma WHERE Pk_Turma = @p0", idTurma);
            if (ano == null || !VerificaConfiguracaoUsaSemestres(Convert.ToInt32(ano))) return new List<OrganizacaoPeriodo>();
            var config = DadosExtraTurmaFactory.GetService(app).Get<ConfigTurmaAvaliacaoSemestres>(idTurma);
            return config.IdOrganizacao > 0 ? config.Periodos : new List<OrganizacaoPeriodo>();
        }
    }
}
