/*
 * Builds an NF-e access key from the invoice data in InfNFe and prefixes it with "NFe"; an invalid
 * configuration yields an empty string.
 */
using System;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ChaveNFe : Integracao<string>
    {
        private InfNFe _info;

        public ChaveNFe(Configuracao configuracao, string xml, InfNFe info)
            : base(configuracao)
        {
            _info = info;
        }

        internal override string Executar()
        {
            // The command adds no rules of its own, so only the configuration's state gates the
            // call.
            if (Configuracao.Valid)
            {
                // Eight digits of hour, minute, second and hundredths: at 14:30:05.12 this is
                // "14300512", so keys built in the same hundredth from the same invoice data come
                // out equal.
                string codigoNumerico = DateTime.Now.ToString("HHmmssff");

                string chave = SpdNFe.Instance().NFe.CalculaChaveNFe(_info.Emissao.ToString("yyyy-MM-dd"), _info.CUF, _info.CNPJ, _info.Modelo,
                    _info.Serie, _info.Numero, codigoNumerico, _info.TipoEmissao);

                return $"NFe{chave}";
            }

            return "";
        }
    }
}
