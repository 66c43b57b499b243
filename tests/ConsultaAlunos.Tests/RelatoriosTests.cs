/*
 * Checks the report routes under api/relatorios, and the portal's request routes, against one data
 * set that Dados loads into six databases. Relatorio sends a report request, with Ana's token by
 * default, and returns either the PDF decoded to text or, when there is no rpt field, the warning,
 * so every assertion is a substring or equality check on plain text. Report paths give the code,
 * then the enrolment, then the teaching type (1 regular, 2 vocational, 3 recurrent) and, for term
 * reports, the period. Each test calls Dados first, and some then delete rows or change settings.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The api/relatorios reports (a PDF of the report's data, or the code's own warning) and the portal requests.</summary>
    [Collection("database")]
    public class RelatoriosTests
    {
        /// <summary>
        /// Checked with Contains, so only the start of the refusal for an unpublished period is
        /// fixed here.
        /// </summary>
        private const string Oculto = "Não é possivel imprimir";
        private const string SemRegistos = "Não existem registos para imprimir.";

        /// <summary>
        /// Ana (student 1) in 2024: regular enrolment 1 (8º A, 1st term published with its syntheses, 3rd term too; marks of the
        /// term and of its interim, absences, team summaries), 3 (3º B, 2019), 4 (9º C, 2025) and 5 (8º S, by semesters);
        /// vocational enrolment 1 (1.º TI) and 3 (1.º TS, by semesters); recurrent enrolment 1. Rui (student 2) has enrolment 2.
        /// </summary>
        internal static void Dados()
        {
            // Builds on LoginTests.Dados, whose students, classes and enrolments are kept:
            // basico's Turma and Matricula are not cleared, so the classes inserted below get ids
            // 2 to 4 and the enrolments 3 to 5.
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Escola", "AnoLectivo", "NivelEnsino", "NomeAnoEscolar", "Professor", "EncarregadoEducacao", "Parentesco",
                "OrganizacaoPeriodo", "M_RoteiroSybenia", "M_RoteiroSybeniaDetalhe");
            Program.Clear(BdItem.misi, "T_Codigos_Postais", "Freguesias_Misi");
            Program.Clear(BdItem.basico, "Configuracao", "Disciplina", "AvaliacaoPeriodo", "AvaliacaoDominio", "EquipaPedagogicaSintese", "Alinea", "Horario",
                "Sumario", "TipoRequerimento", "MatriculaDisciplina", "ManualEscolar", "AverbamentoAngola", "RenovacaoMatricula");
            Program.Clear(BdItem.profissional, "AnoLectivo", "Configuracao", "Curso", "Turma", "Matricula", "Disciplina", "TurmaDisciplina", "Modulo",
                "ModuloAvaliacao", "SinteseDisciplina", "SinteseAluno", "ParametroAvaliacao", "ParametroAvaliacaoNota", "Horario", "Escola");
            Program.Clear(BdItem.recorrentes, "AnoLectivo", "Turma", "Matricula", "Disciplina", "Horario");
            Program.Clear(BdItem.imagens, "PedidosConsulta");
            // The calendar shared by Mensagens and the vocational database: three terms, an
            // interim in the first, period 1 active and its marks published.
            const string datas = "(P1DataInicio, P1Intercalar, P1DataFim, P2DataInicio, P2DataFim, P3DataInicio, P3DataFim, Ano, AnoLectivo, Activo, PeriodoActivo, PublicarNotas1P) " +
                "VALUES ('2024-09-16', '2024-11-08', '2024-12-17', '2025-01-06', '2025-04-04', '2025-04-22', '2025-06-20', 2024, '2024/2025', true, 1, true)";
            // The semester setup for class S and for vocational class TS: period 1 is the first
            // semester, 2 is its interim and 3 is the second semester. ConfigExtra publishes only
            // periods 1 and 2, which is why period 3 is refused in the semester test.
            const string semestres = "{\"ConfigMomentosAvTurma\":{\"IdOrganizacao\":1,\"Periodos\":[" +
                "{\"Id\":1,\"Designacao\":\"1.o Semestre\",\"Inicio\":\"2024-09-16\",\"Fim\":\"2025-01-31\",\"PeriodoClassico\":1}," +
                "{\"Id\":2,\"Designacao\":\"1.o Semestre - Intercalar\",\"Inicio\":\"2024-09-16\",\"Fim\":\"2024-11-15\",\"PeriodoClassico\":1,\"Intercalar\":true,\"IdOrganizacaoPeriodoBase\":1,\"DesignacaoExtensaIntercalarCurta\":\"1.o Sem. Int.\"}," +
                "{\"Id\":3,\"Designacao\":\"2.o Semestre\",\"Inicio\":\"2025-02-03\",\"Fim\":\"2025-06-20\",\"PeriodoClassico\":3}]," +
                "\"ConfigExtra\":[{\"IdPeriodo\":1,\"Publicar\":true,\"PublicarSinteses\":true},{\"IdPeriodo\":2,\"Publicar\":true,\"PublicarSinteses\":true}]}}";

            // OrganizacaoPeriodo repeats the three semester periods as rows. Guardian 1 and
            // student 1 point at postal code 1 and parish 1, which the reports print as 1000 - 001
            // - Lisboa and Arroios.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif, LocalidadeImpressao, AnoInicialSemestres) VALUES ('Escola do Vale', '600000001', 'Lisboa', 2024);" +
                "INSERT INTO AnoLectivo " + datas + ";" +
                "INSERT INTO NivelEnsino (Designacao, Codigo) VALUES ('Pre-Escolar', 'PreEscolar'), ('1.o Ciclo', 'PrimeiroCiclo'), ('2.o Ciclo', 'SegundoCiclo'), ('3.o Ciclo', 'TerceiroCiclo'), ('Secundario', 'Secundario');" +
                "INSERT INTO NomeAnoEscolar (Pk_NomeAnoEscolar, Fk_NivelEnsino, Designacao, NomeAbreviadoParaTurma) VALUES (7, 2, '3', '3º'), (12, 4, '8', '8º'), (13, 4, '9', '9º'), (14, 5, '10', '10º');" +
                "INSERT INTO Professor (Nome, NomeReduzido) VALUES ('Joana Pereira Costa', 'J. Costa'), ('Carlos Mendes', 'C. Mendes');" +
                "INSERT INTO Parentesco (Designacao) VALUES ('Mae');" +
                "INSERT INTO EncarregadoEducacao (Fk_Parentesco, Nome, Residencia, Fk_CodigoPostal, Email) VALUES (1, 'Maria Silva', 'Rua das Flores 3', 1, 'mae@ex.pt');" +
                "UPDATE IdentAluno SET Residencia = 'Rua das Flores 3', Mae = 'Maria Silva', Id_Naturalidade = 1, Fk_FreguesiaNaturalidade = 1, Id_TipoDocIdent = 1, OutroDocIdent = '12345678', Id_Codigo_Postal = 1, EmailEE = 'mae@ex.pt' WHERE Pk_IdentAluno = 1;" +
                "INSERT INTO OrganizacaoPeriodo (Fk_Organizacao, Designacao, Inicio, Fim, PeriodoClassico, Intercalar, IdOrganizacaoPeriodoBase) VALUES (1, '1.o Semestre', '2024-09-16', '2025-01-31', 1, false, 0)," +
                "(1, '1.o Semestre - Intercalar', '2024-09-16', '2024-11-15', 1, true, 1), (1, '2.o Semestre', '2025-02-03', '2025-06-20', 3, false, 0);" +
                "INSERT INTO M_RoteiroSybenia (Fk_Turma, Fk_Disciplina, Fk_Modulo) VALUES (1, 1, 2);" +
                "INSERT INTO M_RoteiroSybeniaDetalhe (Fk_RoteiroSybenia, Ordem, Objetivo, Descritores, Instrumentos) VALUES (1, 1, 'Configurar uma rede', '[{\"descricao\":\"Liga os equipamentos\",\"nivel\":\"Bom\"}]', '[\"Ficha pratica\"]')");
            SQL.Execute(BdItem.misi, "INSERT INTO T_Codigos_Postais (Codigo, CP3, Localidade) VALUES ('1000', '001', 'Lisboa'); INSERT INTO Freguesias_Misi (Freguesia) VALUES ('Arroios')");
            // Class 1 becomes year 12 (8º), with teacher 1 as director, and publishes term 1, its
            // interim, their syntheses and term 3, but not term 2. Its enrolment 1 has PT 4 and
            // MAT 5 in term 1, an interim PT 3 and PT 5 in term 3, two PT absences (one justified)
            // and one MAT absence in November.
            SQL.Execute(BdItem.basico, "INSERT INTO Configuracao (Fk_Escola, TotalAulasFaltasPorPeriodo) VALUES (1, true);" +
                "UPDATE Turma SET Fk_Ano = 12, Fk_DirectorTurma = 1, DadosExtra = '{\"ConfigTurmaAvaliacao\":{\"Publicar1P\":true,\"Publicar1PIntercalar\":true,\"PublicarSinteses1P\":true," +
                "\"PublicarSintesesIntercalares1P\":true,\"Publicar3P\":true,\"PublicarSinteses3P\":true}}' WHERE Pk_Turma = 1;" +
                "UPDATE Matricula SET Fk_Nivel = 12, Fk_EncarregadoEducacao = 1, Mencao = 'Transitou' WHERE Pk_Matricula = 1;" +
                "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, DadosExtra) VALUES ('B', 7, 2019, NULL), ('C', 13, 2025, NULL), ('S', 12, 2024, @p0);" +
                "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula, Fk_Nivel) VALUES (1, 2, 2019, now(), 7), (1, 3, 2025, now(), 13), (1, 4, 2024, now(), 12);" +
                "INSERT INTO Disciplina (Designacao, Abreviatura, Ordem) VALUES ('Portugues', 'PT', 1), ('Matematica', 'MAT', 2);" +
                "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Turma, Fk_Disciplina, Periodo, Intercalar, Classificacao, Mencao, SinteseDescritiva, AulasPrevistas, AulasDadas) VALUES " +
                "(1, 1, 1, 1, false, '4', 'Bom', 'Le com fluencia.', 52, 50), (1, 1, 2, 1, false, '5', 'Muito Bom', 'Resolve problemas.', 65, 63)," +
                "(1, 1, 1, 1, true, '3', 'Suficiente', 'Progride na escrita.', 26, 25), (1, 1, 1, 3, false, '5', 'Muito Bom', 'Concluiu o ano.', 40, 40)," +
                "(3, 2, 1, 3, false, 'Muito Bom', '', '', 0, 0), (5, 4, 1, 1, false, '3', 'Suficiente', 'Semestre regular.', 70, 68);" +
                "INSERT INTO AvaliacaoDominio (Fk_AvaliacaoPeriodo, Dominio, Classificacao, Ordem) VALUES (1, 'Oralidade', 'Bom', 1);" +
                "INSERT INTO EquipaPedagogicaSintese (Fk_Matricula, Periodo, Intercalar, ApreciacaoGlobal) VALUES (1, 1, false, 'Aluna empenhada.'), (1, 1, true, 'Bom inicio de ano.'), (5, 1, false, 'Semestre com progressos.');" +
                "INSERT INTO Alinea (Fk_Nivel, Texto, Ordem) VALUES (12, 'A - Aulas previstas', 1);" +
                "INSERT INTO Falta (Fk_Matricula, Fk_Disciplina, Data, Justificada, Hora) VALUES (1, 1, '2024-10-02', true, '09:00'), (1, 1, '2024-10-09', false, '09:00'), (1, 2, '2024-11-20', false, '10:00');" +
                "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 1, 1, '09:00', '09:50');" +
                "INSERT INTO AverbamentoAngola (Fk_Matricula, Fk_Turma, Momento, Averbamento) VALUES (1, 1, 1, 1);" +
                "INSERT INTO RenovacaoMatricula (Fk_Matricula, ModifiedOn, Observacoes, NomeIrmao) VALUES (1, now(), 'Pretende continuar', 'Pedro Silva');" +
                "INSERT INTO ManualEscolar (AnoLectivo, Fk_Ano, Disciplina, Titulo, Editora) VALUES (2024, 12, 'Portugues', 'Palavras 8', 'Editora X'), (2024, 13, 'Portugues', 'Palavras 9', 'Editora X');" +
                "INSERT INTO TipoRequerimento (Designacao, Activo) VALUES ('Anulacao de matricula a disciplinas', true), ('Certidao de matricula', true), ('Tipo antigo', false);" +
                "INSERT INTO MatriculaDisciplina (Fk_Matricula, Fk_Disciplina) VALUES (1, 1), (1, 2)", semestres);
            // Vocational data: class TI (id 1) holds Ana's enrolment 1 and Rui's enrolment 2, and
            // class TS (id 2) holds Ana's enrolment 3 under the semester setup. Ana's module marks
            // are 14 and 7 in TI and 17 in TS; syntheses are keyed by codes such as PERI#1 or
            // SEME#2, each with an interim flag.
            SQL.Execute(BdItem.profissional, "INSERT INTO Escola (NomeImpressao) VALUES ('Escola do Vale');" +
                "INSERT INTO AnoLectivo " + datas + "; INSERT INTO Configuracao (Fk_Escola, AnoCurricular123, OrdemNaturalModulos) VALUES (1, true, true);" +
                "INSERT INTO Curso (Designacao, AnoInicio, AnoFim) VALUES ('Tecnico de Informatica', 2024, 2027);" +
                "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_DirectorTurma, Fk_Curso, DadosExtra) VALUES ('TI', 14, 2024, 1, 1, '{\"ConfigTurmaAvaliacao\":{\"Publicar1P\":true," +
                "\"PublicarSinteses1P\":true,\"Publicar1PIntercalar\":true,\"PublicarSintesesIntercalares1P\":true,\"Inicio1P\":\"2024-09-16\",\"Fim1P\":\"2024-12-17\",\"Intercalar1P\":\"2024-11-08\"}}'), ('TS', 14, 2024, 1, 1, @p0);" +
                "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula, EncarregadoEducacao) VALUES (1, 1, 2024, now(), 1), (2, 1, 2024, now(), 0), (1, 2, 2024, now(), 1);" +
                "INSERT INTO Disciplina (Designacao, Abreviatura, Ordem, NomeExtenso) VALUES ('Redes', 'RED', 1, 'Redes de Comunicacao');" +
                "INSERT INTO TurmaDisciplina (Fk_Turma, Fk_Disciplina, Tempos) VALUES (1, 1, 120), (2, 1, 100);" +
                "INSERT INTO Modulo (Fk_Disciplina, Numero, Designacao) VALUES (1, 1, 'Fundamentos de redes'), (1, 2, 'Redes locais');" +
                "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data) VALUES (1, 1, '14', '2024-10-15'), (1, 2, '7', '2024-11-20'), (3, 1, '17', '2024-10-20');" +
                "INSERT INTO SinteseDisciplina (Fk_Matricula, Fk_Disciplina, Periodo, Intercalar, Sintese) VALUES (1, 1, 'PERI#1', false, 'Domina as redes.');" +
                "INSERT INTO SinteseAluno (Fk_Matricula, Periodo, Intercalar, Observacoes) VALUES (1, 'PERI#1', false, 'Periodo positivo.'), (1, 'PERI#1', true, 'Bom arranque do curso.')," +
                "(3, 'SEME#1', false, 'Semestre concluido.'), (3, 'SEME#2', true, 'Intercalar do semestre.');" +
                "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 2, 3, '14:00', '15:30')", semestres);
            // Recurrent data: one class, R1, with Ana's enrolment 1 and one Ingles lesson on day
            // 4.
            SQL.Execute(BdItem.recorrentes, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo) VALUES (2024, '2024/2025', true);" +
                "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_DirectorTurma) VALUES ('R1', 15, 2024, 2); INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now());" +
                "INSERT INTO Disciplina (Designacao, Abreviatura) VALUES ('Ingles', 'ING'); INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 2, 4, '19:00', '20:30')");
        }

        /// <summary>The report's PDF as text, or the warning when there is none.</summary>
        private static string Relatorio(string path, string token = null, string json = null)
        {
            // GET when there is no JSON body and POST otherwise; every report route must answer
            // 200, even when it only returns a warning.
            var (status, body, _) = Program.Send(json == null ? "GET" : "POST", "/api/relatorios/" + path, json, token ?? DadosAplicacaoTests.TokenAna());
            Assert.Equal(HttpStatusCode.OK, status);
            var resposta = JObject.Parse(body);
            var pdf = (string)resposta["rpt"];
            // ISO-8859-1 maps each byte to exactly one character, so the binary PDF always decodes
            // and its plain-text parts can be searched.
            return pdf == null ? (string)resposta["Aviso"] : Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(pdf));
        }

        private static void Contem(string texto, params string[] partes)
        {
            foreach (var parte in partes) Assert.Contains(parte, texto);
        }

        [Fact]
        public void TermReports_PrintThePeriodsMarksSynthesesAndAbsences()
        {
            Dados();
            // These six term reports all print the student, a subject and the team summary for
            // enrolment 1's term 1.
            foreach (var codigo in new[] { "CS03", "CS04", "CS05", "CS08", "CS09", "CS15" })
                Contem(Relatorio(codigo + "/1/1/1"), "Ana Silva", "Portugues", "Aluna empenhada.");

            // Ano: 8º Ano comes from class 1's year 12.
            Contem(Relatorio("CS03/1/1/1"), "Le com fluencia.", "F_Total: 2", "Alineas: A - Aulas previstas", "Ano: 8º Ano");
            // Classif_Disc and Transitou come from the term marks and from the enrolment's Mencao.
            Contem(Relatorio("CS05/1/1/1"), "Dominio: Oralidade", "Classif_Disc: 5", "Transitou");
            // The interim reports read the interim marks, syntheses and team summary.
            foreach (var codigo in new[] { "CS03A", "CS03C", "CS04A", "CS04C", "CS05A", "CS05C", "CS08A", "CS09A", "CS15A" })
                Contem(Relatorio(codigo + "/1/1/1"), "Ana Silva", "Progride na escrita.", "Bom inicio de ano.");
        }

        [Fact]
        public void Reports_RefuseUnpublishedPeriodsAndOtherStudentsEnrolments()
        {
            Dados();
            // Term 2 of class 1 is not published, so each of these reports is refused.
            foreach (var codigo in new[] { "CS03", "CS03A", "CS03C", "CS04A", "CS04C", "CS05", "CS05A", "CS05C", "CS09", "CS10", "CS10B", "CS15", "CS15A", "CS22" })
                Assert.Contains(Oculto, Relatorio(codigo + "/1/1/2"));
            // CS04 has its own refusal text for the same case.
            Assert.Contains("Ainda não é possível imprimir a Ficha de Avaliação.", Relatorio("CS04/1/1/2"));

            // Enrolment 2 is Rui's in both the regular and the vocational data, so Ana's token
            // gets 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/relatorios/CS03/2/1/1", token: DadosAplicacaoTests.TokenAna()).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/relatorios/CS11/2/2", token: DadosAplicacaoTests.TokenAna()).Status);
            // A published period with no marks, a student without overdue modules and CS07 (never printed) get the "no records" warning.
            SQL.Execute(BdItem.basico, "DELETE FROM AvaliacaoPeriodo WHERE Periodo = 3");
            Assert.Equal(SemRegistos, Relatorio("CS05/1/1/3"));
            // Without the mark of 7, CS17 has no module to list for Ana's vocational enrolment 1.
            SQL.Execute(BdItem.profissional, "DELETE FROM ModuloAvaliacao WHERE Fk_Modulo = 2");
            Assert.Equal(SemRegistos, Relatorio("CS17/1/2"));
            Assert.Equal(SemRegistos, Relatorio("CS07/1/1"));
        }

        [Fact]
        public void YearRecords_AreGivenOnlyForTheirSchoolYears()
        {
            Dados();
            // CS01 takes enrolment 1 (8º): one justified and one unjustified Portugues absence,
            // and the classification 4.
            Contem(Relatorio("CS01/1/1"), "Ana Silva", "disciplina: Portugues | classificacao: 4 | fjustificadas: 1 | finjustificadas: 1");
            // CS02 takes enrolment 3, class B of 2019 in year 3º.
            Contem(Relatorio("CS02/3/1"), "Turma: B", "classificacao: Muito Bom");
            // Enrolment 4 is 9º C of 2025, printed as the school year 2025/2026.
            Contem(Relatorio("CS06/4/1"), "Ana Silva", "Turma: 9º C", "AnoLetivo: 2025/2026");

            // Each code refuses an enrolment outside its years: 3º for CS01, and 8º for CS02 and
            // CS06.
            Assert.Equal("O relatório está apenas disponível do 4º ao 8º ano.", Relatorio("CS01/3/1"));
            Assert.Equal("O relatório está apenas disponível do PRE ao 3º nivel.", Relatorio("CS02/1/1"));
            Assert.Equal("O relatório está apenas disponível para o 9º ano.", Relatorio("CS06/1/1"));
        }

        [Fact]
        public void VocationalReports_PrintTheModulesSynthesesAndObservations()
        {
            Dados();
            foreach (var codigo in new[] { "CS10", "CS10B" })
                Contem(Relatorio(codigo + "/1/2/1"), "Tecnico de Informatica", "Turma: 1.º TI", "Disciplina: Redes | Horas: 90 | Modulos: M1 - 14 | Media: 14 | Sintese: Domina as redes.",
                    "Observacoes: Periodo positivo.", "DiretorTurma: J. Costa");
            // CS11 prints the guardian of enrolment 1, with postal code 1 shown as 1000 - 001 -
            // Lisboa.
            Contem(Relatorio("CS11/1/2"), "NomeAluno: Ana Silva", "NomeEE: Maria Silva", "ParentescoEE: Mae", "LocalidadeEE: 1000 - 001 - Lisboa");
            // CS17 lists Redes locais, the module marked 7.
            Contem(Relatorio("CS17/1/2"), "nomemodulo: Redes locais", "NumeroProcesso: 101");
            // Period 1 of CS22 is the term-1 interim, so the report prints the interim
            // observations.
            Contem(Relatorio("CS22/1/2/1"), "Periodo: 1.º Intercalar", "nomemodulo: Fundamentos de redes | nota: 14", "Bom arranque do curso.");
        }

        [Fact]
        public void SemesterClasses_PrintTheMomentsTheyPublish()
        {
            Dados();
            // With UsaSemestres on, enrolment 5 in class S follows the semester setup and prints
            // 1.o Semestre.
            SQL.Execute(BdItem.Mensagens, "UPDATE Escola SET UsaSemestres = true");
            foreach (var codigo in new[] { "CS03", "CS03C", "CS04", "CS05", "CS15" })
                Contem(Relatorio(codigo + "/5/1/1"), "1.o Semestre", "Semestre regular.", "Semestre com progressos.");
            // Period 3, the second semester, is not in ConfigExtra and so is refused.
            Assert.Contains(Oculto, Relatorio("CS03/5/1/3"));

            // Vocational enrolment 3 is in class TS: its module mark of 17 and its SEME#1
            // observation.
            Contem(Relatorio("CS10/3/2/1"), "Periodo: 1.o Semestre", "Modulos: M1 - 17", "Semestre concluido.");
            // Period 2 is the interim, printed under its short name 1.o Sem. Int. with the SEME#2
            // interim observation.
            Contem(Relatorio("CS22/3/2/2"), "Periodo: 1.o Sem. Int.", "Intercalar do semestre.");
        }

        [Fact]
        public void CS05Angola_PrintsTheThirdTrimester()
        {
            Dados();
            // The program reads the setting from the configuration ConfigurationManager holds (the test config, a copy of Web.config's).
            var sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (Configuration)sistema.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sistema);
            void Angola(string valor) => config.AppSettings.Settings["Angola"].Value = valor;
            Angola("1");
            try
            {
                // With Angola on, CS05Angola prints term 3 as 3.º Trimestre, with its PT synthesis
                // Concluiu o ano.
                Contem(Relatorio("CS05Angola/1/1"), "Periodo: 3.º Trimestre", "AnoLetivo: 2024", "Concluiu o ano.", "Transita");
            }
            finally
            {
                // Resetting in finally keeps a failing assertion from leaving Angola on for the
                // tests that follow.
                Angola("0");
            }
        }

        [Fact]
        public void AttendanceAndTimetable_OfTheEnrolment()
        {
            Dados();
            // Absences between 1 September and 31 October 2024: both Portugues absences in October
            // fall in range, and the MAT absence of 20/11/2024 does not.
            var faltas = Relatorio("CS13/1/2024-09-01/2024-10-31");
            // The director prints as first and last name only: Joana Pereira Costa gives Joana
            // Costa.
            Contem(faltas, "Turma: 8º A", "DiretorTurma: Joana Costa", "Data: 02/10/2024", "Faltas: Injustificada");
            Assert.DoesNotContain("20/11/2024", faltas);

            // The path is enrolment, type, then a date in the week. DiaSemana 1 prints under
            // 2feira, 3 under 4feira and 4 under 5feira, each read from its own type's database.
            Contem(Relatorio("CS14/1/1/2024-09-23"), "Disciplina_2feira: PT", "Professor: Joana Pereira Costa");
            Contem(Relatorio("CS14/1/2/2024-09-23"), "Disciplina_4feira: RED", "Turma: 1.º TI");
            Contem(Relatorio("CS14/1/3/2024-09-23"), "Disciplina_5feira: ING", "Turma: R1");
        }

        [Fact]
        public void StudentSheets_RenewalAndIdentity()
        {
            Dados();
            // CS16 is the renewal sheet for enrolment 1, with the sibling and remarks from the
            // RenovacaoMatricula row.
            Contem(Relatorio("CS16/1"), "NomeAluno: Ana Silva", "NomeIrmao: Pedro Silva", "Observacoes: Pretende continuar", "AnoAnterior: 8º", "Naturalidade: Arroios");
            // The third segment is the teaching type and the last is the year: 12 prints as 8.º,
            // and vocational 14 as 1.º.
            Contem(Relatorio("CS23/1/1/1/2024/12"), "Ano: 8.º", "Naturalidade: Arroios", "NumeroDocIdent: 12345678", "IsProfissional: False");
            Contem(Relatorio("CS23/1/1/2/2024/14"), "Ano: 1.º", "IsProfissional: True");
            // For type 3, the same year gives the no-records warning.
            Assert.Equal(SemRegistos, Relatorio("CS23/1/1/3/2024/14"));
        }

        [Fact]
        public void TextbooksAndRoadmap_AreListed()
        {
            Dados();
            // Textbooks are listed for 2024 and year 12 only, so year 13's Palavras 9 is left out.
            var manuais = Relatorio("CS18/2024/12");
            Contem(manuais, "AnoLetivo: 2024/2025", "titulo: Palavras 8");
            Assert.DoesNotContain("Palavras 9", manuais);
            // CS19 reads the roadmap row for class 1, subject 1 and module 2, and the descriptor
            // in its JSON.
            Contem(Relatorio("CS19/1"), "Modulo: 2 - Redes locais", "Competencia: Configurar uma rede", "DescritorDesempenho: Liga os equipamentos");
        }

        [Fact]
        public void Requests_AreFiledPrintedListedAndPrintedAgain()
        {
            Dados();
            // Requests are filed with the guardian's own login, not with Ana's token.
            var token = LoginTests.Token("mae@ex.pt", "segredo2");
            string Get(string path) => Program.Send("GET", path, token: token).Body;

            // Tipo antigo is inactive and is not offered.
            Assert.Equal(new[] { "Anulacao de matricula a disciplinas", "Certidao de matricula" }, JArray.Parse(Get("/api/eb020/tiposRequerimento")).Select(x => (string)x["Designacao"]));
            // Enrolment 1's subjects come back with Matematica first, although Portugues has the
            // lower Ordem.
            Assert.Equal(new[] { "Matematica|8º A", "Portugues|8º A" }, JArray.Parse(Get("/api/s08/disciplinas/1")).Select(x => x["Disciplinas"] + "|" + x["Turma"]));

            // Type 1 with IncluirMotivo prints CS21; Disciplinas is itself a JSON string inside
            // the JSON, hence the double escaping.
            var anulacao = Relatorio("eb020", token, "{\"IncluirMotivo\":true,\"IdMatricula\":1,\"IdAluno\":1,\"TipoEnsino\":1,\"TipoRequerimento\":1,\"User\":\"mae@ex.pt\"," +
                "\"TextoMotivo\":\"Mudanca de curso\",\"Disciplinas\":\"[{\\\"Disciplinas\\\":\\\"Matematica\\\",\\\"Turma\\\":\\\"8º A\\\"}]\"}");
            Contem(anulacao, "CS21", "Disciplinas: Matematica", "NomeAluno: Ana Silva", "Motivo: Mudanca de curso", "EmailEE: mae@ex.pt");
            var certidao = Relatorio("eb020", token, "{\"IdMatricula\":1,\"IdAluno\":1,\"TipoEnsino\":2,\"TipoRequerimento\":2,\"User\":\"mae@ex.pt\"}");
            // Type 2 prints CS20 for vocational enrolment 1, whose class shows here as 10º TI
            // rather than the 1.º TI printed by CS10.
            Contem(certidao, "CS20", "TipoRequerimento: Certidao de matricula", "Turma: 10º TI");

            var pedidos = JArray.Parse(Get("/api/pedidosconsulta/1"));
            // Newest first: the certificate request filed second is listed before the annulment.
            Assert.Equal(new[] { 2, 1 }, pedidos.Select(x => (int)x["TipoRequerimento"]));
            Assert.Equal(new[] { 2, 1 }, pedidos.Select(x => (int)x["TipoEnsino"]));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/pedidosconsulta/2", token: token).Status);
            // Each filed request keeps its PDF: request 1, the annulment, prints again unchanged
            // from s08, and request 2 prints again from eb020.
            Assert.Equal(anulacao, Pdf(Get("/api/s08/1")));
            Assert.Equal(certidao, Pdf(Get("/api/eb020/2")));
            // Filing for Rui's enrolment 2 with the guardian's token is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/relatorios/eb020", "{\"IdMatricula\":2,\"IdAluno\":2,\"TipoRequerimento\":2}", token).Status);
        }

        /// <summary>
        /// Decodes rpt the same way Relatorio does, for routes that return a stored PDF outside
        /// api/relatorios.
        /// </summary>
        private static string Pdf(string body) => Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String((string)JObject.Parse(body)["rpt"]));
    }
}
