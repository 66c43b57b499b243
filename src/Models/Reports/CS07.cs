/*
 * Produces the CS07 report for a student, enrolment, academic year and class. Get ignores all four
 * arguments and returns a null byte array, so callers get no PDF bytes from this report and must
 * handle a null result.
 */
using Inovar.Framework.Abstracts;
using i9.endpoint.api.ef;
using i9.relatorios.consulta;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DataStructRegular;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Model;
using InovarServices.ControlPanel.Database;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Model;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using InovarServices.Semestres;
using InovarServices.Semestres.Relatorios;
using Relatorios.Alunos.S15;
using SubSonic;
using System.Web;

namespace ConsultaAlunos.Models.Reports
{
    class CS07
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId)
        {
            byte[] bt = null;
            return bt;
        }
    }
}
