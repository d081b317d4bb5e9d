/*
 * Declares three plain JSA data classes: RA_RA_RA with its own columns, and LK_RA_IC and LK_RA_EQ,
 * each holding two strings. None of them marks a [Key] property.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.JSA.Domain
{
    public class RA_RA_RA
    {
        public string RA_RA_NO_P { get; set; }
        public string RA_RA_DE { get; set; }
        public string RA_RA_LO_NO { get; set; }
        public int? RA_RA_ST_NO { get; set; }
        public string RA_WF_VE { get; set; }
        public DateTime? SY_IS { get; set; }
        public string COMPANY_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    public class LK_RA_IC
    {
        public string RA_IC_RA_NO { get; set; }
        public string RA_IC_IC_NO { get; set; }
    }

    public class LK_RA_EQ
    {
        public string RA_EQ_RA_ID { get; set; }
        public string RA_EQ_EQ_ID { get; set; }
    }
}
