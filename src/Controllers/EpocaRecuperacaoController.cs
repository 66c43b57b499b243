/*
 * Lists a student's recovery exam periods and lets the student enrol in or cancel recovery exams,
 * over JSON endpoints on a Nancy module. The GET route looks up the enrolment, reads the year's
 * periods and, for each one, the student's disciplines and modules, and builds view objects
 * (Disciplina, Modulo) plus an anonymous period object per entry. The client sends back the same
 * shape as DadosToSave to the POST route. That route rebuilds DTOs, re-checks the period window
 * and that every submitted id belongs to the student, applies the per-period limits, then saves
 * and sends a notification. Both routes call AllowedStudent.ByIdMatricula with the current user
 * before reading any student data.
 */
using ConsultaAlunos.Controllers;
using i9.Proprietary;
using i9.Proprietary.Map;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarProfissionalDAL.DAL;
using InovarProfissionalDAL.DALDTOs;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.Administracao;
using InovarServices.GLOBAL_.Profissional;
using MembershipRolesProfiles.DAL;
using Nancy;
using Nancy.Authentication.Stateless;
using Nancy.Extensions;
using Nancy.Json;
using Nancy.ModelBinding;
using Nancy.Responses.Negotiation;
using Nancy.Security;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Linq;
using DB = InovarDal.DALIDENT.DB;
using Escola = InovarDal.DALIDENT.Escola;


