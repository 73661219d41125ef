using System;

namespace NFeModelo55Emissor.Shared.Entities
{
    public class LongEntity : IEntity<long>
    {
        private static long _ultimo;
        private static readonly object _trava = new object();

        public LongEntity()
        {
            var decorrido = DateTime.Now - new DateTime(2018, 05, 01);
            // Id counts tenths of a second since the fixed start; e.g. 2.5 s elapsed gives 25.
            // Entities built within the same tenth take the next free Id, so no two share one.
            lock (_trava)
                Id = _ultimo = Math.Max((long)(decorrido.TotalMilliseconds / 100), _ultimo + 1);
        }

        public long Id { get; private set; }
    }
}
