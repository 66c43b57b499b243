/*
 * A Nancy module serving student-facing endpoints for summary addenda. These endpoints list
 * disciplines with addendum counts, build addenda with their attachments and message threads, mark
 * addenda as consulted, download files, and accept replies. Most routes cast their route values,
 * run visibility and student-ownership checks, and then call a private builder that reads from the
 * addendum services. Replying with files takes two requests in order: POST api/adenda/anexos parks
 * the uploaded files in a static dictionary keyed by student and addendum, and POST
 * api/adenda/submete takes them out and attaches them to the new message. That dictionary is
 * shared by every request in the process and is only touched under CashAnexosLock.
 */
using ConsultaAlunos.Models;
using InovarDal;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers
{
    public class AdendaController : SecureNancyModule
    {
        public AdendaController() : base()
        {
            // The three checks run before any data is read, so GetDisciplinas is reached only
            // after all of them return. The first one also needs the enrolment's class to be
            // looked up.
            Get["api/adenda/disciplinas/{matriculaId:int}/{tipoEnsino:int}/{alunoId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int alunoId = (int)p.alunoId;
                // The integer is cast straight to the enum with no range check, so any number is
                // accepted; only EnsinoRegular, Profissional and Recorrente get distinct handling
                // in this module.
                TiposEnsino tipo = (TiposEnsino)(int)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisibleByCondition(MatriculaUsaAdenda(matriculaId, tipo), tipo);
                AllowedStudent.ByIdMatricula(matriculaId, alunoId, (UserIdentity)Context.CurrentUser, tipo);
                AllowedStudent.NotForApplicationManagers((UserIdentity)Context.CurrentUser);

                return Response.AsJson(GetDisciplinas(matriculaId, tipo, alunoId));
            };

            // Builds the same discipline list as the route above but returns a single boolean. It
            // is true when at least one discipline has NumAdendas above zero, and false for an
            // empty list.
            Get["api/adenda/porver/{matriculaId:int}/{tipoEnsino:int}/{alunoId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int alunoId = (int)p.alunoId;
                TiposEnsino tipo = (TiposEnsino)(int)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisibleByCondition(MatriculaUsaAdenda(matriculaId, tipo), tipo);
                AllowedStudent.ByIdMatricula(matriculaId, alunoId, (UserIdentity)Context.CurrentUser, tipo);
                AllowedStudent.NotForApplicationManagers((UserIdentity)Context.CurrentUser);

                var disciplinas = GetDisciplinas(matriculaId, tipo, alunoId);

                return Response.AsJson(disciplinas.Any(x => x.NumAdendas > 0));
            };

            // The route carries no student id, so ownership is checked through the enrolment
            // alone, and GetAdendas derives the student from the enrolment itself.
            Get["api/adenda/{matriculaId:int}/{tipoEnsino:int}/{disciplinaId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int disciplinaId = (int)p.disciplinaId;
                TiposEnsino tipo = (TiposEnsino)(int)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisibleByCondition(MatriculaUsaAdenda(matriculaId, tipo), tipo);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipo);
                AllowedStudent.NotForApplicationManagers((UserIdentity)Context.CurrentUser);

                return Response.AsJson(GetAdendas(matriculaId, tipo, disciplinaId));
            };

            // Unlike the other read routes there is no addendum-visibility check here, only
            // ownership of alunoId. The response is always true once the mark call returns.
            Get["api/adenda/marcar/{matriculaId:int}/{adendaId:int}/{alunoId:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                int adendaId = (int)p.adendaId;
                int alunoId = (int)p.alunoId;

                var identity = (UserIdentity)Context.CurrentUser;
                AllowedStudent.ByIdAluno(alunoId, identity);
                AllowedStudent.NotForApplicationManagers(identity);

                return Response.AsJson(MarcaAdenda(matriculaId, adendaId, alunoId));
            };

            Get["api/adenda/download/{anexoId:int}/{nomeFicheiro}/{tipoEnsino:int}"] = p =>
            {
                int anexoId = (int)p.anexoId;
                string nomeFicheiro = (string)p.nomeFicheiro;
                // tipoEnsino picks both the database used for the ownership query and the service
                // used to read the bytes: EnsinoRegular uses the basic-education side, and any
                // other value uses the professional side.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                AllowedStudent.NotForApplicationManagers((UserIdentity)Context.CurrentUser);
                // The file is of a summary; a student of the summary's class must be the user's.
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, tipoEnsino == TiposEnsino.EnsinoRegular ? BdItem.basico : BdItem.profissional,
                    "SELECT m.Fk_Aluno FROM SumarioAnexo a JOIN Sumario s ON s.Pk_Sumario = a.Fk_Sumario JOIN Matricula m ON m.Fk_Turma = s.Fk_Turma WHERE a.Pk_SumarioAnexo = @p0", anexoId);

                return GetAnexo(anexoId, nomeFicheiro, tipoEnsino);
            };

            Get["api/adenda/mensagem/download/{anexoId:int}/{nomeFicheiro}"] = p =>
            {
                int anexoId = (int)p.anexoId;
                string nomeFicheiro = (string)p.nomeFicheiro;

                // Message attachments are looked up in the Ident database for every teaching type,
                // so this route takes no tipoEnsino.
                AllowedStudent.NotForApplicationManagers((UserIdentity)Context.CurrentUser);
                // The file is of a message in a student's conversation; that student must be the user's.
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, BdItem.Ident, "SELECT c.IdAluno FROM SumarioAdendaMensagemAnexo a " +
                    "JOIN SumarioAdendaMensagem m ON m.Id = a.IdSumarioAdendaMensagem JOIN SumarioAdendaConsulta c ON c.Id = m.IdSumarioAdendaConsulta WHERE a.Id = @p0", anexoId);

                return GetAnexoMensagem(anexoId, nomeFicheiro);
            };

            // Returns the class's setting as a bare boolean. Recorrente yields false without a
            // lookup.
            Get["api/adenda/usa/{turmaId:int}/{tipoEnsino:int}"] = p =>
            {
                int turmaId = (int)p.turmaId;
                TiposEnsino tipo = (TiposEnsino)(int)p.tipoEnsino;

                return TurmaUsaAdenda(turmaId, tipo);
            };

            Post["api/adenda/anexos"] = x =>
            {
                var identity = (UserIdentity)Context.CurrentUser;
                AllowedStudent.NotForApplicationManagers(identity);

                // The addendum and student ids come from the query string, while the files come
                // from the multipart body read in AdicionarAnexos.
                int adendaId = (int)Request.Query["IDAdenda"];
                int alunoId = (int)Request.Query["IDAluno"];
                AllowedStudent.ByIdAluno(alunoId, identity);

                return AdicionarAnexos(adendaId, alunoId);
            };

            Post["api/adenda/submete"] = x =>
            {
                var identity = (UserIdentity)Context.CurrentUser;
                AllowedStudent.NotForApplicationManagers(identity);

                // If binding yields null, the route returns null before the ownership check runs.
                Reposta resposta = this.Bind<Reposta>();

                if (resposta == null)
                { return null; }

                AllowedStudent.ByIdAluno(resposta.IdAluno, identity);
                
                return SaveResposta(resposta);
            };
        }

        /// <summary>
        /// Marks the addendum as consulted, takes any files parked by AdicionarAnexos for the same
        /// student and addendum, saves them with the reply text as one message, and returns the
        /// rebuilt addendum. Because the reload comes after AddMensagem, the response already
        /// includes the new message.
        /// </summary>
        private Adenda SaveResposta(Reposta r)
        {
            string suplementKey = SuplementKey(r.IdAluno, r.IdAdenda);

            AdendaConsultaService.MarcaAdendaComoConsultada(r.IdAdenda, r.IdAluno, r.IdMatricula);

            List<Ficheiro> lAnexos = new List<Ficheiro>();

            // The lookup and the Remove happen under one lock, so two concurrent submits for the
            // same key cannot both claim the same files. If nothing was uploaded, lAnexos stays
            // empty and the message is saved without attachments.
            lock (CashAnexosLock)
            {
                if (CashAnexos != null && CashAnexos.ContainsKey(suplementKey))
                {
                    lAnexos = CashAnexos[suplementKey];
                    CashAnexos.Remove(suplementKey);
                }
            }
            

            List<AdendaMensagemAnexo> lAnexosParaGuardar = new List<AdendaMensagemAnexo>();

            lAnexos.ForEach(x => {
                lAnexosParaGuardar.Add(new AdendaMensagemAnexo { Id = 0, ContentBytes = x.File , Nome = x.Nome});
            });

            // Id 0 is passed for the new message, and its timestamp is the server's local time at
            // submission.
            var amsg = new AdendaMensagem(0, r.Texto, DateTime.Now, true, lAnexosParaGuardar);

            AdendaMensagensService.AddMensagem(r.IdAluno, r.IdAdenda, amsg, true);

            return GetAdenda(r.IdAdenda, r.IdAluno);
        }

        /// <summary>
        /// Static, so parked uploads outlive the module instance that received them and are visible
        /// to the later submit request. Entries are removed only by SaveResposta, so files uploaded
        /// without a following submit stay in memory.
        /// </summary>
        private static Dictionary<string, List<Ficheiro>> CashAnexos { get; set; }

        private static readonly object CashAnexosLock = new object();

        /// <summary>
        /// The first call in the process creates the dictionary inside the lock. Always returns
        /// true.
        /// </summary>
        private bool AdicionarAnexos(int adendaId, int alunoId)
        {
            lock (CashAnexosLock)
            {
                if (CashAnexos == null)
                    CashAnexos = new Dictionary<string, List<Ficheiro>>();
            }

            string suplementKey = SuplementKey(alunoId, adendaId);
            var httpFiles = Request.Files;
            List<Ficheiro> lAnexos = new List<Ficheiro>();
            
            foreach (var file in httpFiles)
            {
                var ficheiro = new Ficheiro();
                // Each file's whole content is read into memory here.
                ficheiro.File = file.Value.ToByteArray();
                ficheiro.Nome = file.Name; 
                ficheiro.Legenda = file.Name;
                ficheiro.ID = Guid.NewGuid().ToString();
                lAnexos.Add(ficheiro);
            }

            // Only a non-empty upload is stored. A second upload for the same student and addendum
            // replaces the earlier list rather than adding to it.
            if (lAnexos.Count() > 0)
            {
                lock (CashAnexosLock)
                {
                    CashAnexos[suplementKey] = lAnexos;
                }
            }

            return true;
        }

        /// <summary>
        /// For example, student 15 and addendum 7 give "Adenda#15#7". The separator keeps pairs
        /// such as (1, 23) and (12, 3) apart, as "Adenda#1#23" and "Adenda#12#3".
        /// </summary>
        private string SuplementKey(int idAluno,int idAdenda)
        {
            return "Adenda#" + idAluno + "#" + idAdenda;
        }

        /// <summary>
        /// Request body of the submit route. IdMatricula is used only when marking the addendum as
        /// consulted.
        /// </summary>
        public class Reposta
        {
            public int IdMatricula { get; set; }
            public int IdAluno { get; set; }
            public int IdAdenda { get; set; }
            public string Texto { get; set; }
        }

        private CustomFileResponse GetAnexo(int anexoId, string nomeFicheiro, TiposEnsino tipoEnsino)
        {
            byte[] arr = tipoEnsino == TiposEnsino.EnsinoRegular ? AdendaConsultaService.GetAnexoAlunos(anexoId) :  AdendaConsultaService.GetAnexoProfissional(anexoId);
            // nomeFicheiro comes from the URL and is only handed to BuildResponse with the bytes;
            // it plays no part in finding the file.
            return new RelatoriosController().BuildResponse(arr, nomeFicheiro, new ConsultaAlunos.Models.CustomResponse());
        }
        private CustomFileResponse GetAnexoMensagem(int anexoId, string nomeFicheiro)
        {
            byte[] arr = AdendaMensagensService.GetAnexo(anexoId);
            return new RelatoriosController().BuildResponse(arr, nomeFicheiro, new ConsultaAlunos.Models.CustomResponse());
        }

        /// <summary>
        /// Recorrente returns false before any service call. EnsinoRegular reads the Regular class
        /// configuration, and any other type reads the Profissional one; the answer is that
        /// configuration's SumariosAdendas flag.
        /// </summary>
        internal bool TurmaUsaAdenda(int turmaId, TiposEnsino tipoEnsino)
        {
            if (tipoEnsino == TiposEnsino.Recorrente) return false;
            return DadosExtraTurmaFactory.GetService(tipoEnsino == TiposEnsino.EnsinoRegular ? AppItem.Regular : AppItem.Profissional).Get<ConfigTurmaSumario>(turmaId).SumariosAdendas;
        }
        /// <summary>
        /// Resolves the enrolment's class and delegates to TurmaUsaAdenda. Recorrente
        /// short-circuits so no class lookup is made.
        /// </summary>
        private bool MatriculaUsaAdenda(int matriculaId, TiposEnsino tipoEnsino)
        {
            if (tipoEnsino == TiposEnsino.Recorrente) return false;
            int turmaId = InovarServices.Consulta.MatriculaService.GetIdTurma(matriculaId, tipoEnsino);
            return TurmaUsaAdenda(turmaId, tipoEnsino);
        }
        private bool MarcaAdenda(int matriculaId, int adendaId, int alunoId)
        {
            AdendaConsultaService.MarcaAdendaComoConsultada(adendaId, alunoId, matriculaId);
            return true;
        }

        /// <summary>
        /// Disciplina holds the display text, which may carry the count suffix, while NumAdendas
        /// keeps the raw count. Selected is not set by this module.
        /// </summary>
        public class Disciplinas
        {
            public int IdDisciplina { set; get; }
            public string Disciplina { set; get; }
            public int NumAdendas { get; set; }
            public bool Selected { get; set; }
        }

        /// <summary>
        /// Dates are carried twice, as dd/mm/yyyy text and as DateTime. The DateTime copies drive
        /// sorting and the late-message comparison.
        /// </summary>
        public class Adenda
        {
            public int Id { set; get; }

            public bool Encerrada { set; get; }
            public bool RecebeResposta { set; get; }
            public string Data { set; get; }
            public string DataConhecimento { set; get; }
            public DateTime DataConhecimentoData { get; set; }
            public DateTime DataData { set; get; }
            public string Tipo { set; get; }
            public string Descricao { set; get; }
            public List<Anexo> Anexos { set; get; }
            public bool Selected { set; get; }

            public bool JaTomouConhecimento { get; set; }
            public string DataJaTomouConhecimento { set; get; }

            public List<Mensagem> Mensagens { set; get; }

            public class Mensagem
            {
                /// <summary>
                /// DoAuno and DoProfessor are always set as opposites from the same DoAluno value.
                /// </summary>
                public bool DoAuno { set; get; }
                public bool DoProfessor { set; get; }
                public string Texto { set; get; }
                public string DataExtenso { set; get; }
                public DateTime Data { set; get; }
                public bool ForaDoPrazo { get; set; }
                public List<Anexo> Anexos { set; get; }
            }

            public class Anexo
            {
                public int IdAnexo { get; set; }
                public string Nome { get; set; }
                public string Descricao { get; set; }
            }
        }

        /// <summary>
        /// Keeps the service's order. A discipline named "Matemática" with 3 addenda becomes
        /// "Matemática (3)", and a count of zero leaves the name unchanged.
        /// </summary>
        private List<Disciplinas> GetDisciplinas(int matriculaId, TiposEnsino tipo, int alunoId)
        {
            var listaDisciplinas = new List<Disciplinas>();

            var ldisciplinas = AdendaConsultaService.GetListaDeDisciplinasAlunos(matriculaId, tipo, alunoId);

            foreach (var item in ldisciplinas)
            {
                string nome = item.Disciplina;

                if (item.NumAdendas > 0)
                    nome = nome + " (" + item.NumAdendas + ")";

                listaDisciplinas.Add(new Disciplinas
                {
                    IdDisciplina = item.IdDisciplina,
                    Disciplina = nome,
                    NumAdendas = item.NumAdendas
                });
            }


            return listaDisciplinas;
        }

        /// <summary>
        /// Builds one Adenda per addendum of the enrolment in the discipline, each with its summary
        /// attachments, consultation state and message thread, and returns them newest first.
        /// </summary>
        private List<Adenda> GetAdendas(int matricula, TiposEnsino tipo, int disciplinaId)
        {
            var ladenda = new List<Adenda>();
            int idAluno=0;

            // For a teaching type other than EnsinoRegular or Profissional, idAluno stays 0 for
            // the consultation and message lookups below.
            if (tipo == TiposEnsino.EnsinoRegular)
                idAluno = new InovarServices.EnsinoBasico.MatriculaService().DaIDAlunoDaMatricula(matricula);

            if (tipo == TiposEnsino.Profissional)
                idAluno = new InovarProfissionalDAL.DAL.MatriculaService().GetIDAlunoPelaMatricula(matricula);


            foreach (var item in AdendaConsultaService.GetAdendasDoAluno(matricula, disciplinaId, tipo))
            {
                var lanexo = AdendaConsultaService.GetAnexos(item.IdSumario, tipo);

                List<Adenda.Anexo> anexos = new List<Adenda.Anexo>();

                lanexo.ForEach(x => {
                    anexos.Add(new Adenda.Anexo { IdAnexo = x.IdAnexo, Nome = x.Nome, Descricao = x.Descricao });
                });

                // A student may have no consultation record yet. In that case the addendum counts
                // as not closed and as having no unread messages.
                var adendaConsulta = IdentDataConnection.FirstOrDefault<SumarioAdendaConsulta>(x => x.IdSumarioAdenda == item.Id && x.IdAluno == idAluno);

                bool temMensagensPorLer=false;

                bool encerrada = false;
              
                if (adendaConsulta != null)
                {
                    temMensagensPorLer = AdendaMensagensService.TemMensagensPorLer(true, adendaConsulta.Id);
                    encerrada = adendaConsulta.MensagensEncerradas;
                }

                // JaTomouConhecimento needs both a consultation date and no unread messages. A
                // student who consulted the addendum but has an unread message gets false, while
                // DataJaTomouConhecimento still shows the consultation date.
                var dataJaTomouConhecimento = AdendaConsultaService.AlunoJaConsultouData(item.Id, idAluno);
                var dataDaAdenda = AdendaConsultaService.GetDataDaAdenda(item.IdSumario, (AppItem)item.Aplicacao);

                // Tipo 1 maps to "Trabalho de casa", and every other value maps to "Plano de
                // trabalho".
                var tipoString = item.Tipo == 1 ? "Trabalho de casa" : "Plano de trabalho";

                var adenda = new Adenda
                {
                    Id = item.Id,
                    Data = dataDaAdenda.To_ddmmyyyy_ZeroPadded(),
                    DataData = dataDaAdenda,
                    Tipo = tipoString,
                    Descricao = item.Descricao.Replace(Environment.NewLine, "<br />"),
                    Anexos = anexos,
                    Encerrada = encerrada,
                    RecebeResposta = item.ComResolucao,
                    JaTomouConhecimento = dataJaTomouConhecimento != null && temMensagensPorLer == false,
                    DataConhecimento = item.DataLimiteConsulta.To_ddmmyyyy_ZeroPadded(),
                    DataConhecimentoData = item.DataLimiteConsulta,
                    DataJaTomouConhecimento = dataJaTomouConhecimento != null ? ((DateTime)dataJaTomouConhecimento).To_ddmmyyyy_ZeroPadded() : ""
                };


                var mensagens = AdendaMensagensService.GetMensagens(idAluno, item.Id);

                List<Adenda.Mensagem> lmsg = new List<Adenda.Mensagem>();

                foreach (var m in mensagens)
                {
                    var dmsg = new Adenda.Mensagem();
                    dmsg.Data = m.Data;
                    dmsg.DataExtenso = m.Data.To_ddmmyyyyhhmmss();
                    dmsg.DoAuno = m.DoAluno;
                    dmsg.DoProfessor = !m.DoAluno;
                    dmsg.Texto = m.Texto;
                    // Only calendar dates are compared. With a limit of 10/03, a message at 10/03
                    // 23:59 is not late, but one at 11/03 00:01 is.
                    dmsg.ForaDoPrazo = m.Data.Date > adenda.DataConhecimentoData.Date;
                    
                    List<Adenda.Anexo> lAnx = new List<Adenda.Anexo>();
                    m.Anexos.ForEach(x => {
                        // Message attachments carry no Descricao, unlike the summary attachments
                        // above.
                        lAnx.Add(new Adenda.Anexo { IdAnexo = x.Id, Nome = x.Nome }); 
                    });
                    dmsg.Anexos = lAnx;
                    lmsg.Add(dmsg);
                }

                adenda.Mensagens = lmsg;

                ladenda.Add(adenda);
            }

            // Sorting uses the DateTime copy, not the formatted string. Addenda sharing a date
            // keep the service's order.
            return ladenda.OrderByDescending(x => x.DataData).ToList();
        }

        /// <summary>
        /// Rebuilds a single addendum for the student, as returned after a reply. The teaching type
        /// comes from the addendum's Aplicacao: Profissional maps to Profissional, and anything
        /// else maps to EnsinoRegular.
        /// </summary>
        private Adenda GetAdenda(int adendaId, int alunoId)
        {
            var adenda = IdentDataConnection.GetByID<SumarioAdenda>(adendaId);
            var adendaConsulta = IdentDataConnection.FirstOrDefault<SumarioAdendaConsulta>(x => x.IdSumarioAdenda == adendaId && x.IdAluno == alunoId);

            bool encerrada = false;

            if (adendaConsulta != null)
            {
                encerrada = adendaConsulta.MensagensEncerradas;
            }
           
            TiposEnsino tipo = TiposEnsino.EnsinoRegular;

            if (adenda.Aplicacao == (int)AppItem.Profissional)
                tipo = TiposEnsino.Profissional;

            var lanexo = AdendaConsultaService.GetAnexos(adenda.IdSumario, tipo);

            List<Adenda.Anexo> anexos = new List<Adenda.Anexo>();

            lanexo.ForEach(x => {
                anexos.Add(new Adenda.Anexo { IdAnexo = x.IdAnexo, Nome = x.Nome, Descricao = x.Descricao });
            });

            var dataJaTomouConhecimento = AdendaConsultaService.AlunoJaConsultouData(adenda.Id, alunoId);

            var dataDaAdenda = AdendaConsultaService.GetDataDaAdenda(adenda.IdSumario, (AppItem)adenda.Aplicacao);

            var tipoString = adenda.Tipo == 1 ? "Trabalho de casa" : "Plano de trabalho";

            var _adenda = new Adenda
            {
                Id = adenda.Id,
                Data = dataDaAdenda.To_ddmmyyyy_ZeroPadded(),
                DataData = dataDaAdenda,
                Tipo = tipoString,
                Descricao = adenda.Descricao.Replace(Environment.NewLine, "<br />"),
                RecebeResposta = adenda.ComResolucao,
                Encerrada = encerrada,
                Anexos = anexos,
                JaTomouConhecimento = dataJaTomouConhecimento != null,
                DataConhecimento = adenda.DataLimiteConsulta.To_ddmmyyyy_ZeroPadded(),
                DataConhecimentoData = adenda.DataLimiteConsulta,
                DataJaTomouConhecimento = dataJaTomouConhecimento != null ? ((DateTime)dataJaTomouConhecimento).To_ddmmyyyy_ZeroPadded() : ""
            };


            var mensagens = AdendaMensagensService.GetMensagens(alunoId, adenda.Id);

            List<Adenda.Mensagem> lmsg = new List<Adenda.Mensagem>();

            foreach (var m in mensagens)
            {
                var dmsg = new Adenda.Mensagem();
                dmsg.Data = m.Data;
                dmsg.DataExtenso = m.Data.To_ddmmyyyyhhmmss();
                dmsg.DoAuno = m.DoAluno;
                dmsg.DoProfessor = !m.DoAluno;
                dmsg.Texto = m.Texto;
                // The same date-only lateness rule as in GetAdendas, measured against this
                // addendum's consultation limit.
                dmsg.ForaDoPrazo = m.Data.Date > _adenda.DataConhecimentoData.Date;
                
                List<Adenda.Anexo> lAnx = new List<Adenda.Anexo>();
                m.Anexos.ForEach(x => {
                    lAnx.Add(new Adenda.Anexo { IdAnexo = x.Id, Nome = x.Nome });
                });
                dmsg.Anexos = lAnx;
                lmsg.Add(dmsg);
            }

            _adenda.Mensagens = lmsg;

            return _adenda;
        }
    }
}
