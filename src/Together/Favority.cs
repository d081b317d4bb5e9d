/*
 * Copies a bill's favourite rows into the history table, then deletes them. Each write goes to the
 * database at once, so an exception part way leaves the copies and deletions already made.
 * T_FAVORITY_HIS inherits the columns and keys of T_FAVORITY but maps to its own table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.Together
{
    /// <summary>A user's favourite bill.</summary>
    public class T_FAVORITY
    {
        /// <summary>
        /// Together with BILLNO and ENTITYID, this forms the three-part key that Delete matches on.
        /// </summary>
        [Key]
        public string US_CODE { get; set; }
        [Key]
        public string BILLNO { get; set; }
        [Key]
        public string ENTITYID { get; set; }
        public DateTime? SY_IS { get; set; }
    }

    /// <summary>A favourite of a bill that has gone to history.</summary>
    public class T_FAVORITY_HIS : T_FAVORITY
    {
    }

    public class T_FAVORITY_Service : ServiceCore<T_FAVORITY> { }

    public class T_FAVORITY_HIS_Service : ServiceCore<T_FAVORITY_HIS> { }

    public class Favority
    {
        /// <summary>Moves the bill's favourite entries to history; "" or the error.</summary>
        public string SignToHistory(string strBillNo, string strEntity)
        {
            try
            {
                var service = new T_FAVORITY_Service();
                var favorites = service.GetList(o => o.BILLNO == strBillNo && o.ENTITYID == strEntity);
                foreach (var item in favorites)
                {
                    // Each copy is a new object, so Add inserts it rather than updating.
                    new T_FAVORITY_HIS_Service().Add(new T_FAVORITY_HIS { US_CODE = item.US_CODE, BILLNO = item.BILLNO, ENTITYID = item.ENTITYID, SY_IS = item.SY_IS }, true);
                }
                // Deletes by the three keys once every copy is inserted. An empty list deletes
                // nothing.
                service.Delete(favorites, true);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
    }
}
