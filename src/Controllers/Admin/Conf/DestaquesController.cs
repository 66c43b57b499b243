/*
 * Manages a list of highlight items (Destaque) kept as one JSON text in Storage under the TABLE
 * name. Every change reads the whole list through GetDestaques, edits it in memory and writes the
 * whole list back through SaveDestaques, which also gives a GUID to any item without an Id. Reads
 * return items newest first by their parsed Data. The GET route does no checks of its own. The
 * POST and DELETE routes first require an authenticated user and then either the Administrador or
 * the GestorConteudos profile claim.
 */
using System;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta.Administracao;
using InovarServices.File;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using System.Linq;
using ConsultaAlunos.Models;
using System.Collections.Generic;
using ConsultaAlunos.Models.FileManager;
using ServiceStack.Text;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class DestaquesController : NoCacheNancyModule
    {
        /// <summary>
        /// Storage name of the single JSON document that holds every highlight.
        /// </summary>
        private const string TABLE = "destaques.json";
        public DestaquesController() : base()
        {
            Get["api/admin/conf/destaques"] = p =>
            {
                return Response.AsJson(this.GetDestaques());
            };

            Post["api/admin/conf/destaque"] = p =>
            {
                this.RequiresAuthentication();

                // Passes if the user holds at least one of the two profile descriptions as a
                // claim; other profiles are rejected before any binding or storage access.
                this.RequiresAnyClaim(
                    AcessoMenusAlunos.Perfis.Administrador.GetDescription(),
                    AcessoMenusAlunos.Perfis.GestorConteudos.GetDescription());

                var item = this.Bind<Destaque>();
                return Response.AsJson(this.SetDestaque(item));
            };

            Post["api/admin/conf/destaques/posicoes"] = p =>
            {
                this.RequiresAuthentication();

                this.RequiresAnyClaim(
                    AcessoMenusAlunos.Perfis.Administrador.GetDescription(),
                    AcessoMenusAlunos.Perfis.GestorConteudos.GetDescription());

                var items = this.Bind<List<PosicaoDestaque>>();
                return Response.AsJson(this.SetPosicoesDestaques(items));
            };

            Delete["api/admin/conf/destaques/{id:guid}"] = p =>
            {
                this.RequiresAuthentication();

                this.RequiresAnyClaim(
                    AcessoMenusAlunos.Perfis.Administrador.GetDescription(),
                    AcessoMenusAlunos.Perfis.GestorConteudos.GetDescription());

                // The {id:guid} route constraint makes this cast succeed; the Guid is turned back
                // into a string because stored Ids are strings produced by Guid.ToString in
                // SaveDestaques.
                var id = (Guid)p.id;
                return Response.AsJson(this.DeleteDestaque(id.ToString()));
            };
        }
        /// <summary>
        /// Missing or empty content gives an empty list rather than a deserialization call.
        /// Otherwise ServiceStack parses the text and items are sorted by TryGetData, descending,
        /// so an item whose Data cannot be parsed gets the fixed fallback date and sorts after
        /// every parsed one.
        /// </summary>
        internal List<Destaque> GetDestaques()
        {
            var storage = new Storage();
            var content = storage.ReadAllText(TABLE);
            if (content.NullOrEmpty())
            {
                return new List<Destaque>();
            }
            return content.FromJson<List<Destaque>>().OrderByDescending(x => x.TryGetData()).ToList();
        }
        /// <summary>
        /// Each posted pair overwrites Posicao on the stored item with the same Id; ids that match
        /// nothing are skipped. If an Id is posted twice, the later pair wins. The whole list is
        /// written back even when nothing matched, in the date order that GetDestaques produced.
        /// </summary>
        internal bool SetPosicoesDestaques(List<PosicaoDestaque> items)
        {
            var destaques = this.GetDestaques();
            foreach (var item in items)
            {
                var destaque = destaques.FirstOrDefault(x => x.Id == item.Id);
                if (destaque != null)
                {
                    destaque.Posicao = item.Posicao;
                }
            }
            return this.SaveDestaques(destaques);
        }
        /// <summary>
        /// Works as an upsert: the title check runs before any storage access. Any stored item with
        /// the same Id is removed and the posted one is appended. A new item with an empty Id
        /// removes only stored items whose Id is also empty, and then receives a GUID in
        /// SaveDestaques.
        /// </summary>
        internal Package SetDestaque(Destaque item)
        {
            if (item.Titulo.NullOrEmpty())
            {
                return new Package()
                {
                    Aviso = "Tem que indicar o título do destaque.",
                    Status = InternalStatus.Warning
                };
            }

            var destaques = this.GetDestaques();
            destaques.RemoveAll(x => x.Id == item.Id);
            destaques.Add(item);
            if (!this.SaveDestaques(destaques))
            {
                return new Package()
                {
                    Aviso = "Não foi possível gravar o destaque.",
                    Status = InternalStatus.Warning
                };
            }
            // The list is sorted again because the saved item was appended at the end. Its Id,
            // assigned in place by SaveDestaques, is visible here.
            var result = new Package()
            {
                Aviso = "Destaque gravado com sucesso.",
                Status = InternalStatus.Success,
                Destaques = destaques.OrderByDescending(x => x.TryGetData()).ToList()
            };
            return result;
        }

        /// <summary>
        /// Assigns ids in place on the caller's objects, so callers that return the same list
        /// expose the new ids. The result is whatever WriteAllText reports.
        /// </summary>
        internal bool SaveDestaques(List<Destaque> destaques)
        {
            foreach (var destaque in destaques.Where(x => x.Id.NullOrEmpty()))
            {
                destaque.Id = Guid.NewGuid().ToString();
            }

            var storage = new Storage();
            return storage.WriteAllText(destaques.ToJson(), TABLE);
        }

        /// <summary>
        /// Deleting an Id that is not stored still rewrites the file and reports success. The
        /// returned list keeps the date order from GetDestaques, because RemoveAll preserves order.
        /// </summary>
        internal Package DeleteDestaque(string id)
        {
            var destaques = this.GetDestaques();
            destaques.RemoveAll(x => x.Id == id);
            if (!this.SaveDestaques(destaques))
            {
                return new Package()
                {
                    Aviso = "Não foi possível eliminar o destaque.",
                    Status = InternalStatus.Warning
                };
            }
            var result = new Package()
            {
                Aviso = "Destaque eliminado com sucesso.",
                Status = InternalStatus.Success,
                Destaques = destaques
            };
            return result;
        }

        /// <summary>
        /// Stored and transferred shape of one highlight. Posicao and Data are free strings; dates
        /// are parsed only when sorting.
        /// </summary>
        internal class Destaque
        {
            public string Id { get; set; }
            public string Data { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fonte { get; set; }
            public string UrlFonte { get; set; }
            public string Posicao { get; set; }

            internal DateTime TryGetData()
            {
                return this.Data.ToDate() ?? new DateTime(1900, 1, 1);
            }
            /// <summary>
            /// Every property starts as an empty string, so fields absent from the stored JSON or
            /// the request stay "" instead of null. NullOrEmpty checks and Id matching rely on
            /// this.
            /// </summary>
            public Destaque()
            {
                this.Id = "";
                this.Data = "";
                this.Titulo = "";
                this.Descricao = "";
                this.Fonte = "";
                this.UrlFonte = "";
                this.Posicao = "";
            }
        }
        /// <summary>
        /// Request item for the positions route, pairing a stored Id with its new Posicao.
        /// </summary>
        internal class PosicaoDestaque
        {
            public string Id { get; set; }
            public string Posicao { get; set; }

        }
        /// <summary>
        /// CustomResponse extended with the list the client should show after a save or delete.
        /// </summary>
        internal class Package : CustomResponse
        {
            public List<Destaque> Destaques { get; set; }
        }
    }
}
