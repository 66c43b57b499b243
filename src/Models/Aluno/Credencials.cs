/*
 * Wraps the login service for student accounts: it checks a password's minimum length, changes a
 * student's password, and turns a login and password pair into a student id.
 */
using InovarMais.Core;
using InovarServices.Consulta;

namespace ConsultaAlunos.Models.Aluno
{
    public class Credencials
    {
        public const int MIN_CHARS = 8;

        public void Set(int alunoId, string login, string passwd, string ip)
        {
            LoginManager lm = new LoginManager();
            lm.TryChangePasswordAluno(alunoId, login, passwd, ip);
        }

        public bool PasswdOkLength(string passwd)
        {
            return passwd.Length >= MIN_CHARS;
        }
        public int GetStudentId(string login, string passwd)
        {
            LoginManager lm = new LoginManager();
            // A result of 0 means the login failed; Ident is read from this same manager only
            // after TryLogin succeeds.
            if (!lm.TryLogin(login, passwd))
            {
                return 0;
            }
            return lm.Ident.Pk_IdentAluno;
        }
    }
}
