using System.Linq;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Service;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// Key safes (lock boxes, SA_LK_BO) and their keys (SA_KS_KY) as certificates take and give
    /// them back. Methods that return a string return "" on success and the reason otherwise.
    /// </summary>
    public class Switch
    {
        /// <summary>The state of a box that no live certificate holds.</summary>
        public const string KS_ST_AVA = "AVA";
        /// <summary>The state of a box that a live certificate holds.</summary>
        public const string KS_ST_USE = "USE";

        /// <summary>"" when the box may be given to the certificate, else the reason.</summary>
        public string KeySafeToIcAva(string strKsCo, string strIcCo, string strCompanyID)
        {
            var box = new SA_LK_BO_Service().GetOne(o => o.LK_BO_NO_P == strKsCo && o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0);
            if (box == null) return "钥匙箱【{0}】不存在或已删除！".FormatWith(strKsCo);
            var ic = new SA_SA_IC_Service().GetOne(o => o.SA_IC_KS == strKsCo && o.SA_IC_NO_P != strIcCo && o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0);
            if (ic != null) return "钥匙箱【{0}】已被隔离证【{1}】占用！".FormatWith(strKsCo, ic.SA_IC_NO_P);
            return string.Empty;
        }

        /// <summary>Sets the box in use while a live certificate holds it, available when none does.</summary>
        public string ChangeKeySafeSt(string strKsCo, string strCompanyID)
        {
            var boxService = new SA_LK_BO_Service();
            var box = boxService.GetOne(o => o.LK_BO_NO_P == strKsCo && o.COMPANY_ID == strCompanyID);
            if (box == null) return "钥匙箱【{0}】不存在！".FormatWith(strKsCo);
            var ic = new SA_SA_IC_Service().GetOne(o => o.SA_IC_KS == strKsCo && o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0);
            box.LK_BO_ST = ic == null ? KS_ST_AVA : KS_ST_USE;
            boxService.Update(box, true);
            return string.Empty;
        }

        /// <summary>False while a key of the box is locked into another box or held by a permit.</summary>
        public bool CheckKsIsLock(string strKsCo)
        {
            if (string.IsNullOrEmpty(strKsCo)) return true;
            return new SA_KS_KY_Service().GetOne(o => o.KS_KY_KS_NO == strKsCo && o.DELETEFLAG == 0 && (o.KS_KY_SE_KS != null || o.KS_KY_PE_NO != null)) == null;
        }

        /// <summary>Removes the box's equipment and isolation links and frees its keys.</summary>
        public string DeleteKsOfEqAndIso(string strKsCo)
        {
            try
            {
                new LK_SD_EQ_Service().Delete(o => o.SD_EQ_SD_NO == strKsCo, true);
                new LK_KS_IS_Service().Delete(o => o.KS_IS_KS_NO == strKsCo, true);
                var keyService = new SA_KS_KY_Service();
                var keys = keyService.GetList(o => o.KS_KY_KS_NO == strKsCo);
                foreach (var key in keys) key.KS_KY_LK = 0;
                keyService.Update(keys, true);
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>The description of the box the certificate holds, or held last; "" when none.</summary>
        public string GetKS_DESC(string strIcCo, string strCompanyID)
        {
            var ic = new SA_SA_IC_Service().GetOne(o => o.SA_IC_NO_P == strIcCo && o.COMPANY_ID == strCompanyID);
            if (ic == null) return string.Empty;
            string strKsCo = string.IsNullOrEmpty(ic.SA_IC_KS) ? ic.SA_IC_HI_KS : ic.SA_IC_KS;
            var box = new SA_LK_BO_Service().GetOne(o => o.LK_BO_NO_P == strKsCo && o.COMPANY_ID == strCompanyID);
            return box == null ? string.Empty : box.LK_BO_DE;
        }
    }
}
