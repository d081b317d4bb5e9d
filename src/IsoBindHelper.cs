/*
 * Builds SQL text or service queries for the isolation-certificate pages, then binds the results
 * to Telerik RadGrid controls or returns them as lists and counts. Most methods join a fixed query
 * with caller-supplied filter fragments and company codes. They run it through DBHelper or a
 * service's GetListBySQL and assign the result to a grid's DataSource. Paged methods turn the
 * grid's CurrentPageIndex and PageSize into a row_number window, run a count over the same joins
 * and filter, and set VirtualItemCount with AllowCustomPaging. Two service fields are shared
 * across calls; other services are created per call. The counting and lookup methods catch their
 * exceptions and return null or leave the grid as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrateRex.Qx.IsoCert.Service;
using Telerik.Web.UI;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.IsoCert.Domain;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Together;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.VPP.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.HelperInfo
{
    /// <summary>
    /// Derives from Page; of the page members, only GetGlobalResourceObject in DataStorage is
    /// called here, while every other method works from its parameters, LoginInfo, DBHelper and
    /// services.
    /// </summary>
    public class IsoBindHelper : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by BindICGridData, which runs both its page query and its count query through
        /// this instance.
        /// </summary>
        private SA_SA_IC_Service _SA_SA_IC_Service = new SA_SA_IC_Service();
        /// <summary>
        /// Used by BindSupplementary, BindBatchAddFrom and BindSelect_Ground; created once per
        /// helper instance, so repeated calls on the same instance reuse it.
        /// </summary>
        private SA_IS_PO_Service _SA_IS_PO_Service = new SA_IS_PO_Service();

        /// <summary>
        /// 隔离点绑定
        /// </summary>
        public void BindIsoMain(RadGrid dgMain, string isoType, string GetWhere)
        {
            // The same company code bounds the equipment and location rows in the derived table
            // and, further down, the certificate, status and type rows.
            string companyCode = LoginInfo.CompanyCode;
            string SQL;
            // Lists live certificates with status text, type text and equipment and location. The
            // WHERE tests LU_GN_ST.GN_ST_EN, and the later condition tests LU_SA_CT.COMPANYID. So
            // a certificate without a matching status row or type row is dropped despite the LEFT
            // JOINs.
            SQL = @"select eq_ma_no_p,eq_ma_de,eq_lo_lo_p,eq_lo_lc,SA_SA_IC.SA_IC_NO_P,SA_SA_IC.SA_IC_KS,SA_SA_IC.SA_IC_SC,SA_SA_IC.SA_IC_EQ,LU_GN_ST.GN_ST_DE, LU_SA_CT.LU_DESC
                        from SA_SA_IC                        
                        left join LU_GN_ST on SA_SA_IC.SA_IC_ST=LU_GN_ST.GN_ST_ST_P and LU_GN_ST.GN_ST_FL=SA_SA_IC.IC_WF_VE
                        left join LU_SA_CT on SA_SA_IC.SA_IC_TY=LU_SA_CT.LU_CODE
                        left join (select ma.eq_ma_no_p,ma.eq_ma_de,lo.eq_lo_lo_p, lo.eq_lo_lc from CM_EQ_MA ma LEFT JOIN CM_EQ_LO lo ON (ma.EQ_MA_LO=lo.eq_lo_lo_p) where ma.deleteflag='0' and ma.company_id='" + companyCode + "' and lo.deleteflag='0' and lo.company_id='" + companyCode + @"') eq on  SA_SA_IC.SA_IC_EQ = eq.eq_ma_no_p
                        where  SA_SA_IC.deleteflag=0 and LU_GN_ST.GN_ST_EN='PE_IsoCert'";
            // A null or empty isoType leaves the certificate type unfiltered.
            if (!string.IsNullOrEmpty(isoType))
            {
                SQL += "and SA_SA_IC.SA_IC_TY='" + isoType + "' ";
            }
            // GetWhere is spliced in just before ORDER BY, so it must be empty or begin with ' and
            // ...'; rows sort by entry time Sy_Is, newest first.
            SQL += "and SA_SA_IC.COMPANY_ID='" + LoginInfo.CompanyCode + "' AND LU_GN_ST.SYS_ID='" + LoginInfo.CompanyCode + "' AND LU_SA_CT.COMPANYID='" + LoginInfo.CompanyCode + "' " + GetWhere + "  order by SA_SA_IC.Sy_Is desc";

            // The whole result set is bound at once; this grid is not custom-paged.
            dgMain.DataSource = DBHelper.QueryToDataSet(SQL);
        }

        /// <summary>
        ///按隔离点号查找隔离证
        /// </summary>
        public void GetIC_ISByIS_NO(RadGrid dgMain, string GetWhere, string IS_NO, string company_id)
        {
            string sql_Data;
            // Each LK_IC_IS row ties an isolation point (IC_IS_PO_NO) to a certificate
            // (IC_IS_IC_NO); the left join adds the certificate's columns to every link of one
            // point.
            sql_Data = "select a.IC_IS_IC_NO,a.IC_IS_KY_NO,a.IC_IS_SC,a.IC_IS_LK,a.IC_IS_ST,b.SA_IC_NO_P,b.SA_IC_KS,b.SA_IC_ST,b.SA_IC_SC from LK_IC_IS a left join SA_SA_IC b on a.IC_IS_IC_NO=b.SA_IC_NO_P";
            // Testing b.COMPANY_ID in the WHERE removes links whose certificate row is missing.
            // GetWhere follows directly and must begin with ' and'.
            sql_Data += " where a.IC_IS_PO_NO='" + IS_NO + "' and b.COMPANY_ID ='" + company_id + "' " + GetWhere + "";
            dgMain.DataSource = DBHelper.QueryToDataSet(sql_Data);
        }

        /// <summary>
        /// Binds one page of live certificates with custom paging. A row-numbered query returns
        /// only rows whose Order_Num lies between start and end. A count over the same joins and
        /// filter sets the grid's total.
        /// </summary>
        public void BindICGridData(RadGrid dgMain, string GetGridWhere)
        {
            string Sql_LeftJoin;
            string Sql_GetGridWhere;
            // The page query and the count query both receive this join text and the same filter,
            // so the total matches the rows the pager walks through.
            Sql_LeftJoin = GetLeftJoin();
            Sql_GetGridWhere = GetGridWhere;
            // Row numbers are 1-based and inclusive: with PageSize 20 on the third page
            // (CurrentPageIndex 2), start is 2*20+1 = 41 and end is 20*3 = 60.
            int 开始数 = dgMain.CurrentPageIndex * dgMain.PageSize + 1;
            int 结束数 = dgMain.PageSize * (dgMain.CurrentPageIndex + 1);

            // GetGridWhere fills {1} right after the joins, so it must bring its own WHERE keyword
            // when it filters. Ordering by SY_IS descending, then certificate number descending,
            // fixes the numbering. ROWNUM=1 keeps each scalar subquery to a single value even when
            // lookup rows repeat.
            string sqlstr = @"SELECT * FROM (select row_number() over(order by SA_SA_IC.SY_IS desc,SA_SA_IC.SA_IC_NO_P desc) Order_Num,
    SA_SA_IC.SA_IC_NO_P,SA_SA_IC.SA_IC_ST,LU_GN_ST.GN_ST_DE,LU_SA_CT.LU_DESC,SA_SA_IC.SA_IC_KS,SA_LK_BO.LK_BO_DE,SA_SA_IC.SA_IC_SC,SA_SA_IC.SA_IC_EQ,
    (select EQ_MA_DE from CM_EQ_MA eq where eq.EQ_MA_NO_P=SA_SA_IC.SA_IC_EQ and eq.COMPANY_ID=SA_SA_IC.COMPANY_ID AND ROWNUM=1) EQ_MA_DE,
    (select lu_desc from LU_SA_CT ty where ty.lu_code=sa_sa_ic.sa_ic_ty and ty.companyid=sa_sa_ic.company_id AND ROWNUM=1) SA_IC_TY_C
      from SA_SA_IC 
    {0}  -- join表 
    {1}) where Order_Num between {2} and {3}";
            sqlstr = StringExtensions.FormatWith(sqlstr, Sql_LeftJoin, Sql_GetGridWhere, 开始数, 结束数);
            // The page comes back as LS_INFO objects; the selected column names line up with its
            // property names, including the Order_Num, EQ_MA_DE and SA_IC_TY_C aliases.
            IList<LS_INFO> DataList = _SA_SA_IC_Service.GetListBySQL<LS_INFO>(sqlstr);


            string sqlstr_Count = @"select count(1) from SA_SA_IC 
    {0} -- join表 
    {1} ";
            sqlstr_Count = StringExtensions.FormatWith(sqlstr_Count, Sql_LeftJoin, Sql_GetGridWhere);
            // count(1) yields one scalar; Convert.ToInt32 turns whatever numeric type the provider
            // returns into the grid's int total.
            var count = _SA_SA_IC_Service.GetCountBySQL<Object>(sqlstr_Count);
            int i_count = Convert.ToInt32(count);

            dgMain.DataSource = DataList;
            // With custom paging the grid treats DataSource as the current page only and draws its
            // pager from VirtualItemCount instead of counting the rows it was given.
            dgMain.AllowCustomPaging = true;  //这行是必须的
            dgMain.VirtualItemCount = i_count;
        }

        /// <summary>
        /// Row shape for BindICGridData: Order_Num takes the row_number value, and EQ_MA_DE and
        /// SA_IC_TY_C take the two scalar subquery results.
        /// </summary>
        public class LS_INFO
        {
            /// <summary>
            /// 行号
            /// </summary>
            public int Order_Num { get; set; }
            /// <summary>
            /// 隔离证号
            /// </summary>
            public string SA_IC_NO_P { get; set; }
            /// <summary>
            /// 状态编号
            /// </summary>
            public int SA_IC_ST { get; set; }
            /// <summary>
            /// 隔离票类型
            /// </summary>
            public string SA_IC_TY { get; set; }
            public string SA_IC_KS { get; set; }
            public string SA_IC_SC { get; set; }
            /// <summary>
            /// 设备编号
            /// </summary>
            public string SA_IC_EQ { get; set; }
            public string SA_IC_OR { get; set; }
            /// <summary>
            /// 状态描述
            /// </summary>
            public string GN_ST_DE { get; set; }
            public string EQ_MA_DE { get; set; }
            /// <summary>
            /// 锁匙箱名称
            /// </summary>
            public string LK_BO_DE { get; set; }
            /// <summary>
            /// 隔离票类型名称     
            /// </summary>
            public string SA_IC_TY_C { get; set; }
            /// <summary>
            /// 录入时间
            /// </summary>
            public DateTime SY_IS { get; set; }
        }

        /// <summary>
        /// 隔离证左连接
        /// </summary>
        private string GetLeftJoin()
        {
            // Join text used as {0} in both queries of BindICGridData. All three joins are LEFT
            // with the company match inside the ON clause. A certificate without a status, type or
            // key-safe row therefore still appears, with nulls in those columns.
            return @" left join LU_GN_ST on SA_SA_IC.SA_IC_ST = LU_GN_ST.GN_ST_ST_P -- 状态编号
        and LU_GN_ST.GN_ST_FL = SA_SA_IC.IC_WF_VE -- 版本号
        and LU_GN_ST.SYS_ID = SA_SA_IC.COMPANY_ID -- 公司
        and LU_GN_ST.GN_ST_EN='PE_IsoCert'
    left join LU_SA_CT on LU_SA_CT.LU_CODE = SA_SA_IC.SA_IC_TY and  LU_SA_CT.COMPANYID = SA_SA_IC.COMPANY_ID  -- 隔离票类型
    left join SA_LK_BO on SA_LK_BO.LK_BO_NO_P = SA_SA_IC.SA_IC_KS and SA_LK_BO.COMPANY_ID = SA_SA_IC.COMPANY_ID -- 锁匙箱名称";
        }


        /// <summary>
        /// 补充票查询表格
        /// </summary>
        public void BindSupplementary(RadGrid dgMain, string GetWhere)
        {
            // The company code here bounds only the lookup join; any company condition on sa_is_po
            // has to come through GetWhere.
            string company_id = BrateRex.Qx.Extensions.LoginInfo.CompanyCode;
            // Same 1-based window as BindICGridData: page index 0 with size 10 gives rows 1 to 10.
            int 开始数 = dgMain.CurrentPageIndex * dgMain.PageSize + 1;
            int 结束数 = dgMain.PageSize * (dgMain.CurrentPageIndex + 1);

            // Lists only points with IS_SUPPLEMENTARY=0, numbered by IS_PO_DE descending. GetWhere
            // is placed after that condition, so it must begin with ' and'. FormatWith supplies
            // the closing parenthesis and the window bounds.
            string sqlstr = "SELECT * FROM (select row_number() over(order by IS_PO_DE desc) Order_Num,IS_PO_NO_P,IS_PO_EQ,IS_PO_TY,is_po_de,is_po_co,company_id,b.lu_desc from sa_is_po t left join \r\n" +
                            "lu_sd_it b on t.IS_PO_TY=b.lu_code and b.companyid='" + company_id + "'" +
                            "where IS_SUPPLEMENTARY=0 " +
                            GetWhere +
                            StringExtensions.FormatWith(") where Order_Num between {0} and {1}", 开始数, 结束数);
            // The page is read as Supplementary objects; b.lu_desc lands in LU_DESC and the other
            // columns in the properties of the same name.
            dgMain.DataSource = _SA_IS_PO_Service.GetListBySQL<Supplementary>(sqlstr);

            //条数
            string sqlstr_count = "select count(*) from sa_is_po t left join lu_sd_it b on t.IS_PO_TY=b.lu_code and b.companyid='" +
                                     company_id + "' where IS_SUPPLEMENTARY=0 " + GetWhere;
            // The count repeats the FROM, join and filter without the window, so VirtualItemCount
            // covers every matching point and not just the page.
            var count = _SA_IS_PO_Service.GetCountBySQL<Object>(sqlstr_count);
            Int32 i_count = Convert.ToInt32(count);

            // Custom paging makes the grid take DataSource as one page and size its pager from
            // VirtualItemCount.
            dgMain.AllowCustomPaging = true;  //这行是必须的
            dgMain.VirtualItemCount = i_count;

        }
        /// <summary>
        /// Row shape for BindSupplementary.
        /// </summary>
        public class Supplementary
        {
            /// <summary>
            /// 行号
            /// </summary>
            public int Order_Num { get; set; }
            /// <summary>
            /// 隔离点号
            /// </summary>
            public string IS_PO_NO_P { get; set; }
            /// <summary>
            /// 设备编号
            /// </summary>
            public string IS_PO_EQ { get; set; }
            /// <summary>
            /// 隔离点类型编号
            /// </summary>
            public string IS_PO_TY { get; set; }
            /// <summary>
            /// 隔离描述
            /// </summary>
            public string IS_PO_DE { get; set; }
            /// <summary>
            /// 被隔离程度
            /// </summary>
            public string IS_PO_CO { get; set; }
            public string COMPANY_ID { get; set; }
            public string LU_DESC { get; set; }
        }

        /// <summary>
        /// 装载规定方式
        /// </summary>
        /// <param name="ISData">load填充table</param>
        /// <param name="strCodeId">params单据代码</param>
        /// <param name="strType">params页面类型</param>
        public void LoadIS(RadGrid ISData, string strType, string companyID, string strCodeId)
        {
            // Starts empty, and a strType outside the three cases leaves it empty; that text is
            // still handed to QueryToDataSet.
            string strSQL = "";
            switch (strType)
            {
                // Points linked to the certificate, joined to the company's point table for the
                // description; the column aliases become the grid's headers.
                case "PE_IsoCert":
                    strSQL = "select a.ic_is_po_no as 隔离点号" +
                    ",b.is_po_de as 隔离点描述" +
                    " from lk_ic_is a,sa_is_po b where a.ic_is_po_no=b.is_po_no_p and b.company_id='" + companyID + "' and a.ic_is_ic_no='" + strCodeId + "'";
                    break;
                // History links carry their own point number and description, so no join is
                // needed; rows are picked by certificate number and DELETEFLAG alone.
                case "PE_ICHistory":
                    strSQL = "Select HC_IS_PO_NO 隔离点号,HC_IS_PO_DE 隔离点描述 From LK_HC_IS Where HC_IS_IC_NO='" + strCodeId + "'" + " AND DELETEFLAG=0";
                    break;
                // Template links are inner-joined to the company's points, then left-joined to
                // equipment, so a point without an equipment row still shows with a null code.
                case "PE_ICTemplate":
                    strSQL = "Select c.eq_ma_no_p KKS编码,a.ic_tp_is_de 隔离措施 From LK_IC_TP_IS A inner join SA_IS_PO B on A.IC_TP_IS_PO_NO=B.IS_PO_NO_P and B.COMPANY_ID='" + companyID
                        + "'left join CM_EQ_MA c on b.is_po_eq=c.eq_ma_no_p and  C.COMPANY_ID='" + companyID + "' where A.IC_TP_IS_IC_NO='" + strCodeId + "' And A.DELETEFLAG=0";
                    break;
            }
            // The result of whichever case ran is bound whole, without paging.
            ISData.DataSource = DBHelper.QueryToDataSet(strSQL);
        }

        #region 设备隔离
        /// <summary>
        ///装载设备隔离表格
        /// </summary>
        public void BindEqIsolation(RadGrid RadGrid1, string GetWhere)
        {
            // Window bounds for the rn filter below: page index 1 with size 15 gives rows 16 to
            // 30.
            int 开始数 = RadGrid1.CurrentPageIndex * RadGrid1.PageSize + 1;
            int 结束数 = RadGrid1.PageSize * (RadGrid1.CurrentPageIndex + 1);

            string company_id = LoginInfo.CompanyCode;
            // Pairs each point with its equipment through a comma join between two parenthesised
            // groups: points with two status texts, and equipment with its location. Both status
            // joins read PE_Equipment entries for the company, one for IS_PO_IS_ST and one for
            // IS_PO_CU_ST.
            string sql_select = @"select * from (select row_number() over(order by IS_PO_NO_P desc) rn, a.IS_PO_NO_P,a.IS_PO_EQ,b.EQ_MA_DE,d.EQ_LO_LC,a.IS_PO_IS_ST,c1.GN_ST_DE IS_ST_DE,a.IS_PO_CU_ST ,c2.GN_ST_DE CU_ST_DE";
            sql_select += " From (SA_IS_PO a ";
            sql_select += "Left Join LU_GN_ST c1 On c1.GN_ST_ST_P=a.IS_PO_IS_ST AND c1.GN_ST_EN='PE_Equipment' And c1.SYS_ID='" + company_id + "'";
            sql_select += "Left Join LU_GN_ST c2 On c2.GN_ST_ST_P=a.IS_PO_CU_ST AND c2.GN_ST_EN='PE_Equipment' And c2.SYS_ID='" + company_id + "'";
            sql_select += "),(CM_EQ_MA b ";
            sql_select += " Left Join CM_EQ_LO d On b.EQ_MA_LO=d.EQ_LO_LO_P And d.DELETEFLAG=0 And d.COMPANY_ID='" + company_id + "') ";
            // 1=1 lets GetWhere always be appended as ' And ...'.
            sql_select += " Where 1=1 And a.IS_PO_EQ=B.EQ_MA_NO_P And a.DELETEFLAG=0 AND b.company_id='" + company_id + "' ";
            sql_select += GetWhere;
            sql_select += " ORDER BY a.IS_PO_NO_P DESC";

            // The window is applied to rn outside the subquery; the inner ORDER BY uses the same
            // key as the row_number ordering.
            sql_select = sql_select + ") where rn between " + 开始数 + " and " + 结束数 + "";

            RadGrid1.DataSource = DBHelper.QueryToDataSet(sql_select);

            //条数
            string sql_count;
            // The count pairs points with equipment and locations the same way and appends
            // GetWhere; its result becomes the pager total.
            sql_count = "select count(*) from SA_IS_PO a,(CM_EQ_MA b Left Join CM_EQ_LO D On b.EQ_MA_LO=D.EQ_LO_LO_P And D.DELETEFLAG=0 And D.COMPANY_ID='" + LoginInfo.CompanyCode + "') where a.IS_PO_EQ=B.EQ_MA_NO_P And a.DELETEFLAG=0 and a.COMPANY_ID = '" + LoginInfo.CompanyCode + "'" + GetWhere;
            // QueryData returns the single count value, which is converted to int.
            RadGrid1.VirtualItemCount = Convert.ToInt32(DBHelper.QueryData(sql_count));
            RadGrid1.AllowCustomPaging = true;  //这行是必须的
        }

        #endregion

        /// <summary>
        /// 批量添加装入数据
        /// </summary>
        public void BindBatchAddFrom(RadGrid dgDetail, string New_EQ)
        {
            // Lists the isolation points registered for one equipment number, each with its
            // isolated-degree text and type text.
            LK_EQ_IS_Service _LK_EQ_IS_Service = new LK_EQ_IS_Service();

            // A null equipment number is replaced by an empty string so the LINQ comparison always
            // has a string to match.
            string strSelectEq = New_EQ == null ? "" : New_EQ;
            // Links for this equipment in the current company that are not deleted.
            IList<LK_EQ_IS> isses = _LK_EQ_IS_Service.GetList(q => q.EQ_IS_EQ_NO == strSelectEq && q.DELETEFLAG == 0 && q.COMPANYID == LoginInfo.CompanyCode);
            // DefaultIfEmpty never returns null, so this block also runs when no links were found.
            if (isses.DefaultIfEmpty() != null)
            {
                IList<SA_IS_PO> result = new List<SA_IS_PO>();

                // All point numbers go to the service in one call and are matched in memory below,
                // rather than one query per link.
                string[] isPoNos = isses.Select(o => o.EQ_IS_PO_NO).ToArray();
                var lstIsPo = _SA_IS_PO_Service.GetList(isPoNos, LoginInfo.CompanyCode);

                // Iterating the links rather than lstIsPo keeps the link order; a link whose point
                // is missing, deleted or belongs to another company is skipped.
                foreach (var v in isses)
                {
                    string strIso = v.EQ_IS_PO_NO;
                    SA_IS_PO dr = lstIsPo.Where(s => (s.IS_PO_NO_P == strIso && s.DELETEFLAG == 0 && s.COMPANY_ID == LoginInfo.CompanyCode)).FirstOrDefault();
                    if (dr != null) result.Add(dr);
                }

                // As above, DefaultIfEmpty is non-null, so the join and binding run even when
                // result is empty.
                if (result.DefaultIfEmpty() != null)
                {
                    // Both lookup tables are loaded in full for the company and joined in memory
                    // below.
                    var lstSdIc = SC<BrateRex.Qx.IsoCert.Service.LU_SD_IC_Service>.I.GetList(c => c.DELETEFLAG == 0 && c.COMPANYID == LoginInfo.CompanyCode);
                    var lstSdIt = SC<BrateRex.Qx.IsoCert.Service.LU_SD_IT_Service>.I.GetList(t => t.DELETEFLAG == 0 && t.COMPANYID == LoginInfo.CompanyCode);


                    //linq 多表关联写法
                    var join = from s in result
                               join cd in lstSdIc on s.IS_PO_CO equals cd.LU_CODE into tmp1
                               from cc in tmp1.DefaultIfEmpty()
                               join ty in lstSdIt on s.IS_PO_TY equals ty.LU_CODE into tmp2
                               from tt in tmp2.DefaultIfEmpty()
                               select new
                               {
                                   // The group joins followed by DefaultIfEmpty act as left outer
                                   // joins: a point whose IS_PO_CO has no lookup row gets LU_IC_QF
                                   // = "". Two lookup rows sharing one code would list that point
                                   // twice.
                                   s.IS_PO_NO_P,
                                   s.IS_PO_DE,
                                   s.IS_PO_CO,
                                   LU_IC_QF = cc == null ? "" : cc.LU_DESC,
                                   LU_DESC = tt == null ? "" : tt.LU_DESC
                               };
                    // ToList materialises the anonymous rows so the grid binds to a list.
                    dgDetail.DataSource = join.ToList();
                }
            }
        }


        /// <summary>
        /// 新建隔离Grid
        /// </summary>
        public void BindCreate_Iso(RadGrid RadGridISO, string fromEntityID, string strCompanyID, string strIcCo)
        {
            // Builds the isolation grid of a certificate or template. Each row triggers separate
            // lookups: GetSC_DE, GetTY_DE, GePE_TL and, for certificates, two status texts and a
            // qualifier name. A grid of N points therefore issues several queries per row.
            LU_GN_ST_Service _LU_GN_ST_Service = new LU_GN_ST_Service();
            LK_IC_TP_IS_Service _LK_IC_TP_IS_Service = new LK_IC_TP_IS_Service();

            // Only two entity ids are handled; for any other value RadGridISO.DataSource is left
            // as it was.
            if (fromEntityID == "PE_IsoCert")  //绑定隔离证
            {
                LK_IC_IS_Service _LK_IC_IS_Service = new LK_IC_IS_Service(strCompanyID);
                // Reads the certificate's links together with their point data through the link
                // service built for this company.
                var orign = _LK_IC_IS_Service.GetAllIsoWithIC(strIcCo, strCompanyID);
                // Rows sort by IC_IS_OR; an unset order shows as "0", a missing point number as
                // &nbsp; (an HTML non-breaking space), and an empty description as a fixed
                // placeholder.
                var dataResult = (from i in orign.OrderBy(i => i.IC_IS_OR)
                                  select new
                                  {
                                      IC_IS_PO_NO = i.IC_IS_PO_NO == null ? "&nbsp;" : i.IC_IS_PO_NO
                                      ,
                                      IC_IS_OR = !i.IC_IS_OR.HasValue ? "0" : i.IC_IS_OR.ToString()
                                      ,
                                      IS_PO_DE = string.IsNullOrEmpty(i.IS_PO_DE) ? "(无)" : i.IS_PO_DE
                                      ,
                                      IC_IS_SC = i.IC_IS_SC
                                      ,
                                      IC_IS_SC_C = GetSC_DE(i.IC_IS_SC, i.IS_PO_TY, strCompanyID)
                                      ,
                                      IS_PO_TY = i.IS_PO_TY
                                      ,
                                      IS_PO_TY_C = GetTY_DE(i.IS_PO_TY, strCompanyID)
                                      ,
                                      PE_TL = GePE_TL(i.PE_TL_NO, strCompanyID)
                                      ,
                                      IC_IS_ST = i.IC_IS_ST
                                      ,
                                      IS_QDST_C = _LU_GN_ST_Service.GetEQ_ST_DE(i.IC_FR_ST, strCompanyID)
                                      ,
                                      IS_ZHST_C = _LU_GN_ST_Service.GetEQ_ST_DE(i.IC_IS_ST, strCompanyID)
                                      ,
                                      IC_IS_PO_QF = i.IC_IS_PO_QF
                                      ,
                                      IS_PO_QF_C = Together.Helper.GetQF_Name(i.IC_IS_PO_QF, strCompanyID)
                                      ,
                                      IC_IS_IS_ST = i.IC_IS_IS_ST
                                  }).ToList();
                RadGridISO.DataSource = dataResult;


            }
            else if (fromEntityID == "PE_ICTemplate")  //绑定隔离证模板
            {
                // Templates are read through the template link service. The row shape mirrors the
                // certificate branch, but IC_IS_ST and IS_QP_CU_ST are empty strings and the
                // qualifier comes from IS_TP_PO_QF. IC_IS_SC_C and PE_IS_SC_C hold the same
                // description.
                var orign = _LK_IC_TP_IS_Service.GetAllIsoWithIC(strIcCo, strCompanyID);
                var dataResult = (from i in orign.OrderBy(i => i.IC_IS_OR)
                                  select new
                                  {
                                      // Unlike the certificate branch, a null point number or
                                      // description passes through unchanged here.
                                      IC_IS_PO_NO = i.IC_IS_PO_NO
                                      ,
                                      IC_IS_OR = !i.IC_IS_OR.HasValue ? "0" : i.IC_IS_OR.ToString()
                                      ,
                                      IS_PO_DE = i.IS_PO_DE
                                      ,
                                      IC_IS_SC = i.IC_IS_SC
                                      ,
                                      IC_IS_SC_C = GetSC_DE(i.IC_IS_SC, i.IS_PO_TY, strCompanyID)
                                      ,
                                      PE_IS_SC_C = GetSC_DE(i.IC_IS_SC, i.IS_PO_TY, strCompanyID)
                                      ,
                                      IS_PO_TY = i.IS_PO_TY
                                      ,
                                      IS_PO_TY_C = GetTY_DE(i.IS_PO_TY, strCompanyID)
                                      ,
                                      PE_TL = GePE_TL(i.PE_TL_NO, strCompanyID)
                                      ,
                                      IC_IS_ST = String.Empty
                                      ,
                                      IS_QP_CU_ST = String.Empty
                                      ,
                                      IS_PO_QF = i.IS_TP_PO_QF
                                      ,
                                      IS_PO_QF_C = Together.Helper.GetQF_Name(i.IS_TP_PO_QF, strCompanyID)
                                  }).ToList();
                RadGridISO.DataSource = dataResult;
            }
        }

        /// <summary>
        /// 按隔离代码查描述
        /// </summary>
        public string GetTY_DE(string Value, string strCompanyID)
        {
            // A new service per call; because callers invoke this per grid row, each row costs one
            // query.
            LU_SD_IT_Service _LU_SD_IT_Service = new LU_SD_IT_Service();
            LU_SD_IT fromDomain = _LU_SD_IT_Service.GetOne(a => a.LU_CODE == Value && a.DELETEFLAG == 0 && a.COMPANYID == strCompanyID);
            // A code with no live row for the company yields &nbsp;, so the result can be dropped
            // straight into an HTML cell without showing an empty value.
            return fromDomain == null ? "&nbsp;" : fromDomain.LU_DESC;
        }

        /// <summary>
        /// 按挂牌编号查描述
        /// </summary>
        public string GePE_TL(string Value, string strCompanyID)
        {
            LK_PE_TL_Service _LK_PE_TL_Service = new LK_PE_TL_Service();
            // Looks up the tag text for the given code: a live row for the company, else &nbsp;.
            LK_PE_TL fromDomain = _LK_PE_TL_Service.GetOne(a => a.LU_CODE == Value && a.DELETEFLAG == 0 && a.COMPANYID == strCompanyID);
            return fromDomain == null ? "&nbsp;" : fromDomain.LU_DESC;
        }

        /// <summary>
        /// 传入被隔离程度值获取描述
        /// </summary>
        /// <returns>描述</returns>
        public string GetSC_DE(string Value, string strIS_TY, string strCompanyID)
        {
            LU_SD_IC_Service _LU_SD_IC_Service = new LU_SD_IC_Service();
            LU_SD_IC fromDomain = _LU_SD_IC_Service.GetOne(o => o.LU_CODE == Value && o.COMPANYID == strCompanyID && o.DELETEFLAG == 0);
            // Matches code, company and live rows only; no match gives &nbsp;.
            return fromDomain == null ? "&nbsp;" : fromDomain.LU_DESC;
        }

        /// <summary>
        /// 锁匙箱关系Grid
        /// </summary>
        public void BindIC_KS_KY_Relation(RadGrid RadGridIC_KS, string strLeftKs)
        {
            string sqlStr = string.Empty;
            DataSet SrDs = new DataSet();
            // Lists every key of one key safe. The CASE gives KS_KY_LK=0 one label and any other
            // value, null included, the other.
            sqlStr = @"SELECT SA_KS_KY.KS_KY_KS_NO,SA_KS_KY.KS_KY_NO,SA_KS_KY.KS_KY_SE_KS,SA_KS_KY.KS_KY_PE_NO,SA_KS_KY.KS_KY_LK, case when KS_KY_LK=0 then '可用的' else '已使用' end CAN_USE  FROM SA_KS_KY WHERE SA_KS_KY.KS_KY_KS_NO='" + strLeftKs + "'";
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr, SrDs);
            // Tables[0] is the first table QueryToDataSet placed in SrDs.
            RadGridIC_KS.DataSource = SrDs.Tables[0];
        }

        /// <summary>
        /// 工作票锁匙箱关系Grid
        /// </summary>
        public void BindIC_KS_Relation(RadGrid RadGridPE_KS, string strKS_NO)
        {
            DataSet srcDs = new DataSet();
            // Keys of the safe that have no work-permit number and KS_KY_LK=-1. Since only -1
            // passes the filter, CAN_USE always takes its ELSE label for these rows.
            string sqlStr = @" SELECT SA_KS_KY.KS_KY_KS_NO,SA_KS_KY.KS_KY_NO,SA_KS_KY.KS_KY_SE_KS,SA_KS_KY.KS_KY_PE_NO,SA_KS_KY.KS_KY_LK,
                        case when KS_KY_LK=0 then '可用的' else '已安全' end CAN_USE 
                        FROM SA_KS_KY WHERE SA_KS_KY.KS_KY_PE_NO IS NULL and SA_KS_KY.KS_KY_KS_NO='" + strKS_NO + "' and ks_ky_lk=-1";
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr, srcDs);
            RadGridPE_KS.DataSource = srcDs.Tables[0];
        }

        public void BindICHistory(RadGrid dgMain, string GetWhere)
        {
            string sqlstr;
            // Historic certificates joined to their status text for the certificate workflow and
            // version. GetWhere is appended straight after DELETEFLAG=0 with no space, so it must
            // begin with a space. Results sort by certificate number descending.
            sqlstr = @"select SA_HI_IC.HI_IC_NO_P,SA_HI_IC.HI_IC_KS,SA_HI_IC.HI_IC_SC,SA_HI_IC.HI_IC_EQ, LU_GN_ST.GN_ST_DE  from SA_HI_IC,LU_GN_ST where  SA_HI_IC.HI_IC_ST=LU_GN_ST.GN_ST_ST_P and LU_GN_ST.GN_ST_EN='PE_IsoCert' and LU_GN_ST.GN_ST_FL=SA_HI_IC.IC_WF_VE AND LU_GN_ST.SYS_ID='" + LoginInfo.CompanyCode + "' and SA_HI_IC.DELETEFLAG=0" + GetWhere + " order by SA_HI_IC.HI_IC_NO_P desc";
            dgMain.DataSource = DBHelper.QueryToDataSet(sqlstr);

        }

        /// <summary>
        /// 判断类型
        /// </summary>
        public bool JumentIS_TY(Object IsCode, string strCompany_ID)
        {
            // Returns true only when the point's type row has SD_IT_TY equal to 2. A null IsCode,
            // no point, no type row or any other value gives false.
            LU_SD_IT_Service _LU_SD_IT_Service = new LU_SD_IT_Service();
            bool JMTY = false;
            if (IsCode == null) return JMTY;
            StringBuilder SBS = new StringBuilder();
            // The subquery picks the type code of point IsCode within the company; {1} appears
            // twice, so the point and the type lookup are both bound to the same company.
            SBS.Append((" select LU_CODE,LU_DESC,COMPANYID,sd_it_ty from lu_sd_it a where a.lu_code in " +
                         "(select IS_PO_TY from SA_IS_PO b where b.is_po_no_p='{0}' and b.company_id='{1}') and a.companyid='{1}'").FormatWith(
                             IsCode.ToString(), strCompany_ID));
            IList<LU_SD_IT> Pd = _LU_SD_IT_Service.GetListBySQL<LU_SD_IT>(SBS.ToString());
            if (Pd != null)
            {
                // Only the first returned type row is examined; further rows for the same code are
                // ignored.
                LU_SD_IT Pc = Pd.FirstOrDefault();
                if (Pc != null)
                {
                    if (Pc.SD_IT_TY == 2) JMTY = true;
                }
            }
            return JMTY;
        }

        /// <summary>
        /// 绑定选择Grid列表数据
        /// </summary>
        public void BindIso_Cer_Main(RadGrid RadGridISO, RadGrid RadGridISO_O, int intTy, string strIcCo, string strCompany_ID)
        {
            // Without a certificate number nothing is queried and both grids keep their previous
            // source.
            if (string.IsNullOrEmpty(strIcCo)) return;
            StringBuilder sqlStr = new StringBuilder();
            DataSet SrDs = new DataSet();
            // Selects each link of the certificate with point, degree text, type text and
            // qualifier text. The CASE maps IC_IS_LK 0 and 2 to their own labels and every other
            // value to a third.
            sqlStr.Append(@" SELECT LK_IC_IS.IC_IS_PO_NO,LK_IC_IS.IC_IS_IC_NO,LK_IC_IS.IC_IS_CA_LB,LK_IC_IS.IC_IS_IS_ST,po.IS_PO_EQ,LK_IC_IS.IS_PHONE,LK_IC_IS.PE_TL_NO,LK_IC_IS.IC_IS_SC,LU_SD_IC.LU_DESC IC_IS_SC_C,LK_IC_IS.IC_IS_ST,IS_PO_DE ,IC_IS_CD_NO,LK_IC_IS.LK_JC_US,LK_IC_IS.LK_JC_DT,LK_IC_IS.PE_TL_NO,");
            sqlStr.Append(@" LK_IC_IS.IC_IS_OR ,LK_IC_IS.LK_GL_US,LK_IC_IS.LK_GL_DT,LK_IC_IS.IC_IS_OP_ID,LK_IC_IS.IC_IS_KY_NO,IC_IS_PO_QF,po.IS_PO_TY,po.IS_PO_C_NO,LU_SD_IT.LU_DESC IS_PO_TY_C,case LK_IC_IS.IC_IS_LK WHEN 0 THEN '未执行' WHEN 2 THEN '已恢复' ELSE '已执行' end IC_IS_LK ,");
            sqlStr.Append(" (select lu_desc from LU_IC_QF qf where qf.lu_code=lk_ic_is.IC_IS_PO_QF and qf.company_id='{0}') IS_PO_QF_C,".FormatWith(strCompany_ID));
            sqlStr.Append(" lk_ic_is.ic_is_st IC_IS_ST_C,");
            sqlStr.Append(" lk_ic_is.IC_FR_ST IC_IS_ST_Q");
            // Links are left-joined to degree text, then comma-joined to the company's live
            // points; the WHERE ties links to points, so links without a live point drop out.
            sqlStr.Append("  from (LK_IC_IS ");
            sqlStr.Append("  LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=LK_IC_IS.IC_IS_SC ),");
            sqlStr.Append("  (select is_po_no_p,is_po_de,company_id,deleteflag,is_po_ty,SA_IS_LS,IS_PO_EQ,IS_PO_C_NO from sa_is_po iso where iso.company_id='{0}' and iso.deleteflag=0) po".FormatWith(strCompany_ID));
            sqlStr.Append("   Left Join LU_SD_IT On LU_SD_IT.LU_CODE=po.IS_PO_TY and  LU_SD_IT.companyid=po.company_id ");
            sqlStr.Append("    WHERE po.IS_PO_NO_P=LK_IC_IS.IC_IS_PO_NO  AND po.DELETEFLAG=0 and po.COMPANY_ID='{0}'  AND LK_IC_IS.IC_IS_IC_NO='{1}' AND LK_IC_IS.DELETEFLAG=0 ".FormatWith(
                strCompany_ID, strIcCo));
            // intTy 1 keeps rows whose type is '1'. Any other value keeps rows whose type differs
            // from '1' or that have no type row. Across one call with 1 and one without, each link
            // therefore lands in exactly one grid.
            if (intTy != 1)
                sqlStr.Append(" AND (LU_SD_IT.SD_IT_TY !='1' or LU_SD_IT.SD_IT_TY is null)  ");
            else if (intTy == 1)
                sqlStr.Append(" AND (LU_SD_IT.SD_IT_TY='" + intTy + "' ) ");
            sqlStr.Append(" ORDER BY LK_IC_IS.IC_IS_OR ASC");
            // The result table is named ICISO and read back under that name.
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr.ToString(), SrDs, "ICISO");
            // Type-1 rows bind to RadGridISO_O and all others to RadGridISO; the grid not chosen
            // keeps its previous source.
            if (intTy == 1)
            {
                RadGridISO_O.DataSource = SrDs.Tables["ICISO"].DefaultView;
            }
            else
            {
                RadGridISO.DataSource = SrDs.Tables["ICISO"].DefaultView;
            }
        }

        /// <summary>
        /// 会签视图中，绑定隔离Gridview
        /// </summary>
        public void BindIso_Cer_Scantion(RadGrid RadGridISO, string strIcCo, string strCompany_ID)
        {
            // Same query as BindIso_Cer_Main without the type split, adding IC_IS_HF_SC and
            // keeping only links whose IC_IS_IS_ST is 1; an empty certificate number binds
            // nothing.
            if (string.IsNullOrEmpty(strIcCo)) return;
            StringBuilder sqlStr = new StringBuilder();
            DataSet SrDs = new DataSet();
            sqlStr.Append(@" SELECT LK_IC_IS.IC_IS_PO_NO,LK_IC_IS.IC_IS_IC_NO,LK_IC_IS.IC_IS_CA_LB,LK_IC_IS.IC_IS_IS_ST,po.IS_PO_EQ,LK_IC_IS.IS_PHONE,LK_IC_IS.IC_IS_SC,LK_IC_IS.IC_IS_HF_SC,LU_SD_IC.LU_DESC IC_IS_SC_C,LK_IC_IS.IC_IS_ST,IS_PO_DE ,IC_IS_CD_NO,LK_IC_IS.LK_JC_US,LK_IC_IS.LK_JC_DT,");
            sqlStr.Append(@" LK_IC_IS.IC_IS_OR,LK_IC_IS.LK_GL_US,LK_IC_IS.LK_GL_DT,LK_IC_IS.IC_IS_OP_ID,LK_IC_IS.IC_IS_KY_NO,IC_IS_PO_QF,po.IS_PO_TY,po.IS_PO_C_NO,LU_SD_IT.LU_DESC IS_PO_TY_C,case LK_IC_IS.IC_IS_LK WHEN 0 THEN '未执行' WHEN 2 THEN '已恢复' ELSE '已执行' end IC_IS_LK ,");
            sqlStr.Append(" (select lu_desc from LU_IC_QF qf where qf.lu_code=lk_ic_is.IC_IS_PO_QF and qf.company_id='{0}') IS_PO_QF_C,".FormatWith(strCompany_ID));
            sqlStr.Append(" lk_ic_is.ic_is_st IC_IS_ST_C,");
            sqlStr.Append(" lk_ic_is.IC_FR_ST IC_IS_ST_Q");
            sqlStr.Append("  from (LK_IC_IS ");
            sqlStr.Append("  LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=LK_IC_IS.IC_IS_SC ),");
            sqlStr.Append("  (select is_po_no_p,is_po_de,company_id,deleteflag,is_po_ty,SA_IS_LS,IS_PO_EQ,IS_PO_C_NO from sa_is_po iso where iso.company_id='{0}' and iso.deleteflag=0) po".FormatWith(strCompany_ID));
            sqlStr.Append("   Left Join LU_SD_IT On LU_SD_IT.LU_CODE=po.IS_PO_TY and  LU_SD_IT.companyid=po.company_id ");
            sqlStr.Append("    WHERE po.IS_PO_NO_P=LK_IC_IS.IC_IS_PO_NO  AND po.DELETEFLAG=0 and po.COMPANY_ID='{0}'  AND LK_IC_IS.IC_IS_IC_NO='{1}' AND LK_IC_IS.DELETEFLAG=0 ".FormatWith(
                strCompany_ID, strIcCo));
            sqlStr.Append(" AND LK_IC_IS.IC_IS_IS_ST=1 ");
            sqlStr.Append(" ORDER BY LK_IC_IS.IC_IS_OR ASC");
            // The result table is named Scantion and read back under that name.
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr.ToString(), SrDs, "Scantion");
            RadGridISO.DataSource = SrDs.Tables["Scantion"].DefaultView;
        }

        /// <summary>
        /// 绑定危险分析关系表
        /// </summary>
        public void dgMain_RA_EQ_Bind(RadGrid dgMain_RA_EQ, string txtIcCo, string strCompany_ID)
        {
            // Finds the risk assessment linked to the certificate, then collects the equipment
            // rows listed in that assessment.
            LK_RA_IC_Service _LK_RA_IC_Service = new LK_RA_IC_Service();
            LK_RA_EQ_Service _LK_RA_EQ_Service = new LK_RA_EQ_Service();
            CM_EQ_MA_Service _CM_EQ_MA_Service = new CM_EQ_MA_Service();

            // GetOne takes a single link, so only one assessment is followed. With no link the
            // list stays empty and the grid is bound to an empty list.
            LK_RA_IC _LK_RA_IC_Domain_Temp = _LK_RA_IC_Service.GetOne(o => o.RA_IC_IC_NO == txtIcCo);
            IList<CM_EQ_MA> lstEqMa = new List<CM_EQ_MA>();
            if (_LK_RA_IC_Domain_Temp != null)
            {
                IList<LK_RA_EQ> lstRaEq = _LK_RA_EQ_Service.GetList(o => o.RA_EQ_RA_ID == _LK_RA_IC_Domain_Temp.RA_IC_RA_NO);

                // One equipment query per assessment row; rows naming equipment absent for this
                // company are skipped.
                for (int i = 0; i < lstRaEq.Count; i++)
                {
                    LK_RA_EQ item = lstRaEq[i];

                    var eqMa = _CM_EQ_MA_Service.GetOne(o => o.EQ_MA_NO_P == item.RA_EQ_EQ_ID && o.COMPANY_ID == strCompany_ID);
                    if (eqMa != null)
                        lstEqMa.Add(eqMa);
                }
            }
            dgMain_RA_EQ.DataSource = lstEqMa;
        }
        /// <summary>
        /// 获取锁匙箱编号
        /// </summary>
        public string GetCA_LB(string Is_No, string strIC, string company_id)
        {
            // Returns an empty string when no candidate safe is found or when an exception occurs.
            string ks_no = string.Empty;
            // Is_No is dereferenced before the try block, so a null argument throws to the caller.
            var is_po_no = Is_No.ToString();
            // Passed as the SA_IC_ST value the other certificates must have.
            var state = "6";

            List<string> list_KS = new List<string>();
            try
            {
                DataTable dt_Is = new DataTable();
                StringBuilder sb = new StringBuilder();
                //根据隔离点号查隔离票(不包含是本票)
                sb.Append(@"select lk.Ic_Is_Po_No,po.is_po_de,ic.sa_ic_ks,ky.ks_ky_no,ic.sa_ic_no_p from sa_sa_ic ic 
                            left join lk_ic_is lk on lk.ic_is_ic_no=ic.sa_ic_no_p
                            left join sa_ks_ky ky on ky.ks_ky_ks_no=ic.sa_ic_ks 
                            left join sa_is_po po on po.is_po_no_p=lk.ic_is_po_no
                            where  lk.ic_is_po_no='{0}' and ky.ks_ky_lk=-1 and ic.company_id='{1}' AND IC.SA_IC_ST ='{2}' AND IC.SA_IC_NO_P !='{3}' and ky.ks_ky_se_ks is not null 
                            ".FormatWith(is_po_no, company_id, state, strIC));
                // Each row is another certificate in that status that lists point Is_No, joined to
                // the keys of its key safe with KS_KY_LK=-1 and KS_KY_SE_KS set. A certificate
                // appears once per such key.
                dt_Is = DBHelper.QueryToDataSet(sb.ToString()).Tables[0];

                // list_KS gathers the key safes of all those certificates, repeats included; it is
                // the reference set for the check below.
                foreach (DataRow dr in dt_Is.Rows)
                {
                    list_KS.Add(dr["SA_IC_KS"].ToString());
                }
                //以被隔离设备为依据
                if (dt_Is.Rows.Count > 0)
                {
                    // For each row, finds the safes holding a key that points at this row's safe.
                    // This row's safe becomes the answer when there are none, or when one of them
                    // is not in list_KS. Later rows overwrite earlier ones, so the last qualifying
                    // row wins.
                    foreach (DataRow dr in dt_Is.Rows)
                    {
                        DataTable dt_Ic = new DataTable();
                        sb = new StringBuilder();
                        sb.Append(@"select distinct a.KS_KY_KS_NO from sa_ks_ky a where a.ks_ky_se_ks='" + dr["SA_IC_KS"].ToString() + "'");
                        dt_Ic = DBHelper.QueryToDataSet(sb.ToString()).Tables[0];
                        if (dt_Ic.Rows.Count > 0)
                        {
                            foreach (DataRow drs in dt_Ic.Rows)
                            {
                                var KEY_NO = drs["KS_KY_KS_NO"].ToString();
                                // Example: rows for safes A and B give list_KS {A, B}. If safe B
                                // holds a key pointing at A, A is not chosen because B is in the
                                // list; if no key points at B, B is chosen, so the method returns
                                // B.
                                if (!list_KS.Contains(KEY_NO))
                                {
                                    ks_no = dr["SA_IC_KS"].ToString();
                                }
                            }
                        }
                        else
                        {
                            ks_no = dr["SA_IC_KS"].ToString();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The message is read and discarded; ks_no keeps whatever value it had when the
                // failure happened.
                ex.Message.ToString();
            }
            return ks_no;
        }
        /// <summary>
        /// 生成隔离点和锁匙箱串联绑定
        /// </summary>
        public void KeySafeIsoAndCrossKey(RadGrid DGCrossKey, string txtSelectKeySafe, string strCompany_ID)
        {
            // Lists keys whose KS_KY_SE_KS is the selected safe: keys stored in other safes that
            // point at it. Each comes with the holding safe's description and any certificate
            // using that holding safe.
            DataSet SrDs = new DataSet();
            string KS_KY_KS_NO = txtSelectKeySafe;
            try
            {

                StringBuilder SBKY = new StringBuilder();
                SBKY.Append("SELECT A.KS_KY_KS_NO,A.KS_KY_SE_KS,A.KS_KY_NO,B.LK_BO_DE,c.sa_ic_no_p FROM SA_KS_KY A LEFT JOIN SA_LK_BO B ON A.KS_KY_KS_NO=B.LK_BO_NO_P LEFT JOIN Sa_Sa_Ic c on a.ks_ky_ks_no=c.sa_ic_ks WHERE ");
                SBKY.Append(" A.KS_KY_SE_KS =@KS_KY_KS_NO AND A.KS_KY_SE_KS IS NOT NULL and A.COMPANYID=@COMPANY_ID and A.DELETEFLAG = 0 AND B.LK_BO_NO_P IS NOT NULL AND B.DELETEFLAG = 0 AND B.COMPANY_ID =@COMPANY_ID");
                // Values are passed as DBHelper parameters instead of being spliced in; the same
                // @COMPANY_ID value feeds both the key and the safe conditions.
                DBHelper.QueryToDataSet(DBHelper.ConnectString, SBKY.ToString(), SrDs, "DGCK", DBHelper.CreateParameter("@KS_KY_KS_NO", KS_KY_KS_NO), DBHelper.CreateParameter("@COMPANY_ID", strCompany_ID));
                // Any exception is swallowed, leaving the grid with its previous source.
                DGCrossKey.DataSource = SrDs.Tables["DGCK"].DefaultView;
            }
            catch
            {
            }
        }

        public void KeySafeIsoAndCrossKeytwo(RadGrid DGCrossKeytwo, string txtSelectKeySafe, string strCompany_ID)
        {
            string KS_KY_KS_NO = txtSelectKeySafe;
            try
            {
                StringBuilder SBKY = new StringBuilder();
                DataSet DsT = new DataSet();
                // The reverse of KeySafeIsoAndCrossKey: keys held in the selected safe that point
                // at another safe. LK_BO_DE is the pointed-to safe's description, and the
                // certificate is the one using that safe. The scalar subquery must find at most
                // one safe per number.
                SBKY.Append("SELECT A.KS_KY_KS_NO,A.KS_KY_SE_KS,A.KS_KY_NO,(select s.LK_BO_DE from SA_LK_BO s where s.LK_BO_NO_P = A.KS_KY_SE_KS) LK_BO_DE,c.sa_ic_no_p FROM SA_KS_KY A LEFT JOIN SA_LK_BO B ON A.KS_KY_KS_NO=B.LK_BO_NO_P LEFT JOIN Sa_Sa_Ic c on a.KS_KY_SE_KS=c.sa_ic_ks  WHERE ");
                SBKY.Append(" A.KS_KY_KS_NO =@KS_KY_KS_NO AND KS_KY_SE_KS IS NOT NULL and A.COMPANYID=@COMPANY_ID and A.DELETEFLAG = 0 AND B.LK_BO_NO_P IS NOT NULL AND B.DELETEFLAG = 0 AND B.COMPANY_ID =@COMPANY_ID");
                DBHelper.QueryToDataSet(DBHelper.ConnectString, SBKY.ToString(), DsT, "DGCK", DBHelper.CreateParameter("@KS_KY_KS_NO", KS_KY_KS_NO), DBHelper.CreateParameter("@COMPANY_ID", strCompany_ID));
                // On any exception the catch below swallows it and the grid keeps its previous
                // source.
                DGCrossKeytwo.DataSource = DsT.Tables["DGCK"].DefaultView;
            }
            catch
            {
            }
        }



        /// <summary>
        /// 获取隔离证历史视图Iso_Gridview
        /// </summary>
        public void BindIsoCerHistory(RadGrid RadGridISO, RadGrid RadGridISO_O, int intTy, string strIcCo, string CODEID, string CompanyID)
        {
            string StrConString = DBHelper.ConnectString;
            string strSql = "";
            DataSet SrDs = new DataSet();
            // An empty strIcCo ends the call; otherwise it is replaced by CODEID, which is the
            // value the history query filters on.
            if (strIcCo == "") return;
            strIcCo = CODEID;
            // Aliases reproduce the column names of BindIso_Cer_Main, such as IC_IS_PO_NO,
            // IC_IS_SC_C, IS_PO_QF_C and IC_IS_LK, so history rows bind to the same grid columns.
            // Status and execution columns hold the literal 'none'. DISTINCT removes repeated
            // history links.
            strSql = @" SELECT distinct HC_IS_PO_NO IC_IS_PO_NO,HC_IS_EQ_NO ,HC_IS_CO_DE IC_IS_SC_C,HC_IS_PO_DE IS_PO_DE,HC_IS_IS_OR IC_IS_OR,HC_IS_KY_NO IC_IS_KY_NO,LU_IC_QF.LU_DESC IS_PO_QF_C ,'none' IC_IS_ST_C,'none' IC_IS_LK,HC_IS_PO_TY IS_PO_TY 
                    FROM SA_IS_PO,(LK_HC_IS 
                    LEFT JOIN LU_IC_QF ON LU_IC_QF.LU_CODE=LK_HC_IS.HC_IS_PO_QF and LU_IC_QF.COMPANY_ID='" + CompanyID + @"'
                    Left Join LU_SD_IT On LU_SD_IT.Lu_Code=LK_HC_IS.HC_IS_PO_TY and LU_SD_IT.COMPANYID='" + CompanyID + @"')
                    WHERE SA_IS_PO.IS_PO_NO_P=LK_HC_IS.HC_IS_PO_NO AND SA_IS_PO.COMPANY_ID='" + CompanyID + @"' AND  LK_HC_IS.DELETEFLAG=0 AND HC_IS_IC_NO='" + strIcCo + "' ";
            // Same split as BindIso_Cer_Main: type '1' rows go to RadGridISO_O, all others and
            // untyped rows to RadGridISO.
            if (intTy == 1)
            {
                strSql += " AND LU_SD_IT.SD_IT_TY='" + intTy + "'";
            }
            else
            {
                strSql += " AND (LU_SD_IT.SD_IT_TY !='1' or LU_SD_IT.SD_IT_TY is null)";
            }
            strSql += " ORDER BY HC_IS_IS_OR ASC";
            DBHelper.QueryToDataSet(StrConString, strSql, SrDs, "ICISO");
            if (intTy == 1)
                RadGridISO_O.DataSource = SrDs.Tables["ICISO"].DefaultView;
            else
                RadGridISO.DataSource = SrDs.Tables["ICISO"].DefaultView;
        }


        /// <summary>
        /// 获取隔离证历史视图CrossKey_Gridview
        /// </summary>
        public void BindIsoCertHistoryKey(RadGrid DGCrossKey, string KeySafe, string CompanyID)
        {
            string StrConString = DBHelper.ConnectString;
            string strSql = "";
            DataSet SrDs = new DataSet();
            string KS_KY_KS_NO = KeySafe;
            try
            {
                SrDs.Clear();
                // Keys pointing at KeySafe, with the description of the safe that holds each; the
                // inner join to SA_LK_BO limits holders to the company, and rows sort by holder
                // then key number.
                strSql = "SELECT SA_KS_KY.KS_KY_KS_NO , SA_KS_KY.KS_KY_NO , SA_LK_BO.LK_BO_DE  FROM SA_KS_KY,SA_LK_BO WHERE (SA_KS_KY.KS_KY_SE_KS Is Not Null) and SA_LK_BO.company_id='" + CompanyID + "' And SA_KS_KY.KS_KY_SE_KS = '" + KS_KY_KS_NO + "' And SA_LK_BO.LK_BO_NO_P = SA_KS_KY.KS_KY_KS_NO ORDER BY SA_KS_KY.KS_KY_KS_NO, SA_KS_KY.KS_KY_NO";
                DBHelper.QueryToDataSet(StrConString, strSql, SrDs, "CrossKey");
                // Any failure is swallowed and the grid keeps its previous source.
                DGCrossKey.DataSource = SrDs.Tables["CrossKey"].DefaultView;
            }
            catch
            {

            }
        }
        /// <summary>
        /// 获取隔离证历史视图危险分析Gridview
        /// </summary>
        public void BindIsoCertHistoryIC_RA(RadGrid RadGrid_RA, string strIcCo, string CompanyID)
        {
            // Loads every link of the certificate, every live assessment of the company and every
            // assessment status, then joins them in memory.
            LK_RA_IC_Service _LK_RA_IC_Service_Temp = new LK_RA_IC_Service();
            RA_RA_RA_Service _RA_RA_RA_Service_Temp = new RA_RA_RA_Service();
            LU_GN_ST_Service _LU_GN_ST_Service_Temp = new LU_GN_ST_Service();

            IList<LK_RA_IC> _LK_RA_IC_Edit_List = _LK_RA_IC_Service_Temp.GetList(a => a.RA_IC_IC_NO == strIcCo);
            IList<RA_RA_RA> _ra_ra_ra_List = _RA_RA_RA_Service_Temp.GetList(a => a.DELETEFLAG == 0 && a.COMPANY_ID == CompanyID);
            IList<LU_GN_ST> _lu_gn_st_List = _LU_GN_ST_Service_Temp.GetList(a => a.DELETEFLAG == 0 && a.GN_ST_EN == "PE_RiskAssess" && a.SYS_ID == CompanyID);

            #region [关系table]

            // Three from clauses with a where act as inner joins. A link whose assessment is
            // missing, or has no status for its workflow version RA_WF_VE, is dropped. Rows sort
            // by newest SY_IS, then assessment number descending.
            var result = (from lk in _LK_RA_IC_Edit_List
                          from ra in _ra_ra_ra_List
                          from st in _lu_gn_st_List
                          where lk.RA_IC_RA_NO == ra.RA_RA_NO_P
                            && ra.RA_RA_ST_NO == st.GN_ST_ST_P
                            && ra.RA_WF_VE == st.GN_ST_FL
                          orderby ra.SY_IS descending, ra.RA_RA_NO_P descending
                          select new
                          {
                              CODE = lk.RA_IC_IC_NO
                                    ,
                              RA_NO = ra.RA_RA_NO_P
                                    ,
                              RA_NAME = ra.RA_RA_DE
                                    ,
                              STATE = ra.RA_RA_ST_NO
                                    ,
                              STATE_DESC = st.GN_ST_DE

                          }).ToList();
            #endregion
            RadGrid_RA.DataSource = result;
        }


        /// <summary>
        /// 获取隔离证历史视图工作票Gridview
        /// </summary>
        public void BindIsoCertHistory_PE(RadGrid RadGrid_PE, string strIcCo, string CompanyID)
        {
            SA_WO_SD_Service _SA_WO_SD_Service_Temp = new SA_WO_SD_Service();
            LU_GN_ST_Service _LU_GN_ST_Service_Temp = new LU_GN_ST_Service();
            // An empty certificate number binds nothing.
            if (strIcCo == "") return;
            //工作票
            IList<SA_WO_SD> _SA_WO_SD_List = _SA_WO_SD_Service_Temp.GetList(a => a.WO_SD_IC == strIcCo && a.DELETEFLAG == 0 && a.COMPANY_ID == CompanyID);
            IList<LU_GN_ST> _lu_gn_st_List = _LU_GN_ST_Service_Temp.GetList(a => a.GN_ST_EN == "PE_Permit" && a.SYS_ID == CompanyID && a.DELETEFLAG == 0);

            #region [关系table]

            // Inner join on status number and workflow version; a permit without a matching status
            // row is left out of the grid.
            var result = (from sa in _SA_WO_SD_List
                          from st in _lu_gn_st_List
                          where sa.WO_SD_ST_NO == st.GN_ST_ST_P
                                && sa.PE_WF_VE == st.GN_ST_FL
                          orderby sa.SY_IS descending, sa.WO_SD_NO_P descending
                          select new
                          {
                              Code = sa.WO_SD_NO_P
                                    ,
                              State = sa.WO_SD_ST_NO
                                    ,
                              State_Desc = st == null ? "" : st.GN_ST_DE
                                    ,
                              Pe_Name = sa.WO_SD_DE
                          }).ToList();
            #endregion
            RadGrid_PE.DataSource = result;
        }

        #region [执行确认 隔离证视图]

        /// <summary>
        /// 取出隔离证，执行确认使用
        /// </summary>
        public void BindMakeSureIC_Iso(RadGrid RadGrid1, string strCompanyID, string strIcCo)
        {
            // Execution-confirmation view of one certificate's links. It has no empty-number guard
            // and no type split. IC_IS_LK is returned raw, and IC_IS_ST_C carries the PE_Equipment
            // status text from a scalar subquery instead of the raw code.
            StringBuilder sqlStr = new StringBuilder();
            DataSet SrDs = new DataSet();
            sqlStr.Append(@" SELECT LK_IC_IS.IC_IS_PO_NO,LK_IC_IS.IC_IS_IC_NO,LK_IC_IS.IC_IS_CA_LB,LK_IC_IS.IS_PHONE,po.IS_PO_EQ,LK_IC_IS.IC_IS_SC,LU_SD_IC.LU_DESC IC_IS_SC_C,LK_IC_IS.IC_IS_ST,IS_PO_DE ,IC_IS_CD_NO,LK_IC_IS.IC_FR_ST,LK_IC_IS.IC_IS_ST,po.IS_PO_CU_ST,");
            sqlStr.Append(@" LK_IC_IS.IC_IS_OR ,LK_IC_IS.LK_JC_US,LK_IC_IS.LK_GL_US,LK_IC_IS.LK_GL_US_NAME,LK_IC_IS.LK_GL_DT,LK_IC_IS.LK_JC_DT,LK_IC_IS.IC_IS_OP_ID,LK_IC_IS.IC_IS_KY_NO,IC_IS_PO_QF,po.IS_PO_TY,po.IC_PHONE_GL,po.IS_PO_C_NO,LU_SD_IT.LU_DESC IS_PO_TY_C, LK_IC_IS.IC_IS_LK,");
            sqlStr.Append(" (select lu_desc from LU_IC_QF qf where qf.lu_code=lk_ic_is.IC_IS_PO_QF and qf.company_id='{0}') IS_PO_QF_C,".FormatWith(strCompanyID));
            sqlStr.Append(" (select gn_st_de from lu_gn_st st where st.gn_st_st_p=lk_ic_is.ic_is_st and st.sys_id='{0}' and st.gn_st_en='{1}' and st.deleteflag=0) IC_IS_ST_C".FormatWith(strCompanyID, "PE_Equipment"));

            sqlStr.Append("  from (LK_IC_IS ");
            sqlStr.Append("  LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=LK_IC_IS.IC_IS_SC ),");
            sqlStr.Append("  (select is_po_no_p,is_po_de,company_id,deleteflag,is_po_ty,SA_IS_LS,IS_PO_EQ,IS_PO_C_NO, IC_PHONE_GL,IS_PO_CU_ST from sa_is_po iso where iso.company_id='{0}' and iso.deleteflag=0) po".FormatWith(strCompanyID));
            sqlStr.Append("   Left Join LU_SD_IT On LU_SD_IT.LU_CODE=po.IS_PO_TY and  LU_SD_IT.companyid=po.company_id ");
            sqlStr.Append("    WHERE po.IS_PO_NO_P=LK_IC_IS.IC_IS_PO_NO  AND po.DELETEFLAG=0 and po.COMPANY_ID='{0}'  AND LK_IC_IS.IC_IS_IC_NO='{1}' AND LK_IC_IS.DELETEFLAG=0 ".FormatWith(
                strCompanyID, strIcCo));
            sqlStr.Append(" ORDER BY LK_IC_IS.IC_IS_OR ASC");
            // The table is named ICISO and bound through its DefaultView.
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr.ToString(), SrDs, "ICISO");
            RadGrid1.DataSource = SrDs.Tables["ICISO"].DefaultView;
        }

        public void BindResetIC_IS(RadGrid RadGrid1, string strCompanyID, string strIcCo)
        {
            // Same as BindMakeSureIC_Iso except that IS_PHONE, LK_JC_US and LK_JC_DT are not
            // selected.
            StringBuilder sqlStr = new StringBuilder();
            DataSet SrDs = new DataSet();
            sqlStr.Append(@" SELECT LK_IC_IS.IC_IS_PO_NO,LK_IC_IS.IC_IS_IC_NO,LK_IC_IS.IC_IS_CA_LB,po.IS_PO_EQ,LK_IC_IS.IC_IS_SC,LU_SD_IC.LU_DESC IC_IS_SC_C,LK_IC_IS.IC_IS_ST,IS_PO_DE ,IC_IS_CD_NO,LK_IC_IS.IC_FR_ST,LK_IC_IS.IC_IS_ST,po.IS_PO_CU_ST,");
            sqlStr.Append(@" LK_IC_IS.IC_IS_OR ,LK_IC_IS.LK_GL_US,LK_IC_IS.LK_GL_US_NAME,LK_IC_IS.LK_GL_DT,LK_IC_IS.IC_IS_OP_ID,LK_IC_IS.IC_IS_KY_NO,IC_IS_PO_QF,po.IS_PO_TY,po.IC_PHONE_GL,po.IS_PO_C_NO,LU_SD_IT.LU_DESC IS_PO_TY_C, LK_IC_IS.IC_IS_LK,");
            sqlStr.Append(" (select lu_desc from LU_IC_QF qf where qf.lu_code=lk_ic_is.IC_IS_PO_QF and qf.company_id='{0}') IS_PO_QF_C,".FormatWith(strCompanyID));
            sqlStr.Append(" (select gn_st_de from lu_gn_st st where st.gn_st_st_p=lk_ic_is.ic_is_st and st.sys_id='{0}' and st.gn_st_en='{1}' and st.deleteflag=0) IC_IS_ST_C".FormatWith(strCompanyID, "PE_Equipment"));

            sqlStr.Append("  from (LK_IC_IS ");
            sqlStr.Append("  LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=LK_IC_IS.IC_IS_SC ),");
            sqlStr.Append("  (select is_po_no_p,is_po_de,company_id,deleteflag,is_po_ty,SA_IS_LS,IS_PO_EQ,IS_PO_C_NO,IC_PHONE_GL,IS_PO_CU_ST from sa_is_po iso where iso.company_id='{0}' and iso.deleteflag=0) po".FormatWith(strCompanyID));
            sqlStr.Append("   Left Join LU_SD_IT On LU_SD_IT.LU_CODE=po.IS_PO_TY and  LU_SD_IT.companyid=po.company_id ");
            sqlStr.Append("    WHERE po.IS_PO_NO_P=LK_IC_IS.IC_IS_PO_NO  AND po.DELETEFLAG=0 and po.COMPANY_ID='{0}'  AND LK_IC_IS.IC_IS_IC_NO='{1}' AND LK_IC_IS.DELETEFLAG=0 ".FormatWith(
                strCompanyID, strIcCo));
            sqlStr.Append(" ORDER BY LK_IC_IS.IC_IS_OR ASC");
            DBHelper.QueryToDataSet(DBHelper.ConnectString, sqlStr.ToString(), SrDs, "ICISO");
            RadGrid1.DataSource = SrDs.Tables["ICISO"].DefaultView;
        }

        #endregion [执行确认 隔离证视图]

        /// <summary>
        /// 绑定（隔离证、隔离证历史查询列表）
        /// </summary>
        public void BindSearchIso_IC(RadGrid dgMain, string GetWhere)
        {
            string sqlstr;
            // {0} is filled twice with the company code, once for the status rows and once for the
            // certificates. GetWhere follows deleteflag=0 directly, so it must start with a space.
            sqlstr = @"select SA_SA_IC.SA_IC_NO_P,SA_SA_IC.SA_IC_KS,SA_SA_IC.SA_IC_SC,SA_SA_IC.SA_IC_EQ,LU_GN_ST.GN_ST_DE from SA_SA_IC,LU_GN_ST where SA_SA_IC.SA_IC_ST=LU_GN_ST.GN_ST_ST_P and LU_GN_ST.GN_ST_EN='PE_IsoCert' and LU_GN_ST.GN_ST_FL=SA_SA_IC.IC_WF_VE and LU_GN_ST.SYS_ID='{0}' and SA_SA_IC.COMPANY_ID='{0}' and SA_SA_IC.deleteflag=0".FormatWith(LoginInfo.CompanyCode) + GetWhere + @" ORDER BY SA_IC_NO_P DESC ";
            dgMain.DataSource = DBHelper.QueryToDataSet(sqlstr);
        }
        /// <summary>
        /// 绑定（隔离证、隔离证历史查询列表详细信息）
        /// </summary>
        public void BindSearchDetail(RadGrid dgDetail, string strIcCo, string strDetailIC)
        {
            string strConnectString = DBHelper.ConnectString;
            string strSql = "";
            DataSet SrDs = new DataSet();
            // strIcCo only gates the call; the links are read for strDetailIC.
            if (strIcCo == "") return;

            // FormatWith fills the company code; strDetailIC is then concatenated into the quote
            // left open at the end of the format string, and the trailing text closes it.
            strSql = "SELECT SA_IS_PO.IS_PO_NO_P,SA_IS_PO.IS_PO_EQ,LU_SD_IC.LU_DESC IS_PO_CO_C,IS_PO_DE,LK_IC_IS.IC_IS_OR,SA_IS_PO.IS_PO_TY,LK_IC_IS.IC_IS_KY_NO from LK_IC_IS,( SA_IS_PO LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=SA_IS_PO.IS_PO_CO)  WHERE SA_IS_PO.IS_PO_NO_P=LK_IC_IS.IC_IS_PO_NO AND SA_IS_PO.DELETEFLAG=0 AND SA_IS_PO.COMPANY_ID='{0}' AND LK_IC_IS.DELETEFLAG=0  AND LK_IC_IS.IC_IS_IC_NO='".FormatWith(LoginInfo.CompanyCode) + strDetailIC + "' ORDER BY IC_IS_OR ASC";
            DBHelper.QueryToDataSet(strConnectString, strSql, SrDs, "IC_ISO");
            dgDetail.DataSource = SrDs.Tables["IC_ISO"].DefaultView;
        }
        /// <summary>
        /// 绑定锁匙箱查询列表
        /// </summary>
        public void BindSearchIso_KeySafe(RadGrid dgMain, string CompanyID, string GetWhere)
        {
            // The comma join to LU_KS_ST works as an inner join, so safes whose status code has no
            // lookup row are not listed; only live safes of CompanyID are returned.
            string strSql = "select SA_LK_BO.LK_BO_NO_P,LU_KS_ST.LU_DESC ,SA_LK_BO.LK_BO_DE, case when SA_LK_BO.DELETEFLAG = 0 then '' else '已删除'end as Key_State from SA_LK_BO, LU_KS_ST where SA_LK_BO.LK_BO_ST = LU_KS_ST.LU_CODE and SA_LK_BO.company_id='" + CompanyID + "' AND SA_LK_BO.DELETEFLAG=0 " + GetWhere + " ORDER BY LK_BO_NO_P DESC";
            dgMain.DataSource = DBHelper.QueryToDataSet(strSql);
        }

        /// <summary>
        /// 绑定锁匙箱隔离详细信息
        /// </summary>
        public void BindKeySafe_Detail(RadGrid dgDetail, string strKsCo)
        {
            string strConnectString = DBHelper.ConnectString;
            string strSql = "";
            DataSet SrDs = new DataSet();
            // An empty safe number binds nothing.
            if (strKsCo == "") return;
            // Lists the isolation points in one key safe in KS_IS_OR order, with degree text from
            // LU_SD_IC matched by company.
            strSql = "SELECT KS_IS_PO_NO ,KS_IS_OR ,KS_IS_KY_NO ,IS_PO_DE ,IS_PO_TY ,KS_IS_SC ,LU_SD_IC.LU_DESC KS_IS_SC_C FROM LK_KS_IS, ( SA_IS_PO LEFT JOIN LU_SD_IC ON LU_SD_IC.LU_CODE=SA_IS_PO.IS_PO_CO AND LU_SD_IC.COMPANYID=SA_IS_PO.COMPANY_ID AND SA_IS_PO.DELETEFLAG=0 AND SA_IS_PO.COMPANY_ID='" + LoginInfo.CompanyCode + "') WHERE (LK_KS_IS.KS_IS_PO_NO = SA_IS_PO.IS_PO_NO_P) AND (KS_IS_KS_NO = '" + strKsCo + "') AND LK_KS_IS.Deleteflag='0' ORDER BY KS_IS_OR";
            DBHelper.QueryToDataSet(strConnectString, strSql, SrDs, "KS_ISO");
            dgDetail.DataSource = SrDs.Tables["KS_ISO"].DefaultView;
        }
        /// <summary>
        /// 绑定隔离点查询列表
        /// </summary>
        public void BindSearchIso_List(RadGrid dgMain, string strCompanyID, string stroder, string GetSQLWhere)
        {
            // Paged list of isolation points; both queries run through the lookup service's
            // raw-SQL methods.
            LU_SD_IC_Service _LU_SD_IC_Service_Temp = new LU_SD_IC_Service();

            StringBuilder sSBis = new StringBuilder();
            // stroder sits inside over(...) and must be a full ORDER BY clause, for example 'order
            // by SA_IS_PO.IS_PO_NO_P desc'. GetSQLWhere follows the join and must carry its own
            // WHERE.
            sSBis.Append("Select * from (select row_number() over(" + stroder + ")  Order_Num,SA_IS_PO.IS_PO_NO_P,is_po_cu_st,SA_IS_PO.IS_PO_DE,SA_IS_PO.IS_PO_CO,SA_IS_PO.IS_PO_TY,SA_IS_PO.IS_PO_ZY from SA_IS_PO left join  LU_SD_IT on SA_IS_PO.COMPANY_ID = LU_SD_IT.COMPANYID and SA_IS_PO.IS_PO_TY = LU_SD_IT.LU_CODE " + GetSQLWhere);
            sSBis.Append(") where Order_Num between " + (dgMain.CurrentPageIndex * dgMain.PageSize + 1) + " and " + (dgMain.PageSize * (dgMain.CurrentPageIndex + 1)) + "");
            string SQL = sSBis.ToString();
            DataTable dt = _LU_SD_IC_Service_Temp.ExecuteSqlToDataTable(SQL);

            dgMain.DataSource = dt;
            //Count
            SQL = @"select count(1)  from SA_IS_PO 
                       left join  LU_SD_IT on SA_IS_PO.COMPANY_ID = LU_SD_IT.COMPANYID and SA_IS_PO.IS_PO_TY = LU_SD_IT.LU_CODE " + GetSQLWhere;
            // The count shares the join and filter; it is read as decimal and cast to int for the
            // pager.
            decimal NumCount = _LU_SD_IC_Service_Temp.GetCountBySQL<decimal>(SQL);
            dgMain.VirtualItemCount = (int)NumCount;
            dgMain.AllowCustomPaging = true; //这行是必须的
        }

        /// <summary>
        /// 隔离查找初始化
        /// </summary>
        public void BindSelect_Ground(RadGrid dgMain,
                                         Expression<Func<SA_IS_PO_, bool>> where,
                                         Expression<Func<LU_SD_IT, bool>> where2)
        {
            List<CM_EQ_MA> list = new List<CM_EQ_MA>();
            #region [查询条件]

            // The grid's current sort string is used if present; otherwise points sort by number
            // ascending.
            OrderBy orderBy = OrderBy.FromString(dgMain.GetSortString() ?? "IS_PO_NO_P ASC");
            Int32 intCount = 0;
            // The service applies both expressions, returns one page of points and writes the
            // total point count into intCount.
            var listtemp = _SA_IS_PO_Service.GetListWithOther(out intCount, where, where2, dgMain.CurrentPageIndex, dgMain.PageSize, orderBy);

            if (listtemp != null)
            {
                // The grid shows the equipment of the page's points, not the points. Equipment
                // numbers are de-duplicated, so two points on one device give one row. A page may
                // therefore hold fewer rows than PageSize while VirtualItemCount still counts
                // points.
                List<String> ListEQ_ID = listtemp.Select(o => o.IS_PO_EQ).Distinct().ToList();

                if (ListEQ_ID != null && ListEQ_ID.Count > 0)
                {
                    // Equipment is matched by number alone.
                    list = SC<CM_EQ_MA_Service>.I.GetList(o => ListEQ_ID.Contains(o.EQ_MA_NO_P)).ToList();
                }
            }

            #endregion [查询条件]


            dgMain.DataSource = list;
            dgMain.VirtualItemCount = intCount;//为了实现分页
            dgMain.AllowCustomPaging = true; //这行是必须的
        }

        /// <summary>
        /// 获取隔离票IC列表
        /// </summary>
        public void BindSelectIC(RadGrid dgMain, string companyID, string GetWhere)
        {
            // Live certificates of the company with status text, type code and text, equipment
            // description and the name of the user in SY_IB. The status test sits in the WHERE, so
            // certificates without a PE_IsoCert status row for their version are dropped. GetWhere
            // comes before ORDER BY.
            string sSQL = "select a.SA_IC_NO_P, a.SA_IC_KS, a.SA_IC_SC, a.SA_IC_EQ,eq.eq_ma_de, b.GN_ST_DE, c.lu_code,c.lu_desc,a.SY_IB,d.us_name\r\n             from SA_SA_IC a \r\n            left join LU_GN_ST b on a.SA_IC_ST = b.GN_ST_ST_P AND b.sys_id='" + companyID +
                          "' \r\n            left join  lu_sa_ct c on a.sa_ic_ty = c.lu_code and c.companyid='" + companyID +
                          "' \r\n             left join cm_eq_ma eq  on  a.sa_ic_eq=eq.eq_ma_no_p  AND eq.COMPANY_ID='" + companyID + "' \r\n             left join c_user d on d.us_code=a.SY_IB\r\n             where a.company_id='" + companyID + "' and  b.GN_ST_EN = 'PE_IsoCert' and b.GN_ST_FL=a.IC_WF_VE  and a.deleteflag = 0 " + GetWhere + @" Order by a.SA_IC_NO_P desc";
            dgMain.DataSource = BrateRex.Qx.Extensions.DBHelper.QueryToDataSet(sSQL);
        }

        /// <summary>
        /// 绑定（隔离证信息）
        /// </summary>
        public void BindIC_Information(RadGrid ISData, string strType, string strCodeId, string companyID)
        {
            // Same three cases as LoadIS, but strCodeId comes before companyID in this signature,
            // and the template case lists point numbers and descriptions instead of equipment
            // codes and measures.
            string strSQL = "";
            switch (strType)
            {
                case "PE_IsoCert":
                    strSQL = "select a.ic_is_po_no as 隔离点号" +
                    ",b.is_po_de as 隔离点描述" +
                    " from lk_ic_is a,sa_is_po b where a.ic_is_po_no=b.is_po_no_p" +
                    " and b.company_id='" + companyID + "' and a.ic_is_ic_no='" + strCodeId + "'";
                    break;
                case "PE_ICHistory":
                    strSQL = "Select HC_IS_PO_NO 隔离点号,HC_IS_PO_DE 隔离点描述 From LK_HC_IS Where HC_IS_IC_NO='" + strCodeId + "'" + " AND DELETEFLAG=0";
                    break;
                case "PE_ICTemplate":
                    strSQL = "Select IC_TP_IS_PO_NO 隔离点号,B.IS_PO_DE 隔离点描述 From LK_IC_TP_IS A,SA_IS_PO B Where A.IC_TP_IS_PO_NO=B.IS_PO_NO_P And B.COMPANY_ID='" + companyID + "' And IC_TP_IS_IC_NO='" + strCodeId + "'" + "And A.DELETEFLAG=0";
                    break;
            }
            ISData.DataSource = (BrateRex.Qx.Extensions.DBHelper.QueryToDataSet(strSQL));
        }

        #region  [常用隔离列表]

        public void BindIso_List(RadGrid dgMain, string GetWhere)
        {
            // No company condition is built in; GetWhere, after 'where 1=1', must add one if
            // needed. Deleted points are kept and labelled in IS_PO_State instead of filtered out.
            string strQuery = @"Select * from (select row_number() over(order by  SA_IS_PO.IS_PO_NO_P desc) Order_Num,
            SA_IS_PO.IS_PO_NO_P,SA_IS_PO.IS_PO_EQ,SA_IS_PO.IS_PO_TY,SA_IS_PO.IS_PO_DE,SA_IS_PO.IS_PO_CO,case when SA_IS_PO.DELETEFLAG=0 then ''else '已删除' end as IS_PO_State ,
            LU_SD_IT.LU_DESC,SA_IS_PO.IS_PO_ZY from SA_IS_PO left join LU_SD_IT on SA_IS_PO.IS_PO_TY=LU_SD_IT.LU_CODE 
            where 1=1 " + GetWhere + ") where Order_Num between " + (dgMain.CurrentPageIndex * dgMain.PageSize + 1) + " and " + (dgMain.PageSize * (dgMain.CurrentPageIndex + 1)) + "";
            dgMain.DataSource = (BrateRex.Qx.Extensions.DBHelper.QueryToDataSet(strQuery));
            //Count
            string strCount = @"select count(1) from SA_IS_PO left join LU_SD_IT on SA_IS_PO.IS_PO_TY=LU_SD_IT.LU_CODE 
            where 1=1 " + GetWhere;
            // The count shares the join and GetWhere, so the pager total matches the numbered
            // rows.
            dgMain.VirtualItemCount = Convert.ToInt32(BrateRex.Qx.Extensions.DBHelper.QueryData(strCount));
            dgMain.AllowCustomPaging = true;  //这行是必须的
        }
        #endregion

        #region [级联钥匙视图Gridview]

        /// <summary>
        /// 查询级联钥匙数据
        /// </summary>
        public void BindCascadeKey_List(RadGrid dgMain, string CodeID)
        {
            StringBuilder strGetList = new StringBuilder();
            // CodeID selects a set in SA_TP_BO through sa_ot_id. The query lists every key of each
            // safe in that set, with the names of its holding safe and of the safe it points to,
            // and the description of the work permit holding it. The window follows the row_number
            // order.
            strGetList.Append("Select * from (select row_number() over(order by ky.ks_ky_ks_no desc,ky.ks_ky_no desc) Order_Num,ky.ks_ky_ks_no AS KS_KY_KS_NO,bo.sa_tp_nm AS SA_TP_NM,ky.ks_ky_no AS KS_KY_NO,ky.ks_ky_se_ks AS KS_KY_SE_KS,bo2.sa_tp_nm AS SA_TP_NM_NO,ky.ks_ky_pe_no AS KS_KY_PE_NO,sd.wo_sd_de AS WO_SD_DE from SA_KS_KY ky left join SA_TP_BO bo on bo.tp_bo_id=ky.ks_ky_ks_no and bo.sa_ot_id='" + CodeID + "' left join SA_TP_BO bo2 on bo2.tp_bo_id=ky.ks_ky_se_ks and bo2.sa_ot_id='" + CodeID + "' left join SA_WO_SD sd on sd.wo_sd_no_p=ky.ks_ky_pe_no where ky.ks_ky_ks_no in(select bo3.lk_bo_no_p from SA_TP_BO bo3 where sa_ot_id='" + CodeID + "')order by ky.ks_ky_ks_no,ky.ks_ky_no");
            strGetList.Append(") where Order_Num between " + (dgMain.CurrentPageIndex * dgMain.PageSize + 1) + " and " + (dgMain.PageSize * (dgMain.CurrentPageIndex + 1)) + "");

            // The user service serves here only to run raw SQL.
            C_USER_Service _C_USER_Service = new C_USER_Service();
            IList<CascadeKey> result = _C_USER_Service.GetListBySQL<CascadeKey>(strGetList.ToString());
            dgMain.DataSource = result;
            // The count repeats the inner FROM and WHERE without the window.
            object count = _C_USER_Service.GetCountBySQL<object>("select count(1) from SA_KS_KY ky left join SA_TP_BO bo on bo.tp_bo_id=ky.ks_ky_ks_no and bo.sa_ot_id='" + CodeID + "' left join SA_TP_BO bo2 on bo2.tp_bo_id=ky.ks_ky_se_ks and bo2.sa_ot_id='" + CodeID + "' left join SA_WO_SD sd on sd.wo_sd_no_p=ky.ks_ky_pe_no where ky.ks_ky_ks_no in(select bo3.lk_bo_no_p from SA_TP_BO bo3 where sa_ot_id='" + CodeID + "')");
            dgMain.AllowCustomPaging = true;
            dgMain.VirtualItemCount = Convert.ToInt32(count);
        }
        /// <summary>
        /// Row shape of BindCascadeKey_List; the AS aliases in that query match these property
        /// names.
        /// </summary>
        public class CascadeKey
        {
            /// <summary>
            /// 行号
            /// </summary>
            public int Order_Num { get; set; }
            /// <summary>
            ///  [锁匙箱编号]
            /// </summary>
            public string KS_KY_KS_NO { set; get; }
            public string SA_TP_NM { set; get; }
            /// <summary>
            ///  [钥匙编号]
            /// </summary>
            public string KS_KY_NO { set; get; }
            /// <summary>
            ///  [锁匙箱编号]  
            /// </summary>
            public string KS_KY_SE_KS { set; get; }
            public string SA_TP_NM_NO { set; get; }
            /// <summary>
            /// [槽位] 
            /// </summary>
            public string KS_KY_PE_NO { set; get; }
            public string WO_SD_DE { set; get; }

        }



        #endregion

        #region [备用方法]
        /// <summary>
        /// 读出数据，主要用于级联解锁
        /// </summary>
        public string DataStorage(ref DataSet DsKeys, ref DataSet DsKyInKs, ref DataSet DsKyInPe, ref DataSet DsKsIso,
            ref DataSet DsKsInIc)
        {
            // Fills five caller-supplied DataSets that together describe safes, keys, permits and
            // points for cascade unlocking.
            string strConnectString = DBHelper.ConnectString;
            string strSql = "";
            string strResult = "";
            try
            {

                // Every safe of the company with its keys; a safe with no keys appears once with
                // null key columns.
                strSql = @"SELECT SA_LK_BO.LK_BO_NO_P, SA_LK_BO.LK_BO_DE, SA_KS_KY.KS_KY_NO, SA_KS_KY.KS_KY_SE_KS,SA_KS_KY.KS_KY_PE_NO FROM SA_LK_BO LEFT JOIN SA_KS_KY ON SA_LK_BO.LK_BO_NO_P = SA_KS_KY.KS_KY_KS_NO where SA_LK_BO.COMPANY_ID='"
                         + LoginInfo.CompanyCode + "' ORDER BY SA_LK_BO.LK_BO_NO_P, SA_KS_KY.KS_KY_NO";
                // Each query fills its DataSet under its own table name: Keys, KyInKs, KyInPe,
                // KsIso or KsInIc. strResult is overwritten by each call, so on success the method
                // returns what the last call returned.
                strResult = DBHelper.QueryToDataSet(strConnectString, strSql, DsKeys, "Keys");
                // Keys stored in company safes that point at another safe, ordered by the
                // pointed-to safe.
                strSql = @"SELECT SA_KS_KY.KS_KY_SE_KS , SA_KS_KY.KS_KY_KS_NO, SA_KS_KY.KS_KY_NO FROM SA_KS_KY WHERE KS_KY_KS_NO in";
                strSql += @" (select lk_bo_no_p from sa_lk_bo where COMPANY_ID='" + LoginInfo.CompanyCode + @"') and (SA_KS_KY.KS_KY_SE_KS Is Not Null) ORDER BY SA_KS_KY.KS_KY_SE_KS, SA_KS_KY.KS_KY_KS_NO, SA_KS_KY.KS_KY_NO";
                strResult = DBHelper.QueryToDataSet(strConnectString, strSql, DsKyInKs, "KyInKs");
                // Keys held by work permits, with each permit's status text for its workflow
                // version.
                strSql = @"SELECT DISTINCT SA_KS_KY.KS_KY_KS_NO, SA_WO_SD.WO_SD_NO_P, SA_KS_KY.KS_KY_NO, LU_GN_ST.GN_ST_DE, SA_KS_KY.KS_KY_LK FROM (SA_WO_SD INNER JOIN SA_KS_KY ON SA_WO_SD.WO_SD_NO_P = SA_KS_KY.KS_KY_PE_NO) INNER JOIN LU_GN_ST ON SA_WO_SD.WO_SD_ST_NO = LU_GN_ST.GN_ST_ST_P WHERE (((LU_GN_ST.GN_ST_EN)='PE_Permit' and lu_gn_st.gn_st_fl=SA_WO_SD.PE_WF_VE)) ORDER BY SA_KS_KY.KS_KY_KS_NO, SA_KS_KY.KS_KY_NO";
                strResult = DBHelper.QueryToDataSet(strConnectString, strSql, DsKyInPe, "KyInPe");
                // Isolation points of each company safe, with type text and degree text; the RIGHT
                // JOIN keeps points whose degree code has no lookup row.
                strSql = @"SELECT DISTINCT SA_LK_BO.LK_BO_NO_P, LK_KS_IS.KS_IS_PO_NO, SA_IS_PO.IS_PO_DE, SA_IS_PO.IS_PO_EQ, LU_SD_IT.LU_DESC, LU_SD_IC.LU_DESC, LK_KS_IS.KS_IS_LK, LK_KS_IS.KS_IS_KY_NO, LK_KS_IS.KS_IS_OR FROM LU_SD_IC RIGHT JOIN (((SA_LK_BO INNER JOIN LK_KS_IS ON SA_LK_BO.LK_BO_NO_P = LK_KS_IS.KS_IS_KS_NO and SA_LK_BO.company_id='" + LoginInfo.CompanyCode + "') INNER JOIN SA_IS_PO ON LK_KS_IS.KS_IS_PO_NO = SA_IS_PO.IS_PO_NO_P) LEFT JOIN LU_SD_IT ON SA_IS_PO.IS_PO_TY = LU_SD_IT.LU_CODE) ON LU_SD_IC.LU_CODE = LK_KS_IS.KS_IS_SC ORDER BY SA_LK_BO.LK_BO_NO_P, LK_KS_IS.KS_IS_OR";
                strResult = DBHelper.QueryToDataSet(strConnectString, strSql, DsKsIso, "KsIso");
                // Every certificate that names a key safe, across all companies, ordered by safe.
                strSql = @"SELECT SA_SA_IC.SA_IC_KS , SA_SA_IC.SA_IC_NO_P, SA_SA_IC.SA_IC_SC, SA_SA_IC.SA_IC_ST FROM SA_SA_IC WHERE SA_SA_IC.SA_IC_KS IS NOT NULL ORDER BY SA_SA_IC.SA_IC_KS, SA_SA_IC.SA_IC_NO_P";
                strResult = DBHelper.QueryToDataSet(strConnectString, strSql, DsKsInIc, "KsInIc");
            }
            catch (SqlException Sex)
            {
                // Only SqlException is caught. The returned text wraps the error message and
                // source in two global resource strings. Other exceptions reach the caller.
                strResult = (GetGlobalResourceObject("IsoBindHelper.cs", "IsoBind_Error") as string) + Sex.Message + (GetGlobalResourceObject("IsoBindHelper.cs", "IsoBind_Resource") as string) + Sex.Source.ToString();
            }
            return strResult;
        }
        #endregion

        #region [锁匙箱列表]

        public void BindKey_List(RadGrid dgMain, string GetWhere, string CompanyID)
        {
            // Unlike BindSearchIso_KeySafe, deleted safes are not excluded here, so Key_State
            // labels them; safes without a status row are still dropped by the comma join.
            string strQuery = @"select SA_LK_BO.LK_BO_NO_P,LU_KS_ST.LU_DESC ,SA_LK_BO.LK_BO_DE,SA_LK_BO.LK_BO_OR, case when SA_LK_BO.DELETEFLAG = 0 then '' else '已删除'end as Key_State,SA_LK_BO.LK_BO_RV from SA_LK_BO, LU_KS_ST where SA_LK_BO.LK_BO_ST = LU_KS_ST.LU_CODE and SA_LK_BO.COMPANY_ID='" + CompanyID + "' " + GetWhere + " ORDER BY SA_LK_BO.LK_BO_NO_P DESC";
            dgMain.DataSource = (BrateRex.Qx.Extensions.DBHelper.QueryToDataSet(strQuery));
        }
        #endregion

        #region [有关设备y是否判断重复执行隔离的方法]
        /// <summary>
        /// Returns certificate links of the given points, optionally narrowed by status and type.
        /// listST values are joined unquoted and must be numeric literals; eqNos are quoted as
        /// strings. With every filter empty it returns all links.
        /// </summary>
        public IList<ICListByEq> GetListByIS(List<string> listST, string TY, List<string> eqNos)
        {
            string sql = @"SELECT L.IC_IS_PO_NO IC_IS_PO_NO,L.IC_IS_IC_NO IC_IS_IC_NO,S.SA_IC_ST SA_IC_ST,S.SA_IC_TY SA_IC_TY,S.DELETEFLAG DELETEFLAG,S.IC_WF_VE IC_WF_VE FROM LK_IC_IS L 
                                LEFT JOIN SA_SA_IC S ON L.IC_IS_IC_NO = S.SA_IC_NO_P
                                WHERE 1=1 
                            ";
            if (listST != null && listST.Count > 0)
            {
                // For listST {"2","3"} this appends ' AND S.SA_IC_ST IN (2,3)'.
                sql += " AND S.SA_IC_ST IN (" + string.Join(",", listST.ToArray()) + ")";
            }

            if (eqNos != null && eqNos.Count > 0)
            {
                // For eqNos {"P1","P2"} the join yields IN ('P1','P2').
                sql += " AND L.IC_IS_PO_NO IN ('" + string.Join("','", eqNos.ToArray()) + "')";
            }

            if (!string.IsNullOrEmpty(TY))
            {
                // TY compares against a single certificate type code.
                sql += " AND S.SA_IC_TY ='" + TY + "' ";
            }

            C_USER_Service service = new C_USER_Service();
            var datas = service.GetListBySQL<ICListByEq>(sql);
            return datas.Distinct().ToList();
        }
        /// <summary>
        /// Row shape for GetListByIS; the nullable status and flag accept the nulls the LEFT JOIN
        /// can produce.
        /// </summary>
        public class ICListByEq
        {
            public string IC_IS_PO_NO { get; set; }
            public string IC_IS_IC_NO { get; set; }
            public int? SA_IC_ST { get; set; }
            public string SA_IC_TY { get; set; }
            public int? DELETEFLAG { get; set; }
            public string IC_WF_VE { get; set; }
        }
        /// <summary>
        /// 按设备统计隔离证的个数
        /// </summary>
        public Dictionary<String, int> GetICCountByEQ(List<string> types, List<string> eqs, List<string> sts, string companyId, string codeId)
        {
            // Groups live certificates by equipment and maps each equipment number to its count;
            // any failure makes the method return null.
            Dictionary<String, int> dynamics = new Dictionary<string, int>();
            try
            {
                string sql = @"SELECT S.SA_IC_EQ,COUNT(S.SA_IC_NO_P) FROM SA_SA_IC S WHERE 1=1  AND S.DELETEFLAG=0 ";
                // A non-empty codeId narrows the count to that one certificate.
                if (!codeId.IsNullOrEmpty())
                {
                    sql += " AND S.SA_IC_NO_P ='" + codeId + "'";
                }
                if (sts != null && sts.Count > 0)
                {
                    // Status values are spliced unquoted, so they must be numeric literals, as in
                    // GetListByIS.
                    sql += " AND S.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }

                if (eqs != null && eqs.Count > 0)
                {
                    sql += " AND S.SA_IC_EQ IN ('" + string.Join("','", eqs.ToArray()) + "')";
                }

                if (types != null && types.Count > 0)
                {
                    sql += " AND S.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += " GROUP BY S.SA_IC_EQ";
                DataSet ds = DBHelper.QueryToDataSet(sql);

                // Dictionary.Add throws on a repeated key; GROUP BY yields each equipment value
                // once, and any exception turns the whole result into null.
                foreach (DataRow rw in ds.Tables[0].Rows)
                {
                    dynamics.Add(rw[0].ToString(), Convert.ToInt32(rw[1].ToString()));
                }
            }
            catch (Exception)
            {
                dynamics = null;
            }
            return dynamics;
        }
        /// <summary>
        /// 按承运部门统计隔离证的数量
        /// </summary>
        public Dictionary<String, int> GetICCountByAR_LO(List<string> types, List<string> eqs, List<string> sts, string companyId, string codeId)
        {
            // Counts work permits that reference a certificate, grouped by the permit's
            // WO_SD_AR_LO. eqs filters that column; sts and types filter through the joined
            // certificate.
            Dictionary<String, int> dynamics = new Dictionary<string, int>();
            try
            {
                string sql = @"SELECT DA.WO_SD_AR_LO,COUNT(*) FROM (
                    SELECT S.WO_SD_AR_LO,S.WO_SD_IC FROM SA_WO_SD S 
                    LEFT JOIN SA_SA_IC IC ON IC.SA_IC_NO_P = S.WO_SD_IC
                    WHERE 1=1  AND S.DELETEFLAG=0 AND S.WO_SD_IC IS NOT NULL ";

                if (!codeId.IsNullOrEmpty())
                {
                    // Here codeId is a work-permit number, not a certificate number.
                    sql += " AND S.WO_SD_NO_P ='" + codeId + "'";
                }
                if (sts != null && sts.Count > 0)
                {
                    sql += " AND IC.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }

                if (eqs != null && eqs.Count > 0)
                {
                    sql += " AND S.WO_SD_AR_LO IN ('" + string.Join("','", eqs.ToArray()) + "')";
                }

                if (types != null && types.Count > 0)
                {
                    sql += " AND IC.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += ") DA GROUP BY DA.WO_SD_AR_LO";

                DataSet ds = DBHelper.QueryToDataSet(sql);

                foreach (DataRow rw in ds.Tables[0].Rows)
                {
                    // Concatenating with "" converts each cell, DBNull included, to a string
                    // before the key and count are taken.
                    dynamics.Add(rw[0] + "", Convert.ToInt32(rw[1] + ""));
                }



            }
            catch (Exception)
            {
                dynamics = null;
            }
            return dynamics;
        }

        public Dictionary<String, int> GetICCountByISO(List<string> types, List<string> eqs, List<string> sts, string companyId, string codeId)
        {
            Dictionary<String, int> dynamics = new Dictionary<string, int>();
            try
            {
                // Counts links per isolation point. The certificate's DELETEFLAG test in the WHERE
                // also removes links without a certificate row.
                string sql = @"SELECT L.IC_IS_PO_NO,COUNT(L.IC_IS_IC_NO) FROM LK_IC_IS L 
                                LEFT JOIN SA_SA_IC S ON L.IC_IS_IC_NO = S.SA_IC_NO_P
                                WHERE 1=1   AND S.DELETEFLAG=0  ";

                if (!codeId.IsNullOrEmpty())
                {
                    sql += " AND S.SA_IC_NO_P ='" + codeId + "'";
                }
                if (sts != null && sts.Count > 0)
                {
                    sql += " AND S.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }

                if (eqs != null && eqs.Count > 0)
                {
                    // eqs holds isolation point numbers here, matched against the link's point
                    // column.
                    sql += " AND L.IC_IS_PO_NO IN ('" + string.Join("','", eqs.ToArray()) + "')";
                }


                if (types != null && types.Count > 0)
                {
                    sql += " AND S.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += " GROUP BY L.IC_IS_PO_NO";
                DataSet ds = DBHelper.QueryToDataSet(sql);

                foreach (DataRow rw in ds.Tables[0].Rows)
                {
                    dynamics.Add(rw[0].ToString(), Convert.ToInt32(rw[1].ToString()));
                }
            }
            catch (Exception)
            {
                dynamics = null;
            }
            return dynamics;
        }
        #endregion

        #region  [相关查询绑定]

        /// <summary>
        /// 按设备编码查隔离证
        /// </summary>
        public void GetICListByEQ(RadGrid dgMain, List<string> types, string eqs, List<string> sts, string companyId)
        {
            // Exceptions are swallowed here and in the two methods below, leaving the grid with
            // its previous source.
            try
            {
                // The row-numbered query is wrapped in an outer select with no window, so every
                // matching row is returned in rn order. Type and status conditions in the WHERE
                // drop certificates without matching lookup rows.
                string sql = @"SELECT * from (select row_number() over(order by SA_IC_NO_P desc) rn,S.SA_IC_NO_P,L.LU_DESC,T.GN_ST_DE,S.SA_IC_SC,S.SA_IC_KS,S.SA_IC_IS_ID,C.US_NAME SA_IC_IS_DE,S.SA_IC_IS_DA FROM SA_SA_IC S
                    LEFT JOIN LU_SA_CT L ON S.SA_IC_TY=L.LU_CODE
                    LEFT JOIN LU_GN_ST T ON S.SA_IC_ST=T.GN_ST_ST_P
                    LEFT JOIN C_USER C ON S.SA_IC_IS_ID =C.US_CODE
                    WHERE 1=1  AND S.DELETEFLAG=0  AND L.COMPANYID='" + companyId + "' AND  T.GN_ST_EN='PE_IsoCert' and T.GN_ST_FL=S.IC_WF_VE AND T.SYS_ID= '" + companyId + "'";

                if (sts != null && sts.Count > 0)
                {
                    sql += " AND S.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }
                if (!string.IsNullOrEmpty(eqs))
                {
                    // eqs is one equipment number here.
                    sql += " AND S.SA_IC_EQ ='" + eqs + "' ";
                }
                if (types != null && types.Count > 0)
                {
                    sql += " AND S.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += " )";
                dgMain.DataSource = DBHelper.QueryToDataSet(sql);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 按申请人查隔离证
        /// </summary>
        public void GetICListByAR_LO(RadGrid dgMain, List<string> types, string eqs, List<string> sts, string companyId)
        {
            try
            {
                // Same query shape as GetICListByEQ; only the meaning of eqs differs.
                string sql = @"SELECT * from (select row_number() over(order by SA_IC_NO_P desc) rn,S.SA_IC_NO_P,L.LU_DESC,T.GN_ST_DE,S.SA_IC_SC,S.SA_IC_KS,S.SA_IC_IS_ID,C.US_NAME SA_IC_IS_DE,S.SA_IC_IS_DA FROM SA_SA_IC S
                    LEFT JOIN LU_SA_CT L ON S.SA_IC_TY=L.LU_CODE
                    LEFT JOIN LU_GN_ST T ON S.SA_IC_ST=T.GN_ST_ST_P
                    LEFT JOIN C_USER C ON S.SA_IC_IS_ID =C.US_CODE
                    WHERE 1=1  AND S.DELETEFLAG=0  AND L.COMPANYID='" + companyId + "' AND  T.GN_ST_EN='PE_IsoCert' and T.GN_ST_FL=S.IC_WF_VE AND T.SYS_ID= '" + companyId + "'";
                if (sts != null && sts.Count > 0)
                {
                    sql += " AND S.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }

                if (!string.IsNullOrEmpty(eqs))
                {
                    // eqs is matched against WO_SD_AR_LO; a certificate qualifies when some permit
                    // with that value references it.
                    sql += "  AND S.SA_IC_NO_P IN (SELECT DISTINCT SD.WO_SD_IC FROM SA_WO_SD SD WHERE SD.WO_SD_AR_LO  IN ('" + eqs + "')   AND SD.WO_SD_IC IS NOT NULL) ";
                }

                if (types != null && types.Count > 0)
                {
                    sql += " AND S.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += " )";
                dgMain.DataSource = DBHelper.QueryToDataSet(sql);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 按隔离查状态查隔离证
        /// </summary>
        public void GetICListByISO(RadGrid dgMain, List<string> types, string eqs, List<string> sts, string companyId)
        {

            try
            {
                // Same query shape again, with the type lookup aliased CT.
                string sql = @" SELECT * from (select row_number() over(order by SA_IC_NO_P desc) rn,S.SA_IC_NO_P,CT.LU_DESC,T.GN_ST_DE,S.SA_IC_SC,S.SA_IC_KS,S.SA_IC_IS_ID,C.US_NAME SA_IC_IS_DE,S.SA_IC_IS_DA FROM SA_SA_IC S 
                                LEFT JOIN LU_SA_CT CT ON S.SA_IC_TY=CT.LU_CODE
                                LEFT JOIN LU_GN_ST T ON S.SA_IC_ST=T.GN_ST_ST_P
                                LEFT JOIN C_USER C ON S.SA_IC_IS_ID =C.US_CODE
                                WHERE 1=1  AND S.DELETEFLAG=0  AND CT.COMPANYID='" + companyId + "' AND  T.GN_ST_EN='PE_IsoCert' and T.GN_ST_FL=S.IC_WF_VE AND T.SYS_ID= '" + companyId + "'";
                if (sts != null && sts.Count > 0)
                {
                    sql += " AND S.SA_IC_ST IN (" + string.Join(",", sts.ToArray()) + ")";
                }

                if (!string.IsNullOrEmpty(eqs))
                {
                    // eqs is an isolation point number; a certificate qualifies when it has a link
                    // to that point.
                    sql += " AND S.SA_IC_NO_P IN (SELECT L.IC_IS_IC_NO FROM LK_IC_IS L WHERE L.IC_IS_PO_NO ='" + eqs + "')";
                }
                if (types != null && types.Count > 0)
                {
                    sql += " AND S.SA_IC_TY IN ('" + string.Join("','", types.ToArray()) + "')";
                }
                sql += " )";
                dgMain.DataSource = DBHelper.QueryToDataSet(sql);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region [挂牌信息查询方法]
        public void GetAPList(RadGrid dgMain, string GetWhere, string company_id)
        {
            // GetWhere goes inside the derived table after the joins and must carry its own WHERE;
            // the closing parenthesis is already part of sqlStr.
            string sqlStr = @"SELECT * FROM (select row_number() over(order by L.EQ_AP_EQ_NO desc,L.EQ_AP_PO_NO desc) Order_Num, L.EQ_AP_EQ_NO,A.EQ_MA_DE EQ_AP_EQ_NM,L.EQ_AP_PO_NO,S.IS_PO_DE,S.IS_PO_TY,T.LU_DESC IS_PO_TY_DE,S.IS_PO_CO,C.LU_DESC IS_PO_CO_DE FROM LK_EQ_AP L 
                            LEFT JOIN SA_IS_PO S ON L.EQ_AP_PO_NO=S.IS_PO_NO_P
                            LEFT JOIN CM_EQ_MA A ON L.EQ_AP_EQ_NO=A.EQ_MA_NO_P
                            LEFT JOIN LU_SD_IT T ON S.IS_PO_TY=T.LU_CODE
                            LEFT JOIN LU_SD_IC C ON S.IS_PO_CO=C.LU_CODE
                        {0})".FormatWith(GetWhere);

            // The window wraps sqlStr from outside: page index 0 with size 20 reads rows 1 to 20.
            DataSet SrDs = DBHelper.QueryToDataSet(sqlStr + " where Order_Num between " + (dgMain.CurrentPageIndex * dgMain.PageSize + 1) + " and " + (dgMain.PageSize * (dgMain.CurrentPageIndex + 1)));
            // The count wraps the same derived table, so it counts exactly the rows the window
            // numbers.
            var count = DBHelper.QueryData("SELECT count(1) FROM (" + sqlStr + ")");
            int i_count = Convert.ToInt32(count);
            dgMain.DataSource = SrDs;
            //Count
            dgMain.AllowCustomPaging = true;  //这行是必须的
            dgMain.VirtualItemCount = i_count;
        }
        #endregion

        #region [作业票数据]
        /// <summary>
        /// 获取隔离证作业票
        /// </summary>
        public IList<DataEqByBill> GetBillDataByIC(string companyId, string states, string codeID)
        {
            List<DataEqByBill> list = new List<DataEqByBill>();
            StringBuilder sSql = new StringBuilder();
            try
            {
                // An empty codeID lists every live certificate of the company; otherwise only that
                // certificate. Each row pairs equipment (EQ_NO) with certificate (BILLNO).
                if (codeID.IsNullOrEmpty()) sSql.AppendFormat("SELECT S.SA_IC_EQ EQ_NO ,S.SA_IC_NO_P BILLNO FROM SA_SA_IC S WHERE 1=1  AND S.DELETEFLAG=0 AND S.COMPANY_ID='{0}'", companyId);
                else sSql.AppendFormat("SELECT S.SA_IC_EQ EQ_NO ,S.SA_IC_NO_P BILLNO FROM SA_SA_IC S WHERE 1=1  AND S.DELETEFLAG=0 AND S.COMPANY_ID='{0}' and  SA_IC_NO_P='{1}'", companyId, codeID);
                if (!string.IsNullOrEmpty(states))
                {
                    // states is spliced into IN (...) as given, so it must already be a
                    // comma-separated literal list such as '2,3'.
                    sSql.Append(@" AND S.SA_IC_ST IN ({0}) ".FormatWith(states));
                }
                C_USER_Service _C_user_Service = new C_USER_Service();
                list = _C_user_Service.GetListBySQL<DataEqByBill>(sSql.ToString()).ToList();
            }
            catch (Exception)
            {
                // Any failure returns null rather than an empty list.
                list = null;
            }
            return list;
        }
        /// <summary>
        /// 按隔离查询隔离证作业票
        /// </summary>
        public IList<DataEqByBill> GetBillDataByISO(string companyId, string states, string codeID)
        {
            List<DataEqByBill> list = new List<DataEqByBill>();
            try
            {
                StringBuilder sSql = new StringBuilder();
                // Same as GetBillDataByIC but one row per certificate link, with the isolation
                // point number in EQ_NO.
                if (codeID.IsNullOrEmpty()) sSql.AppendFormat(@"SELECT L.IC_IS_PO_NO EQ_NO,S.SA_IC_NO_P BILLNO FROM LK_IC_IS L   
                                    LEFT JOIN SA_SA_IC S ON S.SA_IC_NO_P =L.IC_IS_IC_NO
                                    WHERE  S.DELETEFLAG=0 AND S.COMPANY_ID='{0}'  ", companyId);
                else sSql.AppendFormat(@"SELECT L.IC_IS_PO_NO EQ_NO,S.SA_IC_NO_P BILLNO FROM LK_IC_IS L   
                                    LEFT JOIN SA_SA_IC S ON S.SA_IC_NO_P =L.IC_IS_IC_NO
                                    WHERE  S.DELETEFLAG=0 AND S.COMPANY_ID='{0}' and IC_IS_IC_NO='{1}' ", companyId, codeID);
                if (!string.IsNullOrEmpty(states))
                {
                    // states is spliced into IN (...) as given, as in GetBillDataByIC.
                    sSql.Append(@" AND S.SA_IC_ST IN ({0}) ".FormatWith(states));
                }
                C_USER_Service _C_user_Service = new C_USER_Service();
                list = _C_user_Service.GetListBySQL<DataEqByBill>(sSql.ToString()).ToList();
            }
            catch (Exception)
            {
                // Any failure returns null rather than an empty list.
                list = null;
            }
            return list;
        }
        #endregion
    }
}
