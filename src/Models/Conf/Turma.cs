/*
 * Builds the term-date and publishing settings for one class and answers whether its grades,
 * syntheses and interim marks may be shown. The constructor picks a data layer by teaching type
 * and fills Conf from the class's school-year record. For the professional and regular types it
 * then reads the class's extra-data string: CheckAndSetConfigSemestres decides the semester mode
 * and may overwrite term 1–3 dates and flags. After that, either per-class evaluation overrides
 * are applied or the ConfigSemestres dictionary is built. Every query method reads only Conf and
 * branches on UsaSemestres, using a dictionary lookup in semester mode and the fixed 1P/2P/3P
 * fields otherwise.
 */
using InovarDal.DataAcessFactorys;
using InovarServices;
using InovarServices.Semestres;
using InovarMais.Core.Shared;
using PplAcessDal = InovarProfissionalDAL.DAL;
using RcrAcessDal = InovarRecorrenteDAL.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using InovarDal.DataStructRegular;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.IdentOrmModel;

namespace ConsultaAlunos.Models.Conf
{
    public class Turma
    {
        /// <summary>
        /// Assigned only by the constructor. If tipoEnsino matches none of the three switch cases,
        /// it stays null.
        /// </summary>
        public Configuracao Conf { get; private set; }

        /// <summary>
        /// The data layer differs per teaching type, so each case loads its own class and
        /// school-year objects. The year record is found by matching its Ano column against the
        /// class's AnoLectivo value.
        /// </summary>
        public Turma(int turmaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino = InovarServices.Enumeracoes.TiposEnsino.Regular)
        {
            switch (tipoEnsino)
            {
                case (InovarServices.Enumeracoes.TiposEnsino.Profissional):

                    PplAcessDal.Turma pplTurmaDal = new PplAcessDal.Turma(turmaId);
                    PplAcessDal.AnoLectivo pplAnoLectivoDal = new PplAcessDal.AnoLectivo(PplAcessDal.AnoLectivo.Columns.Ano, pplTurmaDal.AnoLectivo);

                    // The year record supplies the defaults. The interim publishing flags start as
                    // copies of the same PublicarNotas values, and the Intercalar dates are left
                    // at their DateTime default here.
                    this.Conf = new Configuracao
                    {
                        Inicio1P = pplAnoLectivoDal.P1DataInicio,
                        Inicio2P = pplAnoLectivoDal.P2DataInicio,
                        Inicio3P = pplAnoLectivoDal.P3DataInicio,

                        Fim1P = pplAnoLectivoDal.P1DataFim,
                        Fim2P = pplAnoLectivoDal.P2DataFim,
                        Fim3P = pplAnoLectivoDal.P3DataFim,

                        PublicarNotas1P = pplAnoLectivoDal.PublicarNotas1P,
                        PublicarNotas2P = pplAnoLectivoDal.PublicarNotas2P,
                        PublicarNotas3P = pplAnoLectivoDal.PublicarNotas3P,

                        PublicarNotasIntercalares1P = pplAnoLectivoDal.PublicarNotas1P,
                        PublicarNotasIntercalares2P = pplAnoLectivoDal.PublicarNotas2P,
                        PublicarNotasIntercalares3P = pplAnoLectivoDal.PublicarNotas3P,

                        Periodo = pplAnoLectivoDal.PeriodoActivo,
                    };

                    IDadosExtraTurmaService dadosExtraTurmaProfServices = new DadosExtraTurmaProfissionalService();

                    // This must run after Conf is created because it writes into it. When it
                    // returns true, term 1–3 start, end, grade and synthesis flags may already
                    // have been replaced from the semester configuration.
                    var UsaSemestresProf = CheckAndSetConfigSemestres(pplTurmaDal.DadosExtra, pplTurmaDal.AnoLectivo, AppItem.Profissional);
                    this.Conf.UsaSemestres = UsaSemestresProf;
                    // Without this key, MostraSumariosFuturos keeps its default of false.
                    if (dadosExtraTurmaProfServices.Exists(pplTurmaDal.DadosExtra, IDadosExtraTurmaService.Key.ConfigSumariosFuturos))
                    {
                        var configDados = dadosExtraTurmaProfServices.Get<ConfigTurmaSumario>(pplTurmaDal.DadosExtra);
                        this.Conf.MostraSumariosFuturos = configDados.PublicarSumariosFuturos;
                    }

                    if (!UsaSemestresProf)
                    {
                        // In classic mode a class-level evaluation config, when present, replaces
                        // every date and flag taken from the year record, including the interim
                        // dates that are set nowhere else.
                        if (dadosExtraTurmaProfServices.Exists(pplTurmaDal.DadosExtra, IDadosExtraTurmaService.Key.ConfigTurmaAvaliacao))
                        {
                            var configTurmaAvaliacao = dadosExtraTurmaProfServices.Get<ConfigTurmaAvaliacao>(pplTurmaDal.DadosExtra);

                            this.Conf.Inicio1P = configTurmaAvaliacao.Inicio1P;
                            this.Conf.Inicio2P = configTurmaAvaliacao.Inicio2P;
                            this.Conf.Inicio3P = configTurmaAvaliacao.Inicio3P;

                            this.Conf.Fim1P = configTurmaAvaliacao.Fim1P;
                            this.Conf.Fim2P = configTurmaAvaliacao.Fim2P;
                            this.Conf.Fim3P = configTurmaAvaliacao.Fim3P;

                            this.Conf.Intercalar1P = configTurmaAvaliacao.Intercalar1P;
                            this.Conf.Intercalar2P = configTurmaAvaliacao.Intercalar2P;
                            this.Conf.Intercalar3P = configTurmaAvaliacao.Intercalar3P;

                            this.Conf.PublicarNotas1P = configTurmaAvaliacao.Publicar1P;
                            this.Conf.PublicarNotas2P = configTurmaAvaliacao.Publicar2P;
                            this.Conf.PublicarNotas3P = configTurmaAvaliacao.Publicar3P;

                            this.Conf.PublicarNotasIntercalares1P = configTurmaAvaliacao.Publicar1PIntercalar;
                            this.Conf.PublicarNotasIntercalares2P = configTurmaAvaliacao.Publicar2PIntercalar;
                            this.Conf.PublicarNotasIntercalares3P = configTurmaAvaliacao.Publicar3PIntercalar;

                            this.Conf.PublicarSinteses1P = configTurmaAvaliacao.PublicarSinteses1P;
                            this.Conf.PublicarSinteses2P = configTurmaAvaliacao.PublicarSinteses2P;
                            this.Conf.PublicarSinteses3P = configTurmaAvaliacao.PublicarSinteses3P;

                            this.Conf.PublicarSintesesIntercalares1P = configTurmaAvaliacao.PublicarSintesesIntercalares1P;
                            this.Conf.PublicarSintesesIntercalares2P = configTurmaAvaliacao.PublicarSintesesIntercalares2P;
                            this.Conf.PublicarSintesesIntercalares3P = configTurmaAvaliacao.PublicarSintesesIntercalares3P;
                        }
                    }
                    else
                    {
                        // Semester mode keys each period object to its complementary settings.
                        // FirstOrDefault leaves the value null when no ConfigExtra entry has that
                        // period's Id, and the query methods treat a null value as not
                        // publishable. The indexer assignment lets a repeated key replace the
                        // earlier entry instead of throwing.
                        this.Conf.ConfigSemestres = new Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos>();
                        var configTurmaAvaliacaoPperiodo = dadosExtraTurmaProfServices.Get<ConfigTurmaAvaliacaoSemestres>(pplTurmaDal.DadosExtra);
                        foreach (var periodo in configTurmaAvaliacaoPperiodo.Periodos)
                        {
                            this.Conf.ConfigSemestres[periodo] = configTurmaAvaliacaoPperiodo.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo.Id);
                        }
                        // Replaces the active period taken from the school-year record with the
                        // one reported for the organisation named in the semester config.
                        this.Conf.Periodo = OrganizacaoFactory.GetIdPeriodoAtivo(configTurmaAvaliacaoPperiodo.IdOrganizacao);
                    }

                    break;

                case (InovarServices.Enumeracoes.TiposEnsino.Recorrente):

                    RcrAcessDal.Turma rcrTurmaDal = new RcrAcessDal.Turma(turmaId);
                    RcrAcessDal.AnoLectivo rcrAnoLectivoDal = new RcrAcessDal.AnoLectivo(RcrAcessDal.AnoLectivo.Columns.Ano, rcrTurmaDal.AnoLectivo);

                    // The recurrent type reads no extra data, so every grade flag is forced to
                    // true. UsaSemestres, the synthesis flags and MostraSumariosFuturos keep their
                    // false defaults, and ConfigSemestres stays null.
                    this.Conf = new Configuracao
                    {
                        Inicio1P = rcrAnoLectivoDal.P1DataInicio,
                        Inicio2P = rcrAnoLectivoDal.P2DataInicio,
                        Inicio3P = rcrAnoLectivoDal.P3DataInicio,

                        Fim1P = rcrAnoLectivoDal.P1DataFim,
                        Fim2P = rcrAnoLectivoDal.P2DataFim,
                        Fim3P = rcrAnoLectivoDal.P3DataFim,

                        PublicarNotas1P = true,
                        PublicarNotas2P = true,
                        PublicarNotas3P = true,

                        PublicarNotasIntercalares1P = true,
                        PublicarNotasIntercalares2P = true,
                        PublicarNotasIntercalares3P = true,

                        Periodo = rcrAnoLectivoDal.PeriodoActivo,
                    };
                    break;

                case (InovarServices.Enumeracoes.TiposEnsino.Regular):

                    InovarDal.DALENSINOBASICO.Turma regTurmaDal = new InovarDal.DALENSINOBASICO.Turma(turmaId);
                    AnoLectivo regAnoLectivoDal = new AnoLectivo(AnoLectivo.Columns.Ano, regTurmaDal.AnoLectivo);
                    // Reads the configuration row whose Fk_Escola column equals 1. This is the
                    // only place PDAsPriCicloPorDisciplina is set, so the other teaching types
                    // leave it false.
                    InovarDal.DALENSINOBASICO.Configuracao regSchoolConfig = new InovarDal.DALENSINOBASICO.Configuracao(InovarDal.DALENSINOBASICO.Configuracao.Columns.Fk_Escola, 1);
                    this.Conf = new Configuracao
                    {
                        Inicio1P = regAnoLectivoDal.P1DataInicio,
                        Inicio2P = regAnoLectivoDal.P2DataInicio,
                        Inicio3P = regAnoLectivoDal.P3DataInicio,

                        Fim1P = regAnoLectivoDal.P1DataFim,
                        Fim2P = regAnoLectivoDal.P2DataFim,
                        Fim3P = regAnoLectivoDal.P3DataFim,

                        PublicarNotas1P = regAnoLectivoDal.PublicarNotas1P,
                        PublicarNotas2P = regAnoLectivoDal.PublicarNotas2P,
                        PublicarNotas3P = regAnoLectivoDal.PublicarNotas3P,
                        PublicarNotasIntercalares1P = regAnoLectivoDal.PublicarNotas1P,
                        PublicarNotasIntercalares2P = regAnoLectivoDal.PublicarNotas2P,
                        PublicarNotasIntercalares3P = regAnoLectivoDal.PublicarNotas3P,
                        PDAsPriCicloPorDisciplina = regSchoolConfig.PDAsPriCicloPorDisciplina,
                        Periodo = regAnoLectivoDal.PeriodoActivo
                    };
                    IDadosExtraTurmaService dadosExtraTurmaServices = new DadosExtraTurmaService();
                    if (dadosExtraTurmaServices.Exists(regTurmaDal.DadosExtra, IDadosExtraTurmaService.Key.ConfigSumariosFuturos))
                    {
                        var configDados = dadosExtraTurmaServices.Get<ConfigTurmaSumario>(regTurmaDal.DadosExtra);
                        this.Conf.MostraSumariosFuturos = configDados.PublicarSumariosFuturos;
                    }
                    // Unlike the professional branch, the future-summaries flag is read before the
                    // semester check. The two steps touch different fields, so their order does
                    // not matter here.
                    var UsaSemestres = CheckAndSetConfigSemestres(regTurmaDal.DadosExtra, regTurmaDal.AnoLectivo, AppItem.Regular);
                    this.Conf.UsaSemestres = UsaSemestres;

                    if (!UsaSemestres)
                    {
                        if (dadosExtraTurmaServices.Exists(regTurmaDal.DadosExtra, IDadosExtraTurmaService.Key.ConfigTurmaAvaliacao))
                        {
                            // Unlike the professional branch, only the publishing flags are
                            // overridden. Term dates keep the year-record values and the
                            // Intercalar dates stay at their default.
                            var configTurmaAvaliacao = dadosExtraTurmaServices.Get<ConfigTurmaAvaliacao>(regTurmaDal.DadosExtra);

                            this.Conf.PublicarNotas1P = configTurmaAvaliacao.Publicar1P;
                            this.Conf.PublicarNotas2P = configTurmaAvaliacao.Publicar2P;
                            this.Conf.PublicarNotas3P = configTurmaAvaliacao.Publicar3P;

                            this.Conf.PublicarNotasIntercalares1P = configTurmaAvaliacao.Publicar1PIntercalar;
                            this.Conf.PublicarNotasIntercalares2P = configTurmaAvaliacao.Publicar2PIntercalar;
                            this.Conf.PublicarNotasIntercalares3P = configTurmaAvaliacao.Publicar3PIntercalar;

                            this.Conf.PublicarSinteses1P = configTurmaAvaliacao.PublicarSinteses1P;
                            this.Conf.PublicarSinteses2P = configTurmaAvaliacao.PublicarSinteses2P;
                            this.Conf.PublicarSinteses3P = configTurmaAvaliacao.PublicarSinteses3P;
                            this.Conf.PublicarSintesesIntercalares1P = configTurmaAvaliacao.PublicarSintesesIntercalares1P;
                            this.Conf.PublicarSintesesIntercalares2P = configTurmaAvaliacao.PublicarSintesesIntercalares2P;
                            this.Conf.PublicarSintesesIntercalares3P = configTurmaAvaliacao.PublicarSintesesIntercalares3P;
                        }
                    }
                    else
                    {
                        this.Conf.ConfigSemestres = new Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos>();
                        var configTurmaAvaliacaoPeriodo = dadosExtraTurmaServices.Get<ConfigTurmaAvaliacaoSemestres>(regTurmaDal.DadosExtra);
                        foreach (var periodo in configTurmaAvaliacaoPeriodo.Periodos)
                        {
                            this.Conf.ConfigSemestres[periodo] = configTurmaAvaliacaoPeriodo.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo.Id);
                        }
                        this.Conf.Periodo = OrganizacaoFactory.GetIdPeriodoAtivo(configTurmaAvaliacaoPeriodo.IdOrganizacao);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: the school year is configured for semesters,
        /// the extra data holds the ConfigMomentosAvTurma key, and the parsed object is non-null
        /// with a positive IdOrganizacao. Any failed check returns false before Conf is touched.
        /// Once they all pass, it copies dates and grade/synthesis flags into the matching 1P/2P/3P
        /// fields of Conf for each classic term 1, 2 and 3.
        /// </summary>
        private bool CheckAndSetConfigSemestres(string dadosExtraTurma, int anoLetivo, AppItem app)
        {
            if (!MomentosAvaliacaoHelper.VerificaConfiguracaoUsaSemestres(anoLetivo))
                return false;

            var dadosExtraService = DadosExtraTurmaFactory.GetService(app);
            if (!dadosExtraService.Exists(dadosExtraTurma, IDadosExtraTurmaService.Key.ConfigMomentosAvTurma))
                return false;

            var dados = dadosExtraService.Get<ConfigTurmaAvaliacaoSemestres>(dadosExtraTurma);

            if (dados == null || dados.IdOrganizacao <= 0)
                return false;

            var config = dados.ConfigExtra;
            // List.Find returns the first period with this classic number or null. A term changes
            // only when both the period and a ConfigExtra entry with its Id exist. Interim flags
            // are never touched here.
            var periodo = dados.Periodos.Find(x => x.PeriodoClassico == 1);
            if (periodo != null)
            {
                var extra = config.Find(x => x.IdPeriodo == periodo.Id);
                if (extra != null)
                {
                    this.Conf.PublicarNotas1P = extra.Publicar;
                    this.Conf.PublicarSinteses1P = extra.PublicarSinteses;
                    this.Conf.Inicio1P = periodo.Inicio;
                    this.Conf.Fim1P = periodo.Fim;
                }
            }

            periodo = dados.Periodos.Find(x => x.PeriodoClassico == 2);
            if (periodo != null)
            {
                var extra = config.Find(x => x.IdPeriodo == periodo.Id);
                if (extra != null)
                {
                    this.Conf.PublicarNotas2P = extra.Publicar;
                    this.Conf.PublicarSinteses2P = extra.PublicarSinteses;
                    this.Conf.Inicio2P = periodo.Inicio;
                    this.Conf.Fim2P = periodo.Fim;
                }
            }

            periodo = dados.Periodos.Find(x => x.PeriodoClassico == 3);
            if (periodo != null)
            {
                var extra = config.Find(x => x.IdPeriodo == periodo.Id);
                if (extra != null)
                {
                    this.Conf.PublicarNotas3P = extra.Publicar;
                    this.Conf.PublicarSinteses3P = extra.PublicarSinteses;
                    this.Conf.Inicio3P = periodo.Inicio;
                    this.Conf.Fim3P = periodo.Fim;
                }
            }
            // True even if no classic term matched, because semester mode depends only on the
            // checks above.
            return true;
        }

        /// <summary>
        /// Semester mode takes the latest Fim across all keys, interim periods included. Max on an
        /// empty dictionary throws InvalidOperationException. Classic mode uses the end of term 3.
        /// </summary>
        public DateTime GetMaxDatePeriodo()
        {
            if (this.Conf.UsaSemestres)
            {
                return this.Conf.ConfigSemestres.Keys.Max(x => x.Fim);
            }
            return this.Conf.Fim3P;
        }

        /// <summary>
        /// In semester mode the argument is matched against PeriodoClassico, skipping interim
        /// periods. A missing entry comes back as a default pair with a null Key, which is why Key
        /// is checked.
        /// </summary>
        public bool CanShowScoresPeriodoClassico(int periodoClassico)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.PeriodoClassico == periodoClassico && !x.Key.Intercalar);
                if (periodo.Key == null || periodo.Value == null)
                    return false;
                return periodo.Value.Publicar;
            }
            else
            {
                // In classic mode the classic number is read directly as term 1, 2 or 3.
                return this.CanShowScoresPeriodos(periodoClassico);
            }
        }

        /// <summary>
        /// The same int means different things by mode. In semester mode it is a period Id, matched
        /// against Key.Id with interim periods included. In classic mode it is a term number from 1
        /// to 3.
        /// </summary>
        public bool CanShowScores(int periodo)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.Publicar;
            }
            else
            {
                return this.CanShowScoresPeriodos(periodo);
            }
        }

        /// <summary>
        /// Any value outside 1–3, including 0 or a negative number, yields false.
        /// </summary>
        private bool CanShowScoresPeriodos(int periodo)
        {
            if (periodo == 1)
                return this.Conf.PublicarNotas1P;
            else if (periodo == 2)
                return this.Conf.PublicarNotas2P;
            else if (periodo == 3)
                return this.Conf.PublicarNotas3P;
            return false;
        }

        /// <summary>
        /// Unlike CanShowScoresPeriodoClassico, this does not exclude interim periods, so it can
        /// match any entry whose PeriodoClassico is 3.
        /// </summary>
        public bool CanShowScores3Periodo()
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.PeriodoClassico == 3);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.Publicar;
            }
            return this.Conf.PublicarNotas3P;
        }

        /// <summary>
        /// Semester mode reads PublicarSinteses for the period Id. Classic mode reads the term's
        /// own synthesis flag, and numbers outside 1–3 yield false.
        /// </summary>
        public bool CanShowSinteses(int periodo)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.PublicarSinteses;
            }
            else
            {
                if (periodo == 1)
                    return this.Conf.PublicarSinteses1P;
                else if (periodo == 2)
                    return this.Conf.PublicarSinteses2P;
                else if (periodo == 3)
                    return this.Conf.PublicarSinteses3P;
                return false;
            }
        }

        /// <summary>
        /// Both synthesis and grade publishing must be enabled. Semester mode uses the period's
        /// general flags because it has no separate interim ones.
        /// </summary>
        public bool CanShowIntercalarSintesesNotas(int periodo)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.PublicarSinteses && periodoInfo.Value.Publicar;
            }
            else
            {
                if (periodo == 1)
                    return this.Conf.PublicarSintesesIntercalares1P && this.Conf.PublicarNotasIntercalares1P;
                else if (periodo == 2)
                    return this.Conf.PublicarSintesesIntercalares2P && this.Conf.PublicarNotasIntercalares2P;
                else if (periodo == 3)
                    return this.Conf.PublicarSintesesIntercalares3P && this.Conf.PublicarNotasIntercalares3P;
                return false;
            }
        }

        /// <summary>
        /// TryParse uses the current culture's date format. Empty, unparseable or year ≤ 1900
        /// strings all yield false.
        /// </summary>
        public bool CanShowScores(string dataNota)
        {
            if (string.IsNullOrWhiteSpace(dataNota))
                return false;

            DateTime data;
            if (DateTime.TryParse(dataNota, out data))
                if (data.Year > 1900)
                    return this.CanShowScores(data);

            return false;
        }

        /// <summary>
        /// A year of exactly 1900 is treated as an empty date. Earlier years are not rejected here,
        /// only by the string overload.
        /// </summary>
        public bool CanShowScores(DateTime dataNota)
        {
            if (dataNota.Year == 1900)
                return false;

            if (this.Conf.UsaSemestres)
            {
                // Only non-interim periods with a real start date take part. The Min below still
                // counts periods whose settings value is null.
                var listSemes = this.Conf.ConfigSemestres.Where(x => !x.Key.Intercalar && x.Key.Inicio.Year > 1900).ToList();
                if (listSemes == null || !listSemes.Any())
                    return false;

                // A date before the first semester begins belongs to no period and is allowed.
                if (dataNota < listSemes.Min(x => x.Key.Inicio))
                    return true;

                var orderedPeriodos = listSemes.Where(x => x.Value != null).OrderBy(x => x.Key.Inicio).ToList();
                if (orderedPeriodos == null || !orderedPeriodos.Any())
                    return false;

                foreach (var kv in orderedPeriodos)
                {
                    var max = kv.Key.Fim;
                    // Each period's window runs from its Inicio up to the next later Inicio in the
                    // sorted list; the first later start is the immediate successor, and equal
                    // starts are skipped. A classic term 3 period instead ends at 31 August of its
                    // Fim year. A last period that is not term 3 ends at its own Fim. For example,
                    // if term 3 ends in June of year Y, a grade dated in July of Y uses term 3's
                    // flag, while one dated in September of Y matches nothing and returns false.
                    if (kv.Key.PeriodoClassico != 3)
                    {
                        var novoPeriodo = orderedPeriodos.FirstOrDefault(x => x.Key.Inicio > kv.Key.Inicio);
                        if (novoPeriodo.Key != null)
                            max = novoPeriodo.Key.Inicio;
                    }
                    else
                        max = new DateTime(kv.Key.Fim.Year, 8, 31);

                    // The start is inclusive and the end exclusive, so a date equal to the next
                    // period's start belongs to that next period.
                    if (dataNota >= kv.Key.Inicio && dataNota < max)
                        return kv.Value.Publicar;
                }
                return false;
            }

            // Classic mode compares against the three start dates. A date equal to Inicio2P
            // matches the term 1 branch first because both bounds are inclusive, and likewise for
            // Inicio3P.
            if (dataNota < this.Conf.Inicio1P)
            {
                return true;
            }
            else if (dataNota >= this.Conf.Inicio1P && dataNota <= this.Conf.Inicio2P)
            {
                return this.Conf.PublicarNotas1P;
            }
            else if (dataNota >= this.Conf.Inicio2P && dataNota <= this.Conf.Inicio3P)
            {
                return this.Conf.PublicarNotas2P;
            }
            else if (dataNota >= this.Conf.Inicio3P)
            {
                // The term 3 window closes on 31 August of Fim3P's year, inclusive. A later date
                // falls through to the final true, as does any date the branches leave uncovered.
                if (dataNota <= new DateTime(this.Conf.Fim3P.Year, 8, 31))
                {
                    return this.Conf.PublicarNotas3P;
                }
            }

            return true;
        }

        /// <summary>
        /// Semester mode has no separate interim flag, so this returns the period's regular
        /// Publicar value for the given Id.
        /// </summary>
        public bool CanShowIntercalarScores(int periodo)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.Publicar;
            }
            else
            {
                if (periodo == 1)
                {
                    bool canShow = this.Conf.PublicarNotasIntercalares1P;
                    return canShow;
                }
                else if (periodo == 2)
                {
                    bool canShow = this.Conf.PublicarNotasIntercalares2P;
                    return canShow;
                }
                else if (periodo == 3)
                {
                    bool canShow = this.Conf.PublicarNotasIntercalares3P;
                    return canShow;
                }
                return false;
            }
        }

        /// <summary>
        /// Semester mode reads the period's general synthesis flag. Classic mode reads the interim
        /// synthesis flag for term 1–3 and returns false for any other number.
        /// </summary>
        public bool CanShowSintesesIntercalares(int periodo)
        {
            if (this.Conf.UsaSemestres)
            {
                var periodoInfo = this.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                if (periodoInfo.Key == null || periodoInfo.Value == null)
                    return false;
                return periodoInfo.Value.PublicarSinteses;
            }
            else
            {
                if (periodo == 1)
                    return this.Conf.PublicarSintesesIntercalares1P;
                else if (periodo == 2)
                    return this.Conf.PublicarSintesesIntercalares2P;
                else if (periodo == 3)
                    return this.Conf.PublicarSintesesIntercalares3P;
                return false;
            }
        }

        /// <summary>
        /// A settings holder with no logic. The suffixes 1P/2P/3P stand for classic terms 1 to 3.
        /// Fields a branch never sets keep their defaults: DateTime.MinValue, false, or null.
        /// </summary>
        public class Configuracao
        {
            // Inicio
            public DateTime Inicio1P { get; set; }
            public DateTime Inicio2P { get; set; }
            public DateTime Inicio3P { get; set; }
            /// <summary>
            /// Set only from a professional class's evaluation override. Nothing in this class
            /// reads them.
            /// </summary>
            public DateTime Intercalar1P { get; set; }
            public DateTime Intercalar2P { get; set; }
            public DateTime Intercalar3P { get; set; }

            // Fim
            public DateTime Fim1P { get; set; }
            public DateTime Fim2P { get; set; }
            public DateTime Fim3P { get; set; }

            // Publicar
            public bool PublicarNotas1P { get; set; }
            public bool PublicarNotas2P { get; set; }
            public bool PublicarNotas3P { get; set; }
            public bool PublicarNotasIntercalares1P { get; set; }
            public bool PublicarNotasIntercalares2P { get; set; }
            public bool PublicarNotasIntercalares3P { get; set; }

            //Sinteses
            public bool PublicarSinteses1P { get; set; }
            public bool PublicarSinteses2P { get; set; }
            public bool PublicarSinteses3P { get; set; }
            public bool PublicarSintesesIntercalares1P { get; set; }
            public bool PublicarSintesesIntercalares2P { get; set; }
            public bool PublicarSintesesIntercalares3P { get; set; }

            /// <summary>
            /// Non-null only when UsaSemestres is true. Every query method checks UsaSemestres
            /// before touching it.
            /// </summary>
            public Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos> ConfigSemestres { get; set; }
            /// <summary>
            /// Holds the year's active period, replaced in semester mode by the organisation's
            /// active period. Only assigned in this class, never read here.
            /// </summary>
            public int Periodo { get; set; }

            public bool PDAsPriCicloPorDisciplina { get; set; }
            /// <summary>
            /// Decides which branch every query method takes, so it must agree with whether
            /// ConfigSemestres was built.
            /// </summary>
            public bool UsaSemestres { get; set; }
            public bool MostraSumariosFuturos { get; set; }
        }
    }
}
