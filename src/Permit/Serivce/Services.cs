/*
 * SA_WO_SD_Service takes all its reads and writes from ServiceCore<T>.
 */
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Permit.Domain;

namespace BrateRex.Qx.Permit.Serivce
{
    public class SA_WO_SD_Service : ServiceCore<SA_WO_SD> { }
}
