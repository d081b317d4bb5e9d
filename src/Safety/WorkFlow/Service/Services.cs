using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Safety.WorkFlow.Domain;

namespace BrateRex.Qx.Safety.WorkFlow.Service
{
    public class LU_GN_ST_Service : ServiceCore<LU_GN_ST>
    {
        /// <summary>The description of an equipment state, "" when the company has no such state.</summary>
        public string GetEQ_ST_DE(string strState, string strCompanyID)
        {
            var state = GetOne(o => o.GN_ST_EN == "PE_Equipment" && o.SYS_ID == strCompanyID && o.DELETEFLAG == 0 && o.GN_ST_ST_P.ToString() == strState);
            return state == null ? string.Empty : state.GN_ST_DE;
        }
    }

    public class OA_ADDWORKFLOWLOG_Service : ServiceCore<OA_ADDWORKFLOWLOG> { }
}
