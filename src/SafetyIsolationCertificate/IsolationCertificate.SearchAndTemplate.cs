/*
 * Links isolation points to isolation areas. It adds them to live areas (LK_IC_IS rows) or to area
 * templates (LK_IC_TP_IS rows), and it removes selected points from a live area. AutoSaveDXToIC
 * looks for a point already held by an area or operation ticket whose status is listed in a
 * company option, and hands the matching point to SaveISOToIC. The search and template savers each
 * add a row only when the point is not already linked and exists in the point master. Each public
 * method returns an empty string on success and an exception message on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using Telerik.Web.UI;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Together;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate 
{
    public partial class IsolationCertificate : Page 
    { 
        /// <summary>
        /// Tries two sources in turn: first areas whose status appears in the "ISO_SGW" option,
        /// then tickets whose status appears in the "OP_SGW" option. The first point found is
        /// handed to SaveISOToIC, and that call's result becomes the return value. A missing option
        /// skips its source.
        /// </summary>
        private string AutoSaveDXToIC(string strIcCo, string strIsoCo, string strUserID, string strCompanyID,string IC_IS_PO_QF = null)
        {
            
            // strResult holds whatever SaveISOToIC returns; callers treat an empty string as
            // success.
            string strResult = string.Empty;
            string ICStates = string.Empty;
            string OPStates = string.Empty;
            //已作废的隔离片区的状态
           
            List<string> ICNoList = new List<string>();
            List<string> OPNoList = new List<string>();

            T_OPTIONSCENTRAL_Service optionsService = new T_OPTIONSCENTRAL_Service();
            // This service is built with the company ID, and both the list query and the per-item
            // lookup below run through it.
            LK_IC_IS_Service icIsoService = new LK_IC_IS_Service(strCompanyID);

            try
            {
                //将所有的已作废的隔离点菜加入当前的隔离片区
                //取出需要作废的状态
                var optionsModel = optionsService.GetOne(o => o.STROPTION == "ISO_SGW" && o.COMPANYID == strCompanyID);
                if (optionsModel != null)
                {
                    // The option value is a string, and status codes are matched with Contains
                    // against it. For example, with a value of "3,5", an area whose SA_IC_ST is 3
                    // is selected.
                    ICStates = optionsModel.STRVALUE;
                    //如果有需要作废的片区则，取出这些片区下的隔离点
                    var icSAList = new SA_SA_IC_Service().GetList(o => o.SA_IC_NO_P != strIcCo && ICStates.Contains(o.SA_IC_ST.ToString()) && o.COMPANY_ID == strCompanyID);
                    // The target area itself is excluded by the SA_IC_NO_P != strIcCo filter, so
                    // points already in it are not picked up again.
                    if (icSAList != null && icSAList.Count > 0)
                    {
                        //取出编号
                        ICNoList = icSAList.Select(o => o.SA_IC_NO_P).ToList();
                        //取出隔离点数据
                        var isoList = icIsoService.GetList(o => o.IC_IS_PO_NO == strIsoCo && ICNoList.Contains(o.IC_IS_IC_NO) && !string.IsNullOrEmpty(o.HA_EQ_ID)).OrderBy(o=>o.SY_IS).ToList();
                        // Candidates are ordered by SY_IS (oldest first) and must carry a
                        // non-empty HA_EQ_ID.
                        if (isoList != null && isoList.Count > 0)
                        {
                            foreach (var item in isoList)
                            {
                                // Looks up the row whose point number equals the candidate's
                                // HA_EQ_ID within the same area. The first candidate with such a
                                // row is saved, and the method returns at once, so later
                                // candidates are not processed.
                                var isoModel = icIsoService.GetOne(o => o.IC_IS_PO_NO == item.HA_EQ_ID && o.IC_IS_IC_NO == item.IC_IS_IC_NO);
                                if (isoModel != null)
                                {
                                    // Both branches return strResult's content, so this call's
                                    // outcome, empty or an error text, goes straight back to the
                                    // caller.
                                    strResult=SaveISOToIC(strIcCo,isoModel.IC_IS_PO_NO,strUserID,strCompanyID,IC_IS_PO_QF);
                                    if (string.IsNullOrEmpty(strResult))
                                    {
                                        return "";
                                    }
                                    else
                                    {
                                        return strResult;
                                    }
                                }
                            }
                        }
                    }
                }

                //将所有的已作废的隔离点菜加入当前的隔离片区
                //取出需要作废的状态
                var optionsOPModel = optionsService.GetOne(o => o.STROPTION == "OP_SGW" && o.COMPANYID == strCompanyID);
                // Reached only when the area path found nothing to save, because any save above
                // has already returned.
                if (optionsOPModel != null)
                {
                    OPStates = optionsOPModel.STRVALUE;
                    //如果有需要作废的票则，取出这些票
                    var opTkList = new OP_OP_TK_Service().GetList(o => OPStates.Contains(o.OP_ST_ID.ToString()) && o.COMPANY_ID == strCompanyID);
                    // Matching ticket IDs are then used to find command rows for this point number
                    // that have an HA_EQ_ID.
                    if (opTkList != null && opTkList.Count > 0)
                    {
                        //取出编号
                        OPNoList = opTkList.Select(o => o.OP_OP_ID).ToList();
                        
                        //取出隔离点数据
                        var isoList = new LK_OP_CMD_Service().GetList(o => o.EQ_MA_NO_P == strIsoCo && OPNoList.Contains(o.OP_OP_ID) && !string.IsNullOrEmpty(o.HA_EQ_ID));
                        if (isoList != null && isoList.Count > 0)
                        {
                            // Only the first command row's HA_EQ_ID is saved, whatever the count
                            // of matches.
                            strResult=SaveISOToIC(strIcCo,isoList[0].HA_EQ_ID,strUserID,strCompanyID,IC_IS_PO_QF);
                            if (string.IsNullOrEmpty(strResult))
                            {
                                return "";
                            }
                            else
                            {
                                return strResult;
                            }
                        }
                    }
                }
                // When neither source yields a point, the message is built from two global
                // resource strings with the point code between them. This message is non-empty, so
                // callers see it as a failure.
                return (GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_NoPoint") as string) + strIsoCo + (GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_InOtherICOP") as string);
            }
            catch (Exception ex)
            {
                // Exceptions from any lookup or save are turned into their message text instead of
                // being rethrown.
                return ex.Message;
            }
        }
        /// <summary>
        /// 通过搜索隔离点到隔离片
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strIsoCo"></param>
        /// <param name="strIsoSc"></param>
        /// <param name="strUserID"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string SaveISOToICFromSearch(string strIcCo, string strIsoCo, string strIsoSc,
                                            string strUserID, string strCompanyID, string strISO_DE, string strTLno)
        {
            // Adds the point to the area with the company's default QF value. The method returns
            // an empty string both when a row is added and when nothing is done.
            string strResult = string.Empty;
            string f_qx_LU_IS_PO_SC = string.Empty;

            try
            {
                LK_IC_IS_Service lk_ic_isService = new LK_IC_IS_Service(strCompanyID);
                SA_IS_PO_Service saIsPoService = new SA_IS_PO_Service();

                // A point may appear at most once per area, so an existing link makes this call a
                // silent no-op.
                var modelic_is = lk_ic_isService.GetOne(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO == strIcCo);
                if (modelic_is == null)//由于在隔离片已存在着一个相同的隔离点时，不可继续添加相同的隔离点
                {
                    // The point must exist in the point master. Its IS_PO_CO is the fallback
                    // isolation code, and IS_PO_CU_ST supplies the initial IC_FR_ST.
                    var modelsaIsPo = saIsPoService.GetOne(strIsoCo, strCompanyID);
                    if (modelsaIsPo != null)
                    {
                        //查找软件配置表用户类别下的隔离点隔离方式码
                        if (string.IsNullOrEmpty(strIsoSc))
                        {
                            // An empty or null strIsoSc falls back to the master's code. For
                            // example, "" with IS_PO_CO "A1" stores "A1" in IC_IS_SC.
                            f_qx_LU_IS_PO_SC = modelsaIsPo.IS_PO_CO;
                        }
                        else
                        {
                            f_qx_LU_IS_PO_SC = strIsoSc;
                        }

                        //获取片区注释符隔离点顺序号
                        Int32 intItemNumber = 0;
                        // The returned flag is not checked. IC_IS_OR takes whatever value the call
                        // leaves in intItemNumber, and that value starts at 0.
                        GetIc_IsoPointOrder(strIcCo, ref intItemNumber, strCompanyID);

                        LK_IC_IS model_ic_is = new LK_IC_IS();
                        model_ic_is.IC_IS_LK = 0;
                        model_ic_is.PE_TL_NO = strTLno;
                        model_ic_is.IC_IS_IC_NO = strIcCo;
                        model_ic_is.IC_IS_PO_NO = strIsoCo;
                        model_ic_is.IC_IS_DE = strISO_DE;
                        // The QF value comes from the company default, unlike the overload below,
                        // which takes strQF from the caller.
                        model_ic_is.IC_IS_PO_QF = BrateRex.Qx.Together.Helper.GetDefaultQF(strCompanyID);
                        model_ic_is.IC_IS_KY_IS = 0;
                        model_ic_is.DELETEFLAG = 0;
                        model_ic_is.CM_TIMESTAMP = 0;
                        model_ic_is.IC_IS_OR = intItemNumber;
                        model_ic_is.IC_IS_SC = f_qx_LU_IS_PO_SC;
                        model_ic_is.SY_IB = strUserID;
                        model_ic_is.SY_IS = DateTime.Now;
                        // A null current status is stored as an empty string rather than null.
                        model_ic_is.IC_FR_ST = modelsaIsPo.IS_PO_CU_ST == null ? "" : modelsaIsPo.IS_PO_CU_ST;
                        
                        lk_ic_isService.Add(model_ic_is);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Errors are appended to strResult and returned, not thrown.
                strResult += ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// Same flow as the overload above, except that IC_IS_PO_QF is set from strQF as given. A
        /// null or empty strQF is stored without falling back to the company default.
        /// </summary>
        public string SaveISOToICFromSearch(string strIcCo, string strIsoCo, string strIsoSc, string strUserID, string strCompanyID, string strISO_DE,string strQF, string strTLno)
        {

             string strResult = string.Empty;
            string f_qx_LU_IS_PO_SC = string.Empty;

            try
            {


                LK_IC_IS_Service lk_ic_isService = new LK_IC_IS_Service(strCompanyID);
                SA_IS_PO_Service saIsPoService = new SA_IS_PO_Service();


                // The duplicate check is the same as in the other overload: the same point number
                // in the same area blocks the add.
                var modelic_is = lk_ic_isService.GetOne(a => a.IC_IS_PO_NO == strIsoCo && a.IC_IS_IC_NO == strIcCo);
                if (modelic_is == null)//由于在隔离片已存在着一个相同的隔离点时，不可继续添加相同的隔离点
                {
                    var modelsaIsPo = saIsPoService.GetOne(strIsoCo, strCompanyID);
                    if (modelsaIsPo != null)
                    {
                        //查找软件配置表用户类别下的隔离点隔离方式码
                        if (string.IsNullOrEmpty(strIsoSc))
                        {
                            f_qx_LU_IS_PO_SC = modelsaIsPo.IS_PO_CO;
                        }
                        else
                        {
                            f_qx_LU_IS_PO_SC = strIsoSc;
                        }

                        //获取片区注释符隔离点顺序号
                        Int32 intItemNumber = 0;
                        // The order number keeps its starting value of 0 unless
                        // GetIc_IsoPointOrder changes it through the ref argument.
                        GetIc_IsoPointOrder(strIcCo, ref intItemNumber, strCompanyID);

                        LK_IC_IS model_ic_is = new LK_IC_IS();
                        model_ic_is.IC_IS_LK = 0;
                        model_ic_is.IC_IS_IC_NO = strIcCo;
                        model_ic_is.PE_TL_NO = strTLno;
                        model_ic_is.IC_IS_PO_NO = strIsoCo;
                        model_ic_is.IC_IS_DE = strISO_DE;
                        model_ic_is.IC_IS_PO_QF = strQF;
                        model_ic_is.IC_IS_KY_IS = 0;
                        model_ic_is.DELETEFLAG = 0;
                        model_ic_is.CM_TIMESTAMP = 0;
                        model_ic_is.IC_IS_OR = intItemNumber;
                        model_ic_is.IC_IS_SC = f_qx_LU_IS_PO_SC;
                        model_ic_is.SY_IB = strUserID;
                        model_ic_is.SY_IS = DateTime.Now;
                        model_ic_is.IC_FR_ST = modelsaIsPo.IS_PO_CU_ST == null ? "" : modelsaIsPo.IS_PO_CU_ST;
                        lk_ic_isService.Add(model_ic_is);
                    }
                }

            }
            catch (Exception ex)
            {
                strResult += ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// Adds a point to an area template rather than a live area. FGSC controls whether the
        /// description is rebuilt from the isolation-code lookup. IC_IS_PO_QF is used only when no
        /// company-level QF configuration is present.
        /// </summary>
        public string SaveISOToICTemplate(string strIcCo, string strIsoCo, string strUserID, string strCompanyID,bool FGSC=true,string IC_IS_PO_QF = null)
        { 
             string strResult = string.Empty;
             string strIsoFF = string.Empty;

            try
            {
                LK_IC_TP_IS_Service lk_ic_tp_isService = new LK_IC_TP_IS_Service();
                SA_IS_PO_Service saIsPoService = new SA_IS_PO_Service();
                CM_EQ_MA_Service cmEqMaService = new CM_EQ_MA_Service();

                // A template holds each point at most once, so an existing template link leaves
                // the template unchanged.
                var modelic_is = lk_ic_tp_isService.GetOne(a => a.IC_TP_IS_IC_NO == strIcCo && a.IC_TP_IS_PO_NO == strIsoCo);
                if (modelic_is == null)//由于在隔离片已存在着一个相同的隔离点时，不可继续添加相同的隔离点
                {
                    string strISO_DE = string.Empty;
                    var modelsaIsPo = saIsPoService.GetOne(strIsoCo, strCompanyID);
                    if (modelsaIsPo != null)
                    {
                        // IS_PO_CO is the isolation code and IS_PO_DE is the starting description.
                        // Unlike the live-area savers, there is no caller-supplied code to
                        // override it.
                        strIsoFF = modelsaIsPo.IS_PO_CO;
                        strISO_DE = modelsaIsPo.IS_PO_DE;
                        //如果检修工程策略中的没有设备名称，就根据设备id去搜索设备名称
                        if (string.IsNullOrEmpty(strISO_DE))
                        {
                            // An empty master description is replaced by the equipment description
                            // looked up by the same point code.
                            strISO_DE = cmEqMaService.GetEQ_DE(strIsoCo, strCompanyID);
                        }

                        //获取片区注释符隔离点顺序号
                        Int32 intItemNumber = 0;
                        // The template order number comes from GetIcTemplate_IsoOrder through the
                        // ref argument and otherwise stays 0.
                        GetIcTemplate_IsoOrder(strIcCo, ref intItemNumber);

                        LK_IC_TP_IS model_ic_is = new LK_IC_TP_IS();
                        model_ic_is.IC_TP_IS_IC_NO = strIcCo;
                        model_ic_is.IC_TP_IS_PO_NO = strIsoCo;
                        model_ic_is.IC_TP_IS_OR = intItemNumber;
                        model_ic_is.DELETEFLAG = 0;
                        model_ic_is.IC_TP_IS_DE = strISO_DE;
                        model_ic_is.IC_TP_IS_SC = strIsoFF;
                        model_ic_is.SY_IB = strUserID;
                        model_ic_is.SY_IS = DateTime.Now;
                        //隔离方式代码
                        if (!string.IsNullOrEmpty(strIsoFF)&FGSC)
                        {
                            // Runs only when a code exists and FGSC is true. It finds the
                            // company's lookup row for that code.
                            var qx_lu_ic = SC<LU_SD_IC_Service>.I.GetOne(o => o.COMPANYID == strCompanyID && o.LU_CODE == strIsoFF);
                            if (qx_lu_ic != null)
                            {
                                // The lookup description is used as a pattern: its literal
                                // placeholder words are replaced with the point description and
                                // the point code. For example, a pattern naming the equipment and
                                // its code becomes one naming this point's description and code.
                                model_ic_is.IC_TP_IS_DE = qx_lu_ic.LU_DESC.Replace("设备", strISO_DE).Replace("KKS码", strIsoCo);
                            }
                        }
                        // QF precedence is: the configured value, when non-empty, wins; otherwise
                        // the caller's IC_IS_PO_QF; otherwise the company default.
                        string strPE_QFState = BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "PE_Check_QFState");
                        if (!string.IsNullOrEmpty(strPE_QFState))
                            model_ic_is.IS_TP_PO_QF = strPE_QFState;
                        else {
                            if (string.IsNullOrEmpty(IC_IS_PO_QF)) model_ic_is.IS_TP_PO_QF = BrateRex.Qx.Together.Helper.GetDefaultQF(strCompanyID); else model_ic_is.IS_TP_PO_QF = IC_IS_PO_QF;
                        }
                        // The second argument of Add is passed as true here, whereas the live-area
                        // savers call Add with the model alone.
                        lk_ic_tp_isService.Add(model_ic_is, true);
                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other savers, any failure comes back as the message text.
                strResult += ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// 删除隔离片区中多条选中的简易隔离点(多条选中)
        /// </summary>
        /// <remarks>
        /// 返回值
        /// </remarks>
        /// <param name="strIcCo">隔离片编号</param>
        /// <param name="strIsoCo">隔离点编号</param>
        /// <param name="companyId">所在单位编号</param>
        /// <returns></returns>
        public string DeleteIsoFromIC(string strIcCo, List<string> strIsoCo,string companyId)
        {
            // Returns an empty string on success or the exception message on failure. The
            // selection is limited to the given area and to rows with DELETEFLAG 0.
            string strResult = "";
          
            try
            {
                //注意，一开始将需要删除的隔离点保存到新的数据实体中，以便输出日志。
                
                LK_IC_IS_Service lk_ic_isService = new LK_IC_IS_Service(companyId);
                LK_KS_IS_Service lkKSISService = new LK_KS_IS_Service();
                SA_SA_IC_Service saSAICService = new SA_SA_IC_Service();
                // Ordering by IC_IS_OR keeps the log snapshot in point order. It also makes
                // remainList[0] below the lowest-ordered remaining point.
                OrderBy orderBy = OrderBy.FromString("IC_IS_OR");
                //找出该隔离片所有的隔离点信息
                var qxicisModelLIST = lk_ic_isService.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0 && strIsoCo.Contains(a.IC_IS_PO_NO), null, 10, orderBy);
                // When no listed point is linked, the deletions are skipped, but the first
                // remaining point is still renumbered below.
                if (qxicisModelLIST.Count > 0)
                {
                   

                    var lklistnew = new List<LK_IC_IS>();
                    // Each row is copied into a new object before deletion, so the log call gets
                    // the field values as they were while the rows still existed.
                    foreach (var item in qxicisModelLIST)
                    {
                        var lk_ic_isModelNew = new LK_IC_IS();
                        lk_ic_isModelNew.IC_IS_IC_NO = item.IC_IS_IC_NO;
                        lk_ic_isModelNew.IC_IS_PO_NO = item.IC_IS_PO_NO;
                        lk_ic_isModelNew.IC_IS_KY_NO = item.IC_IS_KY_NO;
                        lk_ic_isModelNew.IC_IS_LK = item.IC_IS_LK;
                        lk_ic_isModelNew.IC_IS_OR = item.IC_IS_OR;
                        lk_ic_isModelNew.IC_IS_PO_QF = item.IC_IS_PO_QF;
                        lk_ic_isModelNew.IC_IS_SC = item.IC_IS_SC;
                        lk_ic_isModelNew.IC_IS_ST = item.IC_IS_ST;
                        lk_ic_isModelNew.LK_GL_US = item.LK_GL_US;

                        lklistnew.Add(lk_ic_isModelNew);
                    }
                    // Logs the copied rows as a "Delete" action with the current login's user and
                    // company before the rows are removed.
                    IC_IS_MonitoringThread.IC_IS_MonitoringInfo(lklistnew, DateTime.Now, LoginInfo.UserId, "Delete", LoginInfo.CompanyCode, null, null);

                    // Deletes the fetched rows themselves, not the copies used for logging.
                    lk_ic_isService.Delete(qxicisModelLIST);
                    //将删除的隔离点从隔离片所属概括KEY中删除

                    var saIcModel = saSAICService.GetOne(o => o.SA_IC_NO_P == strIcCo);
                    // The area's key-set number (SA_IC_KS) ties the area to LK_KS_IS rows, and
                    // those rows must lose the same points.
                    if (saIcModel != null)
                    {
                        string strKey = saIcModel.SA_IC_KS;
                        // An empty key-set number means there are no key-set rows to clear.
                        if (strKey != "")
                        {
                            // Removes every key-set row for this key-set whose point is in the
                            // requested list, even if that point was not among the rows just
                            // deleted.
                            lkKSISService.Delete(o => o.KS_IS_KS_NO == strKey && strIsoCo.Contains(o.KS_IS_PO_NO));
                        }
                    }
                }

                //将片区中剩余的第一条隔离点的顺序号置为1
                var remainList = lk_ic_isService.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0, null, 10, orderBy);
                // Re-reads the area after deletion and takes the lowest-ordered remaining point.
                // For example, with points ordered 2, 3 and 4 left, the point at 2 is set to order
                // "1".
                if (remainList.Count > 0)
                {
                    // Only the first remaining point is renumbered; the others keep their existing
                    // order values.
                    ChangeIC_IS_OR("1", remainList[0].IC_IS_PO_NO, remainList[0].IC_IS_IC_NO, companyId);
                }
            }
            catch (Exception ex)
            {
                // An exception at any step stops the remaining steps, so rows deleted before the
                // failure stay deleted.
                strResult += ex.Message;
            }

            return strResult;
        }
    }
}
