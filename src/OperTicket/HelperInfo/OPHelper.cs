/*
 * Adds one OP_EQ_ST_RD row built from the arguments, and reports a failure as the exception's
 * message instead of throwing.
 */
using System;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;

namespace BrateRex.Qx.OperTicket.HelperInfo
{
    public class OPHelper
    {
        /// <summary>Records a change of an equipment's state; "" or the error.</summary>
        public string AddRecordAboutEqStatue(string strEntity, string strEqNo, DateTime dtTime, int intNewSt, int intOldSt, string strCompanyID)
        {
            try
            {
                // A newly built object is never among the loaded rows, so Add always inserts here.
                new OP_EQ_ST_RD_Service().Add(new OP_EQ_ST_RD { ST_RD_EN = strEntity, EQ_MA_NO_P = strEqNo, ST_RD_DT = dtTime, ST_RD_NEW = intNewSt, ST_RD_OLD = intOldSt, COMPANY_ID = strCompanyID }, true);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
    }
}
