/*
 * Tests the student's qualification record for each cycle and course kind: first, second and third
 * cycle, secondary, CEF, vocational, professional and adult courses. Dados seeds the basic
 * database, makes the qualification views visible and reloads them. Tests that need the
 * professional or adult databases clear and fill them themselves. The expected values use the
 * decimal comma and dd/MM/yyyy dates. Several tests trace averages from the seeded component
 * marks.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The student's qualifications per cycle and course (api/habilitacao/...).</summary>
    [Collection("database")]
    public class HabilitacaoTests
    {
        /// <summary>
        /// Ana (student 1) has records of the 1st (2 subjects, years 2012-2015) and 3rd cycle (diploma, average 3.8), of the secondary
        /// course 2 (marks in ClassificacaoSecundario) and of CEF courses (course 4): a 3rd-cycle one, a type 5 one and a CFC one.
        /// The qualifications menu is visible for every teaching type.
        /// </summary>
        internal static void Dados()
        {
            LoginTests.Dados();
            // The views are reloaded into MenuAuthorizer after being set; the secondary test later
            // hides the ::4 view, and the secondary route then answers 401.
            MenusControllerTests.Views(("D80CDED0::1", true), ("D80CDED0::2", true), ("D80CDED0::3", true), ("D80CDED0::4", true));
            MenuAuthorizer.ReloadViewsConfiguration();
            Program.Clear(BdItem.Mensagens, "Escola", "NivelEnsino");
            Program.Clear(BdItem.basico, "Disciplina", "Curso", "Habilitacao", "HabilitacaoNota", "HabilitacaoModulo", "ClassificacaoSecundario", "TipoDisciplina");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (NomeExtenso, Ordem) VALUES ('Português', 1), ('Matemática', 2), ('Geografia', 3)");
            SQL.Execute(BdItem.basico, "INSERT INTO Curso (Nome, DecretoLei, Codigo_Interno, Fk_NivelEnsino) VALUES ('1.º Ciclo', '', 0, 3), " +
                "('Ciências e Tecnologias', 'DL 139/2012', 620, 5), ('Línguas e Humanidades', 'DL 55/2018', 640, 5), ('CEF Cozinha', '', 0, 4), ('Vocacional Informática', '', 0, 3)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO NivelEnsino (Pk_NivelEnsino, Designacao, Codigo) VALUES (3, 'Básico', 'Basico'), (5, 'Secundário', 'Secundario')");
            SQL.Execute(BdItem.basico, "INSERT INTO TipoDisciplina (Pk_TipoDisciplina, Componente, Grupo) VALUES (1, 'Geral', 'Trienal'), (4, 'Específica', 'Bienal')");
            // Habilitacao rows get ids 1 to 7 in this order. The three CEF rows carry the
            // component averages, ECT and PAF used by the CEF test, and the last row, for student
            // 2, has no conclusion date.
            SQL.Execute(BdItem.basico, "INSERT INTO Habilitacao (Fk_Aluno, Nivel, Fk_Curso, DataConclusao, DataDiploma, Livro, Folha, NotaMedia, NotaMediaComEF, NotaMediaAcessoComEF, " +
                "MediaSociocultural, MediaCientifica, MediaTecnologica, ECT, PAF) VALUES (1, 101, 1, '2016-06-30', NULL, NULL, NULL, 0, 0, 0, 0, 0, 0, 0, 0), " +
                "(1, 103, 1, '2021-06-30', '2021-07-15', 'L3', '12', 3.8, 0, 0, 0, 0, 0, 0, 0), (1, 104, 2, NULL, '2024-07-20', 'L7', '40', 0, 15.8, 158, 0, 0, 0, 0, 0), " +
                "(1, 106, 4, '2021-06-30', NULL, NULL, NULL, 0, 0, 0, 4, 3, 4, 4, 3), (1, 109, 4, '2023-06-30', NULL, NULL, NULL, 0, 0, 0, 14, 13, 15, 16, 12), " +
                "(1, 108, 4, '2025-06-30', NULL, NULL, NULL, 0, 0, 0, 12, 14, 0, 8, 15), (2, 106, 4, NULL, NULL, NULL, NULL, 0, 0, 0, 4, 3, 4, 4, 3)");
            // The blank Português marks for grades 1 to 3 (2012 to 2014) only give the first cycle
            // its school years. The 3rd-cycle exam '0' of record 4 comes back blank in the CEF
            // read.
            SQL.Execute(BdItem.basico, "INSERT INTO HabilitacaoNota (Fk_Habilitacao, Fk_Disciplina, AnoLectivo, AnoEscolar, Nota, Exame) VALUES " +
                "(1, 2, 2015, 4, 'Muito Bom', NULL), (1, 1, 2015, 4, 'Bom', NULL), (1, 1, 2012, 1, '', NULL), (1, 1, 2013, 2, '', NULL), (1, 1, 2014, 3, '', NULL), " +
                "(2, 1, 2019, 8, '4', NULL), (2, 1, 2020, 9, '4', '3'), (4, 1, 2019, 8, '3', NULL), (4, 1, 2020, 9, '4', '0'), (5, 1, 2022, 12, '15', '13'), (6, 3, 2023, 0, '14', NULL)");
            // Course 2: Português with 14 in the 10th grade and 16, exam 14, final 15 and CIF 15
            // in the 12th, and an external Geografia with only an exam.
            SQL.Execute(BdItem.basico, "INSERT INTO ClassificacaoSecundario (Fk_Aluno, Fk_Curso, AnoLectivo, AnoEscolar, Fk_Disciplina, Fk_TipoDisciplina, Nota, Exame, Final, CIF, Externo) VALUES " +
                "(1, 2, 2021, 10, 1, 1, '14', NULL, NULL, 0, false), (1, 2, 2023, 12, 1, 1, '16', '14', '15', 15, false), (1, 2, 2022, 11, 3, 4, '', '12', '12', 0, true)");
        }

        /// <summary>
        /// Parses the body as an object; routes that return lists are read with JArray.Parse
        /// inline.
        /// </summary>
        private static JObject Get(string rota, string token = null) => JObject.Parse(Program.Send("GET", "/api/habilitacao/" + rota, token: token ?? DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Ciclos_GiveEachSubjectsLevelsAndTheYearsEachGradeWasDone()
        {
            Dados();
            // A guardian's login token. It can read student 1's record but is refused for student
            // 2.
            var guardian = LoginTests.Token("mae@ex.pt", "segredo2");

            var primeiro = Get("primeiro/1", guardian);
            Assert.Equal("1.º Ciclo", (string)primeiro["Curso"]);
            // A missing first-cycle exam is shown as "--".
            Assert.Equal(new[] { "Português:Bom:--", "Matemática:Muito Bom:--" }, primeiro["Disciplinas"].Select(d => $"{d["NomeDisciplina"]}:{d["Nota"]}:{d["Exame"]}"));
            // Each stored school year becomes a year/next-year label, e.g. 2012 → 2012/2013.
            Assert.Equal(new[] { "2012/2013", "2013/2014", "2014/2015", "2015/2016" }, primeiro["AnosConclusao"].Select(a => (string)a["AnoLectivoTexto"]));

            var terceiro = Get("terceiro/1");
            Assert.Equal("4|4|3", string.Join("|", terceiro["Disciplinas"][0]["Nota8"], terceiro["Disciplinas"][0]["Nota9"], terceiro["Disciplinas"][0]["Exame"]));
            Assert.Equal("15/07/2021 L3 12 3,8", $"{terceiro["Diploma"]} {terceiro["Livro"]} {terceiro["Folha"]} {terceiro["Media"]}");
            // There is no grade-7 mark, so the first year entry is blank.
            Assert.Equal(new[] { "", "2019", "2020" }, terceiro["AnosConclusao"].Select(a => (string)a["AnoLectivo"]));

            var segundo = Get("segundo/1");
            // No second-cycle record exists; the list is empty, but the year slots are still
            // returned blank.
            Assert.Empty(segundo["Disciplinas"]);
            Assert.All(segundo["AnosConclusao"], a => Assert.Equal("", (string)a["AnoLectivo"]));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/habilitacao/primeiro/2", token: guardian).Status);
        }

        [Fact]
        public void Niveis_ListThePathsStepsLatestFirst()
        {
            Dados();
            Program.Clear(BdItem.profissional, "Turma", "Matricula");
            Program.Clear(BdItem.recorrentes, "Habilitacao");
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_Curso) VALUES ('TI1', 14, 2025, 1)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2025, now())");

            // Each step is reduced to the names of its true flags, so the expected list also
            // requires exactly one flag per step.
            var niveis = JArray.Parse(Program.Send("GET", "/api/habilitacao/niveis/1", token: DadosAplicacaoTests.TokenAna()).Body)
                .Select(n => string.Join(",", ((JObject)n).Properties().Where(p => (bool)p.Value).Select(p => p.Name)));

            Assert.Equal(new[] { "IsProfissional", "IsCEF_CFC", "IsSecundario", "IsCEF_5", "IsTerCiclo", "IsCEF_3Ciclo", "IsPriCiclo" }, niveis);
        }

        [Fact]
        public void Secundario_GivesTheCoursesRecord_AndShowsOnlyTheAveragesTheCourseAllows()
        {
            Dados();
            // Only course 2 has secondary marks for student 1.
            Assert.Equal("2:Ciências e Tecnologias", string.Join(",", JArray.Parse(Program.Send("GET", "/api/habilitacao/secundario/cursos/1", token: DadosAplicacaoTests.TokenAna()).Body)
                .Select(c => $"{c["Id"]}:{c["Nome"]}")));

            var hab = Get("secundario/1/2");
            // The empty 11th-grade Português cell stays blank. The conclusion year takes the short
            // form, e.g. 2023 → 2023/24, and Externo comes from the row.
            Assert.Equal(new[] { "Português|Geral|Trienal|14||16|15|14|15|2023/24|False", "Geografia|Específica|Bienal|||||12|12|2022/23|True" },
                hab["Disciplinas"].Select(d => string.Join("|", d["NomeDisciplina"], d["Componente"], d["Grupo"], d["Nota10"], d["Nota11"], d["Nota12"], d["CIF"], d["NotaExame"],
                    d["NotaFinal"], d["AnoConclusao"], d["Externo"])));
            Assert.Equal("2021|2023|15,8|158|20/07/2024", $"{hab["AnoLectivo10"]}|{hab["AnoLectivo12"]}|{hab["MediaFinalComEF"]}|{hab["MediaAcessoComEF"]}|{hab["DataDiploma"]}");
            Assert.True((bool)hab["ShowMediasSemEF"] && (bool)hab["ShowMediasAcesso"]);
            // After an Escola row is added, ShowMediasAcesso is expected false for the same
            // course.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif) VALUES ('Escola de testes', '500000000')");
            Assert.False((bool)Get("secundario/1/2")["ShowMediasAcesso"]);

            // A course from internal code 635 hides the averages without PE (no PAFC), and one under Decree-Law 55/2018 the access ones.
            var dl55 = Get("secundario/1/3");
            Assert.Empty(dl55["Disciplinas"]);
            Assert.False((bool)dl55["ShowMediasSemEF"] || (bool)dl55["ShowMediasAcesso"]);

            // Hiding only the ::4 view blocks the secondary route, while the first-cycle route
            // remains allowed.
            MenusControllerTests.Views(("D80CDED0::4", false));
            MenuAuthorizer.ReloadViewsConfiguration();
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/habilitacao/secundario/1/2", token: DadosAplicacaoTests.TokenAna()).Status);
            Assert.Equal(HttpStatusCode.OK, Program.Send("GET", "/api/habilitacao/primeiro/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Cef_MarksFollowTheCoursesRules()
        {
            Dados();

            // ECT and PAF passed (3 on the basic scale): a professional qualification, so no school mark; practical 0.7 ECT + 0.3 PAF.
            var terceiro = Get("cef/terceiro/1");
            // Practical mark 0.7 × 4 + 0.3 × 3 = 3.7. The exam '0' and the missing diploma date
            // come back blank.
            Assert.Equal("3,8||3,7|4||", $"{terceiro["ClassFinalCurso"]}|{terceiro["ClassEscolar"]}|{terceiro["MediaPratica"]}|{terceiro["Disciplinas"][0]["Nota9"]}|{terceiro["Disciplinas"][0]["NotaExame"]}|{terceiro["DataDipliomaPrettyPrint"]}");

            var quisex = Get("cef/quisex/1");
            // Practical mark 0.7 × 16 + 0.3 × 12 = 14.8.
            Assert.Equal("14,6|14,4|14,8|15|13", $"{quisex["MediaFinal"]}|{quisex["MediaAcesso"]}|{quisex["MediaPratica"]}|{quisex["Disciplinas"][0]["Nota12"]}|{quisex["Disciplinas"][0]["NotaExame"]}");

            // ECT below 10: no professional qualification, the school mark is the sociocultural and scientific mean.
            var cfc = Get("cef/quacfc/1");
            // ECT 8 and PAF 15 give 0.7 × 8 + 0.3 × 15 = 10.1; the school mark is the mean of 12
            // and 14, which is 13.
            Assert.Equal("13|10,1|Geografia:14", $"{cfc["ClassEscolar"]}|{cfc["MediaPratica"]}|{cfc["Disciplinas"][0]["NomeDisciplina"]}:{cfc["Disciplinas"][0]["Nota"]}");

            // Not concluded: no final mark.
            var rui = JObject.Parse(Program.Send("GET", "/api/habilitacao/cef/terceiro/2", token: LoginTests.Token("admin", "segredo3")).Body);
            // Student 2's record is read with an admin token, and its component averages are still
            // returned.
            Assert.Equal("||4", $"{rui["ClassFinalCurso"]}|{rui["ClassEscolar"]}|{rui["MediaSociocultural"]}");
            Assert.Empty(Get("cef/segundo/1")["Disciplinas"]);
        }

        [Fact]
        public void Vocacional_GivesTheCoursesSubjectsAndModules()
        {
            Dados();
            // Dados inserts seven qualification rows, so this one is expected to get id 8, which
            // the note and module rows below use.
            SQL.Execute(BdItem.basico, "INSERT INTO Habilitacao (Fk_Aluno, Nivel, Fk_Curso, DataConclusao, PAF, MediaCurso, MediaCursoDL139) VALUES (1, 111, 5, '2020-07-01', 4, 3.7, 3.5)");
            SQL.Execute(BdItem.basico, "INSERT INTO HabilitacaoNota (Fk_Habilitacao, Fk_Disciplina, Fk_TipoDisciplina, AnoEscolar, Nota, Exame) VALUES (8, 1, 1, 9, '3.5', '')");
            SQL.Execute(BdItem.basico, "INSERT INTO HabilitacaoModulo (Fk_Habilitacao, Fk_Disciplina, AnoEscolar, Designacao, Nota, DataNota) VALUES " +
                "(8, 1, 9, 'M2', '4', '2019-06-01'), (8, 1, 8, 'M1', '3', '2019-01-15')");

            Assert.Equal("5:Vocacional Informática", string.Join(",", JArray.Parse(Program.Send("GET", "/api/habilitacao/vocacional/cursos/1", token: DadosAplicacaoTests.TokenAna()).Body)
                .Select(c => $"{c["Id"]}:{c["Nome"]}")));
            var hab = Get("vocacional/1/5");
            // Averages in points are ten times the stored average, e.g. 3.7 → 37. The July 2020
            // conclusion falls in 2019/2020, and course 5 is level 3, so IsBasico is true.
            Assert.Equal("2019/2020|01/07/2020|4|37|35|True", $"{hab["AnoLectivoConclusao"]}|{hab["DataConclusao"]}|{hab["PAF"]}|{hab["MediaCursoEmPontos"]}|{hab["MediaCursoDL139EmPontos"]}|{hab["IsBasico"]}");
            // Modules come in school-year order, so M1 (8.º) precedes M2 even though it was
            // inserted second.
            Assert.Equal("Português|Geral|3,5|M1 8.º 3 15/01/2019,M2 9.º 4 01/06/2019", string.Join("|", hab["Disciplinas"][0]["NomeDisciplina"], hab["Disciplinas"][0]["Componente"],
                hab["Disciplinas"][0]["Media"], string.Join(",", hab["Disciplinas"][0]["Modulos"].Select(m => $"{m["NomeModulo"]} {m["Ano"]} {m["Nota"]} {m["Data"]}"))));
            // A course with no vocational record gives null Disciplinas, not an empty list.
            Assert.Equal(JTokenType.Null, Get("vocacional/1/2")["Disciplinas"].Type);
        }

        [Fact]
        public void Profissional_GivesTheCoursesModules_HidingMarksOfUnpublishedTerms()
        {
            Dados();
            Program.Clear(BdItem.profissional, "Curso", "Turma", "Matricula", "Disciplina", "TurmaDisciplina", "Modulo", "ModuloAvaliacao", "LinhaMatricula", "Habilitacao", "AnoLectivo", "Configuracao");
            // Only term 1 is published. The 2025-02-15 mark of module 2 falls after P2DataInicio,
            // so its mark and date are expected blank, while the 2023 equivalence stays visible.
            SQL.Execute(BdItem.profissional, "INSERT INTO AnoLectivo (Ano, Activo, P1DataInicio, P2DataInicio, P3DataInicio, P3DataFim, PublicarNotas1P) VALUES (2024, true, '2024-09-15', '2025-01-06', '2025-04-22', '2025-06-30', true)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Curso (Designacao, AnoInicio, AnoFim) VALUES ('Técnico de Informática', 2022, 2025)");
            // Class years 14 and 16 are shown as 10.º and 12.º.
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_Curso) VALUES ('TI1', 14, 2022, 1), ('TI3', 16, 2024, 1)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2022, now()), (1, 2, 2024, now())");
            SQL.Execute(BdItem.profissional, "INSERT INTO Disciplina (NomeExtenso) VALUES ('Programação')");
            SQL.Execute(BdItem.profissional, "INSERT INTO TurmaDisciplina (Fk_Turma, Fk_Disciplina) VALUES (2, 1)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Modulo (Fk_Disciplina, Numero, Designacao) VALUES (1, 1, 'Algoritmia'), (1, 2, 'Bases de dados')");
            SQL.Execute(BdItem.profissional, "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data, Equivalencia) VALUES (1, 1, '14', '2023-01-20', true), (2, 2, '18', '2025-02-15', false)");
            SQL.Execute(BdItem.profissional, "INSERT INTO LinhaMatricula (Fk_Matricula, Fk_Disciplina, ClassificacaoFinal) VALUES (2, 1, 16)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Habilitacao (Fk_Matricula, Pap, MediaCurso, AnoLectivoConclusao, DataCartaCurso) VALUES (2, 17, 16.1, '2024', '2025-07-20')");

            var curso = JArray.Parse(Program.Send("GET", "/api/habilitacao/profissional/cursos/1", token: DadosAplicacaoTests.TokenAna()).Body).Single();
            // The course id is a dash-separated key that is passed back unchanged to the detail
            // route.
            Assert.Equal("1-1-2022-0-0-2-2024-2022-2025:Técnico de Informática", $"{curso["Id"]}:{curso["Nome"]}");

            var hab = Get("profissional/1/" + curso["Id"]);
            // The stored conclusion year 2024 becomes 2024/2025. The subject's final mark comes
            // from LinhaMatricula.
            Assert.Equal("17|16,1|2024/2025|20/07/2025|Programação:16", $"{hab["PAP"]}|{hab["MediaCurso"]}|{hab["AnoLectivoConclusao"]}|{hab["DataCartaCurso"]}|{hab["Disciplinas"][0]["NomeDisciplina"]}:{hab["Disciplinas"][0]["ClassFinal"]}");
            Assert.Equal(new[] { "1 - Algoritmia|10.º|14|2023-01-20|True", "2 - Bases de dados|12.º|||False" },
                hab["Disciplinas"][0]["Modulos"].Select(m => string.Join("|", m["NomeModulo"], m["Ano"], m["Nota"], m["Data"], m["NotaEquivalencia"])));

            // A key that matches no enrolment gives an empty list and a blank average instead of
            // an error.
            var outro = Get("profissional/1/9-0-0-0-0-0-0-0-0");
            Assert.Empty(outro["Disciplinas"]);
            Assert.Equal("", (string)outro["MediaCurso"]);
        }

        [Fact]
        public void Recorrente_GivesTheCoursesSubjectsInOrderWithTheirModules()
        {
            Dados();
            Program.Clear(BdItem.recorrentes, "Curso", "Disciplina", "Habilitacao", "HabilitacaoDisciplina", "HabilitacaoModulo");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Curso (Designacao) VALUES ('EFA Secundário')");
            // Ordem puts Ciência before Cidadania even though Cidadania was inserted first, and
            // the expected lines follow Ordem.
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Disciplina (Designacao, Ordem) VALUES ('Cidadania', 2), ('Ciência', 1)");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Habilitacao (Fk_Aluno, Fk_Curso, AnoLectivoConclusao, DataCartaCurso, MediaCurso, MediaAcessoES) VALUES (1, 1, '2019', '2020-07-01', 14.5, 145)");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO HabilitacaoDisciplina (Fk_Habilitacao, Fk_Disciplina, Fk_Componente, ClassificacaoFinal) VALUES (1, 1, 1, 15), (1, 2, 2, 14)");
            // The first module has no date and is shown with a blank one; AprovacaoAdm passes
            // through as True or False.
            SQL.Execute(BdItem.recorrentes, "INSERT INTO HabilitacaoModulo (Fk_HabilitacaoDisciplina, Designacao, Nota, DataNota, NotaEquivalencia, AprovacaoAdm) VALUES (1, 'CP1', 15, NULL, true, false), (2, 'STC5', 14, '2020-02-02', false, true)");

            Assert.Equal("1:EFA Secundário", string.Join(",", JArray.Parse(Program.Send("GET", "/api/habilitacao/recorrente/cursos/1", token: DadosAplicacaoTests.TokenAna()).Body)
                .Select(c => $"{c["Id"]}:{c["Nome"]}")));
            var hab = Get("recorrente/1/1");
            // Averages use the decimal comma, and the conclusion year 2019 becomes 2019/2020.
            Assert.Equal("14,5|145|2019/2020|01/07/2020", $"{hab["MediaFinalCurso"]}|{hab["MediaFinalCursoPontos"]}|{hab["AnoLectivoConclusao"]}|{hab["DataCartaCurso"]}");
            // Component ids map to letters here: the Ciência row (component 2) shows E and the
            // Cidadania row (component 1) shows G.
            Assert.Equal(new[] { "Ciência|E|14|STC5 14 02/02/2020 True", "Cidadania|G|15|CP1 15  False" }, hab["Disciplinas"].Select(d => string.Join("|", d["NomeDisciplina"], d["Formacao"],
                d["ClassFinal"], string.Join(",", d["Modulos"].Select(m => $"{m["NomeModulo"]} {m["Nota"]} {m["Data"]} {m["AprovacaoAdm"]}")))));
            // As with the vocational route, an unknown course gives null Disciplinas.
            Assert.Equal(JTokenType.Null, Get("recorrente/1/2")["Disciplinas"].Type);
        }
    }
}
