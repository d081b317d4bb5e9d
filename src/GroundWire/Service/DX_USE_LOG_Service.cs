namespace BrateRex.Qx.GroundWire.Service
{
    public class DX_USE_LOG_Service
    {
        public void WriteUseLog(string a, string b, string c, string d, string e, string f, string g, string h, string i, string j, string k) { throw new System.NotImplementedException(); }
    }
}
