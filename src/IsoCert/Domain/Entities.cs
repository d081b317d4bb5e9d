/*
 * Defines the data classes for isolation certificates, isolation points, the link rows between
 * them and per-company code tables. [Key] marks the properties that identify a row. Services join
 * a measure (LK_IC_IS) to its certificate on IC_IS_IC_NO = SA_IC_NO_P and to its point on
 * IC_IS_PO_NO = IS_PO_NO_P. Most classes carry DELETEFLAG, which the shown measure queries require
 * to be 0.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.IsoCert.Domain
{
    /// <summary>
    /// The example creates a row with SA_IC_NO_P, COMPANY_ID, SA_IC_ST 1, DELETEFLAG 0, SY_IB and
    /// SY_IS, and leaves the rest null. LK_IC_IS_Service's full load covers only measures whose
    /// IC_IS_IC_NO matches an SA_IC_NO_P of its company.
    /// </summary>
    public class SA_SA_IC
    {
        /// <summary>
        /// The two [Key] properties identify a certificate together, so one number can recur under
        /// different companies.
        /// </summary>
        [Key]
        public string SA_IC_NO_P { get; set; }
        [Key]
        public string COMPANY_ID { get; set; }
        public int? SA_IC_ST { get; set; }
        public string SA_IC_TY { get; set; }
        public string SA_IC_EQ { get; set; }
        public string SA_IC_SC { get; set; }
        public string SA_IC_KS { get; set; }
        public string SA_IC_HI_KS { get; set; }
        public string SA_IC_IS_ID { get; set; }
        public DateTime? SA_IC_IS_DA { get; set; }
        public DateTime? SA_IC_IS_TI { get; set; }
        public string SA_IC_CT_ID { get; set; }
        public DateTime? SA_IC_CT_DA { get; set; }
        public DateTime? SA_IC_CT_TI { get; set; }
        public string SA_IC_CA_ID { get; set; }
        public DateTime? SA_IC_CA_DA { get; set; }
        public DateTime? SA_IC_CA_TI { get; set; }
        public string SA_IC_DI_ID { get; set; }
        public DateTime? SA_IC_DI_DA { get; set; }
        public DateTime? SA_IC_DI_TI { get; set; }
        public string SA_IC_OR { get; set; }
        public string SA_IC_OI { get; set; }
        public string SA_IC_NT { get; set; }
        public string SA_IC_PR { get; set; }
        public string SA_IC_MAP_ID { get; set; }
        public decimal? SA_IC_PL_WK { get; set; }
        public string SA_IC_RGBH { get; set; }
        public string SA_IC_ZZ { get; set; }
        public string IC_WF_VE { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public string SY_UB { get; set; }
        public DateTime? SY_US { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? CM_TIMESTAMP { get; set; }
        public string SY_AS { get; set; }
        public DateTime? SY_FI_DA { get; set; }
    }

    /// <summary>
    /// Unlike SA_SA_IC, only the number is marked [Key], so it must be unique across companies. It
    /// adds HI_IC_EQ_DE, HI_IC_EQ_LO, HI_IC_EQ_SY and HI_IC_KS_DE, and has no counterparts of
    /// SA_IC_HI_KS, SA_IC_PL_WK, SA_IC_RGBH or SA_IC_ZZ.
    /// </summary>
    public class SA_HI_IC
    {
        [Key]
        public string HI_IC_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public int? HI_IC_ST { get; set; }
        public string HI_IC_TY { get; set; }
        public string HI_IC_EQ { get; set; }
        public string HI_IC_EQ_DE { get; set; }
        public string HI_IC_EQ_LO { get; set; }
        public string HI_IC_EQ_SY { get; set; }
        public string HI_IC_SC { get; set; }
        public string HI_IC_KS { get; set; }
        public string HI_IC_KS_DE { get; set; }
        public string HI_IC_IS_ID { get; set; }
        public DateTime? HI_IC_IS_DA { get; set; }
        public DateTime? HI_IC_IS_TI { get; set; }
        public string HI_IC_CT_ID { get; set; }
        public DateTime? HI_IC_CT_DA { get; set; }
        public DateTime? HI_IC_CT_TI { get; set; }
        public string HI_IC_CA_ID { get; set; }
        public DateTime? HI_IC_CA_DA { get; set; }
        public DateTime? HI_IC_CA_TI { get; set; }
        public string HI_IC_DI_ID { get; set; }
        public DateTime? HI_IC_DI_DA { get; set; }
        public DateTime? HI_IC_DI_TI { get; set; }
        public string HI_IC_OR { get; set; }
        public string HI_IC_OI { get; set; }
        public string HI_IC_NT { get; set; }
        public string HI_IC_PR { get; set; }
        public string HI_IC_MAP_ID { get; set; }
        public string IC_WF_VE { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public string SY_UB { get; set; }
        public DateTime? SY_US { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? CM_TIMESTAMP { get; set; }
        public string SY_AS { get; set; }
        public DateTime? SY_FI_DA { get; set; }
    }

    /// <summary>
    /// The point columns sit on a base class so that filters can be written against it.
    /// SA_IS_PO_Service.GetListWithOther compiles an expression over SA_IS_PO_, and the delegate's
    /// contravariance lets it filter SA_IS_PO items.
    /// </summary>
    public class SA_IS_PO_
    {
        /// <summary>
        /// SA_IS_PO_Service.GetOne and GetList match on both key properties, the point number and
        /// the company.
        /// </summary>
        [Key]
        public string IS_PO_NO_P { get; set; }
        [Key]
        public string COMPANY_ID { get; set; }
        public string IS_PO_EQ { get; set; }
        /// <summary>
        /// GetListWithOther keeps a point only when IS_PO_TY and COMPANY_ID equal the LU_CODE and
        /// COMPANYID of a type row that passes its second filter.
        /// </summary>
        public string IS_PO_TY { get; set; }
        /// <summary>
        /// GetAllIsoWithIC copies this text into each measure it returns, and the example prints
        /// it.
        /// </summary>
        public string IS_PO_DE { get; set; }
        public string IS_PO_CO { get; set; }
        public string IS_PO_NO_ST { get; set; }
        public string IS_PO_IS_ST { get; set; }
        public string IS_PO_CU_ST { get; set; }
        public string IS_PO_ZY { get; set; }
        public string IS_PO_QF { get; set; }
        public string IS_PO_C_NO { get; set; }
        public int? IS_DANGER { get; set; }
        public string IS_PO_DG_DE { get; set; }
        public int? IS_PO_CO_CF { get; set; }
        public int? IS_PO_ST_CF { get; set; }
        public int? IS_PO_CA_CO { get; set; }
        public int? IS_PO_CO_CK { get; set; }
        public int? IS_PO_ST_CK { get; set; }
        public int? IS_PO_AC { get; set; }
        public int? HASLD { get; set; }
        public int? SA_IS_LS { get; set; }
        public string SA_US_ST { get; set; }
        public string SITEID { get; set; }
        public string ORGID { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public string SY_UB { get; set; }
        public DateTime? SY_US { get; set; }
        public int? DELETEFLAG { get; set; }
        public DateTime? DELETEDATE { get; set; }
        public string DELETEID { get; set; }
        public int? CM_TIMESTAMP { get; set; }
    }

    /// <summary>
    /// Adds no members; this derived type is the one the point service stores and returns.
    /// </summary>
    public class SA_IS_PO : SA_IS_PO_
    {
    }

    /// <summary>
    /// The key is the pair of certificate number and point number, so a point appears at most once
    /// on a certificate.
    /// </summary>
    public class LK_IC_IS
    {
        [Key]
        public string IC_IS_IC_NO { get; set; }
        [Key]
        public string IC_IS_PO_NO { get; set; }
        /// <summary>
        /// The measure's order number, printed first in each line of the example's list.
        /// </summary>
        public int? IC_IS_OR { get; set; }
        public string IC_IS_DE { get; set; }
        public string IC_IS_SC { get; set; }
        public string IC_IS_SC_DE { get; set; }
        /// <summary>
        /// GetListCountByIC_IS_TypeAndMethod treats a null value and "" the same way, for both this
        /// column and IC_IS_SC.
        /// </summary>
        public string IC_IS_TY { get; set; }
        public string IC_IS_TY_DE { get; set; }
        public string IC_IS_ST { get; set; }
        public string IC_FR_ST { get; set; }
        public int? IC_IS_LK { get; set; }
        public string IC_IS_KY_NO { get; set; }
        public int? IC_IS_KY_IS { get; set; }
        public string IS_HI_KY_NO { get; set; }
        public string IC_IS_PO_QF { get; set; }
        public string IC_IS_CD_NO { get; set; }
        public string IC_IS_SNL { get; set; }
        public string PE_TL_NO { get; set; }
        public string HA_EQ_ID { get; set; }
        public string LK_GL_US { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public string SY_UB { get; set; }
        public DateTime? SY_US { get; set; }
        /// <summary>
        /// GetAllIsoWithIC keeps rows where this equals 0; in SQL a NULL flag fails that test too,
        /// so such rows are left out.
        /// </summary>
        public int? DELETEFLAG { get; set; }
        public int? CM_TIMESTAMP { get; set; }
        public string SY_AS { get; set; }
        public DateTime? SY_FI_DA { get; set; }
    }

    /// <summary>
    /// LK_IC_TP_IS_Service.GetAllIsoWithIC renames IC_TP_IS_PO_NO, IC_TP_IS_OR and IC_TP_IS_SC to
    /// the LK_IC_IS names, so template rows read like measure rows.
    /// </summary>
    public class LK_IC_TP_IS
    {
        [Key]
        public string IC_TP_IS_IC_NO { get; set; }
        [Key]
        public string IC_TP_IS_PO_NO { get; set; }
        public int? IC_TP_IS_OR { get; set; }
        public string IC_TP_IS_DE { get; set; }
        public string IC_TP_IS_SC { get; set; }
        public string IS_TP_PO_QF { get; set; }
        public string PE_TL_NO { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? CM_TIMESTAMP { get; set; }
    }

    /// <summary>
    /// Keyed by a pair of numbers like LK_IC_IS, but this class holds its own point description,
    /// equipment and type columns rather than getting them through a join.
    /// </summary>
    public class LK_HC_IS
    {
        [Key]
        public string HC_IS_IC_NO { get; set; }
        [Key]
        public string HC_IS_PO_NO { get; set; }
        public string HC_IS_PO_DE { get; set; }
        public int? HC_IS_IS_OR { get; set; }
        public string HC_IS_KY_NO { get; set; }
        public int? HC_IS_KY_IS { get; set; }
        public string HC_IS_SNL { get; set; }
        public string HC_IS_PO_QF { get; set; }
        public string HC_IS_EQ_NO { get; set; }
        public string HC_IS_PO_TY { get; set; }
        public string HC_IS_TY_DE { get; set; }
        public string HC_IS_SA_CO { get; set; }
        public string HC_IS_CO_DE { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public string SY_UB { get; set; }
        public DateTime? SY_US { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? CM_TIMESTAMP { get; set; }
        public string SY_AS { get; set; }
        public DateTime? SY_FI_DA { get; set; }
    }

    /// <summary>
    /// The two [Key] properties together identify a row.
    /// </summary>
    public class LK_KS_IS
    {
        [Key]
        public string KS_IS_KS_NO { get; set; }
        [Key]
        public string KS_IS_PO_NO { get; set; }
        public int? KS_IS_OR { get; set; }
        public int? DELETEFLAG { get; set; }
        public string KS_IS_KY_NO { get; set; }
        public string KS_IS_SC { get; set; }
        public int? KS_IS_LK { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
    }

    /// <summary>
    /// No property is marked [Key], and EQ_IS_ID is nullable. LK_EQ_IS_Service.GetList reads these
    /// rows from a whole SQL string supplied by its caller.
    /// </summary>
    public class LK_EQ_IS
    {
        public int? EQ_IS_ID { get; set; }
        public string EQ_IS_EQ_NO { get; set; }
        public string EQ_IS_PO_NO { get; set; }
        public string EQ_IS_SC { get; set; }
        public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// The pair of numbers together forms the key.
    /// </summary>
    public class LK_SD_EQ
    {
        [Key]
        public string SD_EQ_SD_NO { get; set; }
        [Key]
        public string SD_EQ_EQ_NO { get; set; }
        public string SY_IB { get; set; }
        public DateTime? SY_IS { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Keyed by CODE_ID alone. Its IC_IS_ properties repeat names from LK_IC_IS, and its deletion
    /// flag is IC_IS_DELETEFLAG, not DELETEFLAG.
    /// </summary>
    public class LK_IS_MT
    {
        [Key]
        public string CODE_ID { get; set; }
        public string IC_CODE { get; set; }
        public string IS_CODE { get; set; }
        public DateTime? UP_DATETIME { get; set; }
        public string UP_USER_CODE { get; set; }
        public string MT_TYPE { get; set; }
        public int? IC_IS_DELETEFLAG { get; set; }
        public string IC_IS_KY_NO { get; set; }
        public int? IC_IS_LK { get; set; }
        public int? IC_IS_OR { get; set; }
        public string IC_IS_PO_QF { get; set; }
        public string IC_IS_SC { get; set; }
        public string IC_IS_ST { get; set; }
        public string LK_GL_US { get; set; }
        public int? STATU { get; set; }
        public string GN_FR_ST { get; set; }
        public string GN_TO_ST { get; set; }
        public string PE_FZR { get; set; }
        public string PE_OLDFZR { get; set; }
        public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// COMPANYID is not part of the key; only the two KS_KY_ numbers are.
    /// </summary>
    public class SA_KS_KY
    {
        [Key]
        public string KS_KY_KS_NO { get; set; }
        [Key]
        public string KS_KY_NO { get; set; }
        public string KS_KY_SE_KS { get; set; }
        public string KS_KY_PE_NO { get; set; }
        public int? KS_KY_LK { get; set; }
        public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Number plus company form the key, as in SA_SA_IC.
    /// </summary>
    public class SA_LK_BO
    {
        [Key]
        public string LK_BO_NO_P { get; set; }
        [Key]
        public string COMPANY_ID { get; set; }
        public string LK_BO_DE { get; set; }
        public string LK_BO_ST { get; set; }
        public int? LK_BO_CK { get; set; }
        public int? LK_BO_RV { get; set; }
        public string LK_BO_XK { get; set; }
        public int? ORDER_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// No property is marked [Key]. LU_SD_IT_Service.GetDE finds a row by LU_CODE and COMPANYID and
    /// returns "" when none matches. The company column is spelled COMPANYID here, but COMPANY_ID
    /// on points.
    /// </summary>
    public class LU_SD_IT
    {
        public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        public int? SD_IT_TY { get; set; }
        public int? DX_IT_TY { get; set; }
        public int? SD_IT_OP { get; set; }
        public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// LU_SD_IC_Service.GetDE looks up rows the same way as for LU_SD_IT, by LU_CODE and COMPANYID.
    /// </summary>
    public class LU_SD_IC
    {
        public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        public int? SD_IC_KY { get; set; }
        public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// This class spells its company column COMPANY_ID, so filters written for LU_SD_IT or LU_SD_IC
    /// do not compile against it.
    /// </summary>
    public class LU_IC_QF
    {
        public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        public string COMPANY_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Has the same LU_CODE, LU_DESC and COMPANYID shape as the LU_ code tables.
    /// </summary>
    public class LK_PE_TL
    {
        public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }
}
