/*
 * Base for every web API command. It holds the base URL and one RestClient per command, exposes
 * the Flunt Valid state that the handler checks, and lets subclasses record the last request
 * through SetQuery. WebApiQuery stores that request's final URI and its parameters so they can be
 * inspected after execution.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using RestSharp;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    public abstract class WebApiClient<T>: Notifiable, ICommand
    {
        internal abstract T Executar();

        protected WebApiClient(string url)
        {
            Url = url;
            Client = new RestClient(Url);
        }

        public string Url { get; private set; }
        public WebApiQuery LastQuery { get; set; }

        protected RestClient Client { get; private set; }

        protected void SetQuery<U>(IRestResponse<U> response)
        {
            // A null ResponseUri leaves Url null instead of throwing.
            LastQuery = new WebApiQuery(response.ResponseUri?.ToString());
            response.Request.Parameters.ForEach(p => { LastQuery.AddParameter(p.Name, p.Value.ToString()); });
        }

        protected void SetQuery(IRestResponse response)
        {
            LastQuery = new WebApiQuery(response.ResponseUri?.ToString());
            response.Request.Parameters.ForEach(p => { LastQuery.AddParameter(p.Name, p.Value.ToString()); });
        }
    }

    public class WebApiQuery
    {
        private Dictionary<string, string> _parameters = new Dictionary<string, string>();
        public WebApiQuery(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public IReadOnlyDictionary<string, string> Parameters { get { return new ReadOnlyDictionary<string, string>(_parameters); } }

        public void AddParameter(string key, string value)
        {
            // Dictionary.Add throws on a repeated key, so two request parameters with the same
            // name make SetQuery throw.
            _parameters.Add(key, value);
        }
    }
}
