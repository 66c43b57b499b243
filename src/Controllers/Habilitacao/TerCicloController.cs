/*
 * Returns one student's third-cycle qualification record as JSON, following the same path as the
 * second-cycle route. That path is the menu and student checks, then one service call whose result
 * is copied into response types. This record adds a 9th-year row and grade, along with the diploma
 * date, book, sheet and average fields.
 */
using ConsultaAlunos.Sessao;
using InovarMais.Core.Extensions;
using InovarServices;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao
{
  public class TerCicloController : SecureNancyModule
  {
    public TerCicloController()
    {
      Get["api/habilitacao/terceiro/{alunoId:int}"] = p =>
      {
        var alunoId = (int)p.alunoId;

        // The checks come before the service call, and the cast fails if the current user is
        // another type.
        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.RegimeRegular);
        AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);

        var habilitacao = GetHabilitacao(alunoId);
        return Response.AsJson(habilitacao);
      };
    }

    private Habilitacao GetHabilitacao(int alunoId)
    {
      var habilitacoes = new AlunoService().DaHabilitacoesAluno3Ciclo(alunoId);

      var anosConclusao = new AnoConclusao[]
        {
          new AnoConclusao(){ Designacao = "7.º Ano", AnoLectivo = habilitacoes.AnoLectivo7_Ano, AnoLectivoTexto = habilitacoes.AnoLectivo7Ano_Texto },
          new AnoConclusao(){ Designacao = "8.º Ano", AnoLectivo = habilitacoes.AnoLectivo8_Ano, AnoLectivoTexto = habilitacoes.AnoLectivo8Ano_Texto },
          new AnoConclusao(){ Designacao = "9.º Ano", AnoLectivo = habilitacoes.AnoLectivo9_Ano, AnoLectivoTexto = habilitacoes.AnoLectivo9Ano_Texto },
        }.ToList();

      var disciplinas = habilitacoes.Lista_Notas.Select(x =>
        {
          // A null, empty or whitespace result from ToEmptyIfZero is replaced by "--", so the exam
          // column is never blank.
          var exame = x.Nota_Exame.ToEmptyIfZero("--");

          if (string.IsNullOrWhiteSpace(exame))
            exame = "--";

          return new Disciplina()
          {
            NomeDisciplina = x.Nome_Disciplina,
            Nota7 = x.Nota7_Ano,
            Nota8 = x.Nota8_Ano,
            Nota9 = x.Nota9_Ano,
            Exame = exame
          };
        }).ToList();



      // Diploma keeps the raw Data_Diploma text only when it converts to a date after the year
      // 1900. A null conversion falls back to new DateTime(1), which is year 1, and gives "". For
      // example, a value read as 2012 is passed on unchanged, while one read as 1900 becomes "".
      // Media uses ToEmptyIfZero with an empty fallback rather than "--".
      return new Habilitacao()
      {
        Curso = habilitacoes.Nome_Curriculo,
        AnosConclusao = anosConclusao,
        Disciplinas = disciplinas,
        Diploma = (habilitacoes.Data_Diploma.ToDate() ?? new DateTime(1)).Year > 1900 ? habilitacoes.Data_Diploma : "",
        Folha = habilitacoes.Folha,
        Livro = habilitacoes.Livro,
        Media = habilitacoes.Nota_Media.ToEmptyIfZero("")
      };
    }

    /// <summary>
    /// The property names drive the JSON the client receives, so renaming them changes the
    /// response.
    /// </summary>
    private class Habilitacao
    {
      public string Curso { get; set; }
      public List<Disciplina> Disciplinas { get; set; }
      public List<AnoConclusao> AnosConclusao { get; set; }

      public string Livro { get; set; }
      public string Folha { get; set; }
      public string Media { get; set; }
      public string Diploma { get; set; }
    }

    private class Disciplina
    {
      public string NomeDisciplina { get; set; }
      public string Nota7 { get; set; }
      public string Nota8 { get; set; }
      public string Nota9 { get; set; }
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
