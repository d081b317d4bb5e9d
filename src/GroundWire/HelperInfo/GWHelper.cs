namespace BrateRex.Qx.GroundWire.HelperInfo
{
    public class GWHelper
    {
        public static readonly GWHelper I = new GWHelper();
        public void ChangeUS_ST(string strCode, string strCompanyID, string strState) { throw new System.NotImplementedException(); }
        public int Send(string strAddress, byte command, byte[] data, string strEntity) { throw new System.NotImplementedException(); }
    }
}
