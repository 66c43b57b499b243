using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;
using ConsultaAlunos.Models;
using static ConsultaAlunos.Models.Reunioes;
using ConfReunioes = ConsultaAlunos.Models.Admin.Conf.Reunioes;

namespace ConsultaAlunos.Controllers
{
    /// <summary>
    /// Reuniões
    /// </summary>
    public class ReunioesController : SecureNancyModule
    {
        /// <summary>
        /// Obter as reuniões para a matricula mais recente da matrícula
        /// </summary>
        public ReunioesController()
        {
            Get["api/reunioes/{matriculaId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;

                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                //Validar o aluno do utilizador/percurso
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser);
                                
                return Response.AsJson(GetReunioes(matriculaId));
            };

            /// <summary>
            /// Obter os momentos marcados num reunião para página de inscrição/confirmação de presença
            /// </summary>
            Get["api/reunioes/momentos/{matriculaId:int}/{reuniaoId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int reuniaoId = (int)p.reuniaoId;

                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                //Validar o aluno do utilizador/percurso
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser);
                        
                return Response.AsJson(GetMomentos(matriculaId, reuniaoId));
            };
           
            /// <summary>
            /// Obter as confirmações de Momentos, após uma inscrição/confirmação de presença
            /// </summary>
            Get["api/reunioes/confirmacoes/{momentoId:int}"] = p =>
            {
                int momentoId = (int)p.momentoId;

                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                return Response.AsJson(GetConfirmacoes(momentoId));
            };

            /// <summary>
            /// Efetuar uma confirmação de presença
            /// </summary>
            Post["api/reunioes"] = p =>
            {
                var registo = this.Bind<RegistoMomento>();

                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                //Validar o aluno do utilizador/percurso
                AllowedStudent.ByIdMatricula(registo.MatriculaId, (UserIdentity)Context.CurrentUser);

                return Response.AsJson(TrySaveConfirmacao(registo));
            };

            /// <summary>
            /// Eliminar uma confirmação de presença
            /// </summary>
            Delete["api/reunioes/{matriculaId:int}/{momentoId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int momentoId = (int)p.momentoId;

                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                //Validar o aluno do utilizador/percurso
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser);
                   
                return Response.AsJson(DeleteConfirmacao(matriculaId, momentoId));
            };

            /// <summary>
            /// Configurações das reuniões
            /// </summary>
            Get["api/reunioes/config"] = p =>
            {
                //Validar se a Funcionalidade está Visivel/Ativa e sai caso não esteja
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Reunioes);

                return Response.AsJson(new ConfReunioes().GetConf());
            };
        }

        /// <summary>
        /// Obter a lista de reuniões
        /// </summary>
        /// <param name="matriculaId"></param>
        /// <returns></returns>
        private List<Reuniao> GetReunioes(int matriculaId)
        {
            var reunioes = new Reunioes();

            return reunioes.GetReunioes(matriculaId);
        }

        /// <summary>
        /// Devolve os momentos de uma reunião específica
        /// Método usado na página de manifestar presença
        /// </summary>
        /// <param name="matriculaId"></param>
        /// <param name="reuniaoId"></param>
        /// <returns></returns>
        private List<Momento> GetMomentos(int matriculaId, int reuniaoId)
        {
            var reunioes = new Reunioes();

            return reunioes.GetMomentos(matriculaId, reuniaoId);
        }
        
        /// <summary>
        /// Devolve as confirmações
        /// Apresentando o número de confirmações, a capacidade máxima e o número de inscrições é superior à capacidade, é mostrado ao aluno que está na lista de espera
        /// </summary>
        /// <param name="momentoId"></param>
        /// <returns></returns>
        private List<ConfirmacaoMomento> GetConfirmacoes(int momentoId)
        {
            var reunioes = new Reunioes();

            return reunioes.GetConfirmacoes(momentoId);
        }

        /// <summary>
        /// Tenta gravar o registo de confirmação
        /// Valida se o aluno já não está inscrito
        /// E valida se a inscrição é na mesma página, senão cancela a gravação toda
        /// </summary>
        /// <param name="registo"></param>
        /// <returns></returns>
        private ConfirmacaoRegisto TrySaveConfirmacao(RegistoMomento registo)
        {
            var reunioes = new Reunioes();

            return reunioes.TrySaveConfirmacao(registo);
        }

        /// <summary>
        /// Elimina o registo de confirmação
        /// Também efetua a validação se já estava confirmado
        /// </summary>
        /// <param name="matriculaId"></param>
        /// <param name="momentoId"></param>
        /// <returns></returns>
        private ConfirmacaoRegisto DeleteConfirmacao(int matriculaId, int momentoId)
        {
            var reunioes = new Reunioes();

            return reunioes.DeleteConfirmacao(matriculaId, momentoId);
        }
    }
}
