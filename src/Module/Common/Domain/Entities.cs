/*
 * Declares plain data classes shared by modules. Only CM_EQ_MA, C_MEMO and T_OPTIONSCENTRAL mark
 * [Key] properties, and C_MEMO alone has a non-nullable integer key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Module.Common.Domain
{
    public class CM_EQ_MA
    {
        /// <summary>
        /// Number and company together form the key. GWHelper.ChangeUS_ST loads a row by number and
        /// company, sets EQ_MA_EL_ST and updates the row.
        /// </summary>
        [Key]
        public string EQ_MA_NO_P { get; set; }
        [Key]
        public string COMPANY_ID { get; set; }
        public string EQ_MA_DE { get; set; }
        public string EQ_MA_LO { get; set; }
        public string EQ_MA_SY { get; set; }
        /// <summary>
        /// ChangeUS_ST writes int.Parse of its state string here. A non-numeric state throws, and
        /// that method returns the exception message.
        /// </summary>
        public int? EQ_MA_EL_ST { get; set; }
        public string EQ_MA_ADDR { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    public class CM_EQ_LO
    {
        public string EQ_LO_LO_P { get; set; }
        public string EQ_LO_LC { get; set; }
        public string COMPANY_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    public class C_MEMO
    {
        [Key]
        public int MO_MO_ID { get; set; }
        public string MO_TY_EN { get; set; }
        public string MO_EN_ID { get; set; }
        public string MO_TY_ID { get; set; }
        public string MO_MO_DE { get; set; }
        public string MO_RA_ID { get; set; }
        public DateTime? MO_RA_DT { get; set; }
        public string MO_MO_LOG { get; set; }
        public string MO_PO_QF { get; set; }
        public string COMPANYID { get; set; }
    }

    public class LU_MO_TY
    {
        public string MO_TY_ID { get; set; }
        public string MO_TY_EN { get; set; }
        public string MO_TY_DE { get; set; }
        public string MO_TY_TY { get; set; }
        public string MO_EN_DE { get; set; }
        public string MO_EN_SUB_TY { get; set; }
        public string COMPANYID { get; set; }
    }

    public class T_OPTIONSCENTRAL
    {
        /// <summary>
        /// STROPTION and COMPANYID together form the key, so each company keeps its own value for
        /// each option.
        /// </summary>
        [Key]
        public string STROPTION { get; set; }
        [Key]
        public string COMPANYID { get; set; }
        public string STRVALUE { get; set; }
    }

    public class C_USER
    {
        public string US_CODE { get; set; }
        public string US_NAME { get; set; }
    }

    public class LK_EQ_EQ
    {
        public string JX_EQ_NO { get; set; }
        public string EQ_EQ_NO { get; set; }
        public string COMPANY_ID { get; set; }
    }
}
