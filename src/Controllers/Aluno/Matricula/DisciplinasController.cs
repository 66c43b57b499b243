/*
 * Lists the subjects of one enrolment as JSON, after AllowedStudent receives the enrolment id, the
 * user and the teaching type. GetDisciplinas first decides whether time is shown in hours or in
 * weekly periods. It then maps each service row into a flat Disciplina, with the teachers joined
 * into one string.
 */
using ConsultaAlunos.Models;
using InovarServices.Consulta;
using InovarServices.DOCENTES;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Controllers.Aluno.Matricula
{
    public class DisciplinasController : SecureNancyModule
    {
        public DisciplinasController()
        {
            
            Get["api/aluno/matricula/disciplinas/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                // The dynamic route value is converted to int and then cast to the enum, so an int
                // outside TiposEnsino still casts and matches no case in the switch below.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(this.GetDisciplinas(matriculaId, tipoEnsino));
            };
        }
        
        public List<Disciplina> GetDisciplinas(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService matriculaService = new MatriculaService();
            bool mostraHoras = false;
            // Regular shows hours only when the school setting counts by hours and the enrolment
            // is at Preparatorio3Ano or SegundoCiclo. Profissional always shows hours. Recorrente
            // and any other value keep weekly periods.
            switch (tipoEnsino)
            {
                case TiposEnsino.Regular:
                    if (new InovarServices.EnsinoBasico.Configuracao.Escola().Listar(1).CalculaContagemPelasHoras)
                    {
                        // Both keys are read through the indexer, so the returned dictionary must
                        // contain Preparatorio3Ano and SegundoCiclo, or a KeyNotFoundException is
                        // thrown.
                        Dictionary<NivelEnsino, bool> Niveis = (new InovarServices.EnsinoBasico.TurmaServiceNovoLayout()).VerificaNivelPelaMatricula(matriculaId);
                        mostraHoras = Niveis[NivelEnsino.Preparatorio3Ano] || Niveis[NivelEnsino.SegundoCiclo];
                    }
                    break;
                case TiposEnsino.Profissional:
                    mostraHoras = true;
                    break;
                case TiposEnsino.Recorrente:
                    break;
            }

            string unidadeTempos = mostraHoras ? "Horas" : "Nº tempos semanais";

            // Example: Regular, with the setting on and SegundoCiclo true, gives Tempos =
            // Horas.ToString() and UnidadeTempos "Horas". Two teachers A and B become "A, B".
            return matriculaService.GetDisciplinasMatricula(matriculaId, tipoEnsino, "").Select(x => new Disciplina()
            {
                DisciplinaId = x.DisciplinaId,
                GrupoOpcaoDisciplinarId = x.GrupoOpcaoDisciplinarId,
                Nome = x.Disciplina,
                Professores = string.Join(", ", x.Professores.Values),
                Tempos = mostraHoras ? x.Horas.ToString() : x.Tempos.ToString(),
                Turnos = x.Turno.ToString(),
                UnidadeTempos = unidadeTempos
            }).ToList();
        }
        
        /// <summary>
        /// Tempos is a string because it carries either hours or weekly periods, and UnidadeTempos
        /// names which one.
        /// </summary>
        public class Disciplina
        {
            public int DisciplinaId { get; set; }
            public int GrupoOpcaoDisciplinarId { get; set; }
            public string Nome { get; set; }
            public string Tempos { get; set; }
            public string Turnos { get; set; }
            public string Professores { get; set; }
            public string UnidadeTempos { get; set; }
        }
    }
}
