/*
 * Copies and adds isolation-measure rows for an isolation certificate page, reporting failures as
 * returned or ref error strings rather than thrown exceptions. GetCopyIC appends a certificate's
 * measures to a template's measure list, numbering them after the template's highest order. The
 * two order helpers return one more than the highest order of non-deleted rows, or 1 when there
 * are none. SaveEQ_ISOtoIC collects the measures linked to a piece of equipment and hands them to
 * a list overload of SaveISOToIC in one batch. The single-measure SaveISOToIC builds one
 * certificate measure row from its isolation point, saves it, may add a paired action row, and
 * logs the insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Telerik.Web.UI;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Together;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate : System.Web.UI.Page
    {
        #region 复制

        /// <summary>
        /// Returns an empty string on success and the exception message on failure; strIC_No names
        /// the template that receives rows and ICCode the certificate whose measures are copied.
        /// </summary>
        public string GetCopyIC(string strIC_No, string ICCode, string strCompanyID)
        {
            string str_All = "";
            var tpIsoService = new LK_IC_TP_IS_Service();
            try
            {
                var icIsoService = new LK_IC_IS_Service(strCompanyID);
                var listc = new List<LK_IC_TP_IS>();
                // Source rows are sorted by their own order so the copies keep the certificate's
                // sequence even though they are renumbered.
                var lsicis = from o in icIsoService.GetList(o => o.IC_IS_IC_NO == ICCode, null, 10, null)
                             orderby o.IC_IS_OR
                             select o;

                var lis_tp = from a in tpIsoService.GetList(a => a.IC_TP_IS_IC_NO == strIC_No && a.DELETEFLAG == 0, null, 10, null)
                             orderby a.IC_TP_IS_OR
                             select a;
                // Materialised once so the emptiness check and Max below enumerate the same
                // result.
                var tp_lis = lis_tp.ToList();

                int lastOrder = 0;
                // An empty template keeps lastOrder at 0, so the first copied row gets order 1.
                if (tp_lis.FirstOrDefault() != null)
                {
                    int? maxOrder = tp_lis.Max(a => a.IC_TP_IS_OR);
                    lastOrder = maxOrder.HasValue ? maxOrder.Value : 0;
                }
                // New rows continue after the existing ones: template orders 1, 2, 5 give
                // lastOrder 5, and three copied measures get 6, 7 and 8.
                int order = lastOrder + 1;

                foreach (var item in lsicis)
                {
                    var model = new LK_IC_TP_IS();
                    model.IC_TP_IS_IC_NO = strIC_No;
                    model.IC_TP_IS_PO_NO = item.IC_IS_PO_NO;
                    model.IC_TP_IS_DE = item.IC_IS_DE;
                    model.IC_TP_IS_OR = order;
                    model.IC_TP_IS_SC = item.IC_IS_SC;
                    model.DELETEFLAG = 0;
                    model.CM_TIMESTAMP = 0;
                    // The creator is carried over from the source row, while the creation time is
                    // the moment of copying.
                    model.SY_IB = item.SY_IB;
                    model.SY_IS = DateTime.Now;

                    listc.Add(model);
                    order++;
                }

                // All copies are written in a single Add call after the loop, so an exception
                // while building the list saves nothing.
                tpIsoService.Add(listc, true);
            }
            catch (Exception ex)
            {
                // The exception text becomes the return value; callers test for an empty string to
                // detect success.
                str_All = ex.Message;
            }


            return str_All;



        }


        /// <summary>
        /// 查询图标签中最大排序
        /// </summary>
        /// <returns></returns>
        private bool GetIcTemplate_IsoOrder(string strIcCo,ref int iMaxOrder)
        {
            // Stays 0 when no non-deleted rows exist, or when every order is null, so iMaxOrder
            // becomes 1.
            int iNO = 0;
            var tpIsoService = new LK_IC_TP_IS_Service();
            IList<LK_IC_TP_IS> ltpis = tpIsoService.GetList(a => a.IC_TP_IS_IC_NO == strIcCo && a.DELETEFLAG == 0, null,
                                                             10, null);
            if (ltpis.FirstOrDefault() != null)
            {
                int? maxOrder = ltpis.Max(a => a.IC_TP_IS_OR);
                iNO = maxOrder.HasValue ? maxOrder.Value : 0;
            }

            // Gives the next free order, not the current maximum: orders 2 and 4 yield 5. The
            // method always returns true.
            iMaxOrder = iNO + 1;

            return true;
        }
        #endregion

        #region 电站图标签
        /// <summary>
        /// 查询电站票中最大排序
        /// </summary>
        /// <returns></returns>
        private bool GetKs_IsoPointOrder(string strKsCo,ref int iMaxOrder)
        {
            // Same scheme as the template helper, applied to station ticket rows: highest
            // non-deleted order plus one, or 1 when there are none.
            int iNO = 0;
            var ksIsoService = new LK_KS_IS_Service();
            IList<LK_KS_IS> ltKsIS = ksIsoService.GetList(a => a.KS_IS_KS_NO == strKsCo && a.DELETEFLAG == 0, null, 10, null);
            if (ltKsIS.FirstOrDefault() != null)
            {
                int? maxOrder = ltKsIS.Max(a => a.KS_IS_OR);
                iNO = maxOrder.HasValue ? maxOrder.Value : 0;
            }

            iMaxOrder = iNO + 1;

            return true;
        }
        #endregion

        #region 电气图标签
        /// <summary>
        /// 查询电气中相关安措票
        /// 自动加入到图标签中
        /// </summary>
        public void SaveEQ_ISOtoIC(string strIcCo, string strEqCo, string strUserID, string strCompanyID, ref string strErr)
        {
            // Any exception, including one from SaveISOToIC, ends in the outer catch, which
            // appends a fixed code to strErr and keeps any text already there.
            try
            {
                IList<LK_EQ_IS> ltEqIS = new List<LK_EQ_IS>();
                var ltEqIsService = new LK_EQ_IS_Service();
                try
                {
                    // The predicate starts from an always-true expression and is narrowed to one
                    // equipment number, non-deleted rows and one company.
                    Expression<Func<LK_EQ_IS, bool>> whereEqIS = Extend<LK_EQ_IS>.TrueExpr;
                    whereEqIS = whereEqIS.And(a => a.EQ_IS_EQ_NO == strEqCo);
                    whereEqIS = whereEqIS.And(a => a.DELETEFLAG == 0);
                    whereEqIS = whereEqIS.And(a => a.COMPANYID == strCompanyID);
                    ltEqIS = ltEqIsService.GetList(whereEqIS, null, 10, null).OrderBy(o => o.EQ_IS_ID).ToList();
                }
                catch
                {
                    // Fallback raw query with the same filters and order; single quotes in both
                    // values are doubled before being placed in the SQL string, and null values
                    // become empty.
                    string sqlEqIS = string.Format("select * from LK_EQ_IS where DELETEFLAG=0 and EQ_IS_EQ_NO='{0}' and COMPANYID='{1}' order by EQ_IS_ID", (strEqCo ?? "").Replace("'", "''"), (strCompanyID ?? "").Replace("'", "''"));
                    ltEqIS = ltEqIsService.GetList(sqlEqIS);
                }
                // With no linked measures nothing is saved and strErr is left unchanged.
                if (ltEqIS.FirstOrDefault() != null)
                {
                    var serviceIsoPo = new SA_IS_PO_Service();
                    string strDefaultQF = string.Empty;
                    // A configured signing state takes precedence; only when it is empty is the
                    // company default used, and the chosen value is applied to every row built
                    // below.
                    string cfg_default_qf = BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "PE_Check_QFState");
                    //获取发起人默认签发状态配置
                    if (!string.IsNullOrEmpty(cfg_default_qf))
                    {
                        strDefaultQF = cfg_default_qf;//配置签发状态
                    }
                    else { strDefaultQF = BrateRex.Qx.Together.Helper.GetDefaultQF(strCompanyID); }//获取签发状态

                    var strArrayTemp = ltEqIS.Select(o => o.EQ_IS_PO_NO).ToArray();
                    // Isolation points for all linked measures are fetched in one call and then
                    // matched in memory per item.
                    IList<SA_IS_PO> lstIsoPointTemp = serviceIsoPo.GetList(strArrayTemp, strCompanyID);

                    List<ICListTemp> lstIC_IS_Temp = new List<ICListTemp>();
                    foreach (var item in ltEqIS)
                    {
                        string strIS = item.EQ_IS_PO_NO;

                        // Measures whose point number finds no point for this company are skipped
                        // and add no row.
                        SA_IS_PO objPointTemp = lstIsoPointTemp.Where(a => a.IS_PO_NO_P == strIS && a.COMPANY_ID == strCompanyID).FirstOrDefault();
                        if (objPointTemp != null)
                        {
                            string strIC_IS_DE = objPointTemp.IS_PO_DE;
                            string strIC_IS_PO_NO = item.EQ_IS_PO_NO;
                            string strSC = "";
                            // The equipment link's own scope wins; the point's IS_PO_CO is used
                            // only when the link leaves it empty.
                            if (!string.IsNullOrEmpty(item.EQ_IS_SC))
                            {
                                strSC = item.EQ_IS_SC;
                            }
                            else
                            {
                                strSC = objPointTemp.IS_PO_CO;
                            }
                            ICListTemp modelIC_IS_Temp = new ICListTemp();
                            modelIC_IS_Temp.IC_IS_IC_NO = strIcCo;
                            modelIC_IS_Temp.IC_IS_PO_NO = strIC_IS_PO_NO;
                            modelIC_IS_Temp.IC_IS_SC = strSC;
                            modelIC_IS_Temp.SY_IB = strUserID;
                            modelIC_IS_Temp.IC_IS_PO_QF = strDefaultQF;
                            modelIC_IS_Temp.IC_IS_DE = strIC_IS_DE;
                            lstIC_IS_Temp.Add(modelIC_IS_Temp);
                        }
                    }

                    // This switch is read with the logged-in company code, not strCompanyID; when
                    // set, one fixed point is appended after all linked measures.
                    string str_AddDefaultISO = BrateRex.Qx.Together.Helper.PE_Config_Cancel(LoginInfo.CompanyCode, "PE_AddDefaultISO");
                    if (!string.IsNullOrEmpty(str_AddDefaultISO))
                    {
                        var objIsoPointModel = serviceIsoPo.GetOne("00UAA00WL001", strCompanyID);
                        ICListTemp modelIC_IS_Temp = new ICListTemp();
                        modelIC_IS_Temp.IC_IS_IC_NO = strIcCo;
                        modelIC_IS_Temp.IC_IS_PO_NO = "00UAA00WL001";
                        modelIC_IS_Temp.IC_IS_SC = objIsoPointModel.IS_PO_CO;
                        modelIC_IS_Temp.SY_IB = strUserID;
                        modelIC_IS_Temp.IC_IS_PO_QF = strDefaultQF;
                        modelIC_IS_Temp.IC_IS_DE = objIsoPointModel.IS_PO_DE;
                        lstIC_IS_Temp.Add(modelIC_IS_Temp);
                    }


                    // The list overload saves the collected rows; a non-empty result is passed
                    // back to the caller through strErr.
                    strErr = SaveISOToIC(lstIC_IS_Temp, strIcCo);
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        return;
                    }

                }
            }
            catch (Exception)
            {
                strErr += "err:865";
            }
        }
        #endregion

        #region 自动添加安措票


        /// <summary>
        /// 保存安措到图标签
        /// </summary>
        /// <param name="strIcCo">图标签编号</param>
        /// <param name="strIsoCo">安全措施编号</param>
        /// <param name="strUserID"></param>
        public string SaveISOToIC(string strIcCo, string strIsoCo, string strUserID, string strCompanyID, string IC_IS_PO_QF = null, string strTL = null)
        {
            // The returned error text is empty on success; it may also come from AutoSaveDXToIC.
            string str_Error = string.Empty;
            string sc = string.Empty;
            DateTime sj = DateTime.Now;
            // A value like "P1*H7" is split into point "P1" and HA id "H7"; without exactly one
            // '*' the whole string is used as the point number.
            string[] HA_ID = strIsoCo.Split(new char[] { '*' });
            if (HA_ID.Length == 2)
                strIsoCo = HA_ID[0];
            LK_IC_IS model = new LK_IC_IS();

            try
            {
                var serviceIC_IS = new LK_IC_IS_Service(strCompanyID);
                var serviceIsoPo = new SA_IS_PO_Service();
                var serviceEQ = new CM_EQ_MA_Service();
                // Only one row per certificate and point is inserted; an existing row is at most
                // updated with the HA id.
                var modelTemp = serviceIC_IS.GetOne(a => a.IC_IS_IC_NO == strIcCo && a.IC_IS_PO_NO == strIsoCo);

                if (modelTemp == null)
                {
                    string strDE = string.Empty;
                    var objIsoPointModel = serviceIsoPo.GetOne(strIsoCo, strCompanyID);
                    if (objIsoPointModel != null)
                    {
                        // For point types found in this list, the scope is taken from an existing
                        // measure row for the same point whose IC_IS_LK is 0 or -1, in any
                        // certificate; otherwise it is the point's IS_PO_CO. A point with an empty
                        // type leaves sc empty.
                        string strList = BrateRex.Qx.Together.Helper.ISTY_JDZ(LoginInfo.CompanyCode);
                        if (!string.IsNullOrEmpty(objIsoPointModel.IS_PO_TY))
                        {
                            if (strList.Contains(objIsoPointModel.IS_PO_TY))
                            {
                                var curJDTempModel = new BrateRex.Qx.IsoCert.Service.LK_IC_IS_Service(LoginInfo.CompanyCode).GetOne(o => o.IC_IS_PO_NO == strIsoCo && (o.IC_IS_LK == 0 || o.IC_IS_LK == -1));
                                if (curJDTempModel != null)
                                {
                                    sc = curJDTempModel.IC_IS_SC;
                                }
                                else
                                {
                                    sc = "";
                                }
                            }
                            else
                            {
                                sc = objIsoPointModel.IS_PO_CO;
                            }
                        }

                        strDE = objIsoPointModel.IS_PO_DE;
                        if (string.IsNullOrEmpty(strDE))
                        {
                            // An empty point description falls back to the equipment description
                            // for the same number.
                            strDE = serviceEQ.GetEQ_DE(strIsoCo, strCompanyID);
                        }

                        int intMaxOr = 0;
                        // intMaxOr is filled through ref and is used below both for moving the
                        // default measures and as the order when PEIso_IsMethod is set.
                        GetIc_IsoPointOrder(strIcCo, ref intMaxOr, strCompanyID);
                        string str_AddDefaultISO = BrateRex.Qx.Together.Helper.PE_Config_Cancel(LoginInfo.CompanyCode, "PE_AddDefaultISO");
                        if (!string.IsNullOrEmpty(str_AddDefaultISO))
                        {
                            var lis_DefaultISO = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "PE_DefaultISO");

                            // Default measures are renumbered into the top of the range: intMaxOr
                            // 10 with two defaults gives 8, and the defaults found get 9 and 10.
                            // Defaults absent from the certificate do not consume a number.
                            intMaxOr -= lis_DefaultISO.Count();
                            int orderDefault = intMaxOr + 1;
                            foreach (var item in lis_DefaultISO)//将默认安措移动到最前面
                            {
                                var model_Icis_default = serviceIC_IS.GetOne(a => a.IC_IS_IC_NO == strIcCo && a.IC_IS_PO_NO == item);
                                if (model_Icis_default != null)
                                {
                                    model_Icis_default.IC_IS_OR = orderDefault;
                                    serviceIC_IS.Update(model_Icis_default, true);
                                    orderDefault++;
                                }
                            }

                        }

                        model.DELETEFLAG = 0;
                        model.IC_IS_LK = 0;
                        model.IC_IS_IC_NO = strIcCo;
                        model.IC_IS_PO_NO = strIsoCo;
                        model.IC_IS_DE = strDE;
                        // Scope and type descriptions are looked up from code tables so the row
                        // stores readable text alongside the codes.
                        model.IC_IS_SC_DE = SC<LU_SD_IC_Service>.I.GetDE(sc, strCompanyID);
                        model.IC_IS_TY_DE = SC<LU_SD_IT_Service>.I.GetDE(objIsoPointModel.IS_PO_TY, strCompanyID);
                        model.IC_IS_TY = objIsoPointModel.IS_PO_TY;
                        model.IC_FR_ST = objIsoPointModel.IS_PO_CU_ST == null ? "" : objIsoPointModel.IS_PO_CU_ST;//填写生效状态
                        // Signing state precedence: configured value, then the IC_IS_PO_QF
                        // argument, then the company default.
                        string cfg_default_qf = BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "PE_Check_QFState");
                        //获取发起人默认签发状态配置
                        if (!string.IsNullOrEmpty(cfg_default_qf))
                        {

                            model.IC_IS_PO_QF = cfg_default_qf;//配置签发状态
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(IC_IS_PO_QF))
                                model.IC_IS_PO_QF = BrateRex.Qx.Together.Helper.GetDefaultQF(strCompanyID);
                            else
                                model.IC_IS_PO_QF = IC_IS_PO_QF;
                        }//获取签发状态

                        model.PE_TL_NO = strTL;//添加票类来源
                        bool isMethod = BrateRex.Qx.Together.Helper.PE_Check_bool(strCompanyID, "PEIso_IsMethod");
                        // Without the method flag the order counts rows on this certificate with
                        // the same ticket-type source, before this insert: three such rows give
                        // order 4.
                        if (!isMethod)
                        {
                            //获取排序号
                            int intOR = serviceIC_IS.GetCount(a => a.IC_IS_IC_NO == strIcCo && a.PE_TL_NO == strTL) + 1;
                            model.IC_IS_OR = intOR;
                        }
                        else
                        {
                            model.IC_IS_OR = intMaxOr;
                        }
                        
                        model.IC_IS_SC = sc;
                        model.SY_IB = strUserID;
                        model.SY_IS = sj;

                        // The HA id is only recorded when the input held exactly one '*'.
                        if(HA_ID.Length == 2)
                            model.HA_EQ_ID = HA_ID[1];

                        serviceIC_IS.Add(model);

                        //自动保存动作票
                        if (objIsoPointModel != null && HA_ID.Length != 2)
                        {
                            LU_SD_IT lu_sd_it_One = new LU_SD_IT_Service().GetOne(o => o.LU_CODE == objIsoPointModel.IS_PO_TY && o.COMPANYID == strCompanyID);
                            // A paired exit row is created only for item types whose table row has
                            // SD_IT_TY 0 and DX_IT_TY 2, and never for inputs that carried an HA
                            // id.
                            if (lu_sd_it_One != null && lu_sd_it_One.SD_IT_TY == 0 && lu_sd_it_One.DX_IT_TY == 2)
                            {
                                //如果添加的票类之前存在发起票的关系就自动保存一条一样的退出票
                                str_Error = AutoSaveDXToIC(strIcCo, strIsoCo, strUserID, strCompanyID, IC_IS_PO_QF);

                            }  
                        }
                    }
                }
                else
                {
                    //更新安措当HA_ID有值
                    if (strIsoCo == HA_ID[0] && HA_ID.Length == 2)
                    {
                        modelTemp.HA_EQ_ID = HA_ID[1];
                        serviceIC_IS.Update(modelTemp, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Appended rather than assigned, so text from AutoSaveDXToIC is kept in front of
                // the exception message.
                str_Error += ex.Message;
            }

            // The insert is logged only when no error text was produced and the measure was filled
            // for saving; a point the certificate already holds or an unknown point is not logged.
            if (string.IsNullOrEmpty(str_Error) && model.IC_IS_IC_NO != null)
            {
                // Logs the model with the same timestamp stored in SY_IS, under the logged-in
                // company code.
                IC_IS_MonitoringThread.IC_IS_MonitoringInfo(model, sj, strUserID, "Insert", LoginInfo.CompanyCode, null, null);
            }
            return str_Error;
        }

        #endregion
    }
}
