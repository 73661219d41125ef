using System;

namespace NFeModelo55Emissor.Shared.Entities
{
    public class LongEntity : IEntity<long>
    {
        public LongEntity()
        {
            var inicio = DateTime.Now - new DateTime(2018, 05, 01);
            // Id counts tenths of a second since the fixed start; e.g. 2.5 s elapsed gives 25.
            Id = (long)(inicio.TotalMilliseconds / 100);
        }

        public long Id { get; private set; }
    }
}
