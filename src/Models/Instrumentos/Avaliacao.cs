/*
 * Builds the qualitative grade bands (mention, description, order, covered grades, positive flag)
 * for a class. It uses the mentions set for the class's first teaching level, and falls back to
 * the course-level list when that level has no mentions.
 */
using InovarServices;
using InovarServices.ModelosDeInstrumentosDeAvaliacao;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models.Instrumentos
{
    internal class Avaliacao
    {
        public List<InstrumentosDeAvaliacao.AvaliacaoQualitativa> GetQualitativa(int turmaId, InovarMais.Core.Shared.AppItem app)
        {
            // Only the first teaching level of the class is used; when the class has none, the
            // result is an empty list.
            var nivelDeEnsino = NivelDeEnsino.GetNivelEnsinoTurma(turmaId, app).FirstOrDefault();
            if (nivelDeEnsino == null)
            {
                return new List<InstrumentosDeAvaliacao.AvaliacaoQualitativa>();
            }

            // obter a a qualitativa das menções
            var mencoes = MencoesInstrumentosDeAvaliacao.Get(nivelDeEnsino);

            if (mencoes == null || mencoes.Count == 0)
            {
                // The fallback looks up the teaching-level id separately, by class, through
                // InstrumentosDeAvaliacao.
                var nivelEnsinoId = InstrumentosDeAvaliacao.GetIDNivelEnsinoTurma(turmaId, app);
                return GetQualitativaCurso(nivelEnsinoId);
            }

            var su = new InovarServices.GLOBAL_.UtilService();

            return mencoes.Select(x => new InstrumentosDeAvaliacao.AvaliacaoQualitativa()
            {
                Mencao = x.Valor,
                DescricaoMensao = x.Descricao,
                Ordem = x.Ordem,
                Notas = su.ForXtoY(System.Convert.ToInt32(x.Inicio), System.Convert.ToInt32(x.Fim)),
                Positiva = x.Positiva
            }).ToList();
        }

        /// <summary>
        /// Course-level fallback. Notas is left unset on these rows, so callers get no grade list
        /// from this path.
        /// </summary>
        private List<InstrumentosDeAvaliacao.AvaliacaoQualitativa> GetQualitativaCurso(int nivelEnsinoId)
        {
            return InstrumentosDeAvaliacao
                .DaAvaliacaoQualitativaCurso(1, nivelEnsinoId, false)
                .Select(x =>
                new InstrumentosDeAvaliacao.AvaliacaoQualitativa()
                {
                    Mencao = x.Mencao,
                    DescricaoMensao = x.DescricaoMensao,

                    Positiva = x.Positiva,
                    Ordem = x.Ordem
                })
                .ToList();
        }
    }
}
