/*
 * Queries the NF-e web API for invoices, filtered by any combination of CNPJs, access keys,
 * statuses, series and numbers. The constructor copies each optional filter array into its own
 * list, so a null array becomes an empty list. Executar then posts all five lists as one JSON
 * body, records the query through SetQuery and unwraps the response envelope into an array.
 * Failures surface as notifications, with a null result.
 */
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    public class ListagemNotas : WebApiClient<Pedido[]>
    {
        private Regex _rxnan = new Regex(@"\D");
        private List<string> _cnpjs = new List<string>();
        private List<string> _chaves = new List<string>();
        private List<int> _status = new List<int>();
        private List<int> _series = new List<int>();
        private List<int> _numeros = new List<int>();

        public ListagemNotas(string url,
                             string[] cnpjs = null,
                             string[] chaves = null,
                             int[] status = null,
                             int[] series = null,
                             int[] numeros = null) : base(url)
        {
            // CNPJs are reduced to digits, as in the CCe listing; keys, statuses, series and
            // numbers are copied as given.
            if (cnpjs != null)
            {
                foreach (var cnpj in cnpjs)
                {
                    _cnpjs.Add(_rxnan.Replace(cnpj, ""));
                }
            }

            if (status != null)
            {
                foreach (var s in status)
                {
                    _status.Add(s);
                }
            }

            if (series != null)
            {
                foreach(var s in series)
                {
                    _series.Add(s);
                }
            }

            if (numeros != null)
            {
                foreach (var n in numeros)
                {
                    _numeros.Add(n);
                }
            }

            if (chaves != null)
            {
                foreach(var c in chaves)
                {
                    _chaves.Add(c);
                }
            }
        }

        /// <summary>
        /// Each getter returns a fresh read-only wrapper over its list, so callers can inspect the
        /// filters but not change them.
        /// </summary>
        public IReadOnlyCollection<string> Cnpj { get { return new ReadOnlyCollection<string>(_cnpjs); } }
        public IReadOnlyCollection<string> Chaves { get { return new ReadOnlyCollection<string>(_chaves); } }
        public IReadOnlyCollection<int> Numeros { get { return new ReadOnlyCollection<int>(_numeros); } }
        public IReadOnlyCollection<int> Series { get { return new ReadOnlyCollection<int>(_series); } }
        public IReadOnlyCollection<int> Status { get { return new ReadOnlyCollection<int>(_status); } }

        internal override Pedido[] Executar()
        {
            if (base.Valid)
            {
                var request = new RestRequest("notasFiscais/getNotasFiscaisQuery", Method.POST);
                // Empty filters are still sent as empty arrays, not left out. The anonymous
                // property names cnpj, serie, numero, chaves and status become the JSON field
                // names the server receives.
                request.AddJsonBody(new { cnpj = _cnpjs.ToArray(), serie = _series.ToArray(), numero = _numeros.ToArray(), chaves = _chaves.ToArray(), status = _status.ToArray() });
                var response = Client.Execute<WebApiResponse<List<Pedido>>>(request);
                SetQuery(response);
                // IsSuccessful covers the HTTP level, while Success inside the envelope covers the
                // application level, and its Message becomes the notification text.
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
