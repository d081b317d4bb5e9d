namespace BrateRex.Qx.VPP.Domain
{
    /// <summary>A bill and one equipment or point number it holds.</summary>
    public class DataEqByBill
    {
        public string EQ_NO { get; set; }
        public string BILLNO { get; set; }
    }
}
