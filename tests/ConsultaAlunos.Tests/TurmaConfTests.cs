/*
 * Prints Ana's CS03 report per period and checks for the hidden-period notice. Which periods are
 * hidden comes first from the active school year's flags, then from the class's own DadosExtra,
 * which replaces them.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>A class's publication settings (Models/Conf/Turma): the school year's flags, replaced by the class's own.</summary>
    [Collection("database")]
    public class TurmaConfTests
    {
        private const string Oculto = "Não é possivel imprimir o relatório para o período selecionado.";

        [Fact]
        public void TermReport_IsPrintedOnlyForThePeriodsTheClassPublishes()
        {
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "AnoLectivo");
            // The active year publishes term 1 only, so term 2 prints the notice.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo, PublicarNotas1P) VALUES (2024, '2024/2025', true, true)");
            var token = DadosAplicacaoTests.TokenAna();
            string Cs03(int periodo) => Program.Send("GET", "/api/relatorios/CS03/1/1/" + periodo, token: token).Body;

            Assert.DoesNotContain(Oculto, Cs03(1));
            Assert.Contains(Oculto, Cs03(2));

            // The class's own setting publishes only term 2. It replaces the year's flags, so term
            // 1 is now hidden even though the year publishes it.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigTurmaAvaliacao\":{\"Publicar2P\":true}}' WHERE Pk_Turma = 1");
            Assert.Contains(Oculto, Cs03(1));
            Assert.DoesNotContain(Oculto, Cs03(2));
        }
    }
}
