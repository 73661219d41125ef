/*
 * Base for commands holding a Configuracao: its notifications are merged in at construction, so a
 * subclass's Valid is false for an invalid configuration, and subclasses implement Executar
 * returning T.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public abstract class Integracao<T> : Notifiable, ICommand
    {
        public Integracao(Configuracao configuracao)
        {
            Configuracao = configuracao;

            AddNotifications(Configuracao);
        }

        public Configuracao Configuracao { get; private set; }

        internal abstract T Executar();
    }
}
