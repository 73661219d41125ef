/*
 * Uploads a document belonging to an order, such as a DANFE or a cancellation response, to the web
 * API as JSON. The result is simply whether the HTTP call succeeded.
 */
using NFeModelo55Emissor.Shared.Commands;
using RestSharp;
using System;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    public class UploadNota : WebApiClient<bool>
    {
        public UploadNota(string url,
                          Guid pedidoId,
                          string conteudo, 
                          string arquivo, 
                          eTipo tipo, 
                          eAcao acao): base(url)
        {
            PedidoId = pedidoId;
            Conteudo = conteudo;
            Arquivo = arquivo;
            Tipo = tipo;
            Acao = acao;
        }

        public Guid PedidoId { get; private set; }
        public string Conteudo { get; private set; }
        public string Arquivo { get; private set; }
        public eTipo Tipo { get; private set; }
        public eAcao Acao { get; private set; }
        public int Contador { get; set; }

        internal override bool Executar()
        {
            if (base.Valid)
            {
                var request = new RestRequest("notasFiscais/uploadNotaFiscalResponse", Method.POST);
                // Both enums are sent as their integer values, so reordering eTipo or eAcao
                // members changes what the server receives; for example, Acao DANFE is sent as 4.
                request.AddJsonBody(new { pedidoId = PedidoId, conteudo = Conteudo, arquivo = Arquivo, tipo = (int)Tipo, tipoAcao = (int)Acao });
                var response = Client.Execute(request);
                SetQuery(response);
                // Unlike the listing commands, this one does not parse the envelope and adds no
                // notification on failure.
                return response.IsSuccessful;
            }
            return false;
        }
    }
}
