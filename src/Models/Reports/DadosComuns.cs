/*
 * Provides shared report data. A year gate and a list builder handle global-evaluation formulas. A
 * static initialiser copies school 1's name, contacts, address and logos from professional-course
 * data into the static Relatorios.Profissional.DadosComuns.Escola object. Values written there
 * stay in place for every later reader until the initialiser runs again.
 */
using InovarProfissionalDAL.DAL;
using InovarProfissionalDAL.DALDTOs;
using InovarServices;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.ParametroAvaliacao;
using Pedagogico.Common;
using System.Collections.Generic;
using static InovarServices.GLOBAL_.MISI.CodigoPostalService;

namespace ConsultaAlunos.Models.Reports
{
    class DadosComuns
    {
        /// <summary>
        /// The check is strictly greater than 2013, so 2013 gives false and 2014 gives true.
        /// </summary>
        public static bool CanFillAvaliacaoGlobal(int anoLectivo)
        {
            return anoLectivo > 2013;
        }

        /// <summary>
        /// Never returns null. Years up to 2013 get an empty list; otherwise the list holds one
        /// Formula per parameter returned for the enrolment and period, in service order.
        /// </summary>
        public static List<Relatorios.Alunos.ParametroAvaliacao.Formula> GetAvaliacaoGlobal(int matriculaId, int periodo, int anoLectivo)
        {
            var returnValue = new List<Relatorios.Alunos.ParametroAvaliacao.Formula>();
            if (! CanFillAvaliacaoGlobal(anoLectivo))
            { 
                return returnValue;
            }

            // The two zero arguments and TipoParametro.QualitativaNao are fixed; only the
            // enrolment and the period vary between calls.
            foreach(var param in new ParametroAvaliacaoService().DaListaParametrosPossiveisMatricula(matriculaId, 0, 0, TipoParametro.QualitativaNao, periodo))
            {
                returnValue.Add(new Relatorios.Alunos.ParametroAvaliacao.Formula
                {
                    Nota = param.NotaDescricao,
                    Parametro = param.Parametro,
                });
            }

            return returnValue;
        }

        public static void InitDadosComunsProfissional()
        {
            // Without the professional subsystem nothing is written, so Escola keeps whatever
            // values it already had.
            if (!SubSistema.TemProfissional())
            {
                return;
            }

            ImagensService imagensService = new ImagensService();

            var codigoPostalService = new InovarServices.GLOBAL_.MISI.CodigoPostalService();

            // The school with key 1 drives everything below: its postal code record and its
            // configuration are both looked up from it.
            Escola profEscola = new Escola((object)1);
            CodigoPostal cp = codigoPostalService.GetCodigoPostal(profEscola.Fk_CodigoPostal);
            Configuracao configuracao = new Configuracao(InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola, (object)profEscola.Pk_Escola);

            Relatorios.Profissional.DadosComuns.Escola.Nome = profEscola.NomeImpressao;
            Relatorios.Profissional.DadosComuns.Escola.Email = profEscola.Email;
            Relatorios.Profissional.DadosComuns.Escola.Fax = profEscola.Fax;
            // Morada "M" with codes 1234 and 567 and locality "L" gives "M - 1234-567 L".
            Relatorios.Profissional.DadosComuns.Escola.Morada = $"{profEscola.Morada} - {cp.Codigo4Dig}-{cp.Codigo3Dig} {cp.Localidade}";
            Relatorios.Profissional.DadosComuns.Escola.Telefone = profEscola.Telefone;

            // Both licence fields are set only when this flag is on; when it is off they are left
            // as they were, not cleared.
            if (configuracao.MostraLicencaNosRelatorios)
            {
                Relatorios.Profissional.DadosComuns.Escola.Empresa = "EXEMPLO SOFTWARE";
                // This reads the Nome assigned just above, so it must stay after that line.
                Relatorios.Profissional.DadosComuns.Escola.EscolaLicenciada = "Licenciado a " + Relatorios.Profissional.DadosComuns.Escola.Nome;
            }

            DTOLogotiposRelatoriosByte logotiposEscola = imagensService.DaLogotiposRelatoriosByte(profEscola.Pk_Escola);

            // The single school logo goes either to the right slot or to the left one, never both;
            // the other slot is not touched.
            if (logotiposEscola.LogotipoEscola_Direita)
            {
                // Each assignment sits in its own try with an empty catch, so an exception from
                // one setter is discarded and the remaining logos are still assigned.
                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoDireita = logotiposEscola.Logotipo_Escola;
                }
                catch { }
            }
            else
            {
                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoEsquerda = logotiposEscola.Logotipo_Escola;
                }
                catch { }
            }


            // When both ministry logos are present they fill the paired slots. Otherwise both
            // single slots are assigned, and either value may then be null.
            if (logotiposEscola.Logotipo_MT != null && logotiposEscola.Logotipo_ME != null)
            {
                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoMinisterioEducacao = logotiposEscola.Logotipo_ME;
                }
                catch { }

                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoMinisterioTrabalho = logotiposEscola.Logotipo_MT;
                }
                catch { }
            }
            else
            {
                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoSoMinisterioEducacao = logotiposEscola.Logotipo_ME;
                }
                catch { }
                try
                {
                    Relatorios.Profissional.DadosComuns.Escola.LogotipoSoMinisterioTrabalho = logotiposEscola.Logotipo_MT;
                }
                catch { }
            }

            // The footer logo is assigned in every case, after the branch above.
            try
            {
                Relatorios.Profissional.DadosComuns.Escola.LogotipoImagemRodape = logotiposEscola.Logotipo_FSE;
            }
            catch { }
        }
    }
}
