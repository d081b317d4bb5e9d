/*
 * Records ground-wire use events as DX_USE_LOG rows. WriteUseLog copies its eleven arguments into
 * one row and stores it through the inherited ServiceCore Add.
 */
using System;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.GroundWire.Service
{
    /// <summary>One use of a ground wire: who did what to which wire, for which certificate.</summary>
    public class DX_USE_LOG
    {
        public string DX_US_ID { get; set; }
        public string COMPANY_ID { get; set; }
        public string DX_IS_PO_NO { get; set; }
        public string DX_IS_SC { get; set; }
        public string DX_EQ_NO { get; set; }
        public string DX_EQ_DE { get; set; }
        public string DX_OP_DE { get; set; }
        public string DX_REMARK { get; set; }
        public string DX_PE_NO { get; set; }
        public string DX_IC_SC { get; set; }
        public string DX_IC_NO { get; set; }
        public DateTime? DX_US_DT { get; set; }
    }

    public class DX_USE_LOG_Service : ServiceCore<DX_USE_LOG>
    {
        /// <summary>
        /// The arguments map one to one onto the properties. strUserID goes into DX_US_ID, and
        /// DX_US_DT is stamped with the current local time instead of taking an argument.
        /// </summary>
        public void WriteUseLog(string strUserID, string strCompanyID, string strIsoCo, string strIsoSc, string strEqNo, string strEqDesc,
            string strOPDesc, string strRemark, string strPE, string strIcSc, string strIcCo)
        {
            Add(new DX_USE_LOG
            {
                DX_US_ID = strUserID, COMPANY_ID = strCompanyID, DX_IS_PO_NO = strIsoCo, DX_IS_SC = strIsoSc, DX_EQ_NO = strEqNo, DX_EQ_DE = strEqDesc,
                DX_OP_DE = strOPDesc, DX_REMARK = strRemark, DX_PE_NO = strPE, DX_IC_SC = strIcSc, DX_IC_NO = strIcCo, DX_US_DT = DateTime.Now
            }, true);
        }
    }
}
