using InovarServices;
using static InovarServices.UtilzadoresService;
using Nancy.Security;
using System;
using System.Collections.Generic;
using System.Linq;

public class UserIdentity : IUserIdentity
{
    /// <summary>
    /// IdsAlunos lists every student this user may access. Alunos is only a cache of loaded
    /// UserData and may hold fewer.
    /// </summary>
    public int IdUser { get; set; }
    public string UserName { get; set; }
    public IEnumerable<string> Claims { get; set; }
    public int AlunoId { get; set; }
    public bool IsAdmin { get; set; }
    public bool IsInovar { get; set; }
    public bool IsValid { get; set; }
    public bool IsAcesso { get; set; }
    /// <summary>
    /// 
    /// por motivos de desempenho. manter esta propriedade apenas para UserData de contactos...
    /// </summary>
    public IEnumerable<UserData> Alunos { get; set; }
    /// <summary>
    /// para adaptar a token jwt apenas
    /// </summary>
    public List<int> IdsAlunos { get; set; }
    public long Exp { get; set; }
    public long Iat { get; set; }

    /// <summary>
    ///  deixar de sscar da bd estes dados
    ///  
    /// para todos os id's... apenas para carregar lista na lista de escolha...
    /// </summary>
    public void SetAlunos(List<UserData> alunos)
    {
        // Keeps all ids but caches only the first 10 records. For example, 25 students leaves 15
        // to load on demand through GetAluno.
        if (alunos != null)
        {
            IdsAlunos = new List<int>(alunos.Select(x => x.idAluno));
            Alunos = alunos.Take(10).ToList(); //transformar apenas os 10 primeiros...
        }
        else
        {
            Alunos = null;
            IdsAlunos = null;
        }
    }

    public bool TemAlunos()
    {
        return Alunos != null && Alunos.Any();
    }

    /// <summary>
    /// procura em IdsAlunos, não em Alunos. Apenas para perfis de contacto
    /// </summary>
    public bool AlunoExists(int idAluno)
    {
        // Access checks go by IdsAlunos, never by the cached Alunos.
        return IdsAlunos != null && IdsAlunos.Contains(idAluno);
    }

    /// <summary>
    /// coloca apenas este aluno na lista de alunos acessíveis
    /// </summary>
    public void SetAluno(int idAluno)
    {
        // Narrows the cache to this one student but leaves IdsAlunos untouched. Does nothing if
        // the student cannot be found.
        var aluno = GetAluno(idAluno);

        if (aluno != null)
        {
            Alunos = new List<UserData>() { aluno };
        }
    }

    public void AddAlunoToCacheIfNotExists(int idAluno)
    {
        if (Alunos != null && Alunos.Any(x => x.idAluno == idAluno))
        {
            return;
        }

        var aluno = GetAluno(idAluno);
        if (aluno != null)
        {
            // A new list is built and assigned instead of adding to Alunos in place.
            List<UserData> q = Alunos != null ? Alunos.ToList() : new List<UserData>(); //creates a copy
            q.Add(aluno);
            Alunos = q;
        }
    }

    /// <summary>
    /// Checks the cache first. The service is called only for ids in IdsAlunos, so any other id
    /// returns null without a lookup.
    /// </summary>
    public UserData GetAluno(int idAluno)
    {
        UserData alunoSessao = null;
        //se já foi carregado antes...
        if (Alunos != null)
        {
            alunoSessao = Alunos.FirstOrDefault(x => x.idAluno == idAluno);
        }

        //se contactos... só recarrega a lista destes id's sempre do z...
        if (alunoSessao == null && AlunoExists(idAluno))
        {
            //é necessário recarregar
            alunoSessao = UtilzadoresService.GetUserDataAluno(IdUser, idAluno);
        }

        return alunoSessao;
    }

    public List<int> GetIdsAlunos()
    {
        if (IdsAlunos == null)
        {
            return new List<int>();
        }
        else
        {
            // Returns a copy, so callers can change it without altering this identity.
            return IdsAlunos.ToList();
        }
    }
}
