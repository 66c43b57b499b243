using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.Angola
{
    /// <summary>When the averbamento is computed: at a term's end or at the year's end.</summary>
    public enum MomentoAverbamento { Periodica = 1, Final = 2 }

    /// <summary>The grading scale: 0 to 20 or 0 to 100.</summary>
    public enum AverbAngola { Vinte = 20, Cem = 100 }

    /// <summary>The note entered on an Angolan student's record.</summary>
    public enum Averbamento
    {
        [Description("")] SemAverbamento = 0,
        [Description("Transita")] Transita = 1,
        [Description("Não Transita")] NaoTransita = 2,
    }

    /// <summary>Angola's rule: the student moves on when every subject's grade reaches half the scale.</summary>
    public partial class CalculoDeAverbamentosAngola
    {
        /// <summary>
        /// The note from the enrolment's grades in the class: those of the last graded term (Periodica) or of the 3rd (Final);
        /// no numeric grade gives SemAverbamento.
        /// </summary>
        public Averbamento GetAverbamento(int matriculaId, int turmaId, MomentoAverbamento momento, AverbAngola escala)
        {
            var rows = Sql.Q(BdItem.basico,
                "SELECT Nota FROM NotaPeriodo WHERE Fk_Matricula = @p0 AND Fk_Turma = @p1 AND NOT Intercalar AND Periodo = " +
                (momento == MomentoAverbamento.Final ? "3" : "(SELECT MAX(Periodo) FROM NotaPeriodo WHERE Fk_Matricula = @p0 AND Fk_Turma = @p1 AND NOT Intercalar)"),
                matriculaId, turmaId);
            var notas = new List<decimal>();
            foreach (DataRow r in rows.Rows)
                if (decimal.TryParse((r["Nota"] as string ?? "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var n)) notas.Add(n);
            if (notas.Count == 0) return Averbamento.SemAverbamento;
            return notas.All(n => n >= (int)escala / 2m) ? Averbamento.Transita : Averbamento.NaoTransita;
        }
    }
}

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>The term assessment by subject (EB003 print), columns named as its lines read them.</summary>
    public partial class EB003
    {
        public DataTable Listar(int matriculaId, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, int turmaId, bool usaSumarios,
            bool comSinteses, bool intercalar, bool angola, bool comAverbamento, bool acumulado)
        {
            var table = new ImpressoesService().ImprimirMapa016a(matriculaId, periodo, totalPorPeriodo && !acumulado, datas, turmaId, usaSumarios, intercalar);
            table.Columns["Disciplina"].ColumnName = "Disc1";
            table.Columns["Classificacao"].ColumnName = "Classif_Disc";
            table.Columns["FInjustificadas"].ColumnName = "FInJustificadas";
            table.Columns.Add("Classificacao", typeof(string), "Classif_Disc");
            table.Columns.Add("Total", typeof(int), "FJustificadas + FInJustificadas");
            return table;
        }
    }
}
