using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Service;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// The company's settings, from the options table T_OPTIONSCENTRAL (STROPTION, STRVALUE,
    /// COMPANYID). A yes/no setting is "1" or "true"; a list setting holds its values separated by
    /// commas. Settings without a key argument are stored under the name of their method.
    /// </summary>
    public static class Helper
    {
        public static bool FromMaximoView
        {
            get { return string.Equals(ConfigurationManager.AppSettings["FromMaximoView"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        public static string SiteName
        {
            get { return ConfigurationManager.AppSettings["SiteName"]; }
        }

        /// <summary>The setting's text, "" when it is not set.</summary>
        public static string PE_Config_Cancel(string strCompanyID, string strKey)
        {
            var option = OptionsService.GetOne(o => o.STROPTION == strKey && o.COMPANYID == strCompanyID);
            return option == null || option.STRVALUE == null ? string.Empty : option.STRVALUE;
        }

        public static string getConfig_AST(string strCompanyID, string strKey)
        {
            return PE_Config_Cancel(strCompanyID, strKey);
        }

        public static bool PE_Check_bool(string strCompanyID, string strKey)
        {
            string strValue = PE_Config_Cancel(strCompanyID, strKey).Trim();
            return strValue == "1" || strValue.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool GetCheckBool(string strCompanyID, string strKey)
        {
            return PE_Check_bool(strCompanyID, strKey);
        }

        public static bool OP_BoolAllNeedLock(string strCompanyID)
        {
            return PE_Check_bool(strCompanyID, "OP_BoolAllNeedLock");
        }

        /// <summary>The setting's list of values, empty when it is not set.</summary>
        public static List<string> PE_Check_FZ_ST(string strCompanyID, string strKey)
        {
            return PE_Config_Cancel(strCompanyID, strKey).Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        public static List<string> getConfig_ST(string strCompanyID, string strKey)
        {
            return PE_Check_FZ_ST(strCompanyID, strKey);
        }

        /// <summary>The permit states that the permits of a certificate must have before it finishes.</summary>
        public static List<string> LD_IC_PE_ST_XK(string strCompanyID)
        {
            return PE_Check_FZ_ST(strCompanyID, "LD_IC_PE_ST_XK");
        }

        /// <summary>The isolation types whose scope is shared between measures, separated by commas.</summary>
        public static string ISTY_JDZ(string strCompanyID)
        {
            return PE_Config_Cancel(strCompanyID, "ISTY_JDZ");
        }

        /// <summary>Whether the certificate type is one of the company's main permit types.</summary>
        public static bool IsMainPermit(string strIcTy, string strCompanyID)
        {
            return PE_Check_FZ_ST(strCompanyID, "IsMainPermit").Contains(strIcTy);
        }

        /// <summary>The company's default sign-off state: its sign-off state with the lowest code.</summary>
        public static string GetDefaultQF(string strCompanyID)
        {
            var qf = new LU_IC_QF_Service().GetList(o => o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0).OrderBy(o => o.LU_CODE, StringComparer.Ordinal).FirstOrDefault();
            return qf == null ? string.Empty : qf.LU_CODE;
        }

        /// <summary>The name of a sign-off state, "" when the company has no such state.</summary>
        public static string GetQF_Name(string strQF, string strCompanyID)
        {
            var qf = new LU_IC_QF_Service().GetOne(o => o.LU_CODE == strQF && o.COMPANY_ID == strCompanyID);
            return qf == null ? string.Empty : qf.LU_DESC;
        }

        private static readonly T_OPTIONSCENTRAL_Service OptionsService = new T_OPTIONSCENTRAL_Service();
    }
}
