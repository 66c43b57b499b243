/*
 * Tests the marks endpoints a student calls: instrument marks, module marks of both kinds,
 * transversal competences and their charts, module roadmaps and term statistics. Each test calls
 * Dados to rebuild the regular, professional and messages tables with fixed ids, inserts its own
 * marks, then requests the route with the student token through Get or Status. Which marks come
 * back depends on where their dates fall in the term ranges and on publish flags. These flags are
 * held in the year row and in the class's DadosExtra JSON. Menu views gate the routes, and
 * MenuAuthorizer has to reload them after every change before a request sees it.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Marks of the assessment instruments, module marks, competences and the marks statistics (api/notas, compentencias, grafico*, estatistica).</summary>
    [Collection("database")]
    public class NotasTests
    {
        /// <summary>
        /// LoginTests.Dados, the 2024 year (only its 1st term published), subjects Português and Matemática of Ana's (1) and Rui's (2)
        /// regular enrolments (lines 1 and 2 Ana's, 3 Rui's), and both students in vocational class 1 (enrolments 1 Ana, 2 Rui) with subjects Redes and Programação;
        /// the marks menus shown for regular and vocational students.
        /// </summary>
        internal static void Dados()
        {
            // Runs the login fixture first. The regular rows below point at class 1 and enrolments
            // 1 and 2 without inserting them.
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "AnoLectivo", "Escola");
            // At year level only the 1st term is published (PublicarNotas1P), and the three date
            // ranges decide which term a dated mark belongs to. The same statement seeds the
            // professional database's year further down.
            const string ano = "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo, P1DataInicio, P1DataFim, P2DataInicio, P2DataFim, P3DataInicio, P3DataFim, PublicarNotas1P) " +
                "VALUES (2024, '2024/2025', true, '2024-09-12', '2024-12-17', '2025-01-06', '2025-04-04', '2025-04-22', '2025-06-20', true)";
            SQL.Execute(BdItem.Mensagens, ano);
            // The hard-coded foreign keys below assume that each table is empty and that its rows
            // get ids from 1 in insert order. For example, Português is 1 and Matemática is 2,
            // then matrix rows 1 and 2, offers 1 and 2, and shifts 1 and 2.
            Program.Clear(BdItem.basico, "Disciplina", "LinhaMatricula", "OfertaTurno", "OfertaCurricular", "MatrizCurricular", "AvaliacaoPeriodo", "EquipaPedagogicaSintese", "AvaliacaoDominio",
                "ParametroAvaliacao", "ParametroAvaliacaoNota", "MarcacaoAvaliacao", "MarcacaoAvaliacaoNota", "ModuloVocacional", "ModuloVocacionalNota",
                "ExameNacional", "ClassificacaoSecundario", "Alinea", "AvaliacaoAngola", "AtividadeExtraAvaliacao", "Horario", "Configuracao");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (Designacao, Abreviatura, Ordem) VALUES ('Português', 'PT', 1), ('Matemática', 'MAT', 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO MatrizCurricular (Fk_Disciplina, Fk_GrupoOpcaoDisciplinar) VALUES (1, 0), (2, 0)");
            // Both subjects are offered to class 1 with one shift each. The enrolment lines point
            // at shifts, not at subjects directly.
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaCurricular (Fk_Turma, Fk_MatrizCurricular) VALUES (1, 1), (1, 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaTurno (Fk_OfertaCurricular, Numero) VALUES (1, 1), (2, 1)");
            SQL.Execute(BdItem.basico, "INSERT INTO LinhaMatricula (Fk_Matricula, Fk_OfertaTurno) VALUES (1, 1), (1, 2), (2, 1)");
            Program.Clear(BdItem.profissional, "Configuracao", "AnoLectivo", "Turma", "Matricula", "Disciplina", "TurmaDisciplina", "LinhaMatricula", "Modulo",
                "ModuloAvaliacao", "SinteseDisciplina", "SinteseAluno", "ParametroAvaliacao", "ParametroAvaliacaoNota", "MarcacaoAvaliacao", "MarcacaoAvaliacaoNota",
                "DominiosParaCriteriosProfissional", "CriterioInstrumento", "EpocaRecuperacao", "ProvaRecuperacao", "Notificacao", "C_ComponenteFormacao", "Horario");
            SQL.Execute(BdItem.profissional, ano);
            // UsaObjetivosDeAvaliacao has to be true for the competence chart to carry data. The
            // competences test sets it to false to get a null.
            SQL.Execute(BdItem.profissional, "INSERT INTO Configuracao (Fk_Escola, UsaObjetivosDeAvaliacao, OrdemNaturalModulos) VALUES (1, true, true)");
            // The single professional class 1 uses the year inserted just above, and both students
            // are enrolled in it.
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_Curso) VALUES ('I', 14, 2024, 1)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now()), (2, 1, 2024, now())");
            SQL.Execute(BdItem.profissional, "INSERT INTO C_ComponenteFormacao (Designacao) VALUES ('Técnica')");
            SQL.Execute(BdItem.profissional, "INSERT INTO Disciplina (Designacao, NomeExtenso, Ordem, Fk_ComponenteFormacao) VALUES ('Redes', 'Redes de Comunicação', 1, 1), ('Programação', 'Programação de Sistemas', 2, 1)");
            SQL.Execute(BdItem.profissional, "INSERT INTO TurmaDisciplina (Fk_Turma, Fk_Disciplina) VALUES (1, 1), (1, 2)");
            // Enrolment 2 takes only Redes, so Programação has lines for enrolment 1 only.
            SQL.Execute(BdItem.profissional, "INSERT INTO LinhaMatricula (Fk_Matricula, Fk_Disciplina) VALUES (1, 1), (1, 2), (2, 1)");
            // Modules 1 and 2 belong to Redes and module 3 to Programação. The module-mark inserts
            // in the tests refer to them by these ids.
            SQL.Execute(BdItem.profissional, "INSERT INTO Modulo (Fk_Disciplina, Numero, Designacao) VALUES (1, 1, 'Redes locais'), (1, 2, 'Routing'), (2, 1, 'Algoritmos')");
            // Shows the six views that the marks routes check, then reloads the authorizer so the
            // next requests see them.
            MenusControllerTests.Views(("8295371B::1", true), ("8295371B::2", true), ("09485683::1", true), ("09485683::2", true), ("B4472C86::1", true), ("B4472C86::2", true));
            MenuAuthorizer.ReloadViewsConfiguration();
        }

        /// <summary>
        /// GETs with the student token and parses the body as JSON; it suits routes expected to
        /// answer 200.
        /// </summary>
        internal static JToken Get(string path) => JToken.Parse(Program.Send("GET", path, token: DadosAplicacaoTests.TokenAna()).Body);

        /// <summary>
        /// Same request, but only the status is kept, for the Unauthorized checks.
        /// </summary>
        internal static HttpStatusCode Status(string path) => Program.Send("GET", path, token: DadosAplicacaoTests.TokenAna()).Status;

        /// <summary>The vocational class's term settings: the terms' and interim dates, the 1st term's marks published.</summary>
        internal static void TurmaProfissional(string publica = "\"Publicar1P\":true,\"Publicar1PIntercalar\":true,\"PublicarSinteses1P\":true,\"PublicarSintesesIntercalares1P\":true") =>
            SQL.Execute(BdItem.profissional, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigTurmaAvaliacao\":{" + publica +
                ",\"Inicio1P\":\"2024-09-12\",\"Intercalar1P\":\"2024-11-05\",\"Fim1P\":\"2024-12-17\",\"Inicio2P\":\"2025-01-06\",\"Intercalar2P\":\"2025-02-20\"," +
                "\"Fim2P\":\"2025-04-04\",\"Inicio3P\":\"2025-04-22\",\"Intercalar3P\":\"2025-05-20\",\"Fim3P\":\"2025-06-20\"}}");

        [Fact]
        public void Notas_ListTheAssessmentMarksOfTheTermsTheClassPublishes()
        {
            Dados();
            // By their dates against the year's ranges, Teste 1 falls in the 1st term and Teste 2
            // in the 2nd.
            SQL.Execute(BdItem.basico, "INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, TipoAvaliacao, DataAvaliacao) VALUES (1, 1, 'Teste 1', '2024-10-20'), (1, 2, 'Teste 2', '2025-02-10')");
            // Instrument 1 holds 14 for enrolment 1 and 10 for enrolment 2. Instrument 2 holds 16
            // for enrolment 1.
            SQL.Execute(BdItem.basico, "INSERT INTO MarcacaoAvaliacaoNota (Fk_MarcacaoAvaliacao, Fk_Matricula, Nota) VALUES (1, 1, '14'), (1, 2, '10'), (2, 1, '16')");

            // Only the 1st term is published and the 10 is the other enrolment's, so a single row
            // comes back: Português|Teste 1|14.
            var notas = Get("/api/notas/1/1");
            Assert.Equal("Português|Teste 1|14", string.Join(";", notas.Select(n => $"{n["Disciplina"]}|{n["Instrumento"]}|{n["Classificacao"]}")));

            // Once the class's own settings publish only the 2nd term, Teste 1 disappears and
            // Teste 2 is the only row. The class setting wins over the year's flag.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigTurmaAvaliacao\":{\"Publicar2P\":true}}' WHERE Pk_Turma = 1");
            Assert.Equal("Teste 2", (string)Get("/api/notas/1/1").Single()["Instrumento"]);
            // Enrolment 2 belongs to the other student, so this token is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Status("/api/notas/2/1"));
            // Hiding view 8295371B::1 and reloading turns the same request that just succeeded
            // into Unauthorized.
            MenusControllerTests.Views(("8295371B::1", false));
            MenuAuthorizer.ReloadViewsConfiguration();
            Assert.Equal(HttpStatusCode.Unauthorized, Status("/api/notas/1/1"));
        }

        [Fact]
        public void Notas_OfARecurrentEnrolment_ShowEveryTerm()
        {
            Dados();
            // The recurrent database gets its own class, enrolment and year. The year has term
            // ranges but no publish flags.
            Program.Clear(BdItem.recorrentes, "Turma", "Matricula", "AnoLectivo", "Disciplina", "MarcacaoAvaliacao", "MarcacaoAvaliacaoNota");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('EFA', 12, 2024)");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO AnoLectivo (Ano, P1DataInicio, P1DataFim, P2DataInicio, P2DataFim, P3DataInicio, P3DataFim) " +
                "VALUES (2024, '2024-09-23', '2024-12-20', '2025-01-06', '2025-04-04', '2025-04-22', '2025-06-30')");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Disciplina (Designacao, Ordem) VALUES ('Cidadania', 1)");
            // The Trabalho date falls in term 1 and the Teste date in term 3 of that database's
            // ranges.
            SQL.Execute(BdItem.recorrentes, "INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, TipoAvaliacao, DataAvaliacao) VALUES (1, 1, 'Trabalho', '2024-10-20'), (1, 1, 'Teste', '2025-05-10')");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO MarcacaoAvaliacaoNota (Fk_MarcacaoAvaliacao, Fk_Matricula, Nota) VALUES (1, 1, '15'), (2, 1, '12')");
            // View 8295371B::3 is shown before the /1/3 request below.
            MenusControllerTests.Views(("8295371B::3", true));
            MenuAuthorizer.ReloadViewsConfiguration();

            // Both marks come back with term numbers 1 and 3, even though no publish flag is set
            // in that database.
            Assert.Equal("Cidadania|Trabalho|15|1;Cidadania|Teste|12|3", string.Join(";", Get("/api/notas/1/3").Select(n => $"{n["Disciplina"]}|{n["Instrumento"]}|{n["Classificacao"]}|{n["Periodo"]}")));
        }

        [Fact]
        public void Estatistica_OfAnInstrument_IsOverItsNumericMarks()
        {
            Dados();
            SQL.Execute(BdItem.basico, "INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, TipoAvaliacao) VALUES (1, 1, 'Teste 1'), (1, 1, 'Oral')");
            // Instrument 1 has 10, 14 and the text Faltou, while instrument 2 has only the text
            // Bom.
            SQL.Execute(BdItem.basico, "INSERT INTO MarcacaoAvaliacaoNota (Fk_MarcacaoAvaliacao, Fk_Matricula, Nota) VALUES (1, 1, '10'), (1, 2, '14'), (1, 2, 'Faltou'), (2, 1, 'Bom')");

            // Faltou is skipped, so the mean is (10 + 14) / 2 = 12. The population deviation is
            // √(((10 − 12)² + (14 − 12)²) / 2) = 2. Both are sent as text with two decimals and a
            // decimal comma.
            var estatistica = Get("/api/notas/estatistica/1/2024");
            Assert.Equal("12,00", (string)estatistica["Media"]);
            Assert.Equal("2,00", (string)estatistica["DesvioPadrao"]);
            // An instrument with no numeric mark, or a year with no marks stored, gives a null
            // mean rather than zero.
            Assert.Equal(JTokenType.Null, Get("/api/notas/estatistica/2/2024")["Media"].Type);
            Assert.Equal(JTokenType.Null, Get("/api/notas/estatistica/1/2023")["Media"].Type);
        }

        [Fact]
        public void ModulosProfissional_ShowTheMarksDatedInThePublishedTermOrInterim()
        {
            Dados();
            // Publishes the 1st term and its interim, and nothing of the 2nd term.
            TurmaProfissional();
            // Enrolment 1 has Routing 12 late in term 1, Redes locais 15 before the 1st interim
            // date and Routing 8 in term 2. The 11 belongs to enrolment 2.
            SQL.Execute(BdItem.profissional, "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data) VALUES (1, 2, '12', '2024-12-01'), (1, 1, '15', '2024-10-15'), (1, 2, '8', '2025-02-10'), (2, 1, '11', '2024-10-15')");

            // Rows come in module-number order, not insert order, and the term-2 mark 8 is left
            // out.
            Assert.Equal(new[] { "1 - Redes locais 15", "2 - Routing 12" }, Get("/api/notas/modulos/profissional/1/1/1/false").Select(m => $"{m["Descricao"]} {m["Nota"]}"));
            // With the interim flag true, only marks dated up to the interim date count, which
            // leaves the 15 alone.
            Assert.Equal("15", (string)Get("/api/notas/modulos/profissional/1/1/1/true").Single()["Nota"]);
            // With 2 as the second segment the list is empty.
            Assert.Empty(Get("/api/notas/modulos/profissional/1/2/1/false"));
            // Enrolment 2 as the first segment is refused for this student.
            Assert.Equal(HttpStatusCode.Unauthorized, Status("/api/notas/modulos/profissional/2/1/1/false"));
        }

        [Fact]
        public void ModulosVocacional_ShowTheLinesMarksOfTheTerm()
        {
            Dados();
            // Inserted in the order B, A, C, the modules get ids 1, 2, 3, while their Ordem is 2,
            // 1, 3.
            SQL.Execute(BdItem.basico, "INSERT INTO ModuloVocacional (Fk_Disciplina, Ordem, Designacao) VALUES (1, 2, 'Módulo B'), (1, 1, 'Módulo A'), (1, 3, 'Módulo C')");
            SQL.Execute(BdItem.basico, "INSERT INTO ModuloVocacionalNota (Fk_LinhaMatricula, Fk_ModuloVocacional, Nota, DataNota) VALUES (1, 2, '14', '2024-11-10'), (1, 1, '12', '2025-02-01'), (1, 3, '9', NULL)");

            // Segment 2 yields only B with its 2nd-term 12, and segment 1 only A. C, with no date,
            // appears in neither.
            Assert.Equal("Módulo B 12", string.Join(";", Get("/api/notas/modulos/vocacional/1/2/1/0").Select(m => $"{m["Descricao"]} {m["Nota"]}")));
            Assert.Equal("Módulo A", (string)Get("/api/notas/modulos/vocacional/1/1/1/0").Single()["Descricao"]);
        }

        [Fact]
        public void Competencias_AverageTheTransversalDomainsInstrumentsByTerm_AndChartAgainstTheClass()
        {
            Dados();
            // Only Comunicação is transversal, so the Prática instrument under Técnico must stay
            // out of every result below.
            SQL.Execute(BdItem.profissional, "INSERT INTO DominiosParaCriteriosProfissional (Fk_Curso, Designacao, Transversal) VALUES (1, 'Comunicação', true), (1, 'Técnico', false)");
            SQL.Execute(BdItem.profissional, "INSERT INTO CriterioInstrumento (Fk_DominiosParaCriteriosProfissional, Instrumento) VALUES (1, 'Relatório'), (1, 'Apresentação'), (2, 'Prática')");
            SQL.Execute(BdItem.profissional, "INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, Fk_Dominio, TipoAvaliacao, DataAvaliacao) VALUES " +
                "(1, 1, 1, 'Relatório', '2024-10-10'), (1, 2, 1, 'Relatório', '2024-11-20'), (1, 1, 2, 'Prática', '2024-11-25'), (1, 1, 1, 'Apresentação', '2025-02-15')");
            // Enrolment 1 has Relatório 16 and 13 in term 1 under two subjects, Prática 18 and
            // Apresentação 12 in term 2. Enrolment 2 has Relatório 10.
            SQL.Execute(BdItem.profissional, "INSERT INTO MarcacaoAvaliacaoNota (Fk_MarcacaoAvaliacao, Fk_Matricula, Nota) VALUES (1, 1, '16'), (2, 1, '13'), (3, 1, '18'), (4, 1, '12'), (1, 2, '10')");

            var competencias = Get("/api/compentencias/1");
            // Relatório's term-1 marks average (16 + 13) / 2 = 14,5, and it has no term-2 mark.
            // Apresentação has only the term-2 12. Rows are sorted by instrument, and a missing
            // average prints as empty.
            Assert.Equal(new[] { "Apresentação  12", "Relatório 14,5 " }, competencias.Select(c => $"{c["Dominio"]} {c["Media1p"]} {c["Media2p"]}"));

            var grafico = Get("/api/graficoSybenia/1");
            // Instruments are numbered C1, C2 in the same sorted order, which fixes the index of
            // each series value.
            Assert.Equal("C1 - Apresentação<br />C2 - Relatório<br />", (string)grafico["legenda"]);
            Assert.Equal(new[] { 0, 14.5 }, grafico["serieValuesEu1P"].Select(v => (double)v));
            // The class value is the mean of every class mark for that instrument in the term, (16
            // + 13 + 10) / 3 = 13, not the mean of the two students' means (12.25). Apresentação
            // has no 1st-term mark, so it shows 0.
            Assert.Equal(new[] { 0, 13.0 }, grafico["serieValuesTurma1P"].Select(v => (double)v));
            // With objectives of assessment switched off, the chart's competences become null and
            // usaCompetencias answers false.
            SQL.Execute(BdItem.profissional, "UPDATE Configuracao SET UsaObjetivosDeAvaliacao = false");
            Assert.Equal(JTokenType.Null, Get("/api/graficoSybenia/1")["competencias"].Type);
            Assert.False((bool)Get("/api/usaCompetencias"));
        }

        [Fact]
        public void GraficoDisciplina_AveragesTheModuleMarksOfEachSubjectByTerm()
        {
            Dados();
            // Enrolment 1 has Redes 15 in term 1 and 8 in term 2, enrolment 2 has Redes 11 in term
            // 1, and Programação has only Faltou.
            SQL.Execute(BdItem.profissional, "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data) VALUES (1, 1, '15', '2024-10-15'), (2, 1, '11', '2024-10-15'), (1, 2, '8', '2025-02-10'), (1, 3, 'Faltou', '2024-11-02')");

            var grafico = Get("/api/graficoSybeniaDisciplina/1");
            // The legend numbers subjects D1, D2 by Ordem and shows the long name and the training
            // component.
            Assert.Equal("D1 - Redes de Comunicação - Técnica<br />D2 - Programação de Sistemas - Técnica<br />", (string)grafico["legenda"]);
            Assert.Equal(new[] { 15.0, 0 }, grafico["serieValuesEu1P"].Select(v => (double)v));
            // The class's Redes 1st-term value is (15 + 11) / 2 = 13. Programação's only mark,
            // Faltou, is not numeric, so its values are 0.
            Assert.Equal(new[] { 13.0, 0 }, grafico["serieValuesTurma1P"].Select(v => (double)v));
            Assert.Equal(new[] { 8.0, 0 }, grafico["serieValuesEu2P"].Select(v => (double)v));
        }

        [Fact]
        public void Roteiros_ListTheClassesPublishedModuleRoadmaps()
        {
            Dados();
            Program.Clear(BdItem.Mensagens, "M_RoteiroSybenia");
            // Four roadmap rows: one published, one unpublished, a repeat of the published one,
            // and one for class 2 and module 3.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO M_RoteiroSybenia (Fk_Turma, Fk_Disciplina, Fk_Modulo, Publicado) VALUES (1, 1, 1, true), (1, 1, 2, false), (1, 1, 1, true), (2, 2, 3, true)");

            // Only one entry remains: the unpublished row is dropped, the repeat collapses into
            // the same entry, and the class 2 row is not returned.
            Assert.Equal("1 Redes de Comunicação » 1 - Redes locais", string.Join(";", Get("/api/roteiros/1").Select(r => $"{r["Item1"]} {r["Item2"]}")));
        }

        [Fact]
        public void Estatistica_ComparesTheStudentsTermMarksWithTheClassAndTheYear()
        {
            Dados();
            // Adds a second class with one enrolment, id 3, so that its marks count in the year
            // figures but not in the class ones.
            SQL.Execute(BdItem.basico, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('B', 8, 2024)");
            SQL.Execute(BdItem.basico, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (3, 2, 2024, now())");
            // Term-1 marks are 4 and 3 for enrolment 1, Português 2 and Matemática NA for
            // enrolment 2, and Português 5 for enrolment 3. Enrolment 1 also has a term-2
            // Português 5.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Classificacao) VALUES " +
                "(1, 1, 1, '4'), (1, 2, 1, '3'), (2, 1, 1, '2'), (3, 1, 1, '5'), (2, 2, 1, 'NA'), (1, 1, 2, '5')");

            var estatistica = Get("/api/estatistica/101/1/1/1");
            Assert.Equal(new[] { "Português PT", "Matemática MAT" }, estatistica["Disciplinas"].Select(d => $"{d["Nome"]} {d["Abreviatura"]}"));
            // The student's own term-1 marks are 4 and 3.
            Assert.Equal(new[] { 4.0, 3 }, estatistica["MediasAluno"].Select(v => (double)v));
            // For the class, Português is (4 + 2) / 2 = 3, and Matemática is 3 because the text NA
            // is skipped.
            Assert.Equal(new[] { 3.0, 3 }, estatistica["MediasTurma"].Select(v => (double)v));
            // For the year, Português is (4 + 2 + 5) / 3 = 3.67 rounded to two decimals, and
            // Matemática stays 3.
            Assert.Equal(new[] { 3.67, 3 }, estatistica["MediasAno"].Select(v => (double)v));
            // With 2 as the third segment no subject comes back, although enrolment 1 has a term-2
            // mark. The year row publishes only the 1st term.
            Assert.Empty(Get("/api/estatistica/101/1/2/1")["Disciplinas"]);
            // This path is refused for the student's token.
            Assert.Equal(HttpStatusCode.Unauthorized, Status("/api/estatistica/102/1/1/1"));
        }
    }
}
