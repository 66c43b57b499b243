/*
 * Serves vocational qualifications as JSON through two routes. One lists the courses a student has
 * qualification records for, and the other returns the record for one student and course. Both
 * routes run the menu and student checks first. GetHabilitacao takes the first record from
 * HabilitacaoService and maps its subjects and their modules. It then asks TurmaServiceNovoLayout
 * which education levels the course belongs to and formats the remaining figures as strings.
 */
using ConsultaAlunos.Sessao;
using InovarMais.Core.Extensions;
using InovarServices;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Vocacional;
using Nancy;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao
{
  public class VocacionalController : SecureNancyModule
  {
    public VocacionalController()
    {
      Get["api/habilitacao/vocacional/cursos/{alunoId:int}"] = p =>
      {
        var alunoId = (int)p.alunoId;

        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.RegimeRegular);
        AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);

        var cursos = GetCursos(alunoId);
        return Response.AsJson(cursos);
      };

      // Both path segments must be integers for this route to match.
      Get["api/habilitacao/vocacional/{alunoId:int}/{cursoId:int}"] = p =>
      {
        var alunoId = (int)p.alunoId;
        var cursoId = (int)p.cursoId;

        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, TiposEnsino.RegimeRegular);
        AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);

        var habilitacao = GetHabilitacao(alunoId, cursoId);
        return Response.AsJson(habilitacao);
      };
    }

    #region Getters

    private List<Curso> GetCursos(int alunoId)
    {
      // Each course keeps only its Id and Nome in the response.
      return new HabilitacaoService().GetCursosHabilitacao(alunoId).Select(x => new Curso() { Id = x.Id, Nome = x.Nome }).ToList();
    }

    private Habilitacao GetHabilitacao(int alunoId, int cursoId)
    {
      var habilitacao = new HabilitacaoService().GetHabilitacao(alunoId, cursoId).FirstOrDefault();
      // When the service returns no record, the client gets a Habilitacao with default values:
      // CursoId 0, null strings and lists, and both level flags false.
      if (habilitacao == null) return new Habilitacao();

      // Each subject carries its own module list, built in the order the service gives. The
      // subject's Media is turned into text with ToString rather than ToEmptyIfZero.
      var disciplinas = habilitacao.Disciplinas.Select(x => new Disciplina()
      {
        NomeDisciplina = x.NomeDisciplina,
        NotaExame = x.NotaExame,
        Componente = x.Componente,
        Media = x.Media.ToString(),
        Modulos = x.Modulos.Select(y => new Modulo()
        {
          Ano = y.Ano,
          Data = y.DataNotaModulo.To_ddmmyyyy_ZeroPadded(""),
          NomeModulo = y.NomeModulo,
          Nota = y.NotaModulo
        })
        .ToList()
      }).ToList();

      var turmaService = new TurmaServiceNovoLayout();
      // IsBasico and IsSecundario are read from this lookup by NivelEnsino key, so both flags
      // depend only on the course id.
      var nivelCurso = turmaService.VerificaNivelPeloCurso(habilitacao.FK_Curso);

      // AnoLectivoConclusao joins start and end with a slash, so 2014 and 2015 give "2014/2015".
      // DataConclusao is formatted only when its year is after 1900, so a default DateTime (year
      // 1) yields "". MCFD is rendered with ToString, while the other figures use ToEmptyIfZero
      // with an empty fallback.
      return new Habilitacao()
      {
        CursoId = habilitacao.FK_Curso,
        Folha = habilitacao.Folha,
        Livro = habilitacao.Livro,
        AnoLectivoConclusao = string.Join("/", habilitacao.AnoLectivoConclusaoInicio, habilitacao.AnoLectivoConclusaoTermo),
        DataConclusao = habilitacao.DataConclusao.Year > 1900 ? habilitacao.DataConclusao.To_ddmmyyyy_ZeroPadded() : "",
        PAF = habilitacao.PAF.ToEmptyIfZero(""),
        Disciplinas = disciplinas,
        IsBasico = nivelCurso[NivelEnsino.Basico],
        IsSecundario = nivelCurso[NivelEnsino.Secundario],
        EstagioFormativo = habilitacao.EstagioFormativo.ToEmptyIfZero(""),
        MCFD = habilitacao.MCFD.ToString(),
        MediaCurso = habilitacao.MediaCurso.ToEmptyIfZero(""),
        MediaCursoDL139 = habilitacao.MediaCursoDL139.ToEmptyIfZero(""),
        MediaCursoDL139EmPontos = habilitacao.MediaCursoDL139EmPontos.ToEmptyIfZero(""),
        MediaCursoEmPontos = habilitacao.MediaCursoEmPontos.ToEmptyIfZero(""),
        MUFCD = habilitacao.MUFCD.ToEmptyIfZero("")
      };
    }

    #endregion

    #region Inners

    private class Curso
    {
      public int Id { get; set; }
      public string Nome { get; set; }
    }

    /// <summary>
    /// The property names drive the response JSON. CursoId, the two flags and the subject list are
    /// the only fields that are not strings.
    /// </summary>
    private class Habilitacao
    {
      public int CursoId { get; set; }
      public string PAF { get; set; }
      public string Livro { get; set; }
      public string Folha { get; set; }
      public string AnoLectivoConclusao { get; set; }
      public string DataConclusao { get; set; }
      public List<Disciplina> Disciplinas { get; set; }
      public bool IsBasico { get; set; }
      public bool IsSecundario { get; set; }
      public string MCFD { get; set; }
      public string MUFCD { get; set; }

      public string MediaCurso { get; set; }

      public string MediaCursoEmPontos { get; set; }

      public string MediaCursoDL139 { get; set; }

      public string MediaCursoDL139EmPontos { get; set; }

      public string EstagioFormativo { get; set; }
    }

    private class Disciplina
    {
      public string NomeDisciplina { get; set; }
      public string NotaExame { get; set; }
      public string Media { get; set; }
      public string Componente { get; set; }
      public List<Modulo> Modulos { get; set; }
    }

    private class Modulo
    {
      public string NomeModulo { get; set; }
      public string Ano { get; set; }
      public string Nota { get; set; }
      public string Data { get; set; }
    }

    #endregion
  }
}
