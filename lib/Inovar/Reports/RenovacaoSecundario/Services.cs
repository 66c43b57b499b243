using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>Copies into destino every readable property of origem that destino has with the same name and type; returns destino.</summary>
        public TDestino CopyValues<TOrigem, TDestino>(TOrigem origem, TDestino destino)
        {
            foreach (var source in typeof(TOrigem).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var target = typeof(TDestino).GetProperty(source.Name, BindingFlags.Public | BindingFlags.Instance);
                if (target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(source.PropertyType))
                    target.SetValue(destino, source.GetValue(origem));
            }
            return destino;
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class ImpressoesService
    {
        /// <summary>The printed forms, by code.</summary>
        public enum REP { EB100 }

        /// <summary>
        /// The student's secondary grades up to the school year, one row per subject (option group and type):
        /// idDisciplina, IdGrupo, IdTipo, Disciplina, Ano10, Ano11, Ano12, Exame, Final.
        /// </summary>
        public DataTable DaHabilitacoesParaImpressaoNovaConsulta(int idAluno, int anoLectivo)
        {
            return Sql.Q(BdItem.basico,
                "SELECT c.Fk_Disciplina AS idDisciplina, c.Fk_GrupoOpcaoDisciplinar AS IdGrupo, c.Fk_TipoDisciplina AS IdTipo, d.NomeExtenso AS Disciplina, " +
                "MAX(CASE WHEN c.AnoEscolar = 10 THEN c.Nota END) AS Ano10, MAX(CASE WHEN c.AnoEscolar = 11 THEN c.Nota END) AS Ano11, " +
                "MAX(CASE WHEN c.AnoEscolar = 12 THEN c.Nota END) AS Ano12, MAX(c.Exame) AS Exame, MAX(c.Final) AS Final " +
                "FROM ClassificacaoSecundario c JOIN Disciplina d ON d.Pk_Disciplina = c.Fk_Disciplina " +
                "WHERE c.Fk_Aluno = @p0 AND c.AnoLectivo <= @p1 " +
                "GROUP BY c.Fk_Disciplina, c.Fk_GrupoOpcaoDisciplinar, c.Fk_TipoDisciplina, d.NomeExtenso ORDER BY d.NomeExtenso",
                idAluno, anoLectivo);
        }
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class CurriculosService
    {
        /// <summary>The course of the class (Turma.Fk_Curso); an empty name when it has none.</summary>
        public DTOCursoTurma DaCursoDaTurma(int idTurma)
        {
            var nome = Sql.Scalar(BdItem.basico, "SELECT c.Nome FROM Turma t JOIN Curso c ON c.Pk_Curso = t.Fk_Curso WHERE t.Pk_Turma = @p0", idTurma) as string;
            return new DTOCursoTurma { Nome = nome ?? "" };
        }
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
        // What the electronic enrolment and renewal forms show.
    }
}
