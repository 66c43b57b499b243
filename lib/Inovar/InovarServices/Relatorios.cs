using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarProfissionalDAL.DALDTOs;
using InovarServices.EnsinoBasico.ParametroAvaliacao;

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A school's report logos and where the school's own one goes.</summary>
    public partial class DTOLogotiposRelatoriosByte
    {
        public byte[] Logotipo_Escola { get; set; }
        public byte[] Logotipo_ME { get; set; }
        public byte[] Logotipo_MT { get; set; }
        public byte[] Logotipo_FSE { get; set; }
        public bool LogotipoEscola_Direita { get; set; }
    }
}

namespace InovarServices
{
    public partial class ImagensService
    {
        /// <summary>The report logos stored for the school in the imagens database; all empty when none are stored.</summary>
        public DTOLogotiposRelatoriosByte DaLogotiposRelatoriosByte(int idEscola)
        {
            var rows = Sql.Q(BdItem.imagens, "SELECT LogotipoEscola, LogotipoME, LogotipoMT, LogotipoFSE, LogotipoEscolaDireita FROM LogotiposRelatorios WHERE Fk_Escola = @p0", idEscola);
            if (rows.Rows.Count == 0) return new DTOLogotiposRelatoriosByte();
            var row = rows.Rows[0];
            return new DTOLogotiposRelatoriosByte
            {
                Logotipo_Escola = row["LogotipoEscola"] as byte[],
                Logotipo_ME = row["LogotipoME"] as byte[],
                Logotipo_MT = row["LogotipoMT"] as byte[],
                Logotipo_FSE = row["LogotipoFSE"] as byte[],
                LogotipoEscola_Direita = row.Field<bool>("LogotipoEscolaDireita"),
            };
        }
    }
}

namespace Pedagogico.Common { internal static class TmpMarker {} }
namespace InovarServices.EnsinoBasico.ParametroAvaliacao
{
    public enum TipoParametro { Todos = 0, Nenhum = 0, Quantitativa = 1, QualitativaSim = 2, QualitativaNao = 3, Global = 4, Avaliacao = 4 }
}

namespace InovarServices.EnsinoBasico
{
    using InovarServices.EnsinoBasico.ParametroAvaliacao;
    public partial class ParametroAvaliacaoService
    {
        /// <summary>
        /// The assessment parameters of an enrolment of the given kind and period with the grade given in each in the final
        /// assessment; a disciplina or turma of 0 takes them all.
        /// </summary>
        public List<InovarServices.DALDTOs.DTOParametroAvaliacaoNota> DaListaParametrosPossiveisMatricula(int matriculaId, int turmaId, int areaId, TipoParametro tipo, int periodoId) =>
            DaListaParametrosPossiveisMatricula(false, matriculaId, turmaId, areaId, tipo, periodoId);
    }
}

namespace Relatorios.Alunos.ParametroAvaliacao
{
    public partial class Formula
    {
        public string Parametro { get; set; }
        public string Nota { get; set; }
    }
}

namespace Relatorios.Profissional
{
    /// <summary>The letterhead every vocational report prints, filled once at start.</summary>
    public static partial class DadosComuns
    {
        public static partial class Escola
        {
            public static string Nome, Email, Fax, Morada, Telefone, Empresa, EscolaLicenciada;
            public static byte[] LogotipoDireita, LogotipoEsquerda, LogotipoMinisterioEducacao, LogotipoMinisterioTrabalho,
                LogotipoSoMinisterioEducacao, LogotipoSoMinisterioTrabalho, LogotipoImagemRodape;
        }
    }
}
