/*
 * Enumerations for upload content encoding, the kind of uploaded document, and invoice status
 * codes.
 */
using System;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    /// <summary>
    /// UploadNota sends the integer value of this enum as the tipo field.
    /// </summary>
    public enum eTipo
    {
        HTMLENCODED,
        BASE64
    }

    public enum eAcao
    {
        CartaCorrecao,
        Cancelamento,
        Inutilizacao,
        RespostaNFe,
        DANFE,
        Rejeicao
    }

    [Flags()]
    public enum eStatusNota
    {
        NaoEnviada = 0,
        Aceita = 100,
        Cancelada = 101,
        ErroLote = 225,
        Recusada = 999
    }
}
