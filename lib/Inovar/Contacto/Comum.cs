namespace InovarServices
{
    public static partial class UtilzadoresService
    {
        public partial class UserData
        {
            /// <summary>True for an account that is neither the student nor the student's guardian (another contact).</summary>
            public bool IsOutro() => !IsAluno && !IsEE;
        }
    }
}

namespace InovarDal.DALIDENT
{
    public partial class Escola
    {
        /// <summary>The school's bank account number, printed on billing documents.</summary>
        public string Nib { get => GetColumnValue<string>("Nib"); set => SetColumnValue("Nib", value); }
    }
}
