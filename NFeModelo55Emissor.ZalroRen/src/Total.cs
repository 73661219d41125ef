namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// The total block; without ICMS the total element stays empty.
    /// </summary>
    public class Total
    {
        public ICMSTotal ICMS { get; set; }
    }
}
