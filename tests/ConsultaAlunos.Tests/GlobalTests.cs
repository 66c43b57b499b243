/*
 * Tests the year's results, external exams, Angolan assessment and timetable subjects of an
 * enrolment. All of them are built on NotasTests.Dados. Most tests read a route once before and
 * once after changing what class 1 publishes. They flatten the JSON into pipe-separated lines so
 * that one string shows which marks are visible.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The year's results (api/avaliacao/global), the exams, the Angolan assessment and the subjects of an enrolment.</summary>
    [Collection("database")]
    public class GlobalTests
    {
        /// <summary>
        /// Replaces class 1's whole DadosExtra with a setting that publishes terms 1 and 3; any
        /// other class setting stored there is lost.
        /// </summary>
        private static void Publica3P() =>
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigTurmaAvaliacao\":{\"Publicar1P\":true,\"Publicar3P\":true}}' WHERE Pk_Turma = 1");

        [Fact]
        public void Global_GivesEachSubjectsTermExamAndModuleMarks_OfThePublishedTerms()
        {
            NotasTests.Dados();
            // The term-2 mark for Português stays blank in both reads because term 2 is never
            // published.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Classificacao) VALUES (1, 1, 1, '4'), (1, 1, 2, '5'), (1, 2, 1, '3')");
            // CIF, exam and final only appear after Publica3P: empty in the first expected line,
            // 15, 12 and 14 in the second.
            SQL.Execute(BdItem.basico, "INSERT INTO ClassificacaoSecundario (Fk_Aluno, AnoLectivo, Fk_Disciplina, Nota, CIF, Exame, Final) VALUES (1, 2024, 1, '16', 15, '12', '14')");
            SQL.Execute(BdItem.basico, "INSERT INTO ModuloVocacional (Fk_Disciplina, Ordem, Designacao) VALUES (1, 1, 'Módulo A'), (1, 2, 'Módulo B')");
            // Módulo A's mark shows with its date as dd/MM/yyyy, while Módulo B's mark and date
            // stay blank in both reads.
            SQL.Execute(BdItem.basico, "INSERT INTO ModuloVocacionalNota (Fk_LinhaMatricula, Fk_ModuloVocacional, Nota, DataNota) VALUES (1, 1, '14', '2024-11-10'), (1, 2, '12', '2025-02-01')");
            // Each subject becomes its term, CIF, exam, final and status fields, followed by its
            // modules separated by commas.
            string Linhas(JToken g) => string.Join(";", g.Select(d => $"{d["NomeDisciplina"]}|{d["P1"]}|{d["P2"]}|{d["CIF"]}|{d["Ex1"]}|{d["NF"]}|{d["Situacao"]}|" +
                string.Join(",", d["Modulos"].Select(m => $"{m["NomeModulo"]} {m["Nota"]} {m["DataPrettyPrint"]}"))));

            Assert.Equal("Português|4|||||Aprovado|Módulo A 14 10/11/2024,Módulo B  ;Matemática|3||||||", Linhas(NotasTests.Get("/api/avaliacao/global/1/1")));
            Publica3P();
            Assert.Equal("Português|4||15|12|14|Aprovado|Módulo A 14 10/11/2024,Módulo B  ;Matemática|3||||||", Linhas(NotasTests.Get("/api/avaliacao/global/1/1")));
        }

        [Fact]
        public void GlobalSemestres_ShowsEachMomentsMark_OnceItsPeriodIsPublished()
        {
            NotasTests.Dados();
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (Pk_Escola, NomeImpressao, UsaSemestres, AnoInicialSemestres) VALUES (1, 'Escola A', true, 2024)");
            // Three moments: 7 (published), 8 (not published) and an interim 9 (not published).
            // Only moment 7's mark, 15, is expected, while S2, T1, CIF and Ex1 are blank.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigMomentosAvTurma\":{\"IdOrganizacao\":1,\"Periodos\":[" +
                "{\"Id\":7,\"Inicio\":\"2024-09-12\",\"Fim\":\"2025-01-31\",\"PeriodoClassico\":1},{\"Id\":8,\"Inicio\":\"2025-02-01\",\"Fim\":\"2025-06-20\",\"PeriodoClassico\":3}," +
                "{\"Id\":9,\"Inicio\":\"2024-11-04\",\"Fim\":\"2024-11-15\",\"PeriodoClassico\":1,\"Intercalar\":true}]," +
                "\"ConfigExtra\":[{\"IdPeriodo\":7,\"Publicar\":true},{\"IdPeriodo\":8,\"Publicar\":false},{\"IdPeriodo\":9,\"Publicar\":false}]}}");
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Intercalar, Classificacao) VALUES (1, 1, 7, false, '15'), (1, 1, 8, false, '17'), (1, 1, 9, true, 'Bom')");
            SQL.Execute(BdItem.basico, "INSERT INTO ClassificacaoSecundario (Fk_Aluno, AnoLectivo, Fk_Disciplina, Nota, CIF, Exame, Final) VALUES (1, 2024, 1, '16', 15, '12', '14')");
            // The Escola row with semesters is removed in finally, so a failed assertion cannot
            // leave semester mode on for the other tests in the database collection.
            try
            {
                var portugues = NotasTests.Get("/api/avaliacao/global/1/1")[0];
                Assert.Equal("15||||", $"{portugues["S1"]}|{portugues["S2"]}|{portugues["T1"]}|{portugues["CIF"]}|{portugues["Ex1"]}");
            }
            finally
            {
                Program.Clear(BdItem.Mensagens, "Escola");
            }
        }

        [Fact]
        public void GlobalProfissional_ListsTheModuleMarksOfEveryYear_WithTheClassesPassRate()
        {
            NotasTests.Dados();
            NotasTests.TurmaProfissional("\"Publicar1P\":true,\"Publicar3P\":true");
            // A second-year class and a third enrolment for student 1, so modules can come from
            // two years.
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('I', 15, 2025)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 2, 2025, now())");
            // Module 1 has marks 15 (enrolment 1) and 9 (enrolment 2) and shows a 50% rate. The
            // equivalence mark 12 belongs to the 2025 enrolment.
            SQL.Execute(BdItem.profissional, "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data, Equivalencia) VALUES " +
                "(1, 1, '15', '2024-10-15', false), (2, 1, '9', '2024-10-15', false), (1, 2, '8', '2025-02-10', false), (3, 2, '12', '2025-05-02', true), (1, 3, '13', '2024-11-02', false)");

            var global = NotasTests.Get("/api/avaliacao/global/1/2");
            Assert.Equal("Redes|14|Concluída;Programação|13|Concluída", string.Join(";", global.Select(d => $"{d["NomeDisciplina"]}|{d["NF"]}|{d["Situacao"]}")));
            // Module 2 appears twice: the enrolment-1 row with an 8 shows blank, and the 11th-year
            // equivalence row shows 12.
            Assert.Equal(new[] { "1 - Redes locais 15 50% False", "2 - Routing   False", "2 - Routing 12 0% True" },
                global[0]["Modulos"].Select(m => $"{m["NomeModulo"]} {m["Nota"]} {m["PercentagemSybenia"]} {m["Equivalencia"]}"));
            // Each module row carries the year of the enrolment its mark belongs to.
            Assert.Equal(new[] { "10.º ano", "10.º ano", "11.º ano" }, global[0]["Modulos"].Select(m => (string)m["Ano"]));
        }

        [Fact]
        public void AverbamentoFinal_IsTheEnrolmentsOutcomeAndClause_OnceTheYearEndIsPublished()
        {
            NotasTests.Dados();
            // An averaging clause and a school text for the new-year outcome, used by the
            // averbamentoFinal route.
            SQL.Execute(BdItem.basico, "INSERT INTO Alinea (Valor, Texto) VALUES ('a)', 'Aprovado em todas')");
            SQL.Execute(BdItem.basico, "INSERT INTO Configuracao (Fk_Escola, AverbamentoFinalNovoAno) VALUES (1, 'Concluiu o secundário')");
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET TransitaExtenso = 'Transita', Fk_Nivel = 8, Fk_AlineaAverbamento = 1 WHERE Pk_Matricula = 1");
            string Averbamento() { var a = NotasTests.Get("/api/avaliacao/global/averbamentoFinal/1"); return $"{a["AverbamentoDescricao"]}|{a["AlineaDescricao"]}"; }

            // Nothing is shown until the year end (term 3) is published.
            Assert.Equal("|", Averbamento());
            Publica3P();
            Assert.Equal("Transita|a) - Aprovado em todas", Averbamento());
            // With Fk_Nivel 13 and no clause, the school's configured text is expected in place of
            // TransitaExtenso.
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET TransitaExtenso = 'Admitido a exame', Fk_Nivel = 13, Fk_AlineaAverbamento = 0 WHERE Pk_Matricula = 1");
            Assert.Equal("Concluiu o secundário|", Averbamento());
        }

        [Fact]
        public void Exames_ShowTheGradesOnTheTwentyScale_EntranceExamsOnceTheYearEndIsPublished()
        {
            NotasTests.Dados();
            // Points are shown on the 20 scale rounded: 145 → 15, 94 → 9 and 95 → 10. A '0' review
            // shows blank, -1 shows Faltou and -3 Suspensa, and the 2023 exam is outside the year
            // asked.
            SQL.Execute(BdItem.basico, "INSERT INTO ExameNacional (Fk_Aluno, AnoLectivo, Exame, Ingresso, Fase1, Fase1Reapreciacao, Fase2, Fase2Reapreciacao) VALUES " +
                "(1, 2024, 'Português', true, '145', '0', '-1', NULL), (1, 2024, 'Geografia', false, '94', '95', '-3', 'x'), (1, 2023, 'Física', false, '120', NULL, NULL, NULL)");
            string Exames(string path) => string.Join(";", NotasTests.Get(path).Select(e => $"{e["Disciplina"]}|{e["Fase1"]}|{e["Fase1Reapreciacao"]}|{e["Fase2"]}|{e["Fase2Reapreciacao"]}"));

            Assert.Equal("Geografia|9 (94 pontos)|10 (95 pontos)|Suspensa|;Português|15 (145 pontos)||Faltou|", Exames("/api/avaliacao/global/examesexternos/1/1/2024"));
            // The entrance-exam route stays empty until the year end is published, even though
            // Português is marked Ingresso.
            Assert.Equal("", Exames("/api/avaliacao/global/examesingresso/1/1/2024"));
            Publica3P();
            Assert.Equal("Português|15 (145 pontos)||Faltou|", Exames("/api/avaliacao/global/examesingresso/1/1/2024"));
            Assert.Equal(HttpStatusCode.Unauthorized, NotasTests.Status("/api/avaliacao/global/examesexternos/1/2/2024"));
        }

        [Fact]
        public void AvaliacaoAngola_ShowsEachTermsAssessment_OnceTheTermIsPublished()
        {
            NotasTests.Dados();
            // The row for enrolment 2 belongs to another student and is not expected.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoAngola (Fk_Matricula, Fk_Disciplina, Componente, Trimestre, MAC, CPP, CT, FJ, FI) VALUES " +
                "(1, 1, 'Geral', 1, 12, 13, '13', 1, 0), (1, 1, 'Geral', 2, 14, 15, '15', 0, 2), (2, 1, 'Geral', 1, 8, 9, '9', 0, 0)");

            var disciplina = NotasTests.Get("/api/angola/avaliacao/1/2024").Single();
            // Term 2's MAC and CT come back blank, while its FI value, 2, is still shown.
            Assert.Equal("Português|Geral|12|13|13|1|||2", $"{disciplina["Disciplina"]}|{disciplina["Componente"]}|{disciplina["MAC1"]}|{disciplina["CPP1"]}|{disciplina["CT1"]}|{disciplina["FJ1"]}|{disciplina["MAC2"]}|{disciplina["CT2"]}|{disciplina["FI2"]}");
            Assert.Equal(HttpStatusCode.Unauthorized, NotasTests.Status("/api/angola/avaliacao/2/2024"));
        }

        [Fact]
        public void Disciplinas_ListTheSubjectsOfTheEnrolmentsTimetable_WithTheirWeeklyLoadAndTeachers()
        {
            NotasTests.Dados();
            Program.Clear(BdItem.Mensagens, "Professor");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Professor (Nome) VALUES ('Maria Sousa'), ('João Reis')");
            // Two Português slots (50 and 90 minutes) count as 2 weekly slots, while the
            // professional 14:00 to 16:00 slot counts as 2 hours. Teachers of the same subject are
            // joined by a comma.
            SQL.Execute(BdItem.basico, "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 1, 1, '08:15', '09:05'), (1, 1, 2, 3, '10:00', '11:30')");
            SQL.Execute(BdItem.profissional, "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 2, 2, 2, '14:00', '16:00')");
            // Português is the enrolment's line in option group 3, shift 2.
            SQL.Execute(BdItem.basico, "UPDATE MatrizCurricular SET Fk_GrupoOpcaoDisciplinar = 3 WHERE Pk_MatrizCurricular = 1");
            SQL.Execute(BdItem.basico, "UPDATE OfertaTurno SET Numero = 2 WHERE Pk_OfertaTurno = 1");
            string Linhas(string path) => string.Join(";", NotasTests.Get(path).Select(d => $"{d["Nome"]}|{d["Tempos"]} {d["UnidadeTempos"]}|{d["Professores"]}|{d["GrupoOpcaoDisciplinarId"]}|{d["Turnos"]}"));

            Assert.Equal("Português|2 Nº tempos semanais|Maria Sousa, João Reis|3|2", Linhas("/api/aluno/matricula/disciplinas/1/1"));
            // The last path segment selects the database whose timetable is read; the professional
            // line has no option group or shift, so both are 0.
            Assert.Equal("Programação|2 Horas|João Reis|0|0", Linhas("/api/aluno/matricula/disciplinas/1/2"));
            Assert.Equal(HttpStatusCode.Unauthorized, NotasTests.Status("/api/aluno/matricula/disciplinas/2/1"));
        }
    }
}
