using InovarProfissionalDAL.DAL;
using Nancy;
using InovarDal.DALIDENT;
using InovarMais.Core.Shared;
using System;
using System.Data;
using System.Linq;


namespace ConsultaAlunos.Controllers
{
    /// <summary>
    /// Para ser usada nos modules para saber se o identificado logado tem acesso ao ID da informacao que estamos a pedir
    /// </summary>
    public class AllowedStudent : SecureNancyModule
    {
        /// <summary>
        /// Garante que o aluno logado tem acesso ao ID passado
        /// </summary>
        /// <param name="idAluno"></param>
        /// <param name="u"></param>
        /// <exception cref="ConsultaAppException">Devolve excepção no caso em que o utilizador não esta autorizado</exception>
        public static void ByIdAluno(int idAluno, UserIdentity u)
        {

            // Admin and Inovar users pass without any check and may see every student.
            if (u.IsAdmin || u.IsInovar)
                return;
            if (!u.AlunoExists(idAluno))
                throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
        }

        public static void ByIdAluno(int idAluno, Nancy.Security.IUserIdentity u) => ByIdAluno(idAluno, (UserIdentity)u);

        /// <summary>
        /// Garante que o utilizador logado tem acesso a algum dos alunos que a consulta devolve na primeira coluna
        /// (o aluno dono de um registo, ou os alunos da turma a que pertence); um registo que não existe fica para quem o carrega
        /// </summary>
        public static void ByIdsAlunos(UserIdentity u, BdItem bd, string sql, params object[] valores)
        {
            var idsAlunos = InovarMais.Core.SQL.Q(bd, sql, valores).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
            if (idsAlunos.Any())
                ByIdAluno(idsAlunos.FirstOrDefault(u.AlunoExists), u);
        }

        public static void ByIdProcesso(int processo, UserIdentity u)
        {
            if (u.IsAdmin || u.IsInovar)
                return;
            // The process number is first resolved to the student key, then checked the same way
            // as ByIdAluno.
            var aluno = new IdentAluno(IdentAluno.Columns.NumeroProcesso, processo);
            if (!u.AlunoExists(aluno.Pk_IdentAluno))
                throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
        }

        /// <summary>
        /// Garante que o aluno logado tem acesso ao ID da matricula passada
        /// </summary>
        /// <param name="idMatricula"></param>
        /// <param name="fkAluno">fk_aluno da consulta que esta a ser pedida</param>
        /// <param name="u"></param>
        public static void ByIdMatricula(int idMatricula, int fkAluno, UserIdentity u, InovarServices.Enumeracoes.TiposEnsino t)
        {
            _ByIdMatricula(idMatricula, fkAluno, true, u, t);
        }

        /// <summary>
        /// Garante que o aluno logado tem acesso ao ID da matricula passada
        /// </summary>
        /// <param name="idMatricula"></param>
        /// <param name="u"></param>
        public static void ByIdMatricula(int idMatricula, UserIdentity u, InovarServices.Enumeracoes.TiposEnsino t = InovarServices.Enumeracoes.TiposEnsino.Ensino_Básico)
        {
            // fkAluno 0 is only a placeholder here, since validaFkAluno is false and it is never
            // compared.
            _ByIdMatricula(idMatricula, 0, false, u, t);
        }

        /// <summary>
        /// The enrolment is loaded from the DAL of the given teaching type, so the same idMatricula
        /// can point to different students per type.
        /// </summary>
        private static void _ByIdMatricula(int idMatricula, int fkAluno, bool validaFkAluno, UserIdentity u, InovarServices.Enumeracoes.TiposEnsino t)
        {
            if (u.IsAdmin || u.IsInovar)
                return;

            // Stays 0 when t is none of the three handled teaching types, so the result then
            // depends only on whether AlunoExists accepts 0.
            int fkRealAluno = 0;
            //ensino
            if (t == InovarServices.Enumeracoes.TiposEnsino.Ensino_Básico)
                fkRealAluno = new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Aluno;
            //profissional
            if (t == InovarServices.Enumeracoes.TiposEnsino.Profissional)
                fkRealAluno = new InovarProfissionalDAL.DAL.Matricula(idMatricula).Fk_Aluno;
            //recorrente
            if (t == InovarServices.Enumeracoes.TiposEnsino.Recorrente)
                fkRealAluno = new InovarRecorrenteDAL.DAL.Matricula(idMatricula).Fk_Aluno;

            // When validaFkAluno is set, the enrolment must belong to the fkAluno of the requested
            // query and that student must also be one the user may see. Otherwise only the second
            // check applies.
            if ((validaFkAluno && fkRealAluno != fkAluno) ||
                !u.AlunoExists(fkRealAluno))
                throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
        }
        /// <summary>
        /// Garante que o utilizador logado não é admin ou galmelio, caso seja é gerada uma ConsultaAppException do tipo Unauthorized
        /// </summary>
        /// <param name="u"></param>
        public static void NotForApplicationManagers(UserIdentity u)
        {
            // Reverse of the other checks: application managers are refused and only students or
            // guardians pass.
            if (u.IsAdmin || u.IsInovar)
            {
                throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
            }
        }
    }
}
