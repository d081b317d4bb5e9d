namespace BrateRex.Qx.Together
{
    public class Switch
    {
        public string KeySafeToIcAva(string strKsCo, string strIcCo, string strCompanyID) { throw new System.NotImplementedException(); }
        public string ChangeKeySafeSt(string strKsCo, string strCompanyID) { throw new System.NotImplementedException(); }
        public bool CheckKsIsLock(string strKsCo) { throw new System.NotImplementedException(); }
        public string DeleteKsOfEqAndIso(string strKsCo) { throw new System.NotImplementedException(); }
        public string GetKS_DESC(string strIcCo, string strCompanyID) { throw new System.NotImplementedException(); }
    }

    public class Favority
    {
        public string SignToHistory(string strBillNo, string strEntity) { throw new System.NotImplementedException(); }
    }
}
