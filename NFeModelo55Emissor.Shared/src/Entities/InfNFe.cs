/*
 * Carries one invoice's issuing data and its recipient. The long Id comes from the LongEntity base
 * constructor, which runs before this one. Protocol is the only property the constructor leaves
 * unset, so it stays null until assigned later. CUF, Modelo, TipoEmissao, Assinatura and
 * Destinatario have private setters, so only code inside the class can change them.
 */
using NFeModelo55Emissor.Shared.ValuesObjects;
using System;

namespace NFeModelo55Emissor.Shared.Entities
{
    public class InfNFe : LongEntity
    {
        public InfNFe(string versao, string chave, DateTime emissao, string cuf, string cnpj, string modelo, string serie, string numero, string tipoEmissao, string destNome, string destDoc, string destEmail, bool assinatura)
        {
            Versao = versao;
            Chave = chave;
            Emissao = emissao;
            CUF = cuf;
            CNPJ = cnpj;
            Modelo = modelo;
            Serie = serie;
            Numero = numero;
            TipoEmissao = tipoEmissao;
            Assinatura = assinatura;
            // The recipient is built from the three plain strings; this constructor checks none of
            // them.
            Destinatario = new Destinatario(destNome, destDoc, destEmail);
        }

        public string Versao { get; set; }
        public string Chave { get; set; }
        public DateTime Emissao { get; set; }
        public string CUF { get; private set; }
        public string CNPJ { get; set; }
        public string Modelo { get; private set; }
        public string Serie { get; set; }
        public string Numero { get; set; }
        public string TipoEmissao { get; private set; }
        public bool Assinatura { get; private set; }
        public string Protocolo { get; set; }
        public Destinatario Destinatario { get; private set; }
    }
}
