/*
 * Lists the certificates known to the NFe component as an array of strings.
 */
using System;
using Flunt.Notifications;
using Flunt.Validations;
using NFeX;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ListarCertificados : Notifiable, NFeModelo55Emissor.Shared.Commands.ICommand
    {
        internal string[] Executar()
        {
            // The list is joined and split on "|"; an empty reply yields one empty string, not an
            // empty array.
            return ((IspdNFeX)SpdNFe.Instance().NFe).ListarCertificados("|").Split('|');
        }
    }
}
