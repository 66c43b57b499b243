/*
 * Static helpers that compute course-completion figures by delegating to UtilService. Each DTO
 * overload casts its fields to int and calls the primitive overload of the same name, so a
 * fractional field such as 3.7 would become 3. The final classification, school classification and
 * access average all return 0 when the completion date text contains "1900" or is not a date.
 */
using InovarDal.DALENSINOBASICO;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico.Habilitacao.DTO;
using System;

namespace ConsultaAlunos.Models.Habilitacao
{
    public class Medias 
    {
        /// <summary>
        /// Returns 0 for a missing-style date and also when the computed value is below 3, so 2.9
        /// gives 0 and 3.0 gives 3.0.
        /// </summary>
        public static double CalculaClassificacaoFinalCurso(string dataConclusao, int sociocultural, int cientifica, int tecnologica, int ect)
        {
            if (dataConclusao.Contains("1900") || !InovarMais.Core.Extensions.Dates.DatesExt.IsDate(dataConclusao))
            {
                return 0;
            }

            var valorCalculadro = new InovarServices.EnsinoBasico.UtilService().DaClassificacaoFinalCursoCEF(sociocultural, cientifica, tecnologica, ect);

            return valorCalculadro < 3 ? 0 : valorCalculadro;
        }

        public static double CalculaClassificacaoFinalCurso(DTOHabilitacoesCEFTipo5e6 hab)
        {
            return CalculaClassificacaoFinalCurso(hab.DataConclusao, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, (int)hab.MediaTecnologica, (int)hab.ECT);
        }

        public static double CalculaClassificacaoFinalCurso(DTOHabilitacoes2CicloCEF hab)
        {
            return CalculaClassificacaoFinalCurso(hab.DataConclusao, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, (int)hab.MediaTecnologica, (int)hab.ECT);
        }

        public static double CalculaClassificacaoFinalCurso(DTOHabilitacoes3CicloCEF hab)
        {
            return CalculaClassificacaoFinalCurso(hab.DataConclusao, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, (int)hab.MediaTecnologica, (int)hab.ECT);
        }

        /// <summary>
        /// Has no date check; it always delegates to DaMediaComponentePraticaCEF.
        /// </summary>
        public static double CalculaMediaPratica(int ect, int paf)
        {
            return new InovarServices.EnsinoBasico.UtilService().DaMediaComponentePraticaCEF(ect, paf);
        }

        public static double CalculaMediaPratica(DTOHabilitacoesCEFTipo5e6 hab)
        {
            return CalculaMediaPratica((int)hab.ECT, (int)hab.PAF);
        }

        public static double CalculaMediaPratica(CEF_4eCFC hab)
        {
            return CalculaMediaPratica((int)hab.ECT, (int)hab.PAF);
        }

        public static double CalculaMediaPratica(DTOHabilitacoes3CicloCEF hab)
        {
            return CalculaMediaPratica((int)hab.ECT, (int)hab.PAF);
        }

        public static double CalculaClassificacaoEscolar(string dataConclusao, int paf, int ect, int sociocultural, int cientifica, bool cefBasico)
        {
            if (dataConclusao.Contains("1900") || !InovarMais.Core.Extensions.Dates.DatesExt.IsDate(dataConclusao))
            {
                return 0;
            }

            var utilService = new InovarServices.EnsinoBasico.UtilService();
            // When Get_QualificacaoProfissional returns true the result is 0. Otherwise the result
            // is the two-argument DaClassificacaoFinalCursoCEF over the sociocultural and
            // scientific averages only.
            var calA = utilService.Get_QualificacaoProfissional(paf, ect, cefBasico);
            var classEscolar = (!calA) ? utilService.DaClassificacaoFinalCursoCEF(sociocultural, cientifica) : 0;

            return classEscolar;
        }

        public static double CalculaClassificacaoEscolar(DTOHabilitacoesCEFTipo5e6 hab)
        {
            return CalculaClassificacaoEscolar(hab.DataConclusao, (int)hab.PAF, (int)hab.ECT, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, false);
        }

        public static double CalculaClassificacaoEscolar(CEF_4eCFC hab)
        {
            return CalculaClassificacaoEscolar(hab.DataConclusao, (int)hab.PAF, (int)hab.ECT, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, false);
        }

        public static double CalculaClassificacaoEscolar(DTOHabilitacoes3CicloCEF hab)
        {
            // This is the only overload that passes cefBasico as true.
            return CalculaClassificacaoEscolar(hab.DataConclusao, (int)hab.PAF, (int)hab.ECT, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, true);
        }

        public static double CalculaMediaAcesso(string dataConclusao, int paf, int ect, int sociocultural, int cientifica, int tecnologica)
        {
            if(dataConclusao.Contains("1900") || !InovarMais.Core.Extensions.Dates.DatesExt.IsDate(dataConclusao))
            {
                return 0;
            }

            // Note the argument order: it differs from this method's own parameter order.
            return new InovarServices.EnsinoBasico.UtilService().Get_MediaAcesso(sociocultural, cientifica, tecnologica, ect, paf);
        }

        public static double CalculaMediaAcesso(DTOHabilitacoesCEFTipo5e6 hab)
        {
            return CalculaMediaAcesso(hab.DataConclusao, (int)hab.PAF, (int)hab.ECT, (int)hab.MediaSociocultural, (int)hab.MediaCientifica, (int)hab.MediaTecnologica);
        }
    }
}
