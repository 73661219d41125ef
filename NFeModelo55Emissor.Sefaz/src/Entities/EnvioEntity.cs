/*
 * Holds one send or query outcome: config, batch status, message, receipt, reply XML and per-note
 * data. Id defaults to creation time, and Notas starts empty.
 */
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using System;
using System.Collections.Generic;

namespace NFeModelo55Emissor.Sefaz.Entities
{
    public class EnvioEntity : IEntity<DateTime>
    {
        public DateTime Id { get; set; } = DateTime.Now;
        public SefazConfig SefazConfig { get; set; }
        public eStatusLote StatusLote { get; set; }
        public string Motivo { get; set; }
        public string Recibo { get; set; }
        public string Xml { get; set; }
        public List<NotaInfo> Notas { get; set; } = new List<NotaInfo>();
    }
}
