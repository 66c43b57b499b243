using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarServices
{
    public static partial class UtilzadoresService
    {
        /// <summary>
        /// The students a signed-in account may see, read again from its permissions (the account is the user name, its e-mail);
        /// app and ip name the caller and its address. Empty for a name that is no account.
        /// </summary>
        public static List<UserData> RefreshAssociacaoLoginAoAluno(string userName, string app, string ip)
        {
            var id = Sql.Scalar(BdItem.utilizadores, "SELECT Pk_Utilizador FROM Utilizadores WHERE lower(Email) = lower(@p0)", userName ?? "");
            if (id == null) return new List<UserData>();
            return Permissoes(Convert.ToInt32(id), null).Rows.Cast<DataRow>().Select(ToUserData).Where(x => x.idAluno != 0).ToList();
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>Absence totals of an enrolment, from the Falta table of its teaching type's database.</summary>
    public static partial class FaltasLoader
    {
        public partial class TotaisFaltas
        {
            public int Total { get; set; }
            public int Injustificadas { get; set; }
        }

        public static TotaisFaltas GetTotaisFaltas(int matriculaId, TiposEnsino tipo)
        {
            var row = Sql.Q(BasesDados.De(tipo),
                "SELECT count(*)::int AS Total, (count(*) FILTER (WHERE NOT Justificada))::int AS Injustificadas FROM Falta WHERE Fk_Matricula = @p0", matriculaId).Rows[0];
            return new TotaisFaltas { Total = Convert.ToInt32(row["Total"]), Injustificadas = Convert.ToInt32(row["Injustificadas"]) };
        }
    }
}

namespace i9.Services.AtividadesExtra.Services
{
    /// <summary>Absence totals from extracurricular activities.</summary>
    public partial class TotalFaltas
    {
        public int Total { get; set; }
        /// <summary>The unexcused ones (faltas injustificadas).</summary>
        public int TotalFI { get; set; }
    }

    public static partial class ConsultaFaltasService
    {
        /// <summary>A student's absences from extracurricular activities in a school year.</summary>
        public static TotalFaltas GetTotaisFaltas(int anoLectivo, int alunoId)
        {
            var row = Sql.Q(BdItem.basico,
                "SELECT count(*)::int AS Total, (count(*) FILTER (WHERE NOT Justificada))::int AS TotalFI FROM AtividadeExtraFalta WHERE AnoLectivo = @p0 AND Fk_Aluno = @p1",
                anoLectivo, alunoId).Rows[0];
            return new TotalFaltas { Total = Convert.ToInt32(row["Total"]), TotalFI = Convert.ToInt32(row["TotalFI"]) };
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public static partial class UtilizadoresService
    {
        /// <summary>The user account of a teacher; 0 when the teacher has none.</summary>
        public static int GetIdUtilizador(int idProfessor) => GLOBAL_.UtilizadoresService.GetIdUtilizador(idProfessor);
    }

    public partial class AlunoService
    {
        /// <summary>The key of the student with that process number; 0 when there is none.</summary>
        public int GetPKAluno(int processo) => new GLOBAL_.AlunoService().DaDadosAluno(processo).Pk_IdentAluno;
    }
}

namespace InovarDal.DALIDENT
{
    public partial class IdentAluno
    {
        /// <summary>The identity card (BI) number; 0 when none.</summary>
        public int Bi { get => GetColumnValue<int>("Bi"); set => SetColumnValue("Bi", value); }
        public string Passaporte { get => GetColumnValue<string>("Passaporte"); set => SetColumnValue("Passaporte", value); }
        /// <summary>The citizen card (cartão de cidadão) number.</summary>
        public string Cedula { get => GetColumnValue<string>("Cedula"); set => SetColumnValue("Cedula", value); }
    }
}

namespace InovarDal.DALIMAGENS
{
    /// <summary>A photo sent to the client as JSON.</summary>
    public partial class PhotoPayload<T>
    {
        public T Photo { get; set; }

        public PhotoPayload(T photo) { Photo = photo; }
    }
}
