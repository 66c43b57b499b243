/*
 * Loads a student's identification (internal id, process number, name and, optionally, a photo)
 * from the student services. The constructors take either a process number as text, which is
 * parsed to an int and looked up, or an internal student id. The public Load overloads can also
 * fill Avatar, and use a default image when no photo is stored.
 */
using InovarServices.GLOBAL_;

namespace ConsultaAlunos.Models.Aluno
{
    public class Identificacao
    {
        public int AlunoId { get; set; }
        public int Processo { get; set; }
        public string Nome { get; set; }
        public byte[] Avatar { get; set; }

        public Identificacao() { }

        public Identificacao(string processo)
        {
            Load(processo);
        }

        private void Load(string _processo)
        {
           
            // int.Parse throws on text that is not a whole number, so the constructor fails for
            // such input.
            int processo = int.Parse(_processo);
            InovarDal.DALIDENT.IdentAluno dalAluno = new AlunoService().DaDadosAluno(processo);

            AlunoId = dalAluno.Pk_IdentAluno;
            Processo = dalAluno.NumeroProcesso;
            Nome = dalAluno.Nome;

        }

        public Identificacao(int alunoId)
        {
            Load(alunoId);
        }

        /// <summary>
        /// Reads the identity by internal id. Avatar is set only when loadPicture is true;
        /// otherwise it keeps any earlier value.
        /// </summary>
        public void Load(int alunoId, string userName, bool loadPicture = false)
        {
            AlunoService alunoService = new AlunoService();
            InovarDal.DALIDENT.IdentAluno ident = alunoService.LerIdentificacao(alunoId);

            InovarServices.EnsinoBasico.AlunoService bdService = new InovarServices.EnsinoBasico.AlunoService();

            if (loadPicture)
            {
                byte[] foto = bdService.DaFoto(alunoId);
                // A null photo and a zero-length photo both count as missing, and both get the
                // default avatar image.
                if (foto == null || foto.Length == 0)
                {
                    foto = MyResources.GetImage(MyResources.Images.Avatars_Default);
                }
                Avatar = foto;
            }

            AlunoId = alunoId;
            Processo = ident.NumeroProcesso;
            Nome = ident.Nome;
        }

        private void Load(int alunoId)
        {
            AlunoService alunoService = new AlunoService();
            InovarDal.DALIDENT.IdentAluno ident = alunoService.LerIdentificacao(alunoId);

            AlunoId = alunoId;
            Processo = ident.NumeroProcesso;
            Nome = ident.Nome;
        }

        /// <summary>
        /// Gives the same result as the other public Load; Processo is taken from the loaded
        /// record.
        /// </summary>
        public void Load(int alunoId, string userName, int processo, bool loadPicture = false)
        {
            AlunoService alunoService = new AlunoService();
            InovarDal.DALIDENT.IdentAluno ident = alunoService.LerIdentificacao(alunoId);

            InovarServices.EnsinoBasico.AlunoService bdService = new InovarServices.EnsinoBasico.AlunoService();

            if (loadPicture)
            {
                byte[] foto = bdService.DaFoto(alunoId);
                if (foto == null || foto.Length == 0)
                {
                    foto = MyResources.GetImage(MyResources.Images.Avatars_Default);
                }
                Avatar = foto;
            }

            AlunoId = alunoId;
            Processo = ident.NumeroProcesso;
            Nome = ident.Nome;
        }
    }
}
