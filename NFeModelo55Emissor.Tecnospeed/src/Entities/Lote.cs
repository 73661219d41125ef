/*
 * Batch entity whose Id, inherited from LongEntity, EnviarCCe sends.
 */
using NFeModelo55Emissor.Shared.Entities;

namespace NFeModelo55Emissor.Tecnospeed.Entities
{
    public class Lote : LongEntity
    {
        public Lote() { }
    }
}
