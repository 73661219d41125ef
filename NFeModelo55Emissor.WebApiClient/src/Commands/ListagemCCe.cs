/*
 * Fetches the correction letters (CCe) registered for one CNPJ from the NF-e web API. The
 * constructor strips the CNPJ down to digits, and Executar sends a GET with it as a URL segment,
 * records the query and unwraps the response envelope into an array.
 */
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    public class ListagemCCe : WebApiClient<CCe[]>
    {
        /// <summary>
        /// Matches any non-digit, so masked input such as 12.345.678/0001-95 becomes
        /// 12345678000190.
        /// </summary>
        Regex _nan = new Regex(@"\D");
        public ListagemCCe(string url, string cnpj): base(url)
        {
            CNPJ = _nan.Replace(cnpj, "");
        }

        public string CNPJ { get; private set; }

        internal override CCe[] Executar()
        {
            if (base.Valid)
            {
                var request = new RestRequest("notasFiscais/getCartasCorrecao/{cnpj}");
                request.AddUrlSegment("cnpj", CNPJ);
                // Every failure path adds a notification and returns null, so callers check
                // Notifications instead of catching exceptions.
                var response = Client.Execute<WebApiResponse<List<CCe>>>(request);
                SetQuery(response);
                if (response.IsSuccessful)
                {
                    if (response.Data.Success)
                    {
                        return response.Data.Data.ToArray();
                    }
                    else
                    {
                        base.AddNotification("NotasFiscais", response.Data.Message);
                    }
                }
                else
                {
                    base.AddNotification("Integração", "Ocorreu um erro ao acessar o servidor de NF-e");
                }
            }
            return null;
        }
    }
}
