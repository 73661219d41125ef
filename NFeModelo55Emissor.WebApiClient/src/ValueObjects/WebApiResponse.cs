/*
 * Response envelope: a success flag, a message and the typed payload.
 */
namespace NFeModelo55Emissor.WebApiClient.ValueObjects
{
    internal class WebApiResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
