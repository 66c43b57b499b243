using System;
using System.Collections.Generic;
using System.Linq;
using InovarServices;
using InovarServices.Consulta;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarServices.DALDTOs;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// Generates the pdf document to represent the matricula decision
        /// </summary>
        /// <param name="matriculaId">the matricula Id</param>
        /// <param name="codigo">the code of the family member value</param>
        /// <returns>a physical document with the form of matirula decision of the family member</returns>
        public Byte[] Get(int matriculaId, String codigo)
        {
            // Builds the renewal form for one enrolment. The first matching branch below wins, and
            // null is returned when no saved renewal fits the grade level.
            Matricula matricula = new Matricula(matriculaId);
            Turma turma = new Turma(matricula.Fk_Turma);

            ConfMatriculasElectronicasService confMatriculasElectronicasService = new ConfMatriculasElectronicasService();
            int anoLetivo = confMatriculasElectronicasService.GetAnoLectivoActivo();
            
            /***Verify if is the end of the school year, in this way is enable to generate the CS16 to sixth, and 12th year ***********/
            List<DTODatasMatElec> datasMatriculasElectronicasEncomenda = confMatriculasElectronicasService.GetDatasParaMatElec(anoLetivo);

            foreach (DTODatasMatElec dto in datasMatriculasElectronicasEncomenda)
            {
                // Dates equal to the 1900 default are treated as unset. They are blanked so the
                // TryParse below fails instead of reading an old date as already past.
                if (dto.Fim.Contains("1900"))
                {
                    dto.Fim = "";
                }
                if (dto.FimAvaliacoes.Contains("1900"))
                {
                    dto.FimAvaliacoes = "";
                }
                if (dto.Inicio.Contains("1900"))
                {
                    dto.Inicio = "";
                }               
            }

            List<int> forms_B = new List<int> { 1, 2, 3, 4, 5, 6, 7, 39, 40, 41 };
            List<int> forms_A = new List<int> { 8, 9, 10, 11, 12 };
            List<int> forms_6th = new List<int> { 13 };
            List<int> forms_10th_12th = new List<int> { 14, 15, 16 };

            // Finds the period row for the level four below this one, matching its "Nº" label. For
            // example, Fk_Nivel 10 is looked up as "6º". If there is no row, the extra form is
            // never enabled.
            DTODatasMatElec newEnrollmentsForSixth = datasMatriculasElectronicasEncomenda.Find(x => x.AnoCurricular == (matricula.Fk_Nivel - 4).ToString() + "º");
            bool is6thRequired = false;

            if (newEnrollmentsForSixth != null)
            {
                DateTime finishDate;
                // The date check only applies once evaluations have ended. Before then, or with a
                // blank or unparseable date, level 13 stays outside forms_A.
                if (DateTime.TryParse(newEnrollmentsForSixth.FimAvaliacoes, out finishDate) && DateTime.Now >= finishDate)
                {
                    // This throws if TransitaExtenso is null. A student who did not pass at the
                    // end of evaluations gets level 13 added to forms_A and the flag set.
                    if (matricula.TransitaExtenso.ToUpper() != "TRANSITA" && matricula.TransitaExtenso.ToUpper() != "APROVADO")
                    {
                        forms_A.Add(13);
                        is6thRequired = true;
                    }
                }
            }
            
            /***Look for login request Identificacao, information on all fields that can't change ************/
            Dictionary<string, PedidoAlteracaoIdentificacaoRenovacao> allLoginRequests = AtualizarInformacaoRenovacaoService.GetUpdateRequestByKey("PedirAlteracaoDeIdentifcacaoRenovacao#" + matricula.Fk_Aluno + "#" + (turma.AnoLectivo + 1));
            // Only the first request stored under the key for next year is used. When there is
            // none, null is passed to every builder.
            PedidoAlteracaoIdentificacaoRenovacao loginRequestIdentificacao = allLoginRequests.Any() ? allLoginRequests.FirstOrDefault().Value : null;

            /***Verify enrollment type based on the Nivel of the matricula ***/
            
            /***Normal Enrollment inscrita == 'B' ***/

            RenovacaoMatricula schoolYearEnrollment = new RenovacaoMatricula(RenovacaoMatricula.Columns.Fk_Matricula, matriculaId);

            // The order matters here. forms_B is checked before forms_A, and a saved
            // RenovacaoMatricula takes priority over every other renewal type.
            if (!schoolYearEnrollment.IsNew && forms_B.Contains(matricula.Fk_Nivel))
            {
                return BuildFormB(schoolYearEnrollment, matricula.Fk_Aluno, codigo, loginRequestIdentificacao); 

            }
            
            /***Special Enrollment inscrita == 'A'; case for failed stundents in 4 and 10 years, note that this case does not include 6th and 12th year, these ones are considered end of the cycle grade, and are used to evaluate the entrance in the next year */
            if (!schoolYearEnrollment.IsNew && forms_A.Contains(matricula.Fk_Nivel))
            {
                // This branch can only be reached by level 13 when is6thRequired added it above.
                // Otherwise level 13 falls through to the later checks.
                return BuildFormA(schoolYearEnrollment, matricula.Fk_Aluno, codigo, loginRequestIdentificacao, is6thRequired);

            }

            RenovacaoMatricula9ano schoolYearEnrollment9 = new RenovacaoMatricula9ano(RenovacaoMatricula9ano.Columns.Fk_Matricula, matriculaId);

            // Vocational snapshots are filtered on the active school year, but the identification
            // request key uses the class year plus one.
            RenovacaoMatriculaVocProCollection vocationalCurricularGrids = InovarDal.DALIDENT.DB.Select()
                .From(RenovacaoMatriculaVocPro.Schema)
                .Where(RenovacaoMatriculaVocPro.Columns.Fk_Aluno).IsEqualTo(matricula.Fk_Aluno)
                .And(RenovacaoMatriculaVocPro.Columns.AnoLetivo).IsEqualTo(anoLetivo)
                .ExecuteAsCollection<RenovacaoMatriculaVocProCollection>();

            //1) compare dates
            if (vocationalCurricularGrids.Count > 0 && !schoolYearEnrollment9.IsNew)
            {
                // When both a vocational snapshot and a RenovacaoMatricula9ano exist, the one
                // modified most recently is printed. A tie goes to the RenovacaoMatricula9ano
                // record.
                if (vocationalCurricularGrids.First().ModifiedOn > schoolYearEnrollment9.ModifiedOn)
                {
                    // A vocational snapshot is used at any grade level, because neither of these
                    // branches checks Fk_Nivel.
                    return BuildVocationalForm(vocationalCurricularGrids.First(), matriculaId, codigo, loginRequestIdentificacao);
                }
                else
                {
                    return BuildYear9Form(schoolYearEnrollment9, codigo, loginRequestIdentificacao);
                }
            }

            //if option only exists on vocational mode
            if (vocationalCurricularGrids.Count > 0)
            {
                //there's 5th class vocational snapshot
                return BuildVocationalForm(vocationalCurricularGrids.First(), matriculaId, codigo, loginRequestIdentificacao);
            }

            //2) if only exists schoolyearenrollment
            if (!schoolYearEnrollment9.IsNew && forms_6th.Contains(matricula.Fk_Nivel))
            {
                return BuildYear9Form(schoolYearEnrollment9, codigo, loginRequestIdentificacao);
            }
            
            /***Special Enrollment inscrita == 'F' case for students that are transitando in 9 and 11 years ***/
            RenovacaoMatricula10ano schoolYearEnrollment10 = new RenovacaoMatricula10ano(RenovacaoMatricula10ano.Columns.Fk_Matricula , matriculaId) ;
            RenovacaoMatricula12ano schoolYearEnrollment12 = new RenovacaoMatricula12ano(RenovacaoMatricula12ano.Columns.Fk_Matricula , matriculaId) ;

            // The 10th-year record takes priority over the 12th-year one when both exist for the
            // same enrolment.
            if (!schoolYearEnrollment10.IsNew && forms_10th_12th.Contains(matricula.Fk_Nivel))
            {
                return BuildYear10Form(schoolYearEnrollment10, codigo, loginRequestIdentificacao);
            }
            else if (!schoolYearEnrollment12.IsNew && forms_10th_12th.Contains(matricula.Fk_Nivel))
            {
                return BuildYear12Form(schoolYearEnrollment12, codigo, loginRequestIdentificacao);
            }

            // No renewal record matched this enrolment and level, so no document is produced.
            return null;
        }
    }
}
