namespace NFeModelo55Emissor.ZalvivoData.Entities
{
    /// <summary>
    /// A record of ARQ_PRO.DBF: one product line of note NF with its taxes.
    /// </summary>
    public class ARQ_PRO
    {
        /// <summary>
        /// Only NF ties this line to its note; nothing here groups or orders lines.
        /// </summary>
        public int NF { get; set; }
        public int PRODUTO { get; set; }
        public string DESCRICAO { get; set; }
        public string CLASF { get; set; }
        public string CFOP { get; set; }
        public string UNID { get; set; }
        public decimal QTDE { get; set; }
        public decimal PRECO { get; set; }
        public string OBS_ICM { get; set; }
        /// <summary>
        /// String properties receive the raw trimmed text even from numeric fields, so a code like
        /// "060" keeps its leading zero.
        /// </summary>
        public string ST { get; set; }
        public decimal ORIGEM { get; set; }
        public decimal MODBC { get; set; }
        /// <summary>
        /// Blank numeric fields leave 0 here, the same value an explicit zero gives.
        /// </summary>
        public decimal ALIQ { get; set; }
        public decimal REDUCAO { get; set; }
        public decimal VBC_ICM { get; set; }
        public decimal VRICMP { get; set; }
        public string CSTIPI { get; set; }
        public decimal IPI { get; set; }
        public decimal VBC_IPI { get; set; }
        public decimal VIPI { get; set; }
        public string CODPIS { get; set; }
        public decimal ALPIS { get; set; }
        public decimal VBC_PIS { get; set; }
        public decimal VRPIS { get; set; }
        public string CODCOFINS { get; set; }
        public decimal ALCOFINS { get; set; }
        public decimal VBCCOFINS { get; set; }
        public decimal VRCOFINS { get; set; }
    }
}
