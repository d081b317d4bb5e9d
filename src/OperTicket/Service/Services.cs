/*
 * Services for the three row classes, each taking all its reads and writes from ServiceCore<T>.
 */
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.OperTicket.Service
{
    public class OP_OP_TK_Service : ServiceCore<OP_OP_TK> { }

    public class LK_OP_CMD_Service : ServiceCore<LK_OP_CMD> { }

    public class OP_EQ_ST_RD_Service : ServiceCore<OP_EQ_ST_RD> { }
}
