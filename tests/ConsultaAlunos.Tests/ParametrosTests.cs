/*
 * Tests the domain and parameter mark routes on top of NotasTests.Dados, for the regular and the
 * professional databases. The subject route lists a term's domain marks followed by the subject's
 * marked parameters. The global routes list the class's parameters, marked or not. The
 * professional routes add qualitative appraisals, observations and graded global parameters.
 * Results depend on the term and interim segments and on the publish flags set by Dados and
 * TurmaProfissional.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The marks of the assessment domains and parameters (api/avaliacao/parametros), regular and vocational.</summary>
    [Collection("database")]
    public class ParametrosTests
    {
        /// <summary>
        /// Renders each item as its chosen fields joined by | and the items joined by ;, so a whole
        /// list is checked as one string. A missing or null field becomes an empty slot.
        /// </summary>
        private static string Linhas(JToken lista, params string[] campos) => string.Join(";", lista.Select(x => string.Join("|", campos.Select(c => (string)x[c]))));

        [Fact]
        public void Parametros_ListTheSubjectsDomainAndParameterMarksOfAPublishedTerm()
        {
            NotasTests.Dados();
            // Enrolment 1's Português term marks are 4 in term 1 (row 1) and 5 in term 2 (row 2),
            // and the domains below hang off these rows.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Classificacao) VALUES (1, 1, 1, '4'), (1, 1, 2, '5')");
            // The term-1 domains carry a » prefix, and their Ordem is the reverse of their insert
            // order.
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoDominio (Fk_AvaliacaoPeriodo, Dominio, Classificacao, Ordem) VALUES (1, '» Escrita', '3', 2), (1, '» Oralidade', '4', 1), (2, 'Leitura', '5', 1)");
            // Comportamento has subject 0, while Caderno and Sem nota belong to Português (1).
            SQL.Execute(BdItem.basico, "INSERT INTO ParametroAvaliacao (Descricao, Tipo, Fk_Disciplina, Ordem) VALUES ('Comportamento', 1, 0, 1), ('Caderno', 1, 1, 2), ('Sem nota', 1, 1, 3)");
            // A parameter of another class and one of the enrolment's class.
            SQL.Execute(BdItem.basico, "INSERT INTO ParametroAvaliacao (Descricao, Tipo, Fk_Disciplina, Fk_Turma, Ordem) VALUES ('Outra turma', 1, 0, 2, 4), ('Da turma', 1, 0, 1, 5)");
            // Caderno Bom and Comportamento Satisfaz are final marks. Pouco is Comportamento's
            // interim mark, and Sem nota has an empty description.
            SQL.Execute(BdItem.basico, "INSERT INTO ParametroAvaliacaoNota (Fk_ParametroAvaliacao, Fk_Matricula, Periodo, Intercalar, NotaDescricao) VALUES " +
                "(2, 1, 1, false, 'Bom'), (1, 1, 1, false, 'Satisfaz'), (1, 1, 1, true, 'Pouco'), (3, 1, 1, false, '')");

            // Domains come first, by Ordem and with the » prefix removed, then Português's
            // parameters with a non-empty mark. That leaves out Comportamento, which has no
            // subject, and Sem nota, whose mark is empty.
            const string esperado = "Oralidade|4|True;Escrita|3|True;Caderno|Bom|False";
            Assert.Equal(esperado, Linhas(NotasTests.Get("/api/avaliacao/parametros/1/1/1/false/1/0"), "Descricao", "Nota", "EDominio"));
            // Term 2 is not published, so its Leitura domain is not listed.
            Assert.Empty(NotasTests.Get("/api/avaliacao/parametros/1/1/2/false/1/0"));
            // Setting the class's Fk_Ano to 14 must leave the result unchanged.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET Fk_Ano = 14");
            Assert.Equal(esperado, Linhas(NotasTests.Get("/api/avaliacao/parametros/1/1/1/false/1/0"), "Descricao", "Nota", "EDominio"));

            // Lists every parameter of no class or of the enrolment's class, in Ordem, with an
            // empty mark where none is stored. Outra turma, tied to class 2, is excluded.
            Assert.Equal("Comportamento|Satisfaz;Caderno|Bom;Sem nota|;Da turma|", Linhas(NotasTests.Get("/api/avaliacao/parametros/globais/1/1/false"), "Parametro", "NotaDescricao"));
            // The interim list keeps the same parameters but holds only the interim Pouco.
            Assert.Equal("Comportamento|Pouco;Caderno|;Sem nota|;Da turma|", Linhas(NotasTests.Get("/api/avaliacao/parametros/globais/1/1/true"), "Parametro", "NotaDescricao"));
            Assert.Empty(NotasTests.Get("/api/avaliacao/parametros/globais/1/2/false"));
        }

        /// <summary>The vocational course's parameters: qualitative (1), global (2), a subject's domain (3) and its parameter (4), with Ana's marks of the 1st term.</summary>
        private static void ParametrosProfissional()
        {
            NotasTests.Dados();
            NotasTests.TurmaProfissional();
            // Resolve problemas has Fk_Dominio 4, which ties it to the Saber fazer domain row.
            // Both belong to Redes, while the other three have no subject.
            SQL.Execute(BdItem.profissional, "INSERT INTO ParametroAvaliacao (Descricao, Tipo, Fk_Disciplina, Fk_Dominio, Ordem) VALUES " +
                "('Assiduidade', 1, 0, 0, 1), ('Responsabilidade', 1, 0, 0, 2), ('Avaliação global', 2, 0, 0, 1), ('Saber fazer', 3, 1, 0, 1), ('Resolve problemas', 4, 1, 4, 1)");
            // Terms are stored here as the text PERI#1, not as numbers as in the regular database.
            // Assiduidade has both a final and an interim mark.
            SQL.Execute(BdItem.profissional, "INSERT INTO ParametroAvaliacaoNota (Fk_ParametroAvaliacao, Fk_Matricula, Periodo, Intercalar, Nota, NotaDescritiva) VALUES " +
                "(1, 1, 'PERI#1', false, 'Revela', NULL), (2, 1, 'PERI#1', false, 'Revela por vezes', NULL), (1, 1, 'PERI#1', true, 'Não revela', NULL), " +
                "(3, 1, 'PERI#1', false, '14', 'Bom'), (4, 1, 'PERI#1', false, '15', 'Bom'), (5, 1, 'PERI#1', false, '16', 'Muito bom')");
            // Final and interim observations for the 1st term, read back as Observacao1P.
            SQL.Execute(BdItem.profissional, "INSERT INTO SinteseAluno (Fk_Matricula, Periodo, Intercalar, Observacoes) VALUES (1, 'PERI#1', false, 'Assíduo'), (1, 'PERI#1', true, 'A melhorar')");
        }

        [Fact]
        public void ParametrosProfissional_ListTheSubjectsDomainsWithTheirParameters()
        {
            ParametrosProfissional();
            // The domain row (EDominio True) comes first, then its linked parameter, each with its
            // grade and description. The type-1 and type-2 parameters are not part of this list.
            Assert.Equal("Saber fazer|15|Bom|True;Resolve problemas|16|Muito bom|False",
                Linhas(NotasTests.Get("/api/avaliacao/parametros/1/2/1/false/1/0"), "Descricao", "Nota", "NotaDescricao", "EDominio"));
            // No interim marks exist for these two, so both rows come back with empty marks.
            Assert.Equal("Saber fazer|;Resolve problemas|", Linhas(NotasTests.Get("/api/avaliacao/parametros/1/2/1/true/1/0"), "Descricao", "Nota"));
        }

        [Fact]
        public void ParametrosProfissional_QualitativeAppraisalsAndObservations_ByPublishedTerm()
        {
            ParametrosProfissional();
            // Turns each parameter's appraisal into four 0/1 digits in the order NaoRevela,
            // RevelaPorVezes, Revela, NaoObservado.
            string Avaliacoes(JToken r, string p) => string.Join(";", r["Parametros"].Select(x =>
                x["Descricao"] + " " + string.Concat(new[] { "NaoRevela", "RevelaPorVezes", "Revela", "NaoObservado" }.Select(f => (bool)x[p][f] ? "1" : "0"))));

            var final = NotasTests.Get("/api/avaliacao/parametros/profissional/1/false");
            // Revela sets the third flag (0010) and Revela por vezes the second (0100). With no
            // 2nd-term marks, all four flags are 0000.
            Assert.Equal("Assiduidade 0010;Responsabilidade 0100", Avaliacoes(final, "Avaliacao1P"));
            Assert.Equal("Assiduidade 0000;Responsabilidade 0000", Avaliacoes(final, "Avaliacao2P"));
            Assert.Equal("Assíduo", (string)final["Observacao1P"]);
            var intercalar = NotasTests.Get("/api/avaliacao/parametros/profissional/1/true");
            // The interim Não revela sets the first flag, and Responsabilidade has no interim
            // mark.
            Assert.Equal("Assiduidade 1000;Responsabilidade 0000", Avaliacoes(intercalar, "Avaliacao1P"));
            Assert.Equal("A melhorar", (string)intercalar["Observacao1P"]);

            // Keeping only Publicar1P, without the other flags, makes the final list empty even
            // though term 1 is published.
            NotasTests.TurmaProfissional("\"Publicar1P\":true");
            Assert.Empty(NotasTests.Get("/api/avaliacao/parametros/profissional/1/false")["Parametros"]);
        }

        [Fact]
        public void ParametrosGlobaisProfissional_GiveEachTermsGradedGlobalParameters()
        {
            ParametrosProfissional();
            // ParametrosNotas is keyed by term number, and only the type-2 parameter is listed
            // with its grade and description.
            var globais = NotasTests.Get("/api/avaliacao/parametros/globais/profissional/1/1/false")["ParametrosNotas"];
            Assert.Equal("Avaliação global|14|Bom", Linhas(globais["1"], "Parametro", "Nota", "NotaDescritiva"));
            Assert.Empty(globais["2"]);
            // Avaliação global has no interim mark, so the interim term-1 list is empty.
            Assert.Empty(NotasTests.Get("/api/avaliacao/parametros/globais/profissional/1/1/true")["ParametrosNotas"]["1"]);
        }
    }
}
