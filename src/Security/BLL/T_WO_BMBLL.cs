/*
 * Reads the T_WO_BM rows for one entity, state and company. The filter runs in memory over every
 * row of the table and compares the strings case-sensitively.
 */
using System.Collections.Generic;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Security.Domain;

namespace BrateRex.Qx.Security.BLL
{
    public class T_WO_BMBLL : ServiceCore<T_WO_BM>
    {
        /// <summary>The controls of the form in the workflow state.</summary>
        public IList<T_WO_BM> GetControlPropertyListByEntityAndState(string strEntity, string strState, string strCompanyID)
        {
            return GetList(o => o.WO_MA_EN == strEntity && o.WO_MA_ST == strState && o.COMPANYID == strCompanyID);
        }
    }
}
