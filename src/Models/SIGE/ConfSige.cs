/*
 * Returns the SIGE address from the school configuration row with Fk_Escola 1, using URLSige when
 * it is not blank and EndPointInovarSIGE otherwise; URL reruns this lookup on every read.
 */
using System;
using System.Web.Configuration;
using InovarDal.DALENSINOBASICO;
using InovarServices.Comunicacoes;
using Configuracao = InovarDal.DALENSINOBASICO.Configuracao;

namespace ConsultaAlunos.Models.SIGE
{
    public class ConfSige
    {
        public string URL { get { return GetUrl(); } }

        public static string GetUrl()
        {
            var conf = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            if (!String.IsNullOrWhiteSpace(conf.URLSige))
            { 
                return conf.URLSige;    
            }
            return conf.EndPointInovarSIGE;
        }
    }
}
