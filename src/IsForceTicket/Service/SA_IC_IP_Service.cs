/*
 * Declares a service class that has no members.
 */
namespace BrateRex.Qx.IsForceTicket.Service
{
    public class SA_IC_IP_Service
    {
    }
}
