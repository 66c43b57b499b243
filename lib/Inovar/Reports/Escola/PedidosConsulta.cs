using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarDal.ImagensOrmModel
{
    /// <summary>A request submitted from the portal, kept with the form's data (JSON) to print it again.</summary>
    public partial class PedidosConsulta
    {
        public int Pk_PedidosConsulta { get; set; }
        public int Fk_Matricula { get; set; }
        public int Fk_Aluno { get; set; }
        public int TipoEnsino { get; set; }
        public string Utilizador { get; set; }
    }
}

namespace InovarServices.EnsinoSecundario
{
    public static partial class PedidosConsultaService
    {
        /// <summary>The number stored for a kind of request.</summary>
        public static int GetValueFromEnum(InovarDal.Tipo tipo) => (int)tipo;

        /// <summary>The kind of request of a stored number.</summary>
        public static InovarDal.Tipo GetEnumFromValue(int valor) => (InovarDal.Tipo)valor;

        /// <summary>The requests made for an enrolment, newest first.</summary>
        public static List<InovarDal.ImagensOrmModel.PedidosConsulta> GetPedidosConsulta(int idMatricula)
        {
            return Sql.Q(BdItem.imagens,
                "SELECT Pk_PedidosConsulta, Fk_Matricula, Fk_Aluno, TipoRequerimento, TipoEnsino, Data, Utilizador, EmailEE FROM PedidosConsulta WHERE Fk_Matricula = @p0 ORDER BY Data DESC",
                idMatricula).Rows.Cast<DataRow>().Select(r => new InovarDal.ImagensOrmModel.PedidosConsulta
                {
                    Pk_PedidosConsulta = Convert.ToInt32(r["Pk_PedidosConsulta"]),
                    Fk_Matricula = Convert.ToInt32(r["Fk_Matricula"]),
                    Fk_Aluno = r["Fk_Aluno"] is DBNull ? 0 : Convert.ToInt32(r["Fk_Aluno"]),
                    TipoRequerimento = r["TipoRequerimento"] is DBNull ? 0 : Convert.ToInt32(r["TipoRequerimento"]),
                    TipoEnsino = r["TipoEnsino"] is DBNull ? 0 : Convert.ToInt32(r["TipoEnsino"]),
                    Data = r["Data"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(r["Data"]),
                    Utilizador = r["Utilizador"] as string,
                    EmailEE = r["EmailEE"] as string,
                }).ToList();
        }
    }
}

namespace InovarServices.EnsinoSecundario.Impressao
{
    public partial class EB020
    {
        /// <summary>A kind of request offered on the EB020 form (filled by the part of EB020 that lists them).</summary>
        public partial class Requerimento { }
    }
}
