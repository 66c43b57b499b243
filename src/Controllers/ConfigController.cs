/*
 * Nancy module with three GET endpoints: one returns a class's period and semester settings as
 * JSON, and two report whether a given school year is the latest available one for regular or
 * professional teaching. GetAnosLectivos builds the year list, ordered newest first and flagged as
 * available when the administration API also loads that year; the route handlers pick the first
 * flagged entry.
 */
using ConsultaAlunos.Models.Admin.Conf.AnosLectivos;
using ConsultaAlunos.Models.Frequencias;
using Elmah;
using InovarServices;
using InovarServices.Aula;
using InovarServices.Enumeracoes;
using InovarServices.Utilities.Helpers;
using InovarServices.Utils;
using Nancy.Json;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ConsultaAlunos.Controllers
{
    public class ConfigController : SecureNancyModule
    {
        public ConfigController()
        {
            Get["api/config/{turmaId:int}/{tipoEnsino:int}"] = p =>
            {
                var turmaId = (int)p.turmaId;
                // The route integer is cast straight to the enum with no range check.
                var tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                return Response.AsJson<Config>(GetConfig(turmaId, tipoEnsino));
            };
            Get["api/config/ultimoano/regular/{anoLetivo:int}"] = p =>
            {
                var anoLetivo = (int)p.anoLetivo;
                // If no year is flagged available, First throws InvalidOperationException.
                // Example: years 2023, 2022 and 2021, with only 2022 and 2021 loaded, give 2022 as
                // first available, so anoLetivo 2022 returns true.
                var mostrar = GetAnosLectivos(TiposEnsino.Regular).First(x => x.Disponivel).AnoLectivo == anoLetivo;

                return Response.AsJson<bool>(mostrar);
            };
            Get["api/config/ultimoano/profissional/{anoLetivo:int}"] = p =>
            {
                var anoLetivo = (int)p.anoLetivo;
                var mostrar = GetAnosLectivos(TiposEnsino.Profissional).First(x => x.Disponivel).AnoLectivo == anoLetivo;

                return Response.AsJson<bool>(mostrar);
            };
        }

        #region Private methods

        private List<Disponibilidade> GetAnosLectivos(TiposEnsino tipoEnsino)
        {
            var listaAnosLectivos = new List<Disponibilidade>();

            var listaAnos = new InovarServices.Consulta.Administracao.API().LoadAnosLectivos(tipoEnsino).Select(x => x.Ano);

            var anosLetivosTodos = new List<int>();

            // Any teaching type other than Regular or Profissional falls through to the recurrent
            // year list.
            if (tipoEnsino == TiposEnsino.Regular)
            {
                anosLetivosTodos = InovarServices.Consulta.AnosLetivosService.GetAnosLetivosRegular();
            }
            else if (tipoEnsino == TiposEnsino.Profissional)
            {
                anosLetivosTodos = InovarServices.Consulta.AnosLetivosService.GetAnosLetivosProfissional();
            }
            else
            {
                anosLetivosTodos = InovarServices.Consulta.AnosLetivosService.GetAnosLetivosRecorrente();
            }

            // The descending order lets the route handlers treat the first available entry as the
            // most recent year.
            foreach (var ano in anosLetivosTodos.OrderByDescending(x => x))
            {
                // A year counts as available only if it also appears among the years the
                // administration API loaded.
                listaAnosLectivos.Add(new Disponibilidade { AnoLectivo = ano, Disponivel = listaAnos.Contains(ano) });
            }

            return listaAnosLectivos;
        }

        private Config GetConfig(int turmaId, TiposEnsino tipoEnsino)
        {
            // Settings are read through the Turma model built from the class id and teaching type.
            var turma = new ConsultaAlunos.Models.Conf.Turma(turmaId, tipoEnsino);
            var conf = turma.Conf;

            return new Config
            {
                Periodo = conf.Periodo,
                PDAsPriCicloPorDisciplina = conf.PDAsPriCicloPorDisciplina,
                UsaSemestres = conf.UsaSemestres
            };
        }

        /// <summary>
        /// JSON response shape, holding only three of the class's settings.
        /// </summary>
        private class Config
        {
            public int Periodo { get; set; }
            public bool PDAsPriCicloPorDisciplina { get; set; }
            public bool UsaSemestres { get; set; }
        }

        #endregion Private methods
    }
}
