/*
 * Queries a taxpayer's registration by document number, document kind and state through the NFe
 * component, returning the component's reply as a string. The constructor records validation
 * notifications, and Executar makes the call only when none exist; otherwise it returns an empty
 * string.
 */
using System;
using System.Linq;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using Flunt.Notifications;
using Flunt.Validations;
using NFeX;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ConsultarCadastro : Integracao<string>
    {
        /// <summary>
        /// Contains compares exactly, so "cnpj" in lower case fails the Tipo rule.
        /// </summary>
        private static string[] _tipos = new[] { "CNPJ", "CPF", "IE" };

        public ConsultarCadastro(Configuracao configuracao, string documento, string tipo, string uf)
            : base(configuracao)
        {
            Documento = documento;
            Tipo = tipo;
            UF = uf;

            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(Documento, "Documento", "Informe o número do documento")
                .IsNotNullOrEmpty(UF, "UF", "Informe a UF do contribuinte")
                .HasLen(UF, 2, "UF", "UF inválida")
                .IsTrue(_tipos.Contains(tipo), "Tipo", "Tipo de documento inválido"));
        }

        public string Documento { get; private set; }
        public string Tipo { get; private set; }
        public string UF { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // The cast to IspdNFeX is needed to reach ConsultarCadastro, which the call goes
                // through.
                return ((IspdNFeX)SpdNFe.Instance().NFe).ConsultarCadastro(Documento, Tipo, UF);
            }
            return "";
        }
    }
}
