/*
 * States of a sent batch, stored in EnvioEntity.StatusLote.
 */
using Flunt.Validations;
using NFeModelo55Emissor.Sefaz.ValueObjects;

namespace NFeModelo55Emissor.Sefaz.Entities {
    public enum eStatusLote { Enviado, Processando, Processado, Rejeitado }
}
