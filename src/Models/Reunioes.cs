/*
 * Reads meeting data for one enrolment and lets it register in, or cancel, a time block of a
 * meeting. Results come back as objects holding a message, a numeric status and the block's
 * refreshed state. Each public method other than GetConfirmacoes first resolves the enrolment id
 * to a student detail through MatriculaService with TiposEnsino.EnsinoBasico, then calls the
 * meeting and block services. Two flags read through GetConf steer behaviour: one picks which
 * meeting list is fetched, the other hides who registered. Saving and deleting share one
 * permission check, and ToMomento turns a registration DTO into the returned Momento.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ConsultaAlunos.Models.Admin.Conf;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Models
{
    /// <summary>
    /// Each method creates its own service instances, so no state is kept between calls on one
    /// Reunioes object.
    /// </summary>
    class Reunioes
    {
        /// <summary>
        /// Builds the meeting list for the enrolment's class. One lookup gives meeting ids and
        /// dates, then two service calls per meeting fetch its details and agenda items, so cost
        /// grows with the number of meetings.
        /// </summary>
        public List<Reuniao> GetReunioes(int matriculaId)
        {
            MatriculaService matriculaService = new MatriculaService();
            TurmaServiceNovoLayout turmaService = new TurmaServiceNovoLayout();
            ConsultaAlunos.Models.Admin.Conf.Reunioes conf = new ConsultaAlunos.Models.Admin.Conf.Reunioes();

            MatriculaService.StudentDetail studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoBasico);

            Dictionary<int, DateTime> reunioes = new Dictionary<int, DateTime>();

            // When the flag is on, the list is fetched with both the class id and the student id;
            // otherwise only the class id is passed.
            if (conf.GetConf().MostrarReunioesParaAlunosNotificados == true)
            {
                reunioes = turmaService.DaListaDatasReunioesEncarregadoEducacaoConsulta(studentDetail.TurmaId, studentDetail.AlunoId);
            }
            else
            {
                reunioes = turmaService.DaListaDatasReunioesEncarregadoEducacao(studentDetail.TurmaId);
            }

            List<Reuniao> result = new List<Reuniao>();
            foreach (KeyValuePair<int, DateTime> item in reunioes)
            {
                // Data comes from the dictionary value, not from this detail DTO, while
                // Observacoes and Encerrada come from the DTO.
                DTOReuniaoEncarregadoEducacao reuniao = turmaService.DaDadosReuniaoEncarregadoEducacao(item.Key);
                List<DTOReuniaoEncEdcOrdemTrabalho> ordemTrabalhos = turmaService.DaListaOrdemTrabalhoReuniaoEncEdc(reuniao.PK_ReuniaoEncarregadoDeEducacao);

                result.Add(new Reuniao
                {
                    Id = item.Key,
                    Data = item.Value,
                    Observacoes = reuniao.Observacoes,
                    Encerrada = reuniao.Encerrada,
                    OrdemTrabalhos = ordemTrabalhos.Select(x => x.OrdemTrabalho).ToList()
                });
            }

            // Newest meeting first; the sort makes the result independent of dictionary
            // enumeration order.
            return result.OrderByDescending(x => x.Data).ToList();
        }

        /// <summary>
        /// Lists the blocks of one meeting for this student, each converted through ToMomento.
        /// </summary>
        public List<Momento> GetMomentos(int matriculaId, int reuniaoId)
        {
            BlocosReunioesEncarregadosDeEducacaoService service = new BlocosReunioesEncarregadosDeEducacaoService();
            MatriculaService matriculaService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoBasico);
            var dtos = service.GetInscricoesBlocosReunioesEncaregadosDeEducacao(reuniaoId, studentDetail.AlunoId);

            // Hora is a string, so blocks on the same date are ordered by text comparison, not by
            // time value.
            return dtos.Select(x => ToMomento(x)).OrderByDescending(x => x.Data).ThenByDescending(x => x.Hora).ToList();
        }

        /// <summary>
        /// Registers the student in one block, and the order of checks matters. The permission
        /// check runs first and can return status 1 or 2. A full block then gives status 2. Only
        /// otherwise is the confirmation saved, with status 3.
        /// </summary>
        public ConfirmacaoRegisto TrySaveConfirmacao(RegistoMomento registo)
        {
            ConfirmacaoRegisto result = new ConfirmacaoRegisto();
            BlocosReunioesEncarregadosDeEducacaoService service = new BlocosReunioesEncarregadosDeEducacaoService();
            MatriculaService matriculaService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = matriculaService.GetStudentDetails(registo.MatriculaId, TiposEnsino.EnsinoBasico);
            DTOInscricaoBlocoReuniaoEncarregadoDeEducao dto = service.GetInscricaoBlocosReunioesEncaregadosDeEducacao(registo.MomentoId, studentDetail.AlunoId);

            // A non-null result means the change is refused; it is returned as is and already
            // carries the block's current state.
            ConfirmacaoRegisto permissao = GetAlunoPodeIrAReunicao(dto, studentDetail.AlunoId);
            if (permissao != null)
            {
                return permissao;
            }

            // Capacity is asked of the service rather than worked out from dto.Lotacao and the
            // registration count.
            if (service.BlocoIsFull(registo.MomentoId))
            {
                result.Aviso = "Impossível efetuar a inscrição, pois o momento desejado tem a lotação esgotada.";
                result.InternalStatus = 2;
            }
            else
            {
                // The confirmation key, date and hour come from the registration read before
                // saving.
                DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao dtoConfirmacao = new DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao(dto.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao, registo.MomentoId, studentDetail.AlunoId, dto.Data, dto.Hora);
                service.SaveConfirmacaoBlocoReuniaoEncarregadoDeEducacao(dtoConfirmacao);
                // The message shows the date and hour held by the DTO just saved, with the date
                // formatted by To_ddmmyyyy_ZeroPadded.
                result.Aviso = string.Format("A sua incrição no momento {0} {1} foi efetuada com sucesso.", dtoConfirmacao.DataConfirmacao.To_ddmmyyyy_ZeroPadded(), dtoConfirmacao.HoraConfirmacao);
                result.InternalStatus = 3;
            }

            // Re-read after either outcome so Inscritos and Confirmado reflect any save; when the
            // block was full this is simply the unchanged state.
            result.Momento = ToMomento(service.GetInscricaoBlocosReunioesEncaregadosDeEducacao(registo.MomentoId, studentDetail.AlunoId));
            return result;
        }

        /// <summary>
        /// Cancels the student's registration in one block after the same permission check used for
        /// saving.
        /// </summary>
        public ConfirmacaoRegisto DeleteConfirmacao(int matriculaId, int momentoId)
        {
            ConfirmacaoRegisto response = new ConfirmacaoRegisto();
            BlocosReunioesEncarregadosDeEducacaoService service = new BlocosReunioesEncarregadosDeEducacaoService();
            MatriculaService matriculaService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoBasico);
            DTOInscricaoBlocoReuniaoEncarregadoDeEducao dto = service.GetInscricaoBlocosReunioesEncaregadosDeEducacao(momentoId, studentDetail.AlunoId);

            ConfirmacaoRegisto permissao = GetAlunoPodeIrAReunicao(dto, studentDetail.AlunoId);
            if (permissao != null)
            {
                return permissao;
            }

            // Deletes by the confirmation key read above, then reads the registration again so the
            // returned Momento reflects the removal.
            service.DeleteConfirmacaoBlocoReuniaoEncarregadoDeEducacao(dto.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao);
            dto = service.GetInscricaoBlocosReunioesEncaregadosDeEducacao(momentoId, studentDetail.AlunoId);
            response.Aviso = "A sua incrição no momento foi eliminada com sucesso.";
            response.InternalStatus = 3;
            response.Momento = ToMomento(dto);
            return response;
        }

        /// <summary>
        /// Confirmado is true only when the confirmation key is above zero, and Inscritos is the
        /// size of the registered list, which must be non-null. Id is the block id, not the
        /// confirmation id.
        /// </summary>
        private Momento ToMomento(DTOInscricaoBlocoReuniaoEncarregadoDeEducao inscricao)
        {
            return new Momento
            {
                Id = inscricao.FK_BlocoReuniaoEncarregadoDeEducacao,
                Data = inscricao.Data,
                Hora = inscricao.Hora,
                Lotacao = inscricao.Lotacao,
                Inscritos = inscricao.ListaEncaregadosDeEducacao.Count,
                Confirmado = inscricao.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao > 0
            };
        }

        /// <summary>
        /// Returns null when the change may go ahead. A closed meeting is refused with status 1
        /// before the authorised list is consulted, and a student absent from that list gets status
        /// 2. Example: student 42 on an open meeting whose list holds students 7 and 42 gets null.
        /// </summary>
        private ConfirmacaoRegisto GetAlunoPodeIrAReunicao(DTOInscricaoBlocoReuniaoEncarregadoDeEducao inscricao, int alunoId)
        {
            BlocosReunioesEncarregadosDeEducacaoService service = new BlocosReunioesEncarregadosDeEducacaoService();

            if (service.GetSeReuniaoEncerrada(inscricao.FK_ReuniaoEncarregadoDeEducacao))
            {
                return new ConfirmacaoRegisto { Aviso = "Não é possível editar inscrições às reuniões encerradas.", InternalStatus = 1, Momento = ToMomento(inscricao) };
            }
            if (inscricao.ListaNumProcessosAlunosAutorizados.Exists(x => x.FK_Aluno == alunoId))
            {
                return null;
            }
            return new ConfirmacaoRegisto { Aviso = "O aluno não se encontra na lista de alunos autorizados para este momento.", InternalStatus = 2, Momento = ToMomento(inscricao) };
        }

        /// <summary>
        /// Lists who confirmed a block, sorted by name, or returns an empty list when the
        /// configuration says not to disclose them.
        /// </summary>
        public List<ConfirmacaoMomento> GetConfirmacoes(int momentoId)
        {
            ConsultaAlunos.Models.Admin.Conf.Reunioes conf = new ConsultaAlunos.Models.Admin.Conf.Reunioes();

            //NÃO DIVULGAR CONFIGURAÇÃO
            if (conf.GetConf().DivulgarEncEdcInscritos == false)
            {
                return new List<ConfirmacaoMomento>();
            }

            BlocosReunioesEncarregadosDeEducacaoService service = new BlocosReunioesEncarregadosDeEducacaoService();
            List<DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao> dtos = service.GetAlunosConfirmadosBlocoReuniao(momentoId);

            // Names are fetched in one batch for all confirmed student ids. Each FK_Aluno must be
            // a key of the returned dictionary, or the indexer below throws KeyNotFoundException.
            Dictionary<int, IdentAluno> alunos = InovarServices.EnsinoBasico.UtilService.DaIdentAlunos(dtos.Select(x => x.FK_Aluno));

            return dtos.Select(x => new ConfirmacaoMomento
            {
                Aluno = alunos[x.FK_Aluno].Nome,
                Data = x.DataConfirmacao,
                Hora = x.HoraConfirmacao
            }).OrderBy(x => x.Aluno).ToList();
        }

        /// <summary>
        /// Meeting summary returned by GetReunioes; DataPrettyPrint is computed from Data on every
        /// read.
        /// </summary>
        public class Reuniao
        {
            public int Id
            {
                get;
                set;
            }
            public DateTime Data
            {
                get;
                set;
            }
            public string Observacoes
            {
                get;
                set;
            }
            public bool Encerrada
            {
                get;
                set;
            }
            public List<string> OrdemTrabalhos
            {
                get;
                set;
            }
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
        }

        /// <summary>
        /// Block state returned to callers; Lotacao and Inscritos together show how full the block
        /// is.
        /// </summary>
        public class Momento
        {
            public int Id
            {
                get;
                set;
            }
            public DateTime Data
            {
                get;
                set;
            }
            public string Hora
            {
                get;
                set;
            }
            public int Lotacao
            {
                get;
                set;
            }
            public int Inscritos
            {
                get;
                set;
            }
            public bool Confirmado
            {
                get;
                set;
            }
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
        }

        /// <summary>
        /// Input to TrySaveConfirmacao, naming the enrolment and the block.
        /// </summary>
        public class RegistoMomento
        {
            public int MatriculaId
            {
                get;
                set;
            }
            public int MomentoId
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Result of a save or delete. InternalStatus 1 means the meeting is closed, 2 means not
        /// authorised or block full, and 3 means success; Aviso holds the matching message.
        /// </summary>
        public class ConfirmacaoRegisto
        {
            public int InternalStatus
            {
                get;
                set;
            }
            public string Aviso
            {
                get;
                set;
            }
            public Momento Momento
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One confirmed registration returned by GetConfirmacoes, carrying the student name and
        /// the confirmation's date and hour.
        /// </summary>
        public class ConfirmacaoMomento
        {
            public string Aluno
            {
                get;
                set;
            }
            public DateTime Data
            {
                get;
                set;
            }
            public string Hora
            {
                get;
                set;
            }
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
        }
    }
}
