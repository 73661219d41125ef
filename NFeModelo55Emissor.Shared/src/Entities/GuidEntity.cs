/*
 * Base entity whose Id is a new random Guid, set once at construction.
 */
using System;

namespace NFeModelo55Emissor.Shared.Entities
{
    public abstract class GuidEntity : IEntity<Guid>
    {
        public GuidEntity()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }
    }
}
