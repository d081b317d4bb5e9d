/*
 * Service classes for the common tables. All of them take every read and write from
 * ServiceCore<T>. CM_EQ_MA_Service adds a lookup of one equipment row by number and company, and a
 * read of that row's description.
 */
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.Module.Common.Service
{
    public class CM_EQ_MA_Service : ServiceCore<CM_EQ_MA>
    {
        public CM_EQ_MA GetOne(string strEqCo, string strCompanyID)
        {
            // This loads every CM_EQ_MA row and filters in memory. When several rows match, the
            // first one the query returned wins.
            return GetOne(o => o.EQ_MA_NO_P == strEqCo && o.COMPANY_ID == strCompanyID);
        }

        /// <summary>The description of the equipment, "" when the company has no such equipment.</summary>
        public string GetEQ_DE(string strEqCo, string strCompanyID)
        {
            var eq = GetOne(strEqCo, strCompanyID);
            return eq == null ? string.Empty : eq.EQ_MA_DE;
        }
    }

    public class CM_EQ_LO_Service : ServiceCore<CM_EQ_LO> { }

    public class C_MEMO_Service : ServiceCore<C_MEMO> { }

    public class LU_MO_TY_Service : ServiceCore<LU_MO_TY> { }

    public class T_OPTIONSCENTRAL_Service : ServiceCore<T_OPTIONSCENTRAL> { }

    public class C_USER_Service : ServiceCore<C_USER> { }

    public class LK_EQ_EQ_Service : ServiceCore<LK_EQ_EQ> { }
}
