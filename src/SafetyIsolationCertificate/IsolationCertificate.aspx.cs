/*
 * Part of the isolation certificate page: these methods renumber the ordered isolation points on
 * an IC or an IC template, pick a display colour for a point by where else it is linked, copy
 * isolation points into an IC, and swap a point's SC code. The points can be copied from a
 * template, a history IC, another IC, or the equipment of an RA record. Every method builds its
 * own service objects per call, so no state is shared between calls. The renumbering and copy
 * methods catch any exception and return its message, so an empty string means success. The copy
 * methods hand each point to SaveISOToICFromSearch or SaveISOToIC and stop at the first non-empty
 * error. CheckAndUpdateISO_CO_CK combines CheckISO_CO_CK, NeedCheckISO_CO_CK and GWHelper.I status
 * changes into one swap of a point's SC.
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
using Telerik.Web.UI;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.GroundWire.HelperInfo;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Sys;
using BrateRex.Qx.Sys.Resources;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.VPP.Domain;
using System.Data.Common;
using System.Drawing;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate : Page
    {
        #region 電聯單作業序號重排
        /// <summary>
        /// Moves isolation point strIsNO on IC strIC to position txtIC_IS_OR and renumbers that
        /// IC's other links as 1..n. It returns an empty string on success, or the message of any
        /// exception raised on the way, including one from Convert.ToInt32 on a non-numeric
        /// position.
        /// </summary>
        public string ChangeIC_IS_OR(string txtIC_IS_OR, string strIsNO, string strIC, string companyId)
        {
            string strErrorMsg = string.Empty;
            try
            {
                LK_IC_IS_Service lk_IC_IS_Service = new LK_IC_IS_Service(companyId);
                if (txtIC_IS_OR != null)
                {
                    LK_IC_IS dataIS = lk_IC_IS_Service.GetOne(o => o.IC_IS_PO_NO == strIsNO && o.IC_IS_IC_NO == strIC);
                    OrderBy orderBy = OrderBy.FromString("IC_IS_OR");
                    // The old position is kept as text so the loop below can tell whether the
                    // point moved up or down.
                    string strIC_IS_OR = string.Empty;
                    if (dataIS != null)
                    {
                        strIC_IS_OR = dataIS.IC_IS_OR.ToString();
                    }

                    // The moved row is saved with its new number before the list is read, so the
                    // sorted list already holds it at the target, tied with the row that had that
                    // number.
                    dataIS.IC_IS_OR = Convert.ToInt32(txtIC_IS_OR);
                    lk_IC_IS_Service.Update(dataIS);

                    var list = lk_IC_IS_Service.GetList(o => o.IC_IS_IC_NO == strIC, null, 10, orderBy);
                    int i = 0;
                    // Example: rows A1 B2 C3 X4, with X moved to 2. The list reads A1 B2 X2 C3 (or
                    // X before B). A takes index 1, B holds the target and 2 < 4 so it becomes 3,
                    // X keeps 2, and C takes index 4, giving A1 X2 B3 C4 in either tie order.
                    foreach (LK_IC_IS dr in list)
                    {
                        i = i + 1;
                        if (dr.IC_IS_PO_NO == strIsNO)
                        {
                            dr.IC_IS_OR = Convert.ToInt32(txtIC_IS_OR);


                            // A target above the row count or below 1 is replaced by the row's
                            // index in the sorted list. For example, 9 with four rows sorts last
                            // and becomes 4, while 0 sorts first and becomes 1.
                            if (Convert.ToInt32(txtIC_IS_OR) > list.Count || Convert.ToInt32(txtIC_IS_OR) < 1)
                            {
                                dr.IC_IS_OR = i;
                            }
                        }
                        else
                        {
                            // Only the row that already holds the target number is shifted by one:
                            // +1 when the target is smaller than the old position, -1 otherwise.
                            // Moving X from 2 to 3 in A1 X2 B3 C4 turns B into 2.
                            if ((dr.IC_IS_OR == Convert.ToInt32(txtIC_IS_OR)))
                            {
                                if (Convert.ToInt32(txtIC_IS_OR) < Convert.ToInt32(strIC_IS_OR))
                                {
                                    dr.IC_IS_OR = dr.IC_IS_OR + 1;
                                }
                                else
                                {
                                    dr.IC_IS_OR = dr.IC_IS_OR - 1;
                                }
                            }
                            else
                            {
                                // Every remaining row takes its index in the sorted list, which
                                // closes the gap left at the moved row's old position.
                                dr.IC_IS_OR = i;
                            }
                        }
                    }

                    // All rows, the moved one included, are written back in a single Update call.
                    lk_IC_IS_Service.Update(list);
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return strErrorMsg;
            }

            return strErrorMsg;

        }
        #endregion

        #region 通電許可證作業序號重排
        /// <summary>
        /// Applies the same renumbering as ChangeIC_IS_OR to an IC template's LK_IC_TP_IS links for
        /// strIcCo and point strIsoCo. Here a null or empty new position skips all work and returns
        /// an empty string.
        /// </summary>
        public string ChangeICTemplate_IS_OR(string strIcCo, string strIsoCo, string strSignNewOrder, string strCompanyID)
        {
            string strErrorMsg = string.Empty;
            try
            {
                LK_IC_TP_IS_Service lk_IC_TP_IS_Service = new LK_IC_TP_IS_Service();
                if (!string.IsNullOrEmpty(strSignNewOrder))
                {
                    LK_IC_TP_IS dataIS = lk_IC_TP_IS_Service.GetOne(o => o.IC_TP_IS_PO_NO == strIsoCo && o.IC_TP_IS_IC_NO == strIcCo);
                    OrderBy orderBy = OrderBy.FromString("IC_TP_IS_OR");
                    string strIC_TP_IS_OR = string.Empty;
                    if (dataIS != null)
                    {
                        strIC_TP_IS_OR = dataIS.IC_TP_IS_OR.ToString();
                    }

                    // Saved before the list is read, so the moved row sorts at its new number; the
                    // worked example in ChangeIC_IS_OR applies unchanged.
                    dataIS.IC_TP_IS_OR = Convert.ToInt32(strSignNewOrder);
                    lk_IC_TP_IS_Service.Update(dataIS);

                    IList<LK_IC_TP_IS> list = lk_IC_TP_IS_Service.GetList(o => o.IC_TP_IS_IC_NO == strIcCo, null, 10, orderBy);

                    int i = 0;
                    foreach (LK_IC_TP_IS dr in list)
                    {
                        i = i + 1;
                        if (dr.IC_TP_IS_PO_NO == strIsoCo)
                        {
                            dr.IC_TP_IS_OR = Convert.ToInt32(strSignNewOrder);


                            // An out-of-range target falls back to the row's index in the sorted
                            // list, as in the IC version.
                            if (Convert.ToInt32(strSignNewOrder) > list.Count || Convert.ToInt32(strSignNewOrder) < 1)
                            {
                                dr.IC_TP_IS_OR = i;
                            }
                        }
                        else
                        {
                            // Only the row holding the target shifts by one, toward the gap left
                            // at the old position; all other rows take their index.
                            if ((dr.IC_TP_IS_OR == Convert.ToInt32(strSignNewOrder)))
                            {
                                if (Convert.ToInt32(strSignNewOrder) < Convert.ToInt32(strIC_TP_IS_OR))
                                {
                                    dr.IC_TP_IS_OR = dr.IC_TP_IS_OR + 1;
                                }
                                else
                                {
                                    dr.IC_TP_IS_OR = dr.IC_TP_IS_OR - 1;
                                }
                            }
                            else
                            {
                                dr.IC_TP_IS_OR = i;
                            }
                        }
                    }

                    lk_IC_TP_IS_Service.Update(list);
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return strErrorMsg;
            }

            return strErrorMsg;
        }
        #endregion

        #region 判斷值
        /// <summary>
        /// Adjusts one row's position, passed in and out through intNewOrder, when another row
        /// moves from strSignOldOrder to strSignNewOrder. It returns true only when that position
        /// was changed.
        /// </summary>
        public bool GetOrder(string strSignOldOrder, string strSignNewOrder, ref int intNewOrder)
        {
            bool blnIsChange = false;
            int intOldOrder = Convert.ToInt32(strSignOldOrder);
            int intNewOrder2 = Convert.ToInt32(strSignNewOrder);

            // A row after the old slot and not past the new one moves back one: with old 2, new 4,
            // a row at 3 becomes 2, while a row at 5 stays.
            if (intOldOrder < intNewOrder)
            {
                if (!(intNewOrder > intNewOrder2))
                {
                    intNewOrder = intNewOrder - 1;
                    blnIsChange = true;
                }
            }
            else if (intOldOrder > intNewOrder)
            {
                // A row before the old slot and not before the new one moves forward one: with old
                // 4, new 2, a row at 3 becomes 4 and a row at 1 stays. A row equal to the old slot
                // matches neither branch and returns false.
                if (!(intNewOrder < intNewOrder2))
                {
                    intNewOrder = intNewOrder + 1;
                    blnIsChange = true;
                }
            }

            return blnIsChange;
        }
        #endregion 判斷值
        #region 更改相應的顏色
        /// <summary>
        /// Sets color by where isolation point strIsoCo is already in use. It is red when an
        /// undeleted KS_IS link exists, dark orange when an undeleted link ties the point to an IC
        /// other than strIcCo, and black otherwise.
        /// </summary>
        public string OnKeySafeOrIsoCert(string strIsoCo, string strIcCo, out Color color, string companyId)
        {
            color = Color.Black;
            string str_H_KS_IS = "None";
            string strLocName = string.Empty;

            LK_KS_IS_Service lk_KS_IS_Service = new LK_KS_IS_Service();
            LK_IC_IS_Service lk_IC_IS_Service = new LK_IC_IS_Service(companyId);

            // The KS_IS lookup runs first, so a point linked both ways is shown red.
            LK_KS_IS dataKS_IS = lk_KS_IS_Service.GetOne(a => a.KS_IS_PO_NO == strIsoCo && a.DELETEFLAG == 0);

            if (dataKS_IS != null)
            {
                str_H_KS_IS = "OnKeySafe";
            }
            else
            {
                // The current IC strIcCo is excluded, so a point linked only to the IC being
                // edited stays black.
                LK_IC_IS dataIC_IS = lk_IC_IS_Service.GetOne(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO != strIcCo && a.DELETEFLAG == 0);
                if (dataIC_IS != null)
                {
                    str_H_KS_IS = "OnIsoCert";
                }
            }
            switch (str_H_KS_IS)
            {
                case "None":
                    break;
                case "OnKeySafe":
                    color = Color.Red;
                    break;
                case "OnIsoCert":
                    color = Color.DarkOrange;
                    break;
            }
            return strLocName;
        }
        #endregion

        #region 電聯單保存到另一個電聯單
        /// <summary>
        /// Copies each undeleted isolation point of template strTI into IC strIcCo, passing its SC,
        /// DE and PE_TL_NO with the logged-in user. The first non-empty error ends the loop and is
        /// returned; points already handed over are not undone here.
        /// </summary>
        public string SaveIsoFromICTemplateToIC(string strIcCo, string strTI, string strCompanyID)
        {
            string strErrorMsg = string.Empty;
            try
            {
                string sign_ep_no = BrateRex.Qx.Extensions.LoginInfo.UserId;
                LK_IC_TP_IS_Service lk_IC_TP_IS_Service = new LK_IC_TP_IS_Service();
                // The rows are sorted after GetList, so the copy calls follow the template's
                // IC_TP_IS_OR numbering.
                var icTemplateList = lk_IC_TP_IS_Service.GetList(a => a.IC_TP_IS_IC_NO == strTI && a.DELETEFLAG == 0, null, 10, null).OrderBy(o => o.IC_TP_IS_OR);
                if (icTemplateList.FirstOrDefault() != null)
                {
                    foreach (var dataIclist in icTemplateList)
                    {
                        string strIsNO = string.Empty;
                        string strSC = string.Empty;
                        string strPENO = string.Empty;
                        string strDE = string.Empty;
                        strIsNO = dataIclist.IC_TP_IS_PO_NO;
                        strSC = dataIclist.IC_TP_IS_SC;
                        strPENO = dataIclist.PE_TL_NO;
                        strDE = dataIclist.IC_TP_IS_DE;
                        // Rows without a point number are skipped instead of failing the copy.
                        if (!string.IsNullOrEmpty(strIsNO))
                        {
                            strErrorMsg = SaveISOToICFromSearch(strIcCo, strIsNO, strSC, sign_ep_no, strCompanyID, strDE, strPENO);
                            if (strErrorMsg != "")
                            {
                                return strErrorMsg;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return strErrorMsg;
            }
            return strErrorMsg;
        }
        #endregion

        #region 歷史電聯單保存到另一個聯單
        /// <summary>
        /// Like the template copy, but it reads the history links of strIcHisCo in HC_IS_IS_OR
        /// order, uses the caller's strUserID, and passes each point's QF value. PE_TL_NO is always
        /// sent as an empty string.
        /// </summary>
        public string SaveIsoFromICHisToIC(string strIcCo, string strIcHisCo, string strUserID, string strCompanyID)
        {
            string strErrorMsg = string.Empty;
            try
            {
                LK_HC_IS_Service lk_HC_IS_Service = new LK_HC_IS_Service();
                var isotHisList = lk_HC_IS_Service.GetList(a => a.HC_IS_IC_NO == strIcHisCo && a.DELETEFLAG == 0, null, 10, null).OrderBy(o => o.HC_IS_IS_OR);

                if (isotHisList.FirstOrDefault() != null)
                {
                    foreach (var dataIsoHislist in isotHisList)
                    {
                        string strIsNO = dataIsoHislist.HC_IS_PO_NO;
                        string strSC = dataIsoHislist.HC_IS_SA_CO;
                        string strDE = dataIsoHislist.HC_IS_PO_DE;
                        string strTL = dataIsoHislist.HC_IS_PO_QF;
                        string strPENO = string.Empty;

                        if (!string.IsNullOrEmpty(strIsNO))
                        {
                            // Any non-empty result stops the copy at this point and is returned to
                            // the caller.
                            strErrorMsg = SaveISOToICFromSearch(strIcCo, strIsNO, strSC, strUserID, strCompanyID, strDE, strTL, strPENO);
                            if (strErrorMsg != "")
                            {
                                return strErrorMsg;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return strErrorMsg;
            }
            return strErrorMsg;
        }
        #endregion

        #region 電聯單保存到另一個聯單
        /// <summary>
        /// Copies the undeleted isolation points of IC strIcOtherCo onto IC strIcCo in IC_IS_OR
        /// order, carrying SC, DE, QF and PE_TL_NO. It returns empty when the source has no points
        /// or every copy succeeds, and otherwise returns the first error.
        /// </summary>
        public string SaveIsoFromICToIC(string strIcCo, string strIcOtherCo, string strUserID, string strCompanyID)
        {
            string strErrorMsg = string.Empty;
            try
            {
                LK_IC_IS_Service lk_IC_IS_Service = new LK_IC_IS_Service(strCompanyID);
                var isotList = lk_IC_IS_Service.GetList(a => a.IC_IS_IC_NO == strIcOtherCo && a.DELETEFLAG == 0, null, 10, null).OrderBy(o => o.IC_IS_OR);

                // An IC with no undeleted points is not an error and simply returns an empty
                // string.
                if (isotList.FirstOrDefault() == null)
                {
                    return strErrorMsg;
                }

                foreach (var dataIsolist in isotList)
                {
                    string strIsNO = dataIsolist.IC_IS_PO_NO;
                    string strSC = dataIsolist.IC_IS_SC;
                    string strDE = dataIsolist.IC_IS_DE;
                    string strTL = dataIsolist.IC_IS_PO_QF;
                    string strPENO = dataIsolist.PE_TL_NO;
                    if (!string.IsNullOrEmpty(strIsNO))
                    {
                        strErrorMsg = SaveISOToICFromSearch(strIcCo, strIsNO, strSC, strUserID, strCompanyID, strDE, strTL, strPENO);
                        if (strErrorMsg != "")
                        {
                            return strErrorMsg;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return strErrorMsg = ex.Message;
            }
            return strErrorMsg;
        }
        #endregion

        #region 根據關聯查詢的設備號帶出相關的隔離點
        /// <summary>
        /// 工作安全分析保存到聯單中
        /// </summary>
        /// <param name="strIcCo">聯單編號</param>
        /// <param name="raNo">工作安全分析編號</param>
        /// <param name="strCompanyID">設備公司編號</param>
        /// <returns></returns>
        public string SaveIsoFromRa_EqAndSubEq(string strIcCo, string raNo, string strCompanyID)
        {
            string strErrorMsg = string.Empty;
            try
            {
                LK_RA_EQ_Service lk_RA_Service = new LK_RA_EQ_Service();
                LK_EQ_IS_Service lk_EQ_IS_Service = new LK_EQ_IS_Service();
                // Equipment rows linked to RA raNo; their distinct ids drive a single EQ_IS query.
                var ra_EQList = lk_RA_Service.GetList(o => o.RA_EQ_RA_ID == raNo);
                if (ra_EQList != null)
                {
                    var _eq_no_List = ra_EQList.Select(a => a.RA_EQ_EQ_ID).Distinct();
                    if (_eq_no_List != null)
                    {
                        // One query loads every isolation point for those equipments, and the loop
                        // below picks them out per RA row.
                        var eqList = lk_EQ_IS_Service.GetList(a => a.EQ_IS_EQ_NO != null && _eq_no_List.Contains(a.EQ_IS_EQ_NO)).OrderBy(a => a.EQ_IS_ID).OrderBy(a => a.EQ_IS_EQ_NO);
                        if (eqList == null)
                        {
                            return strErrorMsg;
                        }
                        else
                        {
                            // Points are added per RA equipment row in list order, and within one
                            // equipment by EQ_IS_ID. Each goes through SaveISOToIC with the
                            // logged-in user, and the first error ends the whole run.
                            foreach (var ra_EQ in ra_EQList)
                            {
                                var eqisolist = eqList.Where(o => o.EQ_IS_EQ_NO == ra_EQ.RA_EQ_EQ_ID).OrderBy(a => a.EQ_IS_ID).ToList();
                                if (eqisolist != null)
                                {
                                    foreach (var dataEQ_IS in eqisolist)
                                    {
                                        string strIsNO = dataEQ_IS.EQ_IS_PO_NO;
                                        strErrorMsg = SaveISOToIC(strIcCo, strIsNO, BrateRex.Qx.Extensions.LoginInfo.UserId, strCompanyID);
                                        if (!string.IsNullOrEmpty(strErrorMsg))
                                        {
                                            return strErrorMsg;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return strErrorMsg;
            }
            return strErrorMsg;
        }
        #endregion

        #region 檢查隔離點和改變隔離點
        /// <summary>
        /// 是否需要檢查隔離點
        /// </summary>
        /// <param name="strIsoCo"></param>
        /// <returns></returns>
        public bool NeedCheckISO_CO_CK(string strIsoCo, string strCompanyID)
        {
            // Returns true only when the point's IS_PO_CO_CK equals 1. A missing row, a null flag,
            // any other value or an exception all give false.
            bool blnResult = false;
            int intCheck = 0;
            SA_IS_PO_Service sa_IS_PO_Service = new SA_IS_PO_Service();
            try
            {
                SA_IS_PO dataIsoPO = sa_IS_PO_Service.GetOne(strIsoCo, strCompanyID);
                if (dataIsoPO != null)
                    intCheck = dataIsoPO.IS_PO_CO_CK == null ? intCheck : dataIsoPO.IS_PO_CO_CK.Value;
                if (intCheck == 1)
                    return blnResult = true;
                else
                    blnResult = false;
            }
            catch (Exception)
            {
                blnResult = false;
                return blnResult;
            }
            return blnResult;
        }

        /// <summary>
        /// 是否需要檢查隔離
        /// </summary>
        /// <param name="strIsoCo"></param>
        /// <returns></returns>
        public bool NeedCheckISO_ST_CK(string strIsoCo, string strCompanyID)
        {
            // Returns true only when IS_PO_ST_CK equals 1. A missing row, a null flag or an
            // exception give false.
            bool blnResult = false;
            int intCheck = 0;
            SA_IS_PO_Service sa_IS_PO_Service = new SA_IS_PO_Service();

            try
            {
                SA_IS_PO dataIsoPO = sa_IS_PO_Service.GetOne(strIsoCo, strCompanyID);
                if (dataIsoPO != null)
                {
                    intCheck = dataIsoPO.IS_PO_ST_CK == null ? 0 : dataIsoPO.IS_PO_ST_CK.Value;
                }
                if (intCheck == 1)
                    blnResult = true;
            }
            catch (Exception)
            {
                return false;
            }
            return blnResult;
        }

        /// <summary>
        /// 檢查并更新隔離點
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strIsoCo"></param>
        /// <param name="strIsoSc"></param>
        /// <returns></returns>
        public string CheckAndUpdateISO_CO_CK(string strIcCo, string strIsoCo, string strIsoSc, string strOldCO, string strCompanyID, out string strRemain)
        {
            // Swaps the SC of point strIsoCo on IC strIcCo from strOldCO to strIsoSc. A conflict
            // is recorded on the point, and when the point also requires a CO check the swap is
            // refused and explained in strRemain.
            string strErrorMsg = string.Empty;
            SA_IS_PO_Service sa_IS_PO_Service = new SA_IS_PO_Service();
            LK_IC_IS_Service lk_IC_IS_Service = new LK_IC_IS_Service(strCompanyID);
            strRemain = string.Empty;
            bool blnCheck = false;
            bool blnConflict = false;
            // CheckISO_CO_CK returns whether a conflict exists and may set an error; any error is
            // returned at once, before anything is written.
            blnConflict = CheckISO_CO_CK(strIcCo, strIsoCo, strIsoSc, out strErrorMsg, strCompanyID);
            if (!string.IsNullOrEmpty(strErrorMsg))
            {
                return strErrorMsg;
            }
            else
            {
                SA_IS_PO dataIsoPO = sa_IS_PO_Service.GetOne(strIsoCo, strCompanyID);
                // An unknown point also returns the empty error, leaving strRemain empty and
                // nothing changed.
                if (dataIsoPO == null)
                {
                    return strErrorMsg;
                }
                else
                {
                    if (blnConflict)
                    {
                        dataIsoPO.IS_PO_CO_CF = 1;
                        bool blnNeedCheck = false;
                        // With a conflict, the point's CO_CK flag decides the outcome: a required
                        // check blocks the swap with a "cannot change" message, and otherwise the
                        // swap goes ahead with a warning in strRemain.
                        blnNeedCheck = NeedCheckISO_CO_CK(strIsoCo, strCompanyID);
                        if (blnNeedCheck)
                        {
                            blnCheck = false;
                            strRemain = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_CanNotChange") as string) + strIsoCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_Conflict") as string);
                        }
                        else
                        {
                            blnCheck = true;
                            strRemain = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_AlthoughSave") as string) + strIsoCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_Conflict") as string);
                        }
                    }
                    else
                    {
                        // Without a conflict the flag is cleared and the swap always proceeds.
                        dataIsoPO.IS_PO_CO_CF = 0;
                        blnCheck = true;
                    }
                    // The IS_PO_CO_CF flag is saved even when the swap is refused, so a blocked
                    // attempt still marks the point as conflicting.
                    sa_IS_PO_Service.Update(dataIsoPO);

                    if (blnCheck)
                    {
                        var dataLKICIS = lk_IC_IS_Service.GetOne(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO == strIcCo);
                        if (dataLKICIS != null)
                        {
                            // Counts undeleted links with IC_IS_LK of -1 or 0 that still use
                            // strOldCO. The first count covers other points; the second covers
                            // this point on other ICs, so the row being changed is counted in
                            // neither.
                            int intLKCount = lk_IC_IS_Service.GetCount(a => a.IC_IS_PO_NO != strIsoCo && a.DELETEFLAG == 0 && (a.IC_IS_LK == -1 || a.IC_IS_LK == 0) && a.IC_IS_SC == strOldCO);
                            intLKCount += lk_IC_IS_Service.GetCount(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO != strIcCo && a.DELETEFLAG == 0 && (a.IC_IS_LK == -1 || a.IC_IS_LK == 0) && a.IC_IS_SC == strOldCO);
                            // The old SC is reset only when nothing else still holds it, while the
                            // new SC's status is set in every swap that reaches here.
                            if (intLKCount == 0)
                            {
                                //改变隔离点原来的狀態 "13"
                                GWHelper.I.ChangeUS_ST(strOldCO, BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "13");
                            }
                            //改變隔離點的狀態"20"
                            GWHelper.I.ChangeUS_ST(strIsoSc, BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "20");
                            //更新聯單隔離點
                            dataLKICIS.IC_IS_SC = strIsoSc;
                            lk_IC_IS_Service.Update(dataLKICIS);
                        }
                    }
                    // This is empty on every path past the conflict check, so a refusal is
                    // reported only through strRemain.
                    return strErrorMsg;
                }
            }
        }
        #endregion


    }
}
