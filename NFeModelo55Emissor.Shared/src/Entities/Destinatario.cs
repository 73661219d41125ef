namespace NFeModelo55Emissor.Shared.Entities
{
    public class Destinatario
    {
        /// <summary>
        /// Values are stored as given, with no null, format or length check.
        /// </summary>
        public Destinatario(string nome, string documento, string email)
        {
            Nome = nome;
            Documento = documento;
            Email = email;
        }

        public string Nome { get; private set; }
        public string Documento { get; private set; }
        public string Email { get; private set; }
    }
}
