/*
 * Asks the versions API for the releases of the configured id and type, synchronously inside the
 * constructor, and exposes the one with the highest Versao through Arquivo, Versao and Tipo. When
 * the call or the JSON fails, Sucesso is false or Dados is empty, the properties stay null and 0.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace NFeModelo55Update.Classes
{
    public class VerificaAtualizacao
    {
        private class DadoVersao
        {
            public string Arquivo { get; set; }
            
            public int Tipo { get; set; }

            public ulong Versao { get; set; }

            public DateTime Data { get; set; }
        }

        private class Retorno
        {
            public bool Sucesso { get; set; }
            
            /// <summary>
            /// Starts as an empty list, so a response without Dados still passes the Count check
            /// below.
            /// </summary>
            public List<DadoVersao> Dados { get; set; } = new List<DadoVersao>();
        }

        public VerificaAtualizacao()
        {
            var baseUrl = ConfigurationManager.AppSettings["ApiUrl"];
            var id = ConfigurationManager.AppSettings["ApiId"];
            var tipo = ConfigurationManager.AppSettings["ApiTipo"];            
            try
            {
                WebClient client = new WebClient();
                
                var retorno = JsonConvert.DeserializeObject<Retorno>(client.DownloadString($"{baseUrl}/v1/versoes/{id}/{tipo}"));

                if (retorno.Sucesso && retorno.Dados.Count > 0)
                {
                    // On equal Versao values the first entry in response order wins, because
                    // OrderByDescending is stable.
                    var atual = retorno.Dados.OrderByDescending(v => v.Versao).First();
                    this.Arquivo = atual.Arquivo;
                    this.Versao = atual.Versao;
                    this.Tipo = atual.Tipo;
                }
            }
            catch (Exception ex)
            {
                Arquivo = null;
                Versao = 0;
                Tipo = 0;
                Console.WriteLine(ex.Message);
            }
        }

        public string Arquivo { get; private set; }
        
        public ulong Versao { get; private set; }

        public int Tipo { get; private set; }
    }
}
