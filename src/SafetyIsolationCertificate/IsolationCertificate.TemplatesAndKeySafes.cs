/*
 * Maintains the link rows that attach isolation measures to tickets, ticket templates and survey
 * sheets, and the equipment link row on a survey sheet. Each public method creates its own service
 * objects, reads the rows it needs, then adds, updates or deletes them one at a time. Every method
 * reports its outcome as a string: empty means success, otherwise it carries a message, usually
 * the caught exception text. SaveIsoFromEqAndSubEqToICTemplate drives CopyIsoFromEqToIcTp for a
 * main equipment and then its sub-equipment. The two delete methods re-sequence the order values
 * of the rows left behind.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Together;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.GroundWire.HelperInfo;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate : System.Web.UI.Page
    {
        #region 隔离措施

        #region 删除

        /// <summary>
        /// 从工作票删除隔离措施
        /// </summary>
        /// <param name="strIcCo">工作票号</param>
        /// <param name="strIsoCo">隔离措施号</param>
        /// <param name="companyId">厂站</param>
        /// <returns></returns>
        public string DeleteIsoFromIC(string strIcCo, string strIsoCo,string companyId)
        {
            //工作成功的标志
            var strReturn = "";
            // Exceptions from any service are caught and their message appended to the return
            // value, so callers must test for a non-empty string instead of catching.
            try
            {
                // Only the ticket link service is constructed with companyId; the other two
                // services here take no company.
                LK_IC_IS_Service objLK_IC_IS_Service = new LK_IC_IS_Service(companyId);

                LK_KS_IS_Service objLK_KS_IS_Service = new LK_KS_IS_Service();

                SA_SA_IC_Service objSA_SA_IC_Service = new SA_SA_IC_Service();

                // Ordering by IC_IS_OR makes the first row of the re-read list at the end the
                // lowest-ordered one, which is what gets passed to ChangeIC_IS_OR.
                var orderBy = OrderBy.FromString("IC_IS_OR");
                // Only rows of this ticket with DELETEFLAG 0 are read.
                var lisLkIcIs = objLK_IC_IS_Service.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0, null, 10, orderBy);
                if (lisLkIcIs.FirstOrDefault() != null)
                {
                    // If several live rows carry the same measure number, only the first in
                    // IC_IS_OR order is deleted.
                    var _lk_ic_is_One = lisLkIcIs.Where(a => a.IC_IS_PO_NO == strIsoCo).FirstOrDefault();
                    if (_lk_ic_is_One != null)
                    {
                        //日志记录用的副本
                        var lk = new LK_IC_IS();
                        // The values are copied before Delete so the log call that follows the
                        // deletion still has them.
                        lk.IC_IS_IC_NO = _lk_ic_is_One.IC_IS_IC_NO;
                        lk.IC_IS_PO_NO = _lk_ic_is_One.IC_IS_PO_NO;
                        lk.IC_IS_KY_NO = _lk_ic_is_One.IC_IS_KY_NO;
                        lk.IC_IS_LK = _lk_ic_is_One.IC_IS_LK;
                        lk.IC_IS_OR = _lk_ic_is_One.IC_IS_OR;
                        lk.IC_IS_PO_QF = _lk_ic_is_One.IC_IS_PO_QF;
                        lk.IC_IS_SC = _lk_ic_is_One.IC_IS_SC;
                        lk.IC_IS_ST = _lk_ic_is_One.IC_IS_ST;
                        lk.LK_GL_US = _lk_ic_is_One.LK_GL_US;
                        // Only measures whose IC_IS_TY is contained in the value from
                        // Helper.ISTY_JDZ for the login company take part in the address status
                        // check below.
                        var strTyJdz = Helper.ISTY_JDZ(LoginInfo.CompanyCode);
                        if (!string.IsNullOrEmpty(_lk_ic_is_One.IC_IS_TY) && strTyJdz.Contains(_lk_ic_is_One.IC_IS_TY))
                        {
                            // Counts other live rows with IC_IS_LK of -1 or 0 on the same address
                            // IC_IS_SC: first rows for other measures, then this measure on other
                            // tickets. E.g. if another ticket still holds this measure with
                            // IC_IS_LK 0, the count is 1 and the status is left unchanged.
                            var iCount_IS_JDZ = objLK_IC_IS_Service.GetCount(a => a.IC_IS_PO_NO != strIsoCo && a.DELETEFLAG == 0 && (a.IC_IS_LK == -1 || a.IC_IS_LK == 0) && a.IC_IS_SC == _lk_ic_is_One.IC_IS_SC);
                            iCount_IS_JDZ += objLK_IC_IS_Service.GetCount(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO != strIcCo && a.DELETEFLAG == 0 && (a.IC_IS_LK == -1 || a.IC_IS_LK == 0) && a.IC_IS_SC == _lk_ic_is_One.IC_IS_SC);
                            // ChangeUS_ST runs before Delete, so if Delete throws, the status
                            // change has still happened and only the error text is returned.
                            if (iCount_IS_JDZ == 0)
                                SC<GWHelper>.I.ChangeUS_ST(_lk_ic_is_One.IC_IS_SC, LoginInfo.CompanyCode, "13");//隔离措施解锁，现场地址解锁
                        }
                        objLK_IC_IS_Service.Delete(_lk_ic_is_One, true);
                        //日志记录
                        IC_IS_MonitoringThread.IC_IS_MonitoringInfo(lk, DateTime.Now, LoginInfo.UserId, "Delete", LoginInfo.CompanyCode);
                        #region 同步删除勘察单的隔离措施

                        // The SA_SA_IC row links this ticket to a survey sheet through SA_IC_KS;
                        // the survey sheet's link row for the same measure is deleted as well.
                        var _SA_Sa_Ic = objSA_SA_IC_Service.GetOne(o => o.SA_IC_NO_P == strIcCo);
                        if (_SA_Sa_Ic != null)
                        {
                            var strSqCo = _SA_Sa_Ic.SA_IC_KS;
                            if (strSqCo != "")
                            {
                                //勘察单隔离措施
                                var _lk_ks_is_One = objLK_KS_IS_Service.GetOne(o => o.KS_IS_KS_NO == strSqCo && o.KS_IS_PO_NO == strIsoCo);
                                if (_lk_ks_is_One != null)
                                {
                                    objLK_KS_IS_Service.Delete(_lk_ks_is_One, true);
                                }
                            }
                        }
                        #endregion
                    }
                }

                //排序
                var listLk_Ic_Is = objLK_IC_IS_Service.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0, null, 10, orderBy);
                // This re-read and the ChangeIC_IS_OR call with "1" for the lowest-ordered
                // remaining row run even when no row matched strIsoCo.
                if (listLk_Ic_Is.Count > 0)
                    ChangeIC_IS_OR("1", listLk_Ic_Is[0].IC_IS_PO_NO, listLk_Ic_Is[0].IC_IS_IC_NO, companyId);
            }
            catch (Exception ex)
            {
                //工作失败的标志
                strReturn = strReturn + ex.Message;
            }
            // An empty string means the delete and re-sequencing completed.
            return strReturn;
        }

        /// <summary>
        /// 从工作票模版删除隔离措施
        /// </summary>
        /// <param name="strIcCo">工作票模版号</param>
        /// <param name="strIsoCo">隔离措施号</param>
        /// <returns></returns>
        public string DeleteIsoFromICTemplate(string strIcCo, string strIsoCo)
        {
            //工作成功的标志
            var strReturn = "";
            // The deleted row's order is kept so the rows after it can be shifted down to close
            // the gap.
            var intOr = 0;
            try
            {
                LK_IC_TP_IS_Service objLK_IC_TP_IS_Service = new LK_IC_TP_IS_Service();

                // Template rows are read without ordering; the renumbering below does not depend
                // on list order.
                var lisIcTpIs = objLK_IC_TP_IS_Service.GetList(a => a.IC_TP_IS_IC_NO == strIcCo && a.DELETEFLAG == 0);
                if (lisIcTpIs.FirstOrDefault() != null)
                {
                    var _lk_ic_is_One = lisIcTpIs.Where(a => a.IC_TP_IS_PO_NO == strIsoCo).FirstOrDefault();
                    if (_lk_ic_is_One != null)
                    {
                        // A null order counts as 0.
                        intOr = _lk_ic_is_One.IC_TP_IS_OR == null ? 0 : _lk_ic_is_One.IC_TP_IS_OR.Value;

                        objLK_IC_TP_IS_Service.Delete(_lk_ic_is_One, true);

                        // Example: remaining orders 1, 3, 4 after deleting order 2 become 1, 2, 3;
                        // rows at or below the deleted order are untouched. If the deleted row had
                        // a null order (0), every row with a positive order moves down by one.
                        var lisIcTpIsLeft = objLK_IC_TP_IS_Service.GetList(a => a.IC_TP_IS_IC_NO == strIcCo && a.DELETEFLAG == 0);
                        if (lisIcTpIsLeft.FirstOrDefault() != null)
                        {
                            foreach (var dr in lisIcTpIsLeft)
                            {
                                int _or = dr.IC_TP_IS_OR == null ? 0 : dr.IC_TP_IS_OR.Value;
                                //排序
                                if (intOr < _or)
                                {
                                    _or = _or - 1;
                                    dr.IC_TP_IS_OR = _or;
                                    // Each shifted row is saved on its own, so an exception part
                                    // way leaves only some rows renumbered.
                                    objLK_IC_TP_IS_Service.Update(dr, true);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                //工作失败的标志
                strReturn = strReturn + ex.Message;
            }
            return strReturn;
        }

        #endregion

        #region 重置和隔离措施模版操作

        /// <summary>
        /// Save隔离措施模版 
        /// </summary>    
        /// <param name="strMainEq">主设备</param>
        /// <param name="strIC_TP">工作票模版号</param>
        /// <param name="strCompanyID">厂站</param>
        /// <returns></returns>
        public string SaveIsoFromEqAndSubEqToICTemplate(string strMainEq, string strIC_TP, string strCompanyID)
        {
            // Holds the first non-empty message returned by a copy; empty when everything was
            // copied.
            string strServiceCO = string.Empty;
            try
            {
                LK_EQ_EQ_Service eqService = new LK_EQ_EQ_Service();

                // An empty main equipment code returns an empty string with nothing copied.
                if (!string.IsNullOrEmpty(strMainEq))
                {
                    // The main equipment's measures are copied first; any message stops the method
                    // before sub-equipment are handled.
                    strServiceCO = CopyIsoFromEqToIcTp(strMainEq, strIC_TP, strCompanyID);
                    if (!string.IsNullOrEmpty(strServiceCO))
                        return strServiceCO;
                    // Sub-equipment are LK_EQ_EQ rows of the same company whose JX_EQ_NO is the
                    // main equipment; each non-empty EQ_EQ_NO is copied in turn.
                    var lisSubEq = eqService.GetList(a => a.JX_EQ_NO == strMainEq && a.COMPANY_ID == strCompanyID);
                    if (lisSubEq.FirstOrDefault() != null)
                    {
                        foreach (LK_EQ_EQ dRs in lisSubEq)
                        {
                            string subEqCo = dRs.EQ_EQ_NO;
                            if (!string.IsNullOrEmpty(subEqCo))
                            {
                                strServiceCO = CopyIsoFromEqToIcTp(subEqCo, strIC_TP, strCompanyID);
                                if (!string.IsNullOrEmpty(strServiceCO))
                                    return strServiceCO;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from this method's own queries reach here, because
                // CopyIsoFromEqToIcTp catches its own and returns them as text.
                return strServiceCO = ex.Message;
            }
            return strServiceCO;
        }

        /// <summary>                           
        /// 复制设备号对应的隔离措施到工作票模版                                               
        /// </summary>
        /// <param name="strEqCo">设备编码</param>
        /// <param name="strIcTpCo">工作票模版编码</param>
        /// <returns></returns>
        public string CopyIsoFromEqToIcTp(string strEqCo, string strIcTpCo, string strCompanyID)
        {
            // Empty means success, including the early returns for blank input or empty query
            // results.
            string strMessage = string.Empty;
            LK_EQ_IS_Service objIeEqOrIs = new LK_EQ_IS_Service();
            SA_IS_PO_Service SA_IS_PO_Service = new SA_IS_PO_Service();
            LK_IC_TP_IS_Service objIc = new LK_IC_TP_IS_Service();

            try
            {
                // A blank equipment or template code returns success without touching any row.
                if (string.IsNullOrEmpty(strEqCo) || string.IsNullOrEmpty(strIcTpCo))
                {
                    return strMessage;
                }
                // Single quotes in the values are doubled so they stay inside the quoted SQL
                // literals; a null company becomes an empty string. Rows come back ordered by
                // EQ_IS_ID, which sets the order in which new template rows are added.
                string strSql = "SELECT LK_EQ_ISID,SITEID,ORGID,EQ_IS_EQ_NO,EQ_IS_PO_NO,COMPANYID from LK_EQ_IS "
                    + "WHERE  EQ_IS_EQ_NO = '" + strEqCo.Replace("'", "''") + "' "
                    + "and DELETEFLAG= 0 and COMPANYID ='" + (strCompanyID ?? "").Replace("'", "''") + "' order by EQ_IS_ID";
                var objE = objIeEqOrIs.GetList(strSql);
                if (objE == null)
                {
                    return strMessage;
                }
                // The template's rows are read once and without a DELETEFLAG filter, so a measure
                // already on the template, even one flagged deleted, is not added again.
                var objIc1 = objIc.GetList(t => t.IC_TP_IS_IC_NO == strIcTpCo);
                if (objIc1 == null)
                {
                    return strMessage;
                }
                // Measure numbers are de-duplicated so all their SA_IS_PO rows are fetched in one
                // call.
                string[] strPoCo = objE.Select(a => a.EQ_IS_PO_NO).Distinct().ToArray();
                var lisIsoPo = SA_IS_PO_Service.GetList(strPoCo, strCompanyID);
                for (int i = 0; i < objE.Count(); i++)
                {
                    string strIsoCo = objE[i].EQ_IS_PO_NO;
                    bool bFlag = objIc1.FirstOrDefault(a => a.IC_TP_IS_PO_NO == strIsoCo) == null;
                    if (bFlag)
                    {
                        var C = new LK_IC_TP_IS();
                        C.IC_TP_IS_PO_NO = strIsoCo;
                        C.IC_TP_IS_IC_NO = strIcTpCo;
                        C.DELETEFLAG = 0;
                        // GetIcTemplate_IsoOrder is called again for every added row and the value
                        // it leaves in iOr becomes that row's order.
                        int iOr = 1;
                        GetIcTemplate_IsoOrder(strIcTpCo, ref iOr);
                        C.IC_TP_IS_OR = iOr;
                        if (lisIsoPo != null)
                        {
                            // IC_TP_IS_SC is filled from the IS_PO_CO of a live SA_IS_PO row of
                            // the same company; without one the row is still added with that field
                            // unset.
                            var objI = lisIsoPo.FirstOrDefault(s => (s.IS_PO_NO_P == strIsoCo && s.COMPANY_ID == strCompanyID && s.DELETEFLAG == 0));
                            if (objI != null)
                            {
                                C.IC_TP_IS_SC = objI.IS_PO_CO;
                            }
                        }
                        // Each new row is saved immediately, so an exception part way keeps the
                        // rows already added.
                        objIc.Add(C, true);
                    }
                }
            }
            catch (Exception ex)
            {
                return strMessage = ex.Message;
            }
            return strMessage;
        }

        #endregion

        #region 隔离措施复制到勘察单,客票管理

        /// <summary>
        /// 读取工作票的隔离措施及其对应的隔离点
        /// </summary>       
        /// <param name="strIcCo">工作票号</param>
        /// <param name="strKsCo">勘察单号</param>
        /// <param name="strUserID">用户id</param>
        /// <returns></returns>
        public string SaveIcIsoToKs(string strIcCo, string strKsCo, string strUserID)
        {
            // The company always comes from the login, not from a parameter.
            string strReturn = "";
            string strCompanyID = LoginInfo.CompanyCode;

            try
            {
                LK_IC_IS_Service objIc = new LK_IC_IS_Service(strCompanyID);
                SA_IS_PO_Service SA_IS_PO_Service = new SA_IS_PO_Service();

                LK_KS_IS_Service objKs = new LK_KS_IS_Service();
                // Only live rows of the ticket are copied.
                var objS = objIc.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0);
                if (objS.FirstOrDefault() != null)
                {
                    // The survey sheet's rows are read once, without a DELETEFLAG filter.
                    var objKs1 = objKs.GetList(a => a.KS_IS_KS_NO == strKsCo);
                    int iKsOr = 0;
                    // The starting order comes from GetKs_IsoPointOrder and rises by one for each
                    // row written, e.g. a start of 5 gives three copied measures the orders 5, 6
                    // and 7. Measures without a live SA_IS_PO row are skipped and use no number.
                    GetKs_IsoPointOrder(strKsCo, ref iKsOr);
                    string[] strPoCo = objS.Select(a => a.IC_IS_PO_NO).Distinct().ToArray();
                    var lisIsoPo = SA_IS_PO_Service.GetList(strPoCo, strCompanyID);
                    foreach (LK_IC_IS dRs in objS)
                    {
                        string strIsoCo = dRs.IC_IS_PO_NO;
                        string strKyCo = dRs.IC_IS_KY_NO;
                        // A null lock value is stored as 0.
                        int iLk = dRs.IC_IS_LK == null ? 0 : dRs.IC_IS_LK.Value;
                        if (lisIsoPo != null)
                        {
                            var objI = lisIsoPo.FirstOrDefault(a => (a.IS_PO_NO_P == strIsoCo && a.COMPANY_ID == strCompanyID && a.DELETEFLAG == 0));
                            if (objI != null)
                            {
                                string strSc = objI.IS_PO_CO;
                                DateTime dtNow = System.DateTime.Now;
                                // A row the sheet already has for this point is revived and updated.
                                var objK = objKs1.FirstOrDefault(a => a.KS_IS_PO_NO == strIsoCo);
                                // true means no row exists yet, so it is added; otherwise the
                                // found row is updated in place.
                                bool bl = objK == null;
                                if (bl) objK = new LK_KS_IS { KS_IS_KS_NO = strKsCo, KS_IS_PO_NO = strIsoCo };
                                objK.KS_IS_OR = iKsOr++; objK.KS_IS_KY_NO = strKyCo; objK.KS_IS_SC = strSc; objK.KS_IS_LK = iLk;
                                objK.DELETEFLAG = 0; objK.SY_IB = strUserID; objK.SY_IS = dtNow;
                                if (bl) objKs.Add(objK, true); else objKs.Update(objK, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //工作失败的标志
                strReturn = strReturn + ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 复制勘察单

        /// <summary>
        /// 把工作票的设备复制到勘察单
        /// </summary>
        /// <param name="strKsCo">当前勘察单</param>
        /// <param name="strIcCo">工作票</param>
        /// <returns></returns>
        public string CopyEqToKs(string strKsCo, string strIcCo, string strCompanyID)
        {
            // strReturn stays empty on success or when there is nothing to copy.
            string strReturn = string.Empty; string strUserId = string.Empty; string strStaffName = string.Empty; string strEqCo = string.Empty;
            try
            {
                SA_SA_IC_Service SA_SA_IC_Service = new SA_SA_IC_Service();
                CM_EQ_MA_Service objCm = new CM_EQ_MA_Service();
                strUserId = LoginInfo.UserId;
                DateTime sysTime = DateTime.Now;
                LK_SD_EQ_Service objlkSdFg = new LK_SD_EQ_Service();
                bool bl = false;
                // The ticket's SA_SA_IC row supplies a single equipment code in SA_IC_EQ; that is
                // the only equipment copied.
                var objTemp = SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIcCo);

                if (objTemp != null)
                {
                    strEqCo = objTemp.SA_IC_EQ;
                    if (!string.IsNullOrEmpty(strEqCo))
                    {
                        // The equipment must exist as a live CM_EQ_MA row of the company;
                        // otherwise the localized message formatted with the equipment code is
                        // returned and nothing is written.
                        var objD = objCm.GetOne(a => a.EQ_MA_NO_P == strEqCo && a.COMPANY_ID == strCompanyID && a.DELETEFLAG == 0);
                        if (objD == null)
                        {
                            strReturn = (GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_EQDeled") as string).FormatWith(strEqCo);
                            return strReturn;
                        }
                        // The sheet's equipment links are read without a DELETEFLAG filter, so a
                        // link row that already exists for this equipment is revived by setting
                        // DELETEFLAG to 0 instead of a new row being added.
                        var objLkSdFg = objlkSdFg.GetList(a => a.SD_EQ_SD_NO == strKsCo);
                        if (objLkSdFg.FirstOrDefault() == null)
                        {
                            bl = true;

                        }
                        else
                        {
                            var objFilterLkSd = objLkSdFg.Where(a => a.SD_EQ_EQ_NO == strEqCo).FirstOrDefault();
                            if (objFilterLkSd == null)
                                bl = true;
                            else
                            {
                                objFilterLkSd.DELETEFLAG = 0;
                                objlkSdFg.Update(objFilterLkSd, true);
                            }
                        }
                        if (bl)
                        {
                            // A new link is created when the sheet has no rows at all or none for
                            // this equipment.
                            var C = new LK_SD_EQ();
                            C.DELETEFLAG = 0;
                            C.SD_EQ_EQ_NO = strEqCo;
                            C.SD_EQ_SD_NO = strKsCo;
                            C.SY_IB = strUserId;
                            C.SY_IS = sysTime;
                            objlkSdFg.Add(C, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The localized error text is prefixed to the exception message.
                strReturn = GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_AddError") as string+ex.Message;
                return strReturn;
            }
            // Also empty when the ticket has no SA_SA_IC row or its equipment code is empty.
            return strReturn;
        }

        #endregion

        #endregion
    }
}
