using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.Config;
using System;


namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    /// <summary>
    /// Runs the component's email configuration test against one recipient and returns its reply,
    /// or the exception message on failure.
    /// </summary>
    public class TestarEmailConfig : NFeModelo55Emissor.Shared.Commands.ICommand
    {
        string _destinatario;
    
        public TestarEmailConfig(string destinatario)
        {
            _destinatario = destinatario;
        }

        internal string Executar()
        {
            try
            {
                var config = SpdNFe.Instance().NFe;
                config.EmailDestinatario = _destinatario;
                // This recipient and time-out remain set on the component after the test.
                config.TimeOut = 60000;
                return config.TestarEmailConfig();
            }
            catch (Exception ex)
            {
                // A failure returns text just like a success does, so callers cannot tell them
                // apart by the return type.
                return ex.Message;
            }
        }
    }
}
