using Sql = InovarMais.Core.SQL;
using System;
using InovarMais.Core.Shared;

namespace InovarDal.IdentOrmModel.Organizacao
{
    /// <summary>How an evaluation organisation divides the year: the three classic terms, or semesters.</summary>
    public enum TipoOrganizacao { Anual = 1, Semestral = 2 }

    /// <summary>An evaluation organisation of the school (table Organizacao of the Ident database).</summary>
    public partial class Organizacao
    {
        public int Id { get; set; }
        public string Designacao { get; set; }
        public TipoOrganizacao Tipo { get; set; }
    }
}

namespace InovarDal.DALIDENT
{
    public partial class Escola
    {
        /// <summary>The first school year the school works in semesters.</summary>
        public int AnoInicialSemestres => GetColumnValue<int>("AnoInicialSemestres");
    }
}

namespace InovarDal.DataAcessFactorys
{
    using InovarDal.IdentOrmModel.Organizacao;

    public static partial class OrganizacaoFactory
    {
        /// <summary>The organisation of that id; null when there is none.</summary>
        public static Organizacao GetById(int id)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Pk_Organizacao, Designacao, Tipo FROM Organizacao WHERE Pk_Organizacao = @p0", id);
            if (rows.Rows.Count == 0) return null;
            var r = rows.Rows[0];
            return new Organizacao { Id = id, Designacao = r["Designacao"] as string ?? "", Tipo = (TipoOrganizacao)Convert.ToInt32(r["Tipo"]) };
        }
    }
}
