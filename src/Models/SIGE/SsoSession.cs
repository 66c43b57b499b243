/*
 * Holds a single sign-on session: the student id, the student's process number, a profile and the
 * user identity. The main constructor sets AlunoId on the passed identity object itself. The
 * one-argument form uses the "aluno" profile with a new identity, and the empty constructor leaves
 * every field unset.
 */
using ConsultaAlunos.Models.Aluno;

namespace ConsultaAlunos.Models.SIGE
{
    public class SsoSession
    {
        public string Processo { get; private set; }
        public string Perfil { get; private set; }
        public int IDAluno { get; private set; }
        public UserIdentity Utilizador { get; private set; }
        
        public SsoSession(){}

        public SsoSession(int alunoID, string perfil, UserIdentity utilizador)
        {
            var identificacao = new Identificacao(alunoID);
            this.IDAluno = alunoID;
            utilizador.AlunoId = alunoID;
            this.Processo = identificacao.Processo.ToString();
            this.Utilizador = utilizador;
            this.Perfil = perfil;
        }

        public SsoSession(int alunoID)
            : this(alunoID, "aluno", new UserIdentity())
        {
        }
    }
}
