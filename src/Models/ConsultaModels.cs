/*
 * Plain data classes for the API: exam grades per phase, identity-data update requests with their
 * uploaded files, and a response base with a status and a warning that a file response extends.
 */
using InovarDal.QuestionariosCommonObjects;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.DTOs;
using InovarServices.Models;
using InovarServices.ProjetosComuns;
using InovarServices.SQL.Admin;
using InovarServices.WEBP.Questionarios;
using System.Collections.Generic;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using Nancy;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.Enumeracoes;
using Newtonsoft.Json;
using InovarServices.MSI;

namespace ConsultaAlunos.Models
{
    public class ClassificacaoExame
    {
        //Dados do registo biográfico
        public string Disciplina { get; set; }
        /// <summary>
        /// One string per exam phase, each paired with its reappraisal result.
        /// </summary>
        public string Fase1 { get; set; }            
        public string Fase1Reapreciacao { get; set; }
        public string Fase2 { get; set; }
        public string Fase2Reapreciacao { get; set; }  
    }

    public class AtualizacaoDados
    {
        //Dados do registo biográfico
        public PedidoAlteracaoIdentificacao Info { get; set; }
        // On "multipart/form-data" – NancyFx returns a collection of HttpFile objects + key/value pair
        public List<HttpFile> anexos { get; set; }
        public string Key { get; set; } //sl key
        public string DataValidadeIDConvertida { get; set; }
    }

    /// <summary>
    /// Same shape as AtualizacaoDados, but Info holds a renewal request type.
    /// </summary>
    public class AtualizacaoDadosRenovacao
    {
        //Dados do registo biográfico
        public PedidoAlteracaoIdentificacaoRenovacao Info { get; set; }
        // On "multipart/form-data" – NancyFx returns a collection of HttpFile objects + key/value pair
        public List<HttpFile> anexos { get; set; }
        public string Key { get; set; } //sl key
        public string DataValidadeIDConvertida { get; set; }
    }

    public class CustomResponse
    {
        public InternalStatus Status { get; set; }
        public string Aviso { get; set; }
        /// <summary>
        /// Read-only integer form of Status, recomputed on every read.
        /// </summary>
        public int InternalStatus { get { return (int)Status; } }

        public CustomResponse()
        {
            // The enum is named with its full path because this class's own InternalStatus
            // property has the same name and would otherwise be picked.
            Status = ConsultaAlunos.Models.InternalStatus.Success;
            Aviso = "";
        }
    }

    public class CustomFileResponse : CustomResponse
    {
        /// <summary>
        /// Adds file fields to the status and warning inherited from CustomResponse.
        /// </summary>
        public string RequestFile { get; set; }

        public string rpt { get; set; }
        public string nomeRpt { get; set; }
    }
}
