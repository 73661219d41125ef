/*
 * Version record saved as the JSON manifest: id, type, installer name, packed version number and
 * time.
 */
using System;

namespace NFeModelo55Update.Classes
{
    internal class Versao
    {
        public string Id { get; set; }
        
        public string Tipo { get; set; }
        
        public string Nome { get; set; }
        
        public ulong Numero { get; set; }
        
        public DateTime Data { get; set; }        
   }
}
