/*
 * Declares a public report class with no members, fields or behaviour.
 */
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Enums;
using InovarMais.Core.HTMLUtils;
using InovarMais.Core.Shared;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Impressao;
using InovarServices.Enumeracoes;

namespace ConsultaAlunos.Models.Reports
	{
		public class EmptyReport
		{
		}
	}