namespace ConsultaAlunos.Controllers
{
    public class EpocaRecuperacaoController : SecureNancyModule
    {
        public EpocaRecuperacaoController()
            : base()
        {

            // GET Epocas RECUPERACAO
            Get["api/epocarecuperacao/getEpocasRecuperacao/{matriculaId:int}"] = p =>
            {
                // The route constraint {matriculaId:int} means only integer segments reach this
                // handler, so the cast from the dynamic parameter is to a value already matched as
                // int.
                int idMatricula = (int)p.matriculaId;
                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Curso);
                bool isConsultaAvisosPortal = true;
                List<object> listaEpocasrecuperacao = new List<object>();
                // Stays 0 when no period has both dates and is active, so the client gets 0 as
                // EpocaAtivaId in that case.
                int epocaAtivaId = 0;

                // Dados do aluno
                InovarServices.Consulta.MatriculaService serviceMatriculaDetalhe = new InovarServices.Consulta.MatriculaService();
                // The returned details supply AlunoId, MatriculaId and AnoLectivo, which drive
                // every later query in this handler.
                var infoMatriculaDetalhe = serviceMatriculaDetalhe.GetStudentDetails(idMatricula, TiposEnsino.Curso);
                // Reads the school code from the Escola row whose key is 1 and passes it to the
                // per-student exam query below.
                var codigoEscola = DB.Select(Escola.Columns.CodigoEscola).From(Escola.Schema).Where(Escola.Columns.Pk_Escola).IsEqualTo(1).ExecuteScalar<string>(); // código da escola 
                
                // Quanto às épocas...
                InovarProfissionalDAL.DAL.ProvasRecuperacaoService provasRecuperacaoService = new InovarProfissionalDAL.DAL.ProvasRecuperacaoService();
                // Only periods of the enrolment's school year are returned; a null or empty list
                // yields a response with an empty EpocasRecuperacao.
                List<DTOEpocasRecuperacao> lstEpocasRecuperacao = provasRecuperacaoService.DaListaEpocasRecuperacao(1, infoMatriculaDetalhe.AnoLectivo);
                if (lstEpocasRecuperacao != null && lstEpocasRecuperacao.Any())
                {
                    foreach (var itemEpoca in lstEpocasRecuperacao)
                    {
                        int epocaId = itemEpoca.PK_EpocaRecuperacao;
                        bool isEpocaAtiva = itemEpoca.Epoca_Activa;
                        string epocaExpirada = "";
                        string datasString = "";
                        int disciplinasMax = 0;
                        int modulosMax = 0;
                        string maximoString = "";
                        List<Disciplina> disciplinasBuild = new List<Disciplina>();
                        bool podeAlterar = false;

                        // A period without both dates is skipped if inactive; an active one is
                        // still listed, with no dates, no disciplines and the "not yet available"
                        // message.
                        if (!itemEpoca.DataInicio.HasValue || !itemEpoca.DataFim.HasValue)
                        {
                            if (!isEpocaAtiva) // Não mostrar épocas que ainda não ocorreram.
                                continue;
                            maximoString = "Inscrição ainda indisponível.";
                        }
                        else
                        {
                            // Example: start 3 Jul 2023 and end 14 Jul 2023 gives "De 03/07/2023 a
                            // 14/07/2023 " with the trailing space kept for the suffix below.
                            datasString = String.Format("De {0} a {1} ", Dates.To_ddmmyyyy_ZeroPadded(itemEpoca.DataInicio, ""), Dates.To_ddmmyyyy_ZeroPadded(itemEpoca.DataFim, ""));

                            if (isEpocaAtiva)
                            {
                                // If several periods are active, the last one processed wins here.
                                epocaAtivaId = itemEpoca.PK_EpocaRecuperacao;
                                // Changes are allowed only while today falls within the period's
                                // dates; this flag later gates every module's PodeAlterar.
                                podeAlterar = Dates.IsBetween(DateTime.Now.Date, (DateTime)itemEpoca.DataInicio, (DateTime)itemEpoca.DataFim);
                                if (podeAlterar)
                                    isConsultaAvisosPortal = true;
                            }
                            else
                            {
                                // A non-active period whose end date is before today is marked "
                                // Encerrada", and " | " is appended to the dates so the client can
                                // show both together.
                                epocaExpirada = DateTime.Compare(itemEpoca.DataFim.Value.Date, DateTime.Now.Date) < 0 ? " Encerrada" : "";
                                if (!string.IsNullOrEmpty(epocaExpirada))
                                    datasString += " | ";
                            }

                            // Buscar as disciplinas e os módulos
                            List<DTODisciplinasAlunosEPRecup> lstDisciplinasDoAluno = provasRecuperacaoService
                                .GetProvasRecuperacaoAluno_InovarConsulta(epocaId, infoMatriculaDetalhe.AlunoId, infoMatriculaDetalhe.MatriculaId, codigoEscola)
                                .OrderBy(x => x.Nome_Disciplina).ToList();

                            // Limits are shown only for the active period, and only when the
                            // student has at least one discipline in it.
                            if (lstDisciplinasDoAluno.Any() && isEpocaAtiva)
                            {
                                disciplinasMax = itemEpoca._MaximoDisciplinas;
                                modulosMax = itemEpoca._MaximoModulos;
                                // Preparar o texto com o número máximo de disciplinas e módulos
                                var lstMax = new List<string>();
                                // The leading empty entry makes the joined text start with " | ",
                                // for example maxima 2 and 5 give " | Máximo de disciplinas: 2 |
                                // Máximo de módulos: 5"; if neither limit is positive only the
                                // empty entry remains, so Count > 1 fails and the text is empty.
                                lstMax.Add("");
                                if (disciplinasMax > 0)
                                    lstMax.Add(string.Format("Máximo de disciplinas: {0}", disciplinasMax));
                                if (modulosMax > 0)
                                    lstMax.Add(string.Format("Máximo de módulos: {0}", modulosMax));
                                maximoString = lstMax.Count > 1 ? string.Join(" | ", lstMax.ToArray()) : "";
                            }

                            // Processar disciplinas e módulos
                            foreach (var d in lstDisciplinasDoAluno)
                            {
                                var disciplina = new Disciplina();
                                disciplina.IdDisciplina = d.FK_Discipina;
                                disciplina.NomeDisciplina = d.Nome_Disciplina;
                                disciplina.Modulos = new List<Modulo>();

                                // A discipline with no modules is still returned, with an empty
                                // Modulos list.
                                if ((d.Lista_Modulos == null) || !d.Lista_Modulos.Any())
                                {
                                    disciplinasBuild.Add(disciplina);
                                }
                                else
                                {
                                    // Modules are ordered by their code so the client shows them
                                    // in a stable order.
                                    foreach (var m in d.Lista_Modulos.OrderBy(x => x.Codigo_Modulo).ToList())
                                    {
                                        var modulo = new Modulo();
                                        modulo.IdModulo = m.FK_Modulo;
                                        modulo.NomeModulo = m.Nome_Modulo;
                                        // IdLinhaMatriculaModulo and IdProvaRecuperacao are echoed
                                        // back by the client on save and are matched there against
                                        // the student's own records.
                                        modulo.IdLinhaMatriculaModulo = m.FK_LinhaMatriculaModulo;
                                        modulo.IdProvaRecuperacao = m.PK_ProvaRecuperacao;


                                        var listaCalzn = new List<string>();
                                        if (!string.IsNullOrEmpty(m._DataProva)) listaCalzn.Add(m._DataProva);
                                        if (!string.IsNullOrEmpty(m._HoraProva)) listaCalzn.Add(m._HoraProva);
                                        if (!string.IsNullOrEmpty(m._SalaProva) && (m._SalaProva != "<Sala>")) listaCalzn.Add("Sala: " + m._SalaProva);
                                        // Example: date "10/07/2023", time "09:00" and room "B2"
                                        // give "10/07/2023 || 09:00 || Sala: B2"; the placeholder
                                        // room "<Sala>" is left out, and with nothing filled in
                                        // the text is "Por calendarizar".
                                        modulo.Calendarizacao = listaCalzn.Count > 0 ? string.Join(" || ", listaCalzn.ToArray()) : "Por calendarizar";

                                        // An existing exam record, meaning a key above zero, is
                                        // what marks the module as enrolled and turns the action
                                        // into "Cancelar".
                                        modulo.Inscrito = m.PK_ProvaRecuperacao > 0;
                                        modulo.Estado = modulo.Inscrito ? "Inscrito" : "Não inscrito";
                                        modulo.DescricaoAcao = modulo.Inscrito ? "Cancelar" : "Inscrever";
                                        modulo.PodeAlterar = podeAlterar;
                                        // The module inherits the period's flag, then loses it if
                                        // the period is closed or its exam date parses to today or
                                        // earlier; with no exam date and an open period it stays
                                        // editable.
                                        if (!string.IsNullOrEmpty(m._DataProva) || !podeAlterar)
                                        {
                                            DateTime? data = UtilService.CDateMinhaNullable(m._DataProva);
                                            if ((data.HasValue && data.Value.Date <= DateTime.Now.Date) || !podeAlterar)
                                                modulo.PodeAlterar = false;
                                        }
                                        modulo.Assiduidade = m._Assiduidade;
                                        disciplina.Modulos.Add(modulo);
                                    }
                                    disciplinasBuild.Add(disciplina);
                                }
                            }
                        }

                        // Anonymous object serialized as-is; the two empty lists give the client
                        // the containers it fills and sends back as
                        // DadosToSave.DisciplinasParaInscrever and ModulosParaRemover.
                        var epocaBuild = new
                        {
                            EpocaId = epocaId,
                            EpocaIdString = epocaId.ToString(),
                            NomeEpoca = itemEpoca.Nome_Epoca,
                            EpocaAtiva = isEpocaAtiva,
                            Expirada = epocaExpirada,
                            PodeAlterar = podeAlterar,
                            Alterado = false,
                            DatasMostrar = datasString,
                            DatasMostrarMaximo = maximoString,
                            DisciplinasMaximo = disciplinasMax,
                            ModulosMaximo = modulosMax,
                            Disciplinas = disciplinasBuild,
                            DisciplinasParaInscrever = new List<Disciplina>(), // este deve estar vazio ao consultar!
                            ModulosParaRemover = new List<Modulo>()     // este deve estar vazio ao consultar!
                        };

                        if (isEpocaAtiva)
                        {
                            // The active period is placed first in the list and the others keep
                            // their order after it.
                            listaEpocasrecuperacao.Insert(0, epocaBuild);
                        }
                        else
                        {
                            listaEpocasrecuperacao.Add(epocaBuild);
                        }
                    }
                }

                var result = new
                {
                    AlunoId = infoMatriculaDetalhe.AlunoId,
                    EpocaAtivaId = epocaAtivaId,
                    AnoLectivo = infoMatriculaDetalhe.AnoLectivo,
                    ConsultaMostrar = isConsultaAvisosPortal,
                    EpocasRecuperacao = listaEpocasrecuperacao
                };

                // Returned with status 200 even when there are no periods.
                return Response.AsJson(result, HttpStatusCode.OK);
            };


