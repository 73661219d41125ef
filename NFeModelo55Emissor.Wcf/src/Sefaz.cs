/*
 * Exposes the invoice operations as a service. Each method turns the caller's configuration
 * contract into a SefazConfig, builds the matching command, and runs it through the one
 * SefazHandler held by the instance. It then wraps the outcome in a RetornoDataContract. A command
 * that is invalid on construction is answered with its notifications and never run. An exception
 * thrown inside the try becomes a failed reply, and a successful run returns Sucesso true with the
 * data. The lot-returning operations also map the handler's EnvioEntity into a LoteDataContract.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.Entities;
using NFeModelo55Emissor.Sefaz.Commands;
using NFeModelo55Emissor.Sefaz.Handlers;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Wcf.DataContracts;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace NFeModelo55Emissor.Wcf
{
    public class Sefaz : ISefaz
    {
        /// <summary>
        /// Copies the contract field by field into SefazConfig. A null contract throws
        /// ArgumentException, and most operations call this before their try block, so that
        /// exception reaches the caller instead of becoming a failed reply.
        /// </summary>
        private static SefazConfig getSefazConfig(ConfiguracaoDataContract config)
        {
            if (config == null)
            {
                throw new ArgumentException("A Configuração é nula!");
            }

            return new SefazConfig(
                config.DiretorioSaida,
                config.DiretorioTecno,
                config.CompactarArquivos,
                config.Uf,
                config.Cnpj,
                config.NomeCertificado,
                config.CaminhoCertificado,
                config.SenhaCertificado,
                config.Logotipo,
                config.EmailsCC,
                config.Producao);
        }

        /// <summary>
        /// Flattens the entity and its notes into the contract, keeping the order of the notes; an
        /// entity with no notes gives an empty Notas list.
        /// </summary>
        private static LoteDataContract getLoteDataContract(EnvioEntity entity)
        {
            List<NotaDataContract> notas = new List<NotaDataContract>();
            foreach (var notaInfo in entity.Notas)
            {
                notas.Add(new NotaDataContract
                {
                    Chave = notaInfo.Chave,
                    Status = notaInfo.Status,
                    Motivo = notaInfo.Motivo,
                    Destinatario = notaInfo.Destinatario,
                    Xml = notaInfo.Xml
                });
            }

            // StatusLote is converted by its numeric value, so both enums must keep the same value
            // for each status or lots will be reported with the wrong state.
            return new LoteDataContract
            {
                Id = entity.Id,
                StatusLote = (StatusLote)entity.StatusLote,
                Motivo = entity.Motivo,
                Recibo = entity.Recibo,
                Xml = entity.Xml,
                Notas = notas
            };
        }

        /// <summary>
        /// Builds a failed reply keyed by notification property. When several notifications share a
        /// property only the first message is kept, so two notifications on "Xml" yield a single
        /// entry.
        /// </summary>
        private static RetornoDataContract<T> retornarNotificacoes<T>(Notifiable notifiable)
        {
            RetornoDataContract<T> retorno = new RetornoDataContract<T>() { Sucesso = false };
            foreach (var notification in notifiable.Notifications)
            {
                if (!retorno.Notificacoes.ContainsKey(notification.Property))
                    retorno.Notificacoes.Add(notification.Property, notification.Message);
            }
            return retorno;
        }

        private static RetornoDataContract<T> retornarException<T>(Exception e)
        {
            // The key is the exception's full ToString text, including type and stack trace, while
            // the value holds only its message.
            return new RetornoDataContract<T>() { Sucesso = false, Notificacoes = { { e.ToString(), e.Message } } };
        }

        private static RetornoDataContract<T> retornarSucesso<T>(T dados)
        {
            return new RetornoDataContract<T>() { Sucesso = true, Dados = dados };
        }

        /// <summary>
        /// One handler instance serves every operation called on this service object.
        /// </summary>
        SefazHandler _handler = new SefazHandler();
        public RetornoDataContract<string> CancelaNFe(ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia)
        {
            CancelaNFe cmd = new CancelaNFe(getSefazConfig(config), chave, protocolo, justificativa, sequencia);
            if (cmd.Valid)
            {
                try
                {
                    string retorno = _handler.Handle(cmd).Result;
                    // The command can collect notifications while it runs; if it does, control
                    // falls through to the final return, which reports them as a failure instead
                    // of returning the result.
                    if (cmd.Valid)
                        return retornarSucesso(retorno);
                }
                catch (Exception e)
                {
                    return retornarException<string>(e);
                }
            }
            return retornarNotificacoes<string>(cmd);
        }

        public RetornoDataContract<string> CartaCorrecao(ConfiguracaoDataContract config, string chave, string texto, int sequencia)
        {
            CartaCorrecao cmd = new CartaCorrecao(getSefazConfig(config), chave, texto, sequencia);
            if (cmd.Valid)
            {
                try
                {
                    string retorno = _handler.Handle(cmd).Result;
                    // As in CancelaNFe, notifications raised during the run turn the reply into a
                    // failure.
                    if (cmd.Valid)
                        return retornarSucesso(retorno);
                }
                catch (Exception e)
                {
                    return retornarException<string>(e);
                }
            }
            return retornarNotificacoes<string>(cmd);
        }

        public RetornoDataContract<LoteDataContract> ConsultaRecibo(ConfiguracaoDataContract config, string xml, string recibo)
        {
            ConsultaRecibo cmd = new ConsultaRecibo(getSefazConfig(config), xml, recibo);
            if (cmd.Valid)
            {
                try
                {
                    // The lot is reported as success without rechecking the command after the run.
                    return retornarSucesso(getLoteDataContract(_handler.Handle(cmd).Result));
                }
                catch (Exception e)
                {
                    return retornarException<LoteDataContract>(e);
                }
            }
            return retornarNotificacoes<LoteDataContract>(cmd);
        }

        /// <summary>
        /// The three e-mail operations share this shape and return the handler's boolean as Dados,
        /// so a false result still arrives with Sucesso true.
        /// </summary>
        public RetornoDataContract<bool> EnvioEmailCCe(ConfiguracaoDataContract config, string chave, string destinatario)
        {
            EnvioEmailCCe cmd = new EnvioEmailCCe(getSefazConfig(config), chave, destinatario);
            if (cmd.Valid)
            {
                try
                {
                    return retornarSucesso(_handler.Handle(cmd).Result);
                }
                catch (Exception e)
                {
                    return retornarException<bool>(e);
                }
            }
            return retornarNotificacoes<bool>(cmd);
        }

        public RetornoDataContract<bool> EnvioEmailNFe(ConfiguracaoDataContract config, string chave, string destinatario)
        {
            EnvioEmailNFe cmd = new EnvioEmailNFe(getSefazConfig(config), chave, destinatario);
            if (cmd.Valid)
            {
                try
                {
                    return retornarSucesso(_handler.Handle(cmd).Result);
                }
                catch (Exception e)
                {
                    return retornarException<bool>(e);
                }
            }
            return retornarNotificacoes<bool>(cmd);
        }

        public RetornoDataContract<bool> EnvioEmailCancelamento(ConfiguracaoDataContract config, string chave, string destinatario)
        {
            EnvioEmailCancelamento cmd = new EnvioEmailCancelamento(getSefazConfig(config), chave, destinatario);
            if (cmd.Valid)
            {
                try
                {
                    return retornarSucesso(_handler.Handle(cmd).Result);
                }
                catch (Exception e)
                {
                    return retornarException<bool>(e);
                }
            }
            return retornarNotificacoes<bool>(cmd);
        }

        public RetornoDataContract<LoteDataContract> EnvioNFe(ConfiguracaoDataContract config, string xml)
        {
            // Unlike the other operations, building the configuration and the command happens
            // inside the try, so a null configuration comes back as a failed reply rather than an
            // exception.
            try
            {
                EnvioNFe cmd = new EnvioNFe(getSefazConfig(config), xml);
                if (cmd.Valid)
                {
                    var entity = _handler.Handle(cmd).Result;
                    // Failure is judged here by the handler's notifications rather than the
                    // command's; otherwise the lot is returned as success and its StatusLote
                    // carries the batch outcome.
                    if (_handler.Invalid)
                    {
                        return retornarNotificacoes<LoteDataContract>(_handler);
                    }
                    return retornarSucesso(getLoteDataContract(entity));
                }
                return retornarNotificacoes<LoteDataContract>(cmd);
            }
            catch (Exception e)
            {
                return retornarException<LoteDataContract>(e);
            }

        }

        /// <summary>
        /// Both PDF operations return the handler's string as Dados without rechecking the command
        /// after the run.
        /// </summary>
        public RetornoDataContract<string> GeraPdfCCe(ConfiguracaoDataContract config, string xml)
        {
            GeraPdfCCe cmd = new GeraPdfCCe(getSefazConfig(config), xml);
            if (cmd.Valid)
            {
                try
                {
                    return retornarSucesso(_handler.Handle(cmd).Result);
                }
                catch (Exception e)
                {
                    return retornarException<string>(e);
                }
            }
            return retornarNotificacoes<string>(cmd);
        }

        public RetornoDataContract<string> GeraPdfNFe(ConfiguracaoDataContract config, string xml)
        {
            GeraPdfNFe cmd = new GeraPdfNFe(getSefazConfig(config), xml);
            if (cmd.Valid)
            {
                try
                {
                    return retornarSucesso(_handler.Handle(cmd).Result);
                }
                catch (Exception e)
                {
                    return retornarException<string>(e);
                }
            }
            return retornarNotificacoes<string>(cmd);
        }

        /// <summary>
        /// Like CancelaNFe, the command is rechecked after the run before its result is returned as
        /// success.
        /// </summary>
        public RetornoDataContract<string> Inutilizacao(ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa)
        {
            Inutilizacao cmd = new Inutilizacao(getSefazConfig(config), serie, inicio, fim, justificativa);
            if (cmd.Valid)
            {
                try
                {
                    string retorno = _handler.Handle(cmd).Result;
                    if (cmd.Valid)
                        return retornarSucesso(retorno);
                }
                catch (Exception e)
                {
                    return retornarException<string>(e);
                }
            }
            return retornarNotificacoes<string>(cmd);
        }

        /// <summary>
        /// Needs no configuration and uses no reply wrapper; the handler's array is returned as is
        /// and any exception reaches the caller.
        /// </summary>
        public string[] ListaCertificado()
        {
            return _handler.Handle(new ListaCertificados()).Result;
        }

        public RetornoDataContract<string> ValidarLote(ConfiguracaoDataContract config, string xml)
        {
            ValidaLote cmd = new ValidaLote(getSefazConfig(config), xml);
            // The command's validity is not checked, so the handler runs even when construction
            // added notifications; only an exception produces a failed reply here.
            try
            {
                return retornarSucesso(_handler.Handle(cmd).Result);
            }
            catch (Exception e)
            {
                return retornarException<string>(e);
            }
        }

    }
}
