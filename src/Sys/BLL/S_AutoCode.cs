/*
 * Draws numbers from the database sequence the caller names, running one query per number on one
 * command and connection, and returns them as strings.
 */
using System;
using System.Data.Common;
using BrateRex.Qx.Extensions;

namespace BrateRex.Qx.Sys.BLL
{
    /// <summary>New record numbers, drawn from the database sequence that the caller names.</summary>
    public class S_AutoCode
    {
        public string GetRecNewID(string strSequence, string strCompanyID)
        {
            // Takes the only element of a batch of one.
            return GetNewRecordID(strSequence, strCompanyID, 1)[0];
        }

        public string[] GetNewRecordID(string strSequence, string strCompanyID, int intCount)
        {
            string[] ids = new string[intCount];
            using (DbConnection con = DBHelper.Connection)
            using (DbCommand cmd = DBHelper.CreateCommand("SELECT NEXT VALUE FOR " + strSequence, con, null))
            {
                // Each pass runs the same statement again, so the numbers come back in draw order.
                // An intCount of 0 gives an empty array without running the query.
                for (int i = 0; i < intCount; i++) ids[i] = Convert.ToString(cmd.ExecuteScalar());
            }
            return ids;
        }
    }
}
