/*
 * Builds two PDFs: a student's record sheet and a list of adopted textbooks per school year.
 * EB100.Print reads the student and the class, shapes them into an anonymous header object and
 * renders it with the layout named by input.Id. EB135m.Print starts a report whose header is the
 * school-year text, then for each chosen year adds the year's name followed by that year's
 * textbook rows as data sources.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using SubSonic;

namespace InovarServices.Consulta.Impressao
{
    /// <summary>Prints a student's record sheet: identification, class and school year.</summary>
    public partial class EB100
    {
        public partial class Input
        {
            public int AlunoId { get; set; }
            public int TurmaId { get; set; }
            /// <summary>The name the printed document carries.</summary>
            public string Id { get; set; }
            public DownloadContentType ContentType { get; set; }
        }

        public byte[] Print(Input input)
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(input.AlunoId);
            var turma = Sql.Q(BdItem.basico, "SELECT Designacao, Fk_Ano, AnoLectivo FROM Turma WHERE Pk_Turma = @p0", input.TurmaId);
            // A class id with no row gives a null row, and each class-derived field then prints
            // empty instead of throwing.
            var t = turma.Rows.Count > 0 ? turma.Rows[0] : null;
            // The school year prints as a span, e.g. AnoLectivo 2023 gives "2023/2024"; the birth
            // date is left empty for a student record that isn't stored (IsNew).
            var ficha = new
            {
                Nome = aluno.Nome,
                NumeroProcesso = aluno.NumeroProcesso,
                DataNascimento = aluno.IsNew ? "" : aluno.Nascimento.ToString("dd/MM/yyyy"),
                Turma = t == null ? "" : $"{NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(Convert.ToInt32(t["Fk_Ano"]))} {t["Designacao"]}",
                AnoLetivo = t == null ? "" : $"{t["AnoLectivo"]}/{Convert.ToInt32(t["AnoLectivo"]) + 1}",
            };
            // input.Id goes where other reports pass their layout id, so it names the report
            // definition used.
            return new RelatorioBase(input.Id, ficha).ToPDF();
        }
    }
}

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>Prints the list of textbooks adopted for school years of a school year.</summary>
    public partial class EB135m
    {
        public partial class Input
        {
            public DownloadContentType ContentType { get; set; }
            public int AnoLetivo { get; set; }
            public string AnoLetivoTexto { get; set; }
            /// <summary>Also list the subjects that have no textbook.</summary>
            public bool ImprimirDisciplinasSemManual { get; set; }
            /// <summary>The school years (id, name) to print.</summary>
            public List<KeyValuePair<int, string>> Anos { get; set; } = new List<KeyValuePair<int, string>>();
        }

        public byte[] Print(Input input)
        {
            var report = new RelatorioBase("EB135m", new { AnoLetivo = input.AnoLetivoTexto });
            // Sources are added in pairs, year name then its rows, in the order of input.Anos; an
            // empty list prints the header only.
            foreach (var ano in input.Anos)
            {
                report.AddSource(ano.Value);
                // When @p2 is true every subject is listed; when false only rows whose Titulo is
                // neither null nor empty, since COALESCE turns null into ''.
                report.AddSource(Sql.Q(BdItem.basico,
                    "SELECT Disciplina, Titulo, Autores, Editora, ISBN FROM ManualEscolar WHERE AnoLectivo = @p0 AND Fk_Ano = @p1 " +
                    "AND (@p2 OR COALESCE(Titulo, '') <> '') ORDER BY Disciplina", input.AnoLetivo, ano.Key, input.ImprimirDisciplinasSemManual));
            }
            return report.ToPDF();
        }
    }
}
