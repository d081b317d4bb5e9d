using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.Service
{
    public class SA_SA_IC_Service : ServiceCore<SA_SA_IC> { }

    public class SA_IS_PO_Service : ServiceCore<SA_IS_PO>
    {
        public SA_IS_PO GetOne(string strIsoCo, string strCompanyID)
        {
            return GetOne(o => o.IS_PO_NO_P == strIsoCo && o.COMPANY_ID == strCompanyID);
        }

        public IList<SA_IS_PO> GetList(string[] strIsoCos, string strCompanyID)
        {
            return GetList(o => strIsoCos.Contains(o.IS_PO_NO_P) && o.COMPANY_ID == strCompanyID);
        }

        /// <summary>
        /// One page of the points that pass where and whose type passes where2, sorted by orderBy;
        /// intTotal is the number of such points on all pages.
        /// </summary>
        public IList<SA_IS_PO> GetListWithOther(out int intTotal, Expression<Func<SA_IS_PO_, bool>> where, Expression<Func<LU_SD_IT, bool>> where2, int intPageIndex, int intPageSize, OrderBy orderBy)
        {
            var types = new LU_SD_IT_Service().GetList(where2);
            Func<SA_IS_PO, bool> filter = where.Compile();
            var points = GetList().Where(filter).Where(p => types.Any(t => t.LU_CODE == p.IS_PO_TY && t.COMPANYID == p.COMPANY_ID)).ToList();
            intTotal = points.Count;
            return orderBy.Sort(points).Skip(intPageIndex * intPageSize).Take(intPageSize).ToList();
        }
    }

    /// <summary>Reads only the measures whose certificate belongs to the company it is made for.</summary>
    public class LK_IC_IS_Service : ServiceCore<LK_IC_IS>
    {
        private readonly string strCompanyID;

        public LK_IC_IS_Service(string strCompanyID)
        {
            this.strCompanyID = strCompanyID;
        }

        protected override IList<LK_IC_IS> LoadAll()
        {
            return GetListBySQL<LK_IC_IS>("SELECT * FROM LK_IC_IS WHERE IC_IS_IC_NO IN (SELECT SA_IC_NO_P FROM SA_SA_IC WHERE COMPANY_ID=@COMPANY_ID)", Parameter("@COMPANY_ID", strCompanyID));
        }

        /// <summary>A measure with the description, type and state of its point.</summary>
        public class LS_IC_IS : LK_IC_IS
        {
            public string IS_PO_DE { get; set; }
            public string IS_PO_TY { get; set; }
            public string IS_PO_CU_ST { get; set; }
            public int? IC_IS_IS_ST { get; set; }
        }

        /// <summary>The live measures of the certificate whose point exists in the company.</summary>
        public IList<LS_IC_IS> GetAllIsoWithIC(string strIcCo, string strCompanyID)
        {
            return GetListBySQL<LS_IC_IS>("SELECT l.*,p.IS_PO_DE,p.IS_PO_TY,p.IS_PO_CU_ST FROM LK_IC_IS l JOIN SA_IS_PO p ON p.IS_PO_NO_P=l.IC_IS_PO_NO AND p.COMPANY_ID=@COMPANY_ID"
                + " WHERE l.IC_IS_IC_NO=@IC_NO AND l.DELETEFLAG=0", Parameter("@COMPANY_ID", strCompanyID), Parameter("@IC_NO", strIcCo));
        }

        /// <summary>True when a measure of the certificate has no type or no method.</summary>
        public bool GetListCountByIC_IS_TypeAndMethod(string strIcCo)
        {
            return GetCount(o => o.IC_IS_IC_NO == strIcCo && (string.IsNullOrEmpty(o.IC_IS_TY) || string.IsNullOrEmpty(o.IC_IS_SC))) > 0;
        }
    }

    public class LK_IC_TP_IS_Service : ServiceCore<LK_IC_TP_IS>
    {
        /// <summary>A template measure with the description and type of its point.</summary>
        public class LS_IC_TP_IS
        {
            public string IC_IS_PO_NO { get; set; }
            public int? IC_IS_OR { get; set; }
            public string IC_IS_SC { get; set; }
            public string PE_TL_NO { get; set; }
            public string IS_TP_PO_QF { get; set; }
            public string IS_PO_DE { get; set; }
            public string IS_PO_TY { get; set; }
        }

        /// <summary>The live measures of the template whose point exists in the company.</summary>
        public IList<LS_IC_TP_IS> GetAllIsoWithIC(string strIcCo, string strCompanyID)
        {
            return GetListBySQL<LS_IC_TP_IS>("SELECT t.IC_TP_IS_PO_NO IC_IS_PO_NO,t.IC_TP_IS_OR IC_IS_OR,t.IC_TP_IS_SC IC_IS_SC,t.PE_TL_NO,t.IS_TP_PO_QF,p.IS_PO_DE,p.IS_PO_TY"
                + " FROM LK_IC_TP_IS t JOIN SA_IS_PO p ON p.IS_PO_NO_P=t.IC_TP_IS_PO_NO AND p.COMPANY_ID=@COMPANY_ID WHERE t.IC_TP_IS_IC_NO=@IC_NO AND t.DELETEFLAG=0",
                Parameter("@COMPANY_ID", strCompanyID), Parameter("@IC_NO", strIcCo));
        }
    }

    public class LK_HC_IS_Service : ServiceCore<LK_HC_IS> { }

    public class SA_HI_IC_Service : ServiceCore<SA_HI_IC> { }

    public class LK_KS_IS_Service : ServiceCore<LK_KS_IS> { }

    public class LK_EQ_IS_Service : ServiceCore<LK_EQ_IS>
    {
        public IList<LK_EQ_IS> GetList(string strSql)
        {
            return GetListBySQL<LK_EQ_IS>(strSql);
        }
    }

    public class LK_IS_MT_Service : ServiceCore<LK_IS_MT> { }

    public class SA_KS_KY_Service : ServiceCore<SA_KS_KY> { }

    public class SA_LK_BO_Service : ServiceCore<SA_LK_BO> { }

    public class LU_SD_IT_Service : ServiceCore<LU_SD_IT>
    {
        /// <summary>The description of the isolation type code, "" when the company has none.</summary>
        public string GetDE(string strCode, string strCompanyID)
        {
            var type = GetOne(o => o.LU_CODE == strCode && o.COMPANYID == strCompanyID);
            return type == null ? string.Empty : type.LU_DESC;
        }
    }

    public class LU_SD_IC_Service : ServiceCore<LU_SD_IC>
    {
        /// <summary>The description of the isolation method code, "" when the company has none.</summary>
        public string GetDE(string strCode, string strCompanyID)
        {
            var method = GetOne(o => o.LU_CODE == strCode && o.COMPANYID == strCompanyID);
            return method == null ? string.Empty : method.LU_DESC;
        }
    }

    public class LU_IC_QF_Service : ServiceCore<LU_IC_QF> { }

    public class LK_PE_TL_Service : ServiceCore<LK_PE_TL> { }

    public class LK_SD_EQ_Service : ServiceCore<LK_SD_EQ> { }
}
