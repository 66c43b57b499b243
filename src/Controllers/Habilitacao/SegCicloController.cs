/*
 * Returns one student's second-cycle qualification record as JSON. The route checks the menu item
 * and the student against the current user. GetHabilitacao then makes one service call and copies
 * the result into private types shaped for the response. The response holds the curriculum name,
 * one row for each completed year (5th and 6th) and one row per subject with its two year grades
 * and its exam grade.
 */
using ConsultaAlunos.Sessao;
using InovarServices;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao
{
  public class SegCicloController : SecureNancyModule
  {
    public SegCicloController()
    {
      Get["api/habilitacao/segundo/{alunoId:int}"] = p =>
      {
        var alunoId = (int)p.alunoId;

        // Both checks run before any data is loaded, and the cast fails if the current user is not
        // a UserIdentity.
        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.RegimeRegular);
        AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);

        var habilitacao = GetHabilitacao(alunoId);
        return Response.AsJson(habilitacao);
      };
    }

    private Habilitacao GetHabilitacao(int alunoId)
    {
      var habilitacoes = new AlunoService().DaHabilitacoesAluno2Ciclo(alunoId);

      // The two year rows are fixed: their labels are literals, and only the school-year values
      // come from the service.
      var anosConclusao = new AnoConclusao[]
        {
          new AnoConclusao(){ Designacao = "5.º Ano", AnoLectivo = habilitacoes.AnoLectivo5_Ano, AnoLectivoTexto = habilitacoes.AnoLectivo5Ano_Texto },
          new AnoConclusao(){ Designacao = "6.º Ano", AnoLectivo = habilitacoes.AnoLectivo6_Ano, AnoLectivoTexto = habilitacoes.AnoLectivo6Ano_Texto },
        }.ToList();

      var disciplinas = habilitacoes.Lista_Notas.Select(x =>
        {
          var exame = x.Nota_Exame.ToEmptyIfZero("--");

          // Whatever ToEmptyIfZero returns, a null, empty or whitespace result is shown as "--",
          // so no subject is sent with a blank exam value.
          if (string.IsNullOrWhiteSpace(exame))
            exame = "--";

          return new Disciplina()
          {
            NomeDisciplina = x.Nome_Disciplina,
            Nota5 = x.Nota5_Ano,
            Nota6 = x.Nota6_Ano,
            Exame = exame
          };
        }).ToList();


      return new Habilitacao()
      {
        Curso = habilitacoes.Nome_Curriculo,
        AnosConclusao = anosConclusao,
        Disciplinas = disciplinas
      };
    }

    private class Habilitacao
    {
      public string Curso { get; set; }
      public List<Disciplina> Disciplinas { get; set; }
      public List<AnoConclusao> AnosConclusao { get; set; }
    }

    private class Disciplina
    {
      public string NomeDisciplina { get; set; }
      public string Nota5 { get; set; }
      public string Nota6 { get; set; }
      public string Exame { get; set; }
    }

    private class AnoConclusao
    {
      public string Designacao { get; set; }
      public string AnoLectivo { get; set; }
      public string AnoLectivoTexto { get; set; }
    }
  }
}
