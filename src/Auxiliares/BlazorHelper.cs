/*
 * Builds links into the student application's pages. Each public method takes a Navigator request
 * for one page, adds the student's ids as int parameters, and hands it with the cached base URL
 * and the caller's session id to Negotiator.InitRequestAndGetURl, returning that string. The base
 * URL is looked up once through ApiEndPoint and kept in a static field for later calls.
 */
using i9.API.InovarAlunos.BlazorRequests;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;



namespace ConsultaAlunos.Auxiliares
{
    public class BlazorHelper
    {

        /// <summary>
        /// Daily-record link without a specific record; passes null, so no IdRegisto parameter is
        /// added.
        /// </summary>
        public static string GetUrl_RegistoDiario(int idMatricula, Controllers.LoginController.Auth user)
        {
            return GetUrl_RegistoDiario_Internal(idMatricula, user, null);
        }
        public static string GetUrl_RegistoDiario(int idMatricula, Controllers.LoginController.Auth user, int idRegisto)
        {
            return GetUrl_RegistoDiario_Internal(idMatricula, user, idRegisto);
        }

        /// <summary>
        /// Shared body of both overloads: IdMatricula is always sent, and IdRegisto only when
        /// idRegisto has a value.
        /// </summary>
        static string GetUrl_RegistoDiario_Internal(int idMatricula, Controllers.LoginController.Auth user, int? idRegisto)
        {
            BlazorRequestData req = Navigator.ConsultaRegistoDiario();
            req.AddParameter("IdMatricula", idMatricula, typeof(int));
            if (idRegisto.HasValue)
                req.AddParameter("IdRegisto", idRegisto, typeof(int));
            return Negotiator.InitRequestAndGetURl(GetUrlAlunos(),
                                                   req,
                                                   user.SessionId);
        }


        public static string GetUrl_AtividadesExtra(int anoLetivo, int idMatricula, int idAluno, int tipoEnsino, Controllers.LoginController.Auth user)
        {
            return GetUrl_AtividadesExtra_Internal(anoLetivo, idMatricula, idAluno,tipoEnsino, user);
        }

        /// <summary>
        /// Every call sends AnoLetivo, IdMatricula, IdAluno and TipoEnsino, in that order.
        /// </summary>
        static string GetUrl_AtividadesExtra_Internal(int anoLetivo, int idMatricula, int idAluno, int tipoEnsino, Controllers.LoginController.Auth user)
        {
            BlazorRequestData req = Navigator.ConsultaAtividadesExtra();
            req.AddParameter("AnoLetivo", anoLetivo, typeof(int));
            req.AddParameter("IdMatricula", idMatricula, typeof(int));
            req.AddParameter("IdAluno", idAluno, typeof(int));
            req.AddParameter("TipoEnsino", tipoEnsino, typeof(int));
            
            return Negotiator.InitRequestAndGetURl(GetUrlAlunos(),
                                                   req,
                                                   user.SessionId);
        }



        public static string GetUrl_MedidasDL54(int idMatricula, int tipoEnsino, Controllers.LoginController.Auth user)
        {
            return GetUrl_MedidasDL5_Internal(idMatricula, tipoEnsino, user);
        }

        static string GetUrl_MedidasDL5_Internal(int idMatricula, int tipoEnsino, Controllers.LoginController.Auth user)
        {
            // Follows the same pattern as the other builders, with only IdMatricula and TipoEnsino
            // as parameters.
            BlazorRequestData req = Navigator.ConsultaMedidasDL54();
            req.AddParameter("IdMatricula", idMatricula, typeof(int));
            req.AddParameter("TipoEnsino", tipoEnsino, typeof(int));
            
            return Negotiator.InitRequestAndGetURl(GetUrlAlunos(),
                                                   req,
                                                   user.SessionId);
        }


        /// <summary>
        /// Cached base URL of the student application; it stays unset until GetUrlAlunos first gets
        /// a non-blank value.
        /// </summary>
        static string _urlAlunos;
        static string GetUrlAlunos()
        {
            // A null or blank cache counts as missing, so a blank lookup result is fetched again
            // on the next call.
            if (!string.IsNullOrWhiteSpace(_urlAlunos))
                return _urlAlunos;

            ApiEndPoint end = new ApiEndPoint();
            _urlAlunos = end.Get(AppItem.alunos);
            return _urlAlunos;
        }
        

        /// <summary>
        /// Plain holder for a student's process number, teaching type and ids, with no logic of its
        /// own.
        /// </summary>
        public class AlunoIds
        {
            public int Processo { get; set; }
            public TiposEnsino TipoDeEnsino { get; set; }
            public int IdAluno { get; set; }
            public int IdMatricula { get; set; }
        }



    }
}
