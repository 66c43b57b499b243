/*
 * Checks the api/sintese routes by flattening each synthesis into one comparable string. Every
 * subject becomes Nome|Nota|DescricaoNota|Sintese, and the team's Apreciacao|Medidas comes last.
 * Each test starts from NotasTests.Dados, then writes the class's publication settings and the
 * period's marks, team syntheses and clauses. It then asserts which requests show them. For the
 * regular routes the last path segment is the interim flag.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>A student's term and interim syntheses (api/sintese), regular, by semesters and vocational.</summary>
    [Collection("database")]
    public class SinteseTests
    {
        /// <summary>
        /// A subject with nothing shown still appears with empty fields, for example
        /// "Matemática|||". With no team row the tail is "|".
        /// </summary>
        private static string Linhas(JToken sintese) =>
            string.Join(";", sintese["Disciplinas"].Select(d => $"{d["Nome"]}|{d["Nota"]}|{d["DescricaoNota"]}|{d["Sintese"]}")) + $";{sintese["Apreciacao"]}|{sintese["Medidas"]}";

        [Fact]
        public void Sintese_ShowsTheMarksAndSynthesesTheClassPublishes_WithTheExtraActivities()
        {
            NotasTests.Dados();
            // Term 1 publishes marks, syntheses and interim marks; term 2 has no flags, which is
            // why term 2 shows only empty fields.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigTurmaAvaliacao\":{\"Publicar1P\":true,\"PublicarSinteses1P\":true,\"Publicar1PIntercalar\":true}}' WHERE Pk_Turma = 1");
            // The rows are Portuguese's term mark with a mention and synthesis, Maths' mark with
            // clause b), and an interim mark for Portuguese.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Intercalar, Classificacao, Alinea, Mencao, SinteseDescritiva) VALUES " +
                "(1, 1, 1, false, '4', '', 'Suficiente', 'Participa'), (1, 2, 1, false, '3', 'b)', '', ''), (1, 1, 1, true, 'Bom', '', '', 'Bom começo')");
            SQL.Execute(BdItem.basico, "INSERT INTO EquipaPedagogicaSintese (Fk_Matricula, Periodo, Intercalar, ApreciacaoGlobal, MedidasApoio) VALUES (1, 1, false, 'Empenhada', 'Nenhuma'), (1, 1, true, 'Adaptou-se', 'Tutoria')");
            // The clause's text fills Maths' DescricaoNota and the clause is appended to the mark,
            // giving "3 - b)".
            SQL.Execute(BdItem.basico, "INSERT INTO Alinea (Valor, Texto) VALUES ('b)', 'Transita com plano de recuperação')");
            // The extra activity shows as its own line, with name and synthesis only, placed
            // before the team line.
            SQL.Execute(BdItem.basico, "INSERT INTO AtividadeExtraAvaliacao (Fk_Aluno, AnoLectivo, Periodo, Atividade, Sintese, Data) VALUES (1, 2024, 1, 'Xadrez', 'Interessada', '2024-12-01')");

            Assert.Equal("Português|4|Suficiente|Participa;Matemática|3 - b)|Transita com plano de recuperação|;Xadrez|||Interessada;Empenhada|Nenhuma", Linhas(NotasTests.Get("/api/sintese/1/1/1/1/false")));
            Assert.Equal("Português|||;Matemática|||;|", Linhas(NotasTests.Get("/api/sintese/1/1/1/2/false")));
            // The interim request shows only the mark "Bom". Neither the subject's "Bom começo"
            // nor the team's interim row is returned.
            Assert.Equal("Português|Bom||;Matemática|||;|", Linhas(NotasTests.Get("/api/sintese/1/1/1/1/true")));
            // A request whose first segment is 2 is refused outright.
            Assert.Equal(HttpStatusCode.Unauthorized, NotasTests.Status("/api/sintese/2/1/1/1/false"));
        }

        [Fact]
        public void Sintese_OfAClassBySemesters_FollowsTheMomentsFlags()
        {
            NotasTests.Dados();
            // This row makes the school count in semesters from 2024. The finally removes it so
            // other tests do not inherit semesters.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (Pk_Escola, NomeImpressao, UsaSemestres, AnoInicialSemestres) VALUES (1, 'Escola A', true, 2024)");
            // Moments 7 and 8 are the two semesters and 9 is an interim inside the first.
            // ConfigExtra publishes 7 and 9 with syntheses and leaves 8 unpublished. The path then
            // addresses a moment by its id.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigMomentosAvTurma\":{\"IdOrganizacao\":1,\"Periodos\":[" +
                "{\"Id\":7,\"Inicio\":\"2024-09-12\",\"Fim\":\"2025-01-31\",\"PeriodoClassico\":1},{\"Id\":8,\"Inicio\":\"2025-02-01\",\"Fim\":\"2025-06-20\",\"PeriodoClassico\":3}," +
                "{\"Id\":9,\"Inicio\":\"2024-11-04\",\"Fim\":\"2024-11-15\",\"PeriodoClassico\":1,\"Intercalar\":true}]," +
                "\"ConfigExtra\":[{\"IdPeriodo\":7,\"Publicar\":true,\"PublicarSinteses\":true},{\"IdPeriodo\":8,\"Publicar\":false},{\"IdPeriodo\":9,\"Publicar\":true,\"PublicarSinteses\":true}]}}");
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Classificacao, SinteseDescritiva) VALUES (1, 1, 7, '15', 'Bom semestre'), (1, 1, 8, '17', '')");
            SQL.Execute(BdItem.basico, "INSERT INTO EquipaPedagogicaSintese (Fk_Matricula, Periodo, ApreciacaoGlobal, MedidasApoio) VALUES (1, 7, 'Regular', '')");
            // The interim moment's mark, clause and synthesis are kept under its id with the interim flag.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Intercalar, Classificacao, Alinea, SinteseDescritiva) VALUES (1, 1, 9, true, 'Satisfaz', 'b)', 'A acompanhar')");
            SQL.Execute(BdItem.basico, "INSERT INTO Alinea (Valor, Texto) VALUES ('b)', 'Com apoio')");
            try
            {
                Assert.Equal("Português|15||Bom semestre;Matemática|||;Regular|", Linhas(NotasTests.Get("/api/sintese/1/1/1/7/false")));
                // Moment 8 has mark 17 stored, yet it is hidden because that moment is not
                // published.
                Assert.Equal("Português|||;Matemática|||;|", Linhas(NotasTests.Get("/api/sintese/1/1/1/8/false")));
                // Although the flag segment is false, moment 9's interim row is found by its id
                // and shown with clause and synthesis.
                Assert.Equal("Português|Satisfaz - b)|Com apoio|A acompanhar;Matemática|||;|", Linhas(NotasTests.Get("/api/sintese/1/1/1/9/false")));
            }
            finally
            {
                Program.Clear(BdItem.Mensagens, "Escola");
            }
        }

        [Fact]
        public void SinteseProfissional_IsTheSubjectsTermOrInterimSynthesis_WhenPublished()
        {
            NotasTests.Dados();
            // Makes the class vocational, so syntheses are read from the profissional database,
            // keyed by period codes such as PERI#1.
            NotasTests.TurmaProfissional();
            SQL.Execute(BdItem.profissional, "INSERT INTO SinteseDisciplina (Fk_Matricula, Fk_Disciplina, Periodo, Intercalar, Dificuldades, Estrategias, Sintese) VALUES " +
                "(1, 1, 'PERI#1', false, 'Routers', 'Prática', 'Bom progresso'), (1, 1, 'PERI#1', true, 'Endereços', 'Fichas', 'A acompanhar'), (1, 1, 'PERI#2', false, 'x', 'y', 'z')");
            // Maps the Dificuldades, Estrategias and Sintese columns to
            // Dificuldade|Estrategia|Observacao in the response.
            string Sintese(string path) { var s = NotasTests.Get(path); return $"{s["Dificuldade"]}|{s["Estrategia"]}|{s["Observacao"]}"; }

            Assert.Equal("Routers|Prática|Bom progresso", Sintese("/api/sintese/profissional/1/1/1/false"));
            Assert.Equal("Endereços|Fichas|A acompanhar", Sintese("/api/sintese/profissional/1/1/1/true"));
            // Changing the second segment to 2 matches no stored row, so every field is empty.
            Assert.Equal("||", Sintese("/api/sintese/profissional/1/2/1/false"));
            // A PERI#2 row exists, yet the second period gives empty fields.
            Assert.Equal("||", Sintese("/api/sintese/profissional/1/1/2/false"));
        }
    }
}
