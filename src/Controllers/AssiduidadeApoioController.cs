/*
 * Serves three JSON GET endpoints that report a student's attendance for support classes, for
 * activities and for extra activities, given an enrolment id and a teaching type. Each route runs
 * the same two checks before calling a private builder: menu visibility for the teaching type,
 * then access to the enrolment for the current user. Each builder resolves the student and year
 * from the enrolment and loads per-subject or per-activity absence counts. It flattens them into
 * the private Assiduidade and Falta shapes, attaching each row's individual absences with dates
 * passed through To_ddmmyyyy_ZeroPadded. The activity endpoints return data only for BASICO, while
 * the support endpoint also covers PROFISSIONAL through a separate data layer.
 */
using InovarMais.Core.Authorize;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarProfissionalDAL.DALDTOs;
using InovarProfissionalDAL.DAL;
using InovarServices;
using InovarServices.AtividadesNaoLetivas;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using Nancy;
using Nancy.Extensions;
using SubSonic;
using i9.Services.AtividadesExtra.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers
{
    public class AssiduidadeApoioController: SecureNancyModule
    {
        /// <summary>
        /// One output row per subject or activity, with counts held as double. None of the builders
        /// here assigns Id, so it serializes as 0. Presences is filled only by the activity builder
        /// and stays 0 elsewhere.
        /// </summary>
        private class Assiduidade
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public double UnjustifiedAbsences { get; set; }
            public double JustifiedAbsences { get; set; }
            public double MaterialAbsences { get; set; }
            public double DisciplinaryAbsences { get; set; }
            public double PunctualityAbsences { get; set; }
            public double HomeworkAbsences { get; set; }
            public double Presences { get; set; }
            public List<Falta> Faltas { get; set; }
        }

        /// <summary>
        /// One individual absence. tipoFalta carries the raw absence-type id next to its
        /// description in Tipo, and Data is already a formatted string rather than a date.
        /// </summary>
        private class Falta
        {
            public string Tipo { get; set; }
            public int tipoFalta { get; set; }
            public string Data { get; set; }
            public string Hora { get; set; }
        }

        /// <summary>
        /// Wrapper used only by the extra-activities endpoint. A default instance has UsaAtivsExtra
        /// false and a null Assiduidade list, which is what callers get when the type is not BASICO
        /// or the feature is off.
        /// </summary>
        private class AtivExtraAssiduidade
        {
            public bool UsaAtivsExtra { get; set; }
            public List<Assiduidade> Assiduidade { get; set; }
        }

        public AssiduidadeApoioController()
        {
            // The :int constraints mean non-numeric segments never reach this handler. tipoEnsino
            // is cast straight to the enum with no range check, so an unknown number reaches the
            // builders and yields an empty result.
            Get["api/assiduidadeApoio/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                var tipo = (TiposEnsino)(int)p.tipoEnsino;

                // Both checks run before any data is touched, and both receive the same tipo, so
                // visibility and student access are judged per teaching type.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Assiduidade, tipo);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipo);

                return Response.AsJson(GetAssiduidadeApoio(matriculaId, tipo), Nancy.HttpStatusCode.OK);
            };

            Get["api/assiduidadeAtividades/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                var tipo = (TiposEnsino)(int)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Assiduidade, tipo);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipo);

                return Response.AsJson(GetAssiduidadeAtividade(matriculaId, tipo), Nancy.HttpStatusCode.OK);
            };

            // Same checks as the other routes, but this one serializes an object with a flag and a
            // list rather than a bare list.
            Get["api/assiduidadeAtividadesExtra/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                var tipo = (TiposEnsino)(int)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Assiduidade, tipo);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipo);

                return Response.AsJson(GetAssiduidadeAtividadesExtra(matriculaId, tipo), Nancy.HttpStatusCode.OK);
            };
        }

        private List<Assiduidade> GetAssiduidadeAtividade(int matriculaId, TiposEnsino tipo)
        {
            // An empty list is returned instead of null, so the client always receives a JSON
            // array.
            if (tipo != TiposEnsino.BASICO)
            {
                //Não existe atividade para esse tipo de ensino no inovar profissional                
                return new List<Assiduidade>();
            }

            FaltasApoioAtivLoader loader = new FaltasApoioAtivLoader();
            int anoLectivo = new MatriculasNovoLayoutService().DaAnoLectivoDaMatricula(matriculaId);
            int idaluno = new InovarServices.EnsinoBasico.MatriculaService().DaIDAlunoDaMatricula(matriculaId);
            // Maps each absence-type id to its description for the lookup below. ToDictionary
            // requires Pk_TipoFalta to be unique across the loaded table.
            var tiposFaltas = new TipoFaltumCollection().Load().ToDictionary(x => x.Pk_TipoFalta, f => f.Descricao);
            List<AtividadeComFalta> atividades = loader.GetFaltasAtividades(idaluno, anoLectivo);
            List<Assiduidade> retorno = new List<Assiduidade>();

            foreach (var atividade in atividades)
            {
                // Presences is the number of entries in lPresencas, for example three recorded
                // presences give 3.0. The other counts are copied as-is.
                var assiduidade = new Assiduidade
                {
                    Nome = atividade.nomeAtividade,
                    DisciplinaryAbsences = atividade.numFD,
                    UnjustifiedAbsences = atividade.numFI,
                    JustifiedAbsences = atividade.numFJ,
                    MaterialAbsences = atividade.numFM,
                    PunctualityAbsences = atividade.numFP,
                    HomeworkAbsences = atividade.numTPC,
                    Presences = atividade.lPresencas.Count()
                };

                // The indexer lookup requires every IdTipo to exist in tiposFaltas and raises
                // KeyNotFoundException otherwise. The extra-activities builder uses TryGetValue
                // instead.
                assiduidade.Faltas = atividade.lFaltas.Select(x => new Falta
                {
                    Data = x.Data.To_ddmmyyyy_ZeroPadded(),
                    Hora = x.Hora,
                    tipoFalta = x.IdTipo,
                    Tipo = tiposFaltas[x.IdTipo]
                }).ToList();

                retorno.Add(assiduidade);
            }
            return retorno;
        }

        private List<Assiduidade> GetAssiduidadeApoio(int matriculaId, TiposEnsino tipo)
        {
            // Dispatches on teaching type, because basic and professional enrolments live in
            // different data layers with different loaders.
            if (tipo == TiposEnsino.BASICO)
            {
                return GetAssiduidadeApoioAlunos(matriculaId);
            }
            else if (tipo == TiposEnsino.PROFISSIONAL)
            {
                return GetAssiduidadeApoioProfissional(matriculaId);
            }
            else
            {
                return new List<Assiduidade>();
            }            
        }

        private List<Assiduidade> GetAssiduidadeApoioAlunos(int matriculaId)
        {
            FaltasApoioAtivLoader loader = new FaltasApoioAtivLoader();
            int anoLectivo = new MatriculasNovoLayoutService().DaAnoLectivoDaMatricula(matriculaId);
            int idaluno = new InovarServices.EnsinoBasico.MatriculaService().DaIDAlunoDaMatricula(matriculaId);
            // One DTO per support subject, whose counts are copied below.
            List<DTOFaltasAlunoDirectorTurma> faltas = loader.GetFaltasApoio(idaluno, anoLectivo);
            List<Assiduidade> retorno = new List<Assiduidade>();

            foreach (var falta in faltas)
            {
                var assiduidade = new Assiduidade
                {
                    Nome = falta.Disciplina,
                    DisciplinaryAbsences = falta.FaltaD,
                    UnjustifiedAbsences = falta.FaltaI,
                    JustifiedAbsences = falta.FaltaJ,
                    MaterialAbsences = falta.FaltaM,
                    PunctualityAbsences = falta.FaltaP,
                    HomeworkAbsences = falta.Falta_TPC,
                };

                // For each subject, a second query keyed by discipline, support teacher, group and
                // enrolment fetches the individual absences, so N subjects cost N extra service
                // calls. Hora joins start and end, for example "10:00" and "10:50" give "10:00 -
                // 10:50".
                assiduidade.Faltas = new InovarServices.EnsinoBasico.ApoiosService()
                    .DaListaFaltasApoioAluno(falta.IDDisciplina,
                                             falta.InformacaoApoio.IDProfessorApoio,
                                             falta.InformacaoApoio.Grupo,
                                             matriculaId).ToList().Select(x => new Falta
                                             {
                                                 Data = x.DataFalta.To_ddmmyyyy_ZeroPadded(),
                                                 Hora = x.HoraInicio + " - " + x.HoraTermo,
                                                 tipoFalta = x.FK_TipoFalta,
                                                 Tipo = x.TipoFalta
                                             }).ToList();
                retorno.Add(assiduidade);
            }
            return retorno;
        }

        private List<Assiduidade> GetAssiduidadeApoioProfissional(int matriculaId)
        {
            FaltasPorDisciplinaLoader loader = new FaltasPorDisciplinaLoader();
            // The class and the student are resolved from the enrolment. The class is then loaded
            // by id so its AnoLectivo can feed both the loader and the year lookup below.
            int idTurma = new InovarProfissionalDAL.DAL.TurmaService().DaIDTurmaPelaMatricula(matriculaId);
            int idaluno = new InovarProfissionalDAL.DAL.MatriculaService().GetIDAlunoPelaMatricula(matriculaId);
            InovarProfissionalDAL.DAL.Turma t = new InovarProfissionalDAL.DAL.Turma(idTurma);
            List<FaltasPorDisciplina> faltas = loader.LoadFaltasApoiosPro(idaluno, idTurma, t.AnoLectivo, matriculaId);
            // Selects the AnoLectivo row whose Ano column equals the class's AnoLectivo. Its
            // P1DataInicio and P3DataFim bound the detail query.
            InovarProfissionalDAL.DAL.AnoLectivo ano = new InovarProfissionalDAL.DAL.AnoLectivo(InovarProfissionalDAL.DAL.AnoLectivo.Columns.Ano, t.AnoLectivo);

            List<Assiduidade> retorno = new List<Assiduidade>();

            foreach (FaltasPorDisciplina falta in faltas)
            {
                // The (int) casts drop any fractional part before the value is stored as double,
                // so a source 2.5 would become 2.0.
                var assiduidade = new Assiduidade
                {
                    Nome = falta.Disciplina,
                    DisciplinaryAbsences = (int)falta.FaltasDisciplinares,
                    UnjustifiedAbsences = (int)falta.FaltasInjustificadas,
                    JustifiedAbsences = (int)falta.FaltasJustificadas,
                    MaterialAbsences = (int)falta.FaltasMaterial,
                    PunctualityAbsences = (int)falta.Faltas_Pontualidade,
                    HomeworkAbsences = (int)falta.Faltas_TPC,
                };

                // Unlike the basic path, detail is fetched by student, discipline and support
                // group within the date span, not by enrolment id.
                assiduidade.Faltas = new InovarProfissionalDAL.DAL.ApoiosService()
                    .GetFaltasApoioAlunoDisciplinaDiscriminado(idaluno,falta.IdDisciplina,falta.GrupoApoio,ano.P1DataInicio, ano.P3DataFim)
                    .Select(x => new Falta
                    {
                        Data = x.Data_Falta.To_ddmmyyyy_ZeroPadded(),
                        Hora = x.HoraInicio + " - " + x.HoraFim,
                        tipoFalta = x.FK_TipoFalta,
                        Tipo = x.DescricaoFalta
                    }).ToList();
                retorno.Add(assiduidade);
            }
            return retorno;
        }

        private AtivExtraAssiduidade GetAssiduidadeAtividadesExtra(int matriculaId, TiposEnsino tipo)
        {
            if (tipo != TiposEnsino.BASICO)
            {
                //Não existe atividade para esse tipo de ensino no inovar profissional
                return new AtivExtraAssiduidade();
            }

            // The configuration flag is read on every request. When it is off, the default wrapper
            // signals that the feature is unused.
            bool usaAtivExtras = (new InovarServices.ConfigInovarAlunosManager(AppItem.ConsultaAlunos).UsaAtividadesExtra());

            if (usaAtivExtras == false)
            {
                return new AtivExtraAssiduidade();
            }

            int anoLectivo = new MatriculasNovoLayoutService().DaAnoLectivoDaMatricula(matriculaId);
            int idaluno = new InovarServices.EnsinoBasico.MatriculaService().DaIDAlunoDaMatricula(matriculaId);
            var tiposFaltas = new TipoFaltumCollection().Load().ToDictionary(x => x.Pk_TipoFalta, f => f.Descricao);

            List<AtividadeExtraAssiduidade> atividadesExtra = ConsultaFaltasService.GetAssiduidade(anoLectivo, idaluno);
            List<Assiduidade> retorno = new List<Assiduidade>();

            foreach (var atividade in atividadesExtra)
            {
                var assiduidade = new Assiduidade
                {
                    Nome = atividade.NomeAtividade,
                    DisciplinaryAbsences = atividade.FD,
                    UnjustifiedAbsences = atividade.FI,
                    JustifiedAbsences = atividade.FJ,
                    MaterialAbsences = atividade.FM,
                    PunctualityAbsences = atividade.FP,
                    HomeworkAbsences = atividade.TPC
                };
                
                List<Falta> lstFalta = new List<Falta>();

                // Absences are copied one by one. If an IdTipoFalta is missing from tiposFaltas,
                // TryGetValue fails and Tipo is left unset (null) while tipoFalta still carries
                // the id.
                foreach (FaltaAtivExtra f in atividade.Faltas)
                {
                    Falta fal = new Falta();

                    fal.Data = f.Data.To_ddmmyyyy_ZeroPadded();
                    fal.Hora = f.Hora;
                    fal.tipoFalta = f.IdTipoFalta;
                    string tipo1 = "";
                    if (tiposFaltas.TryGetValue(f.IdTipoFalta, out tipo1))
                    {
                        fal.Tipo = tipo1;
                    }


                    lstFalta.Add(fal);
                }

                assiduidade.Faltas = lstFalta;

                retorno.Add(assiduidade);
            }

            // UsaAtivsExtra is set true only on this path, so a client can tell "feature on but no
            // activities" (true with an empty list) from "not applicable" (false with null).
            AtivExtraAssiduidade aea = new AtivExtraAssiduidade();
            aea.UsaAtivsExtra = true;
            aea.Assiduidade = retorno;

            return aea;
        }
    }
}
