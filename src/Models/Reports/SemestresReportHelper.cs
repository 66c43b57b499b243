using System;
using System.Web;
using InovarDal.DataAcessFactorys;
using InovarDal.IdentOrmModel;
using InovarServices.Semestres;

namespace ConsultaAlunos.Models.Reports
	{
	public class SemestresReportHelper
		{
		public class Periodo
			{
			public string Nome { get; set; }

			public DateTime Inicio { get; set; }

			public DateTime Fim { get; set; }
			}

		/// <summary>
		/// Interim moments are named after their parent period with their position, e.g. the second
		/// interim gives "&lt;parent&gt; (2ª Intercalar)"; a moment not found among its parent's
		/// interims gives an empty string.
		/// </summary>
		public static string GetNomeMomento(int idMomento)
			{
			var item = OrganizacaoFactory.GetPeriodoById(idMomento);

			if(item.Intercalar)
				{
				var pai = OrganizacaoFactory.GetPeriodoById(item.IdOrganizacaoPeriodoBase);
				var intercalares = OrganizacaoFactory.GetPeriodosIntercalares(pai.Id);

				int counter = 1;
				foreach (var itemInt in intercalares)
					{
					if (itemInt.Id == item.Id)
						{
						return pai.Designacao + " (" + counter + "ª Intercalar)";
						}
					counter++;
					}
				return "";
				}
			else
				{
				return item.Designacao;
				}
			
			}
		/// <summary>
		/// Funcao auxiliar para usar nos prints
		/// Devolve o nome do periodo sendo ele semestral ou normal
		/// Exemplo 1 ano, 1 semestre
		/// </summary>
		/// <param name="idTurma"></param>
		/// <param name="periodoClassico"></param>
		/// <returns></returns>
		public static string GetNomePeriodoSemestreOuNormal(int idTurma, int periodoClassico)
			{
			// Returns the semester name when the class uses semesters, otherwise a label like "2.º
			// Período".
			var semestre = MomentosAvaliacaoHelper.GetPeriodoFromClassicoSeUsaSemestres(idTurma, periodoClassico);

			if(semestre != null)
				{
				return semestre.Designacao;
				}
			return periodoClassico + ".º Período";
			}
		/// <summary>
		/// Funcao auxiliar para usar nos prints
		/// Devolve o nome e data do periodo sendo ele semestral, normal ou sem periodos definidos
		/// Exemplo 1 ano, 1 semestre
		/// </summary>
		/// <param name="idTurma"></param>
		/// <param name="periodoClassico"></param>
		/// <param name="fimPeriodoNormal"></param>
		/// <returns></returns>
		public static Periodo GetPeriodoSemestreOuNormal(int idTurma, int periodoClassico, DateTime fimPeriodoNormal)
			{
			// Inicio is never set here, so callers get the default date for it.
			var semestre = MomentosAvaliacaoHelper.GetPeriodoFromClassicoSeUsaSemestres(idTurma, periodoClassico);

			if (semestre != null)
				{
				return new Periodo()
					{
						Nome = semestre.Designacao,
						Fim = semestre.Fim
					};
				}

			return new Periodo()
				{
					Nome = periodoClassico + ".º Período",
					Fim = fimPeriodoNormal
				};

			}

		}
	}
