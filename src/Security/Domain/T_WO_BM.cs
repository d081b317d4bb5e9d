using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Security.Domain
{
    /// <summary>A control of a form in one workflow state: its field, caption and whether it must be filled.</summary>
    public class T_WO_BM
    {
        [Key]
        public string WO_MA_EN { get; set; }
        [Key]
        public string WO_MA_ST { get; set; }
        [Key]
        public string WO_MA_CN { get; set; }
        [Key]
        public string COMPANYID { get; set; }
        public string WO_MA_FD { get; set; }
        public string WO_MA_DE { get; set; }
        public bool? WO_MA_MN { get; set; }
    }
}