            // POST DADOS
            Post["api/epocarecuperacao/save/"] = p =>
            {
                // Binds the request body to DadosToSave by matching property names; when binding
                // yields null the route answers JSON false.
                DadosToSave data = this.Bind<DadosToSave>();
                if (data == null)
                {
                    return Response.AsJson(false, HttpStatusCode.OK);
                }

                // The same access check as the GET route, made with the enrolment id taken from
                // the submitted body.
                AllowedStudent.ByIdMatricula(data.IdMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Curso);

                // Preparar os dados para salvar
                var listaDisciplinasInscrever = new List<DTODisciplinasAlunosEPRecup>();
                var listaModulosCancelar = new List<DTOModulosAlunosEPRecup>();


                // Each chosen discipline becomes one DTO whose module list holds only modules not
                // yet enrolled.
                foreach (DisciplinaToSave itemDS in data.DisciplinasParaInscrever)
                {
                    var lstMods = new List<DTOModulosAlunosEPRecup>();

                    // Como a escolha da disciplina implica escolher todos os módulos, então forçamos isso aqui
                    foreach (ModuloToSave itemMS in itemDS.Modulos)
                    {
                        // Modules that already have an exam record, meaning IdProvaRecuperacao >
                        // 0, are left out so an existing enrolment is not submitted twice.
                        if (itemMS.IdProvaRecuperacao <= 0)
                        {
                            // Only the module's line id is carried; every other DTO field is zero,
                            // empty or false.
                            DTOModulosAlunosEPRecup mm = new DTOModulosAlunosEPRecup(0, itemMS.IdLinhaMatriculaModulo, 0, "", "", "", false, false, 0.0, "", "", "", false, "");
                            lstMods.Add(mm);
                        }
                    }

                    // Discipline DTO with the chosen id, an empty name, zero and the filtered
                    // modules; a discipline whose modules are all enrolled still goes through,
                    // with an empty list.
                    DTODisciplinasAlunosEPRecup dd = new DTODisciplinasAlunosEPRecup(itemDS.IdDisciplina, "", 0, lstMods);
                    listaDisciplinasInscrever.Add(dd);
                }


                foreach (ModuloToSave itemMS in data.ModulosParaRemover)
                {
                    // Removal entries without an exam record are dropped, since there is nothing
                    // to cancel.
                    if (itemMS.IdProvaRecuperacao != 0)
                    {
                        DTOModulosAlunosEPRecup mm = new DTOModulosAlunosEPRecup(itemMS.IdProvaRecuperacao, itemMS.IdLinhaMatriculaModulo, itemMS.IdModulo, "", "", "", false, false, 0.0, "", "", "", false, "");
                        listaModulosCancelar.Add(mm);
                    }
                }

                // From here on every outcome, success or refusal, is returned as this object's OK
                // and Message pair.
                CustomResponse result = new CustomResponse();
                try
                {

                    InovarProfissionalDAL.DAL.ProvasRecuperacaoService provasRecuperacaoService = new InovarProfissionalDAL.DAL.ProvasRecuperacaoService();

                    ProfissionalProvasRecuperacaoService serviceRecup = new ProfissionalProvasRecuperacaoService();
                    int idMatricula = data.IdMatricula;
                    int idEpoca = data.IdEpoca;
                    DTOEpocasRecuperacao epoca = serviceRecup.DaEpocaRecuperacao(idEpoca);
                    string nomeEpoca = epoca.Nome_Epoca;

                    // Repeats the GET window check on the server: the loaded period must match the
                    // submitted id, be active, have both dates and include today.
                    if (data.IdEpoca != epoca.PK_EpocaRecuperacao || !epoca.Epoca_Activa
                        || !epoca.DataInicio.HasValue || !epoca.DataFim.HasValue
                        || !Dates.IsBetween(DateTime.Now.Date, (DateTime)epoca.DataInicio, (DateTime)epoca.DataFim))
                    {
                        result.OK = false;
                        result.Message = "Alterações disponíveis apenas para época ativa.";
                        return result;
                    }

                    // Get aluno id e ano lectivo
                    InovarServices.Consulta.MatriculaService serviceMatriculaDetalhe = new InovarServices.Consulta.MatriculaService();
                    var infoMatriculaDetalhe = serviceMatriculaDetalhe.GetStudentDetails(idMatricula, TiposEnsino.Curso);
                    // Unknown enrolment answers JSON false, unlike the other refusals, which
                    // return a message.
                    if (infoMatriculaDetalhe == null)
                    {
                        return Response.AsJson(false, HttpStatusCode.OK);
                    }
                    int idAluno = infoMatriculaDetalhe.AlunoId;

                    // Confirmar que as disciplinas, módulos e provas indicados pertencem ao aluno nesta época
                    var codigoEscola = DB.Select(Escola.Columns.CodigoEscola).From(Escola.Schema).Where(Escola.Columns.Pk_Escola).IsEqualTo(1).ExecuteScalar<string>();
                    // Same query as the GET listing, so submitted ids are checked against exactly
                    // what the student could see.
                    var lstDisciplinasDoAluno = provasRecuperacaoService
                        .GetProvasRecuperacaoAluno_InovarConsulta(idEpoca, idAluno, infoMatriculaDetalhe.MatriculaId, codigoEscola)
                        .ToList();
                    // Flattens the modules of all the student's disciplines, skipping disciplines
                    // with no module list, for the cancellation check.
                    var modulosDoAluno = lstDisciplinasDoAluno.Where(x => x.Lista_Modulos != null).SelectMany(x => x.Lista_Modulos).ToList();

                    // Each requested discipline must be one of the student's and each of its
                    // module line ids must be among that discipline's modules; an empty request
                    // passes trivially.
                    bool inscricoesDoAluno = listaDisciplinasInscrever.All(d =>
                        lstDisciplinasDoAluno.Any(x => x.FK_Discipina == d.FK_Discipina && x.Lista_Modulos != null
                            && d.Lista_Modulos.All(m => x.Lista_Modulos.Any(z => z.FK_LinhaMatriculaModulo == m.FK_LinhaMatriculaModulo))));
                    // Each cancellation must match an existing exam record of the student with the
                    // same line id, so a key cannot be paired with another module's line.
                    bool cancelamentosDoAluno = listaModulosCancelar.All(m =>
                        modulosDoAluno.Any(z => z.PK_ProvaRecuperacao > 0 && z.PK_ProvaRecuperacao == m.PK_ProvaRecuperacao
                            && z.FK_LinhaMatriculaModulo == m.FK_LinhaMatriculaModulo));
                    if (!inscricoesDoAluno || !cancelamentosDoAluno)
                    {
                        result.OK = false;
                        result.Message = "Dados inválidos.";
                        return result;
                    }


                    // Caso tenhamos máximos...verificar
                    if (epoca._MaximoDisciplinas > 0 || epoca._MaximoModulos > 0)
                    {
                        var listaIDiscips = listaDisciplinasInscrever.Select(x => x.FK_Discipina).Distinct().ToList();
                        // Only new discipline enrolments are checked against the limits; a request
                        // that only cancels skips them.
                        if (listaIDiscips != null && listaIDiscips.Any())
                        {
                            // Ler os dados do aluno
                            var lstDisciplinasModulosAluno = provasRecuperacaoService.DaListaDisciplinasModulosAlunoProvaRecuperacao(idEpoca, idAluno, false, false);
                            int countDiscisExistentes = 0;
                            int countModulosExistentes = 0;
                            if (lstDisciplinasModulosAluno != null && lstDisciplinasModulosAluno.Any())
                            {
                                // Starts from the distinct disciplines already on record and
                                // subtracts those being requested again. Example: record {A, B}
                                // and request {B, C} gives 2 - 1 = 1 existing; with a maximum of 3
                                // the remaining 2 allow the 2 requested.
                                countDiscisExistentes = lstDisciplinasModulosAluno.Select(x => x.FK_Discipina).Distinct().Count();
                                foreach (int discip in listaIDiscips)
                                {
                                    // Se já foi inscrito na disciplina, não a contamos duas vezes
                                    if (lstDisciplinasModulosAluno.Find(x => x.FK_Discipina == discip) != null)
                                        countDiscisExistentes--;
                                }
                                countModulosExistentes = lstDisciplinasModulosAluno.SelectMany(x => x.Lista_Modulos.Select(z => z.PK_ProvaRecuperacao > 0)).Count();
                            }

                            // Verificar disciplinas
                            if (epoca._MaximoDisciplinas > 0)
                            {
                                int disciplinasRestantes = epoca._MaximoDisciplinas - countDiscisExistentes;
                                if (listaIDiscips.Count() > disciplinasRestantes)
                                {
                                    result.OK = false;
                                    result.Message = "Número máximo de disciplinas excedido.";
                                    return result;
                                }
                            }

                            // Verificar módulos
                            if (epoca._MaximoModulos > 0)
                            {
                                // Remaining module slots are the maximum minus the counted
                                // existing modules; the request is refused when its counted
                                // modules exceed that.
                                int modulosRestantes = epoca._MaximoModulos - countModulosExistentes;
                                if (listaDisciplinasInscrever.SelectMany(x => x.Lista_Modulos.Select(z => z.PK_ProvaRecuperacao > 0)).Count() > modulosRestantes)
                                {
                                    result.OK = false;
                                    result.Message = "Número máximo de módulos excedido.";
                                    return result;
                                }
                            }
                        }
                    }
                    

                    // Inscrição / Cancelar modulo
                    UserIdentity identity = (UserIdentity)Context.CurrentUser;
                    // The caller's IP and user name are passed to the save together with both
                    // lists.
                    string ip = LoginController.GetCallerIP(Context);
                    // Enrolments and cancellations go in one call, after all checks have passed.
                    provasRecuperacaoService.SaveInscricaoProvasRecuperacaoAluno_InovarConsulta(idEpoca, idAluno, listaDisciplinasInscrever, listaModulosCancelar, identity.UserName, ip);

                    // Enviar notificação aos profissionais
                    InovarServices.Consulta.ProvasRecuperacaoService.NotifyInscricoes(idAluno, infoMatriculaDetalhe.AnoLectivo, nomeEpoca, listaDisciplinasInscrever.Any(), listaModulosCancelar.Any());

                    result.OK = true;
                    result.Message = "Dados submetidos com sucesso.";
                }
                catch (Exception)
                {
                    // Any exception during validation, saving or notifying is turned into this
                    // generic message.
                    result.OK = false;
                    result.Message = "Erro ao submeter os dados.";
                }

                return result;            
            };    
        }


