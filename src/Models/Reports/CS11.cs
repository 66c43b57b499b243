/*
 * Builds the CS11 PDF sheet for a student in a professional course. It collects student,
 * enrolment, class, course and guardian data from the professional DAL. The guardian data arrives
 * as a positional list, and its entries are copied into locals by index. A Construtor carrying the
 * course name and start/end years creates the report, then a Formula carrying the student and
 * guardian fields is applied with SetToReport before ToPDF renders the bytes.
 */
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
using InovarProfissionalDAL.DAL;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using InovarServices.Consulta;
using Relatorios.Profissional.P108;
using System;
using System.Linq;
using System.Web;
using UtilService = InovarServices.GLOBAL_.UtilService;

namespace ConsultaAlunos.Models.Reports
{
    class CS11
    {        
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId)
        {
            ReportsService reportsService = new ReportsService();
            UtilService utilservice = new UtilService();
            InovarProfissionalDAL.DAL.TurmaService reportService = new InovarProfissionalDAL.DAL.TurmaService();

            IdentAluno aluno = new IdentAluno(alunoId);
            InovarProfissionalDAL.DAL.Matricula matricula = new InovarProfissionalDAL.DAL.Matricula(matriculaId);
            InovarProfissionalDAL.DAL.Turma turma = new InovarProfissionalDAL.DAL.Turma(turmaId);
            // encEduc is read by position: 0 is the relationship id, 1 the name, 3 the postal-code
            // key, 7 and 8 the phones, 10 the email and 20 the residence.
            var encEduc = new InovarProfissionalDAL.DAL.MatriculaService().DaDadosEncarregadoEducacao(matricula.EncarregadoEducacao);

            // The configuration row is selected by Fk_Escola equal to 1, and its AnoCurricular123
            // setting is passed to the class-name lookup.
            InovarProfissionalDAL.DAL.Configuracao configuracao = new InovarProfissionalDAL.DAL.Configuracao(InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola, 1);

            //Vai buscar o nome do Curso
            string nomeCurso = new InovarProfissionalDAL.DAL.CursoService().DaNomeCursoPelaTurma(turmaId);

            //Vai buscar a informacao do ano de inicio e de fim do Curso
            var anoIncioFim = reportService.DaAnoInicioFimCurso(turmaId);

            string Observacoes = "";

            string nomeEE = "";
            string residenciaEE = "";
            string telefoneEE = "";
            string telemovelEE = "";
            string emailEE = "";
            int freguesia_Fk_CodigoPostal = 0;
            int parentesco_ID = 0;
            // If encEduc is empty, every guardian string stays empty. Both ids stay 0, so the
            // postal-code and relationship lookups are called with 0.
            if (encEduc.Count > 0)
            {
                parentesco_ID = Convert.ToInt32(encEduc[0]);
                nomeEE = encEduc[1];
                telefoneEE = encEduc[7];
                telemovelEE = encEduc[8];
                emailEE = encEduc[10];
                residenciaEE = encEduc[20];
                freguesia_Fk_CodigoPostal = Convert.ToInt32(encEduc[3]);
            }

            DTOCodigoPostal codigoPostalAluno = utilservice.DaDadosCodigoPostal(aluno.Id_Codigo_Postal);

            DTOCodigoPostal codigoPostalEncEdu = utilservice.DaDadosCodigoPostal(freguesia_Fk_CodigoPostal);

            string ano = "";
            // Only Fk_Ano values 14, 15 and 16 give a label ("1º", "2º", "3º"). Any other value
            // leaves ano empty.
            switch (turma.Fk_Ano)
            {
                case 14: ano = "1º"; break;
                case 15: ano = "2º"; break;
                case 16: ano = "3º"; break;
            }
            var img = new ImpressoesServiceNovoLayout().ImprimeFotoAluno(alunoId);

            // The Construtor carries only the course-level data. The per-student fields are
            // supplied later through the Formula.
            i9.relatorios.consulta.CS11 report = new i9.relatorios.consulta.CS11(new Construtor
            {
                NomeCurso = nomeCurso,
                AnoInicioFim = anoIncioFim,
                NomeMod = "CS11"//Nome do Relatorio
            });

            // AnoLetivoSeguinte shifts both years by one, so N gives "N+1/N+2". The localities are
            // joined with " - ", so "1234", "567" and "Vila" give "1234 - 567 - Vila", which
            // differs from the CS08 format.
            Formula teste = new Formula()
            {
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                NumProcesso = aluno.NumeroProcesso.ToString(),
                AnoLetivoCorrente = string.Join("/", anoLectivo, anoLectivo + 1),
                AnoLetivoSeguinte = string.Join("/", anoLectivo + 1, anoLectivo + 2),
                EmailAluno = aluno.Email,
                LocalidadeAluno = String.Join(" - ", codigoPostalAluno.CP4, codigoPostalAluno.CP3, codigoPostalAluno.Localidade),
                NomeAluno = aluno.Nome,
                ResidenciaAluno = aluno.Residencia,
                TelefoneAluno = aluno.TELEFONE1,
                TelemovelAluno = aluno.Telemovel,
                Ano = ano,
                Turma = reportService.DaNomeDaTurma(turmaId, configuracao.AnoCurricular123),
                EmailEE = emailEE,
                LocalidadeEE = String.Join(" - ", codigoPostalEncEdu.CP4, codigoPostalEncEdu.CP3, codigoPostalEncEdu.Localidade),
                NomeEE = nomeEE,
                ParentescoEE = reportsService.DaNomeParentesco(parentesco_ID),
                ResidenciaEE = residenciaEE,
                TelefoneEE = telefoneEE,
                TelemovelEE = telemovelEE,
                Observacoes = Observacoes
            };

            // The Formula must be applied with SetToReport before ToPDF so that its values appear
            // in the rendered PDF.
            report.SetToReport(teste);
            return report.ToPDF();
        }
    }
}
