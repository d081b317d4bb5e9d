namespace BrateRex.Qx.OperTicket.HelperInfo
{
    public class OPHelper
    {
        public string AddRecordAboutEqStatue(string strEntity, string strEqNo, System.DateTime dtTime, int intNewSt, int intOldSt, string strCompanyID) { throw new System.NotImplementedException(); }
    }
}