    /// <summary>
    /// View model for one discipline in the GET response.
    /// </summary>
    class Disciplina
    {
        public int IdDisciplina { get; set; }
        public string NomeDisciplina { get; set; }

        public List<Modulo> Modulos { get; set; }
    }

    /// <summary>
    /// View model for one module; Estado, DescricaoAcao and Calendarizacao are display texts built
    /// in the GET route.
    /// </summary>
    class Modulo
    {
        /// <summary>
        /// Public fields starting false; neither route in this module sets them.
        /// </summary>
        public bool Alterado = false;
        public bool Marcado = false;
        public int IdModulo { get; set; }
        public string NomeModulo { get; set; }
        public int IdLinhaMatriculaModulo { get; set; }
        public int IdProvaRecuperacao { get; set; }
        public string Assiduidade { get; set; }
        public string Calendarizacao { get; set; }
        public bool Inscrito { get; set; }
        /// <summary>
        /// False when the period is closed or the exam date is today or earlier.
        /// </summary>
        public bool PodeAlterar { get; set; }
        public string Estado { get; set; }
        public string DescricaoAcao { get; set; }
    }


    // Para gravar
    class DisciplinaToSave
    {
        /// <summary>
        /// Id of a discipline the client chose to enrol in.
        /// </summary>
        public int IdDisciplina { get; set; }
        /// <summary>
        /// All modules of the chosen discipline as shown by the client; the save route keeps only
        /// those without an exam record.
        /// </summary>
        public List<ModuloToSave> Modulos { get; set; }
    }

    /// <summary>
    /// Module ids echoed from the GET response; only IdLinhaMatriculaModulo and IdProvaRecuperacao
    /// are matched against the student's records.
    /// </summary>
    class ModuloToSave
    {
        /// <summary>
        /// Greater than zero for an existing enrolment; enrolment requests ignore modules above
        /// zero and cancellations ignore zero.
        /// </summary>
        public int IdProvaRecuperacao { get; set; }
        public int IdModulo { get; set; }
        public int IdLinhaMatriculaModulo { get; set; }
    }

    // Resultado que vem do Saver
    class DadosToSave
    {
        /// <summary>
        /// Used for the access check and to look up the student and school year.
        /// </summary>
        public int IdMatricula { get; set; }
        /// <summary>
        /// Must name the currently active period with today inside its dates, or the save is
        /// refused.
        /// </summary>
        public int IdEpoca { get; set; }

        public List<DisciplinaToSave> DisciplinasParaInscrever { get; set; }
        public List<ModuloToSave> ModulosParaRemover { get; set; }
    }


    /// <summary>
    /// Returned by the save route for outcomes other than the JSON false cases, carrying a success
    /// flag and a message for the user.
    /// </summary>
    public class CustomResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }

    
    }
}
