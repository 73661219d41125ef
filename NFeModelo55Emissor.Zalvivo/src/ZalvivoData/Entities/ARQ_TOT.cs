using System;

namespace NFeModelo55Emissor.ZalvivoData.Entities
{
    /// <summary>
    /// A record of ARQ_TOT.DBF: totals, transport and up to six instalments of note NF.
    /// </summary>
    public class ARQ_TOT
    {
        public int NF { get; set; }
        public decimal BASEICM { get; set; }
        public decimal VRICM { get; set; }
        public decimal VRTPRO { get; set; }
        public decimal VRFRETE { get; set; }
        public decimal VDESC { get; set; }
        public decimal VRTIPI { get; set; }
        public decimal VRTPIS { get; set; }
        public decimal VRTCOFINS { get; set; }
        public decimal VRTNF { get; set; }
        /// <summary>
        /// Gets the trimmed field text even when the DBF field is numeric.
        /// </summary>
        public string MFRETE { get; set; }
        public string TRANSPORT { get; set; }
        public decimal QTDVOL { get; set; }
        /// <summary>
        /// Each VENCTOn/VRPARn pair is one instalment. An unused one reads as DateTime.MinValue and
        /// 0, since blank fields keep the defaults.
        /// </summary>
        public DateTime VENCTO1 { get; set; }
        public decimal VRPAR1 { get; set; }
        public DateTime VENCTO2 { get; set; }
        public decimal VRPAR2 { get; set; }
        public DateTime VENCTO3 { get; set; }
        public decimal VRPAR3 { get; set; }
        public DateTime VENCTO4 { get; set; }
        public decimal VRPAR4 { get; set; }
        public DateTime VENCTO5 { get; set; }
        public decimal VRPAR5 { get; set; }
        public DateTime VENCTO6 { get; set; }
        public decimal VRPAR6 { get; set; }
        public string INFAD1 { get; set; }
        public string INFAD2 { get; set; }
    }
}
