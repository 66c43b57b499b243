namespace OutsideServers
{
    /// <summary>An answer with its own HTTP status (a refusal, or success with no body); any other answer is a 200.</summary>
    public class Resposta
    {
        public int Status { get; }
        public object Corpo { get; }

        public Resposta(int status, object corpo)
        {
            Status = status;
            Corpo = corpo;
        }
    }
}
