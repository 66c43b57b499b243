/*
 * Serves a GET endpoint that returns the key dates for a student's enrolment as JSON, oldest
 * first. After the access check, GetDatasImportantes loads the enrolment details and reads the
 * class configuration. It takes period dates either from semester settings or from three-period
 * settings. For TiposEnsino.Regular it also adds upcoming meeting slots. Each helper tags its
 * entries with a GroupId, "periodos" or "reunioes", so the client can group them.
 */
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarRecorrenteDAL.DAL;
using InovarServices;
using InovarServices.Consulta;
using Turma = ConsultaAlunos.Models.Conf.Turma;
using InovarServices.Enumeracoes;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ConsultaAlunos.Controllers.Infos
{
    public class DatasController : SecureNancyModule
    {
        public DatasController()
        {
            Get["api/infos/datas/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                var tipoEnsino = (InovarServices.Enumeracoes.TiposEnsino)((int) p.tipoEnsino);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino); 

                return Response.AsJson<List<DataInfo>>(GetDatasImportantes(matriculaId, tipoEnsino), Nancy.HttpStatusCode.OK);
            };
        }

        private List<DataInfo> GetDatasImportantes(int matriculaId, TiposEnsino tipoEnsino)
        {
            List<DataInfo> datesmoments = new List<DataInfo>();

            MatriculaService ms = new MatriculaService();
            var matricula = ms.GetStudentDetails(matriculaId, tipoEnsino);

            var Turma = new Turma(matricula.TurmaId, tipoEnsino);
            // The class configuration flag chooses between semester-style periods and the fixed
            // three-period layout.
            if (Turma.Conf.UsaSemestres)
            {
                // EREGULAR reads its settings through the INOVAR data service and every other type
                // through InovarMais, the same mapping used in GetDatasPeriodo.
                AppItem tipo = AppItem.InovarMais;
                if (tipoEnsino == TiposEnsino.EREGULAR)
                    tipo = AppItem.INOVAR;

                datesmoments.AddRange(GetDatasPeriodoSemestres(matricula, tipo));
            }
            else
            {
                datesmoments.AddRange(GetDatasPeriodo(matricula, tipoEnsino));
            }

            // Only Regular gets meeting dates; EREGULAR and Recorrente return periods alone.
            if (tipoEnsino == TiposEnsino.Regular)
                datesmoments.AddRange(GetReuniao(matriculaId));

            // Ascending by date, so periods and meetings are interleaved chronologically.
            return datesmoments.OrderBy(x => x.Data).ToList();
        }

        private List<DataInfo> GetDatasPeriodo(global::InovarServices.Consulta.MatriculaService.StudentDetail matricula, InovarServices.Enumeracoes.TiposEnsino tipoEnsino)
        {
            List<DataInfo> dates = new List<DataInfo>();
            // FormatWith fills the period number, giving for example "Início 1º período" and "Fim
            // 1º período".
            string inicio = "Início {0}º período";
            string fim = "Fim {0}º período";

            // Regular and EREGULAR read per-class evaluation settings. Recorrente reads the
            // school-year record built from the Ano column and the enrolment's AnoLectivo. Any
            // other type matches neither branch and yields an empty list.
            if (tipoEnsino == TiposEnsino.Regular || tipoEnsino == TiposEnsino.EREGULAR)
            {
                ConfigTurmaAvaliacao cfg = DadosExtraTurmaFactory.GetService((tipoEnsino == TiposEnsino.EREGULAR ? AppItem.INOVAR : AppItem.InovarMais)).Get<ConfigTurmaAvaliacao>(matricula.TurmaId);
                dates.Add(new DataInfo() { Data = cfg.Inicio1P, Descricao = inicio.FormatWith("1") });
                dates.Add(new DataInfo() { Data = cfg.Fim1P, Descricao = fim.FormatWith("1") });

                dates.Add(new DataInfo() { Data = cfg.Inicio2P, Descricao = inicio.FormatWith("2") });
                dates.Add(new DataInfo() { Data = cfg.Fim2P, Descricao = fim.FormatWith("2") });

                dates.Add(new DataInfo() { Data = cfg.Inicio3P, Descricao = inicio.FormatWith("3") });
                dates.Add(new DataInfo() { Data = cfg.Fim3P, Descricao = fim.FormatWith("3") });
            }
            else if (tipoEnsino == TiposEnsino.Recorrente)
            {
                AnoLectivo cfg = new AnoLectivo(AnoLectivo.Columns.Ano, matricula.AnoLectivo);
                dates.Add(new DataInfo() { Data = cfg.P1DataInicio, Descricao = inicio.FormatWith("1") });
                dates.Add(new DataInfo() { Data = cfg.P1DataFim, Descricao = fim.FormatWith("1") });

                dates.Add(new DataInfo() { Data = cfg.P2DataInicio, Descricao = inicio.FormatWith("2") });
                dates.Add(new DataInfo() { Data = cfg.P2DataFim, Descricao = fim.FormatWith("2") });

                dates.Add(new DataInfo() { Data = cfg.P3DataInicio, Descricao = inicio.FormatWith("3") });
                dates.Add(new DataInfo() { Data = cfg.P3DataFim, Descricao = fim.FormatWith("3") });
            }

            // Tags every entry after both branches, so each period date lands in the same group.
            dates.ForEach(p => p.GroupId = "periodos");

            return dates;
        }

        private List<DataInfo> GetDatasPeriodoSemestres(MatriculaService.StudentDetail matricula, AppItem app)
        {
            List<DataInfo> dates = new List<DataInfo>();

            ConfigTurmaAvaliacaoSemestres cfg = DadosExtraTurmaFactory.GetService(app).Get<ConfigTurmaAvaliacaoSemestres>(matricula.TurmaId);
            // Intercalar periods are skipped. Each remaining period adds a start and an end entry
            // labelled with its Designacao.
            cfg.Periodos.FindAll(p => p.Intercalar == false).ForEach(p =>
            {

                dates.Add(new DataInfo() { Data = p.Inicio, Descricao = "Início " + p.Designacao });
                dates.Add(new DataInfo() { Data = p.Fim, Descricao = "Fim " + p.Designacao });

            });

            dates.ForEach(p => p.GroupId = "periodos");

            return dates;
        }

        private List<DataInfo> GetReuniao(int matriculaId)
        {
            List<DataInfo> result = new List<DataInfo>();

            var rmodel = new Models.Reunioes();

            var reunioesm = rmodel.GetReunioes(matriculaId);
            // Closed meetings are removed before their moments are fetched.
            reunioesm.RemoveAll(p => p.Encerrada == true); 
            reunioesm.ForEach(r =>
            {   
                var moms = rmodel.GetMomentos(matriculaId, r.Id);
                // Already confirmed moments are dropped, leaving only unconfirmed slots as dates.
                moms.RemoveAll(p => p.Confirmado == true);

                moms.ForEach(i =>
                {
                    // Take on the string yields its first 20 characters, which string.Join puts
                    // back together as a short label.
                    result.Add(new DataInfo() { Data= i.Data, Descricao = $"Reunião: { string.Join("",r.Observacoes.Take(20)) }" });
                });
            });

            // Keeps slots up to two days in the past: with now at the 10th 09:00, a slot at the
            // 8th 08:59 is removed.
            result.RemoveAll(x => DateTime.Now.AddDays(-2) > x.Data);

            result.ForEach(p => p.GroupId = "reunioes");
            return result;
        }


        class DataInfo
        {
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
            public DateTime Data { get; set; } = new DateTime(1900, 1, 1);
            public String Descricao { get; set; } = "";
            public String GroupId { get; set; } = "";
        }
    }
}
