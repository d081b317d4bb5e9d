/*
 * Gives each JSA entity a ServiceCore service class with no members added.
 */
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.JSA.Service
{
    public class RA_RA_RA_Service : ServiceCore<RA_RA_RA> { }

    public class LK_RA_IC_Service : ServiceCore<LK_RA_IC> { }

    public class LK_RA_EQ_Service : ServiceCore<LK_RA_EQ> { }
}
