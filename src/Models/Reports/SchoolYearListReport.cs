/*
 * Prints the EB135m list for a single school year as a PDF. Get takes the year's designation from
 * NomeAnoEscolar and builds an Input with that one year entry, text such as "2023/2024" for 2023,
 * and disciplines without a manual left out. It returns Print's bytes.
 */
using System.Collections.Generic;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Enums;
using InovarMais.Core.HTMLUtils;
using InovarMais.Core.Shared;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Impressao;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico.Impressao;

namespace ConsultaAlunos.Models.Reports
	{
		public class SchoolYearListReport
		{
			public byte[] Get(int anoLectivo, int idAno)
				{
					var ano = new NomeAnoEscolar(idAno);
					var input = new EB135m.Input()
						{
							ContentType = DownloadContentType.PDF,
							AnoLetivo = anoLectivo,
							AnoLetivoTexto = anoLectivo + "/" + (anoLectivo + 1),
							ImprimirDisciplinasSemManual = false,
							Anos = new List<KeyValuePair<int,string>>()
								{
									new KeyValuePair<int, string>(idAno,ano.Designacao),
								},
						};
					EB135m serv = new EB135m();

					byte[] file = serv.Print(input);
					return file;
				}
		}
	}
