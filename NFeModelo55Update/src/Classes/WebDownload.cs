/*
 * WebClient whose requests accept gzip and deflate responses and decompress them automatically;
 * BaixaAtualizacao uses it for the installer download.
 */
using System;
using System.Net;

namespace NFeModelo55Update.Classes
{
    public class WebDownload : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            if (request != null)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            return request;
        }
    }
}
