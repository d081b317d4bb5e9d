/*
 * Creates operation tickets (OP_OP_TK rows) for an isolation certificate and fills each ticket
 * with command rows (LK_OP_CMD). The command rows come from the certificate's isolation points
 * (LK_IC_IS) or are copied from an existing ticket. Each creation method looks up its source by
 * number and company, draws fresh keys from S_AutoCode sequences, and saves each row as soon as it
 * is built. Each creation method returns the new ticket ID, an empty string when the source record
 * is not found, and null when any exception occurs. BatchUpdateLK_OP_CMD writes the command
 * settings a user edited in a RadGrid back to the stored rows of one ticket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using Telerik.Web.UI;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.GroundWire.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.OperTicket.Domain;
using System.Text;
using BrateRex.Qx.Sys;

namespace BrateRex.Qx.IsoCert.HelperInfo
{
  namespace SafetyIsolationCertificate
  {
    public partial class IsolationCertificate : System.Web.UI.Page
    {
        #region 绝缘安全证流程


        /// <summary>
        /// 获取添加新的操作票记录ID
        /// </summary>
        /// <param name="strIC">绝缘安全证No</param>
        /// <returns>操作票ID:成功，失败</returns>
        public string GetAddOP_OP_TK(string strIC,int typeid,string strCompanyID,bool withPO = true,int intOP_TD_TY=2)
        {
            // Stays empty unless a certificate is found, so a missing certificate makes the method
            // return "" rather than null.
            string newID = "";
            OP_OP_TK_Service opOpTkService = SC<OP_OP_TK_Service>.I;
            SA_WO_SD_Service saWoSdService = SC<SA_WO_SD_Service>.I;
            #region 取绝缘安全证信息表
            //获取绝缘安全证的信息
            LK_IC_IS_Service saLkIcisService = new LK_IC_IS_Service(strCompanyID);
            #endregion
            try
            {
                BrateRex.Qx.Sys.BLL.S_AutoCode autoTool = new BrateRex.Qx.Sys.BLL.S_AutoCode();
                // The certificate must exist for this number and company; only its existence is
                // checked, and none of its fields are copied into the ticket.
                SA_SA_IC saSaIcDomain = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == strIC&&o.COMPANY_ID == strCompanyID);
                if (saSaIcDomain != null)
                {
                    OP_OP_TK opOpTkDomain = new OP_OP_TK();
                    // typeid selects the key sequence and ticket type: 0 draws only a root ticket
                    // key, while 1 and 2 also draw a secondary OP_OP_YX_ID key from their own
                    // sequence. No other value matches a case, so no key is assigned here.
                    switch (typeid)
                    {
                        //根票
                        case 0:
                            opOpTkDomain.OP_OP_ID = autoTool.GetRecNewID("Q_Root_OP_OP_TK", strCompanyID);
                            opOpTkDomain.OP_OP_TY = 0;
                            opOpTkDomain.OP_ST_ID = 1;
                            break;
                        //停电票
                        case 1:
                            opOpTkDomain.OP_OP_ID = autoTool.GetRecNewID("Q_ST_OP_OP_TK", strCompanyID);
                            opOpTkDomain.OP_OP_YX_ID = autoTool.GetRecNewID("Q_ROOT_STOP", strCompanyID);
                            opOpTkDomain.OP_OP_TY = 1;
                            opOpTkDomain.OP_ST_ID = 1;
                            break;
                        //工作票
                        case 2:
                            opOpTkDomain.OP_OP_ID = autoTool.GetRecNewID("Q_OT_OP_OP_TK", strCompanyID);
                            opOpTkDomain.OP_OP_YX_ID = autoTool.GetRecNewID("Q_ROOT_Tlask", strCompanyID);
                            opOpTkDomain.OP_OP_TY = 2;
                            opOpTkDomain.OP_ST_ID = 1;
                            break;
                    }
                    //工作信息
                    var saWoSdDomain = saWoSdService.GetOne(o => o.WO_SD_IC == strIC && o.COMPANY_ID == strCompanyID);
                    if (saWoSdDomain != null)
                    {
                        opOpTkDomain.OP_PE_ID = saWoSdDomain.WO_SD_NO_P;
                        opOpTkDomain.OP_FR_XK = saWoSdDomain.WO_SD_ROLE;
                        opOpTkDomain.OP_TO_XK = saWoSdDomain.WO_SD_ROLE;
                        opOpTkDomain.OP_OP_NM = saWoSdDomain.WO_SD_DE;
                    }
                    opOpTkDomain.OP_IC_NO = strIC;
                    opOpTkDomain.OP_RA_ID = LoginInfo.UserId;
                    opOpTkDomain.OP_RA_DT = DateTime.Now;
                    opOpTkDomain.COMPANY_ID = strCompanyID;
                    // OP_TD_TY comes from the caller (default 2) and is independent of typeid, so
                    // a type-0 ticket can still be tagged 2 here.
                    opOpTkDomain.OP_TD_TY = intOP_TD_TY;//0：根票 1：停电票 2：工作票
                    opOpTkService.Add(opOpTkDomain, true);
                    // The ID is read back after Add, and each command row created below uses it as
                    // its foreign key.
                    newID = opOpTkDomain.OP_OP_ID;
                    //插入操作票时自动插入操作项目
                    if (withPO)
                    {
                        // Isolation points are read in IC_IS_OR order, so the generated commands
                        // follow the certificate's operating sequence.
                        var listAllPO = saLkIcisService.GetList(o => o.IC_IS_IC_NO == strIC).OrderBy(o => o.IC_IS_OR);
                        int i = 1;
                        foreach (var item in listAllPO)
                        {
                            // The command key is drawn before the type filter, so a sequence value
                            // is consumed for every listed point, including points that get no
                            // command.
                            string opID = autoTool.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                            var isTypeDomain = SC<LU_SD_IT_Service>.I.GetOne(o => o.LU_CODE == item.IC_IS_TY);
                            int intType = 0;
                            if (isTypeDomain != null)
                            {
                                // SD_IT_OP is a bit mask: bit 1 marks point types used on stop
                                // tickets (typeid 1) and bit 2 those used on work tickets (typeid
                                // 2). Example: SD_IT_OP = 3 passes both; 2 passes only typeid 2.
                                // For typeid 0, intType stays 0, so root tickets get no commands.
                                switch (typeid)
                                {
                                    case 1: intType = Convert.ToInt32(isTypeDomain.SD_IT_OP) & 1; break;
                                    case 2: intType = Convert.ToInt32(isTypeDomain.SD_IT_OP) & 2; break;
                                }
                                if (intType > 0)
                                {
                                    LK_OP_CMD opLkDomain = new LK_OP_CMD();
                                    opLkDomain.OP_CMD_ID = opID;
                                    opLkDomain.OP_OP_ID = newID;
                                    opLkDomain.OP_IC_NO = item.IC_IS_PO_NO;
                                    opLkDomain.CMD_TY_ID = item.IC_IS_TY;
                                    opLkDomain.OP_CMD_DE = item.IC_IS_DE;
                                    // i counts only the commands actually added, so the orders
                                    // stay contiguous. Example: with points A, B, C where B's type
                                    // fails the mask, A gets 1 and C gets 2.
                                    opLkDomain.CMD_ORDER = i;
                                    opLkDomain.COMPANY_ID = strCompanyID;
                                    SC<LK_OP_CMD_Service>.I.Add(opLkDomain, true);
                                    i++;
                                }
                            }
                        }
                    }
                }
                return newID;
            }
            catch (Exception)
            {
                // Any failure, including one after the ticket row was added, is reported only as
                // null; the exception is discarded.
                return null;
            }
        }
        /// <summary>
        /// 获取添加新的操作票记录ID
        /// </summary>
        /// <param name="strIC">绝缘安全证No</param>
        /// <param name="IsoList">隔离点No集合</param>
        /// <returns>操作票ID:成功，失败</returns>
        public string GetAddOP_OP_TKByISO(string strIC, String[] IsoList, int typeid, string strCompanyID)
        {
            string newID = "";
            OP_OP_TK_Service opOpTkService = SC<OP_OP_TK_Service>.I;
            SA_WO_SD_Service saWoSdService = SC<SA_WO_SD_Service>.I;
            #region 取绝缘安全证信息表
            //获取绝缘安全证的信息
            LK_IC_IS_Service saLkIcisService = new LK_IC_IS_Service(strCompanyID);
            #endregion
            try
            {
                BrateRex.Qx.Sys.BLL.S_AutoCode autoTool = new BrateRex.Qx.Sys.BLL.S_AutoCode();
                // Defaults to 2 and is changed only for typeid 1. Unlike GetAddOP_OP_TK, the
                // caller cannot choose this value.
                int intOP_TD_TY = 2;
                SA_SA_IC saSaIcDomain = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == strIC && o.COMPANY_ID == strCompanyID);
                if (saSaIcDomain != null)
                {
                    OP_OP_TK opOpTkDomain = new OP_OP_TK();
                    // The mapping differs from GetAddOP_OP_TK: typeid 1 builds a stop ticket
                    // tagged OP_TD_TY 0, and typeid 2 draws a root-ticket key with OP_OP_TY 0 and
                    // no OP_OP_YX_ID. Any other typeid assigns no key.
                    switch (typeid)
                    {
                        case 1: opOpTkDomain.OP_OP_ID = autoTool.GetRecNewID("Q_ST_OP_OP_TK", strCompanyID);
                            opOpTkDomain.OP_OP_YX_ID = autoTool.GetRecNewID("Q_ROOT_STOP", strCompanyID);
                            intOP_TD_TY = 0;
                            opOpTkDomain.OP_OP_TY = 1;
                            opOpTkDomain.OP_ST_ID = 1;
                            break;
                        case 2: opOpTkDomain.OP_OP_ID = autoTool.GetRecNewID("Q_Root_OP_OP_TK", strCompanyID);
                            opOpTkDomain.OP_OP_TY = 0;
                            opOpTkDomain.OP_ST_ID = 1;
                            break;
                    }
                    //工作信息
                    var saWoSdDomain = saWoSdService.GetOne(o => o.WO_SD_IC == strIC && o.COMPANY_ID == strCompanyID);
                    if (saWoSdDomain != null)
                    {
                        opOpTkDomain.OP_PE_ID = saWoSdDomain.WO_SD_NO_P;
                        opOpTkDomain.OP_FR_XK = saWoSdDomain.WO_SD_ROLE;
                        opOpTkDomain.OP_TO_XK = saWoSdDomain.WO_SD_ROLE;
                        opOpTkDomain.OP_OP_NM = saWoSdDomain.WO_SD_DE;
                    }
                    opOpTkDomain.OP_IC_NO = strIC;
                    opOpTkDomain.OP_RA_ID = LoginInfo.UserId;
                    opOpTkDomain.OP_RA_DT = DateTime.Now;
                    opOpTkDomain.COMPANY_ID = strCompanyID;
                    opOpTkDomain.OP_TD_TY = intOP_TD_TY;//0：根票 1：停电票 2：工作票
                    opOpTkService.Add(opOpTkDomain, true);
                    newID = opOpTkDomain.OP_OP_ID;

                    // Same ordered walk as in GetAddOP_OP_TK, except that only points whose number
                    // is in IsoList produce commands.
                    var listAllPO = saLkIcisService.GetList(o => o.IC_IS_IC_NO == strIC).OrderBy(o => o.IC_IS_OR);
                    int i = 1;
                    foreach (var item in listAllPO)
                    {
                        // Contains compares whole strings, so the numbers in IsoList must match
                        // IC_IS_PO_NO exactly.
                        if (IsoList.Contains(item.IC_IS_PO_NO))
                        {
                            string opID = autoTool.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                            var isTypeDomain = SC<LU_SD_IT_Service>.I.GetOne(o => o.LU_CODE == item.IC_IS_TY);
                            int intType = 0;
                            if (isTypeDomain != null)
                            {
                                // The same bit test as above, still keyed on typeid: typeid 2
                                // keeps points with bit 2 set, even though this method saves that
                                // ticket with the root type.
                                switch (typeid)
                                {
                                    case 1: intType = Convert.ToInt32(isTypeDomain.SD_IT_OP) & 1; break;
                                    case 2: intType = Convert.ToInt32(isTypeDomain.SD_IT_OP) & 2; break;
                                }
                                if (intType > 0)
                                {
                                    LK_OP_CMD opLkDomain = new LK_OP_CMD();
                                    opLkDomain.OP_CMD_ID = opID;
                                    opLkDomain.OP_OP_ID = newID;
                                    opLkDomain.OP_IC_NO = item.IC_IS_PO_NO;
                                    opLkDomain.CMD_TY_ID = item.IC_IS_TY;
                                    opLkDomain.OP_CMD_DE = item.IC_IS_DE;
                                    opLkDomain.CMD_ORDER = i;
                                    opLkDomain.COMPANY_ID = strCompanyID;
                                    SC<LK_OP_CMD_Service>.I.Add(opLkDomain, true);
                                    // Only added commands advance the order, so points filtered
                                    // out by IsoList or by the mask leave no gaps.
                                    i++;
                                }
                            }
                        }
                    }
                }
                return newID;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 新增内容到指令表中
        /// </summary>
        public string GetAddLK_OP_CMD(string strOP_ID, string strCompanyID)
        {
            string newID = "";
            OP_OP_TK_Service opOpTkService = SC<OP_OP_TK_Service>.I;
            LK_OP_CMD_Service opLkCmdService = SC<LK_OP_CMD_Service>.I;
            #region 取绝缘安全证信息表
            //获取绝缘安全证的信息
            LK_IC_IS_Service saLkIcisService = new LK_IC_IS_Service(strCompanyID);
            #endregion
            try
            {
                BrateRex.Qx.Sys.BLL.S_AutoCode autoTool = new BrateRex.Qx.Sys.BLL.S_AutoCode();
                // The source ticket must exist for this ID and company; otherwise nothing is
                // written and "" is returned.
                var objDomain = opOpTkService.GetOne(o => o.OP_OP_ID == strOP_ID && o.COMPANY_ID == strCompanyID);
                if (objDomain != null)
                {
                    // The copy is always a work ticket (type 2, tag 2) with new keys from the
                    // work-ticket sequences, whatever the source ticket's type.
                    string newOpId = autoTool.GetRecNewID("Q_OT_OP_OP_TK", strCompanyID);
                    OP_OP_TK opOpTkDomain = new OP_OP_TK();
                    opOpTkDomain.OP_OP_ID = newOpId;
                    opOpTkDomain.OP_OP_YX_ID = autoTool.GetRecNewID("Q_ROOT_Tlask", strCompanyID);
                    opOpTkDomain.OP_OP_TY = 2;
                    opOpTkDomain.OP_ST_ID = 1;
                    // Only the certificate number and ticket name are carried over; the
                    // registering user and work-order fields set by the other methods are left
                    // unset here.
                    opOpTkDomain.OP_IC_NO = objDomain.OP_IC_NO;
                    opOpTkDomain.COMPANY_ID = strCompanyID;
                    opOpTkDomain.OP_TD_TY = 2;//0：根票 1：停电票 2：工作票
                    #region 工作信息
                    opOpTkDomain.OP_OP_NM = objDomain.OP_OP_NM;
                    opOpTkDomain.OP_RA_DT = DateTime.Now;
                    #endregion
                    opOpTkService.Add(opOpTkDomain, true);
                    // Commands are fetched by ticket ID alone, without a company filter.
                    IList<LK_OP_CMD> lkOpCmdList = opLkCmdService.GetList(o => o.OP_OP_ID == strOP_ID);
                    newID = opOpTkDomain.OP_OP_ID;
                    // Each command is duplicated under the new ticket with a fresh key, keeping
                    // its original CMD_ORDER and CMD_VB_ID.
                    foreach (var item in lkOpCmdList)
                    {
                        string opID = autoTool.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                        LK_OP_CMD opLkDomain = new LK_OP_CMD();
                        opLkDomain.OP_CMD_ID = opID;
                        opLkDomain.OP_OP_ID = newID;
                        opLkDomain.OP_IC_NO = item.OP_IC_NO;
                        opLkDomain.CMD_TY_ID = item.CMD_TY_ID;
                        opLkDomain.OP_CMD_DE = item.OP_CMD_DE;
                        opLkDomain.CMD_ORDER = item.CMD_ORDER;
                        opLkDomain.CMD_VB_ID = item.CMD_VB_ID;
                        opLkDomain.COMPANY_ID = strCompanyID;
                        SC<LK_OP_CMD_Service>.I.Add(opLkDomain, true);
                    }
                    // Memos attached to the source ticket under the "PE_Stopsending" entity are
                    // re-created under "PE_OperationTask" for the new ticket.
                    var listMemo = SC<C_MEMO_Service>.I.GetList(o => o.MO_TY_EN == "PE_Stopsending" && o.MO_EN_ID == strOP_ID && o.COMPANYID == strCompanyID);
                    foreach (var item in listMemo)
                    {
                        // The memo list is reloaded on every pass so the key computed below
                        // includes memos added in earlier passes.
                        var listAllMemo = SC<C_MEMO_Service>.I.GetList(null);
                        int mo_mo_id = 0;
                        if (listAllMemo.Count > 0)
                        {
                            // The new key is the current maximum plus one. Example: existing keys
                            // 5, 12 and 41 give 42. With no memos at all, the key is 0.
                            mo_mo_id = listAllMemo.Max(c => c.MO_MO_ID) + 1;
                        }
                        var cMemoDomain = new C_MEMO();
                        cMemoDomain.MO_MO_ID = mo_mo_id;
                        cMemoDomain.MO_TY_EN = "PE_OperationTask";
                        cMemoDomain.MO_EN_ID = newID;
                        string type = "";
                        // Memo types are stored separately for each entity, so the source memo's
                        // type is found under "PE_Stopsending" and then mapped by its description
                        // to the type with the same description under "PE_OperationTask".
                        LU_MO_TY memoType = SC<LU_MO_TY_Service>.I.GetOne(O => O.MO_TY_ID == item.MO_TY_ID && O.MO_TY_EN == "PE_Stopsending" && O.COMPANYID == strCompanyID);
                        if (memoType != null)
                        {
                            var compareType = SC<LU_MO_TY_Service>.I.GetOne(O => O.MO_TY_DE == memoType.MO_TY_DE && O.MO_TY_EN == "PE_OperationTask" && O.COMPANYID == strCompanyID);
                            if (compareType != null)
                            {
                                type = compareType.MO_TY_ID;
                            }
                        }
                        // If either lookup fails, the copied memo gets an empty type rather than
                        // the source's type ID.
                        cMemoDomain.MO_TY_ID = type;
                        cMemoDomain.MO_MO_DE = item.MO_MO_DE;
                        cMemoDomain.MO_RA_ID = item.MO_RA_ID;
                        cMemoDomain.MO_RA_DT = item.MO_RA_DT;
                        // Company, author, date and other content come from the source memo, so
                        // the copy keeps the original registration time rather than the current
                        // time.
                        cMemoDomain.COMPANYID = item.COMPANYID;
                        cMemoDomain.MO_MO_LOG = item.MO_MO_LOG;
                        cMemoDomain.MO_PO_QF = item.MO_PO_QF;

                        SC<C_MEMO_Service>.I.Add(cMemoDomain, true);
                    }
                }
                return newID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 批量保存操作票操作指令
        /// </summary>
        /// <param name="strOP_ID">操作票ID</param>
        /// <param name="updateGrid">绝缘安全证RadGrid</param>
        /// <returns>空:成功，非空:失败</returns>
        public string BatchUpdateLK_OP_CMD(string strOP_ID, RadGrid updateGrid,string strCompanyID,ref StringBuilder strSubErr)
        {
            var domainService = SC<LK_OP_CMD_Service>.I;
            string strError = string.Empty;
            List<LK_OP_CMD> updateDomain = new List<LK_OP_CMD>();
            try
            {
                //取原始操作票信息
                IList<LK_OP_CMD> allList = domainService.GetList(o => o.OP_OP_ID == strOP_ID);

                foreach (GridDataItem item in updateGrid.Items)
                {
                    #region 设置fasteditform中各属性
                    // The grid must declare OP_IC_NO as a data key; if the key is missing or null,
                    // ToString throws, and the exception is returned as a save error.
                    string strOP_IC_NO = item.GetDataKeyValue("OP_IC_NO").ToString();
                    string strIS_TY = string.Empty;
                    string strOPCMDCB = string.Empty;
                    string strOP_CMD_TY = string.Empty;
                    #region 指令类型
                    RadComboBox ddlOPCMD_TyCB = (RadComboBox)item.FindControl("cmbIS_TY");
                    // A row without this combo box writes an empty string into the field rather
                    // than keeping the stored value. The same holds for the two combo boxes below.
                    strIS_TY = ddlOPCMD_TyCB == null ? string.Empty : ddlOPCMD_TyCB.SelectedValue;
                    #endregion
                    #region 指令操作类型
                    RadComboBox ddlCMD_VB_IDTyCB = (RadComboBox)item.FindControl("cmbCMD_VB_ID");
                    strOPCMDCB = ddlCMD_VB_IDTyCB == null ? string.Empty : ddlCMD_VB_IDTyCB.SelectedValue;
                    #endregion
                    #region 下达类型
                    RadComboBox ddlType_IDTyCB = (RadComboBox)item.FindControl("cmbType_ID");
                    strOP_CMD_TY = ddlType_IDTyCB == null ? string.Empty : ddlType_IDTyCB.SelectedValue;
                    #endregion
                    #endregion
                    // Every stored command with the row's isolation-point number receives the
                    // row's values, so one grid row can update several commands.
                    foreach (var mydomain in allList)
                    {
                        if (mydomain.OP_IC_NO == strOP_IC_NO)
                        {
                            mydomain.CMD_TY_ID = strIS_TY;
                            mydomain.CMD_VB_ID = strOPCMDCB;
                            mydomain.OP_CMD_TY = strOP_CMD_TY;
                            // If two grid rows carry the same point number, the same object is
                            // added twice and ends up with the later row's values.
                            updateDomain.Add(mydomain);
                        }
                    }
                }
                // All matched rows are saved in a single Update call after the loop, so a failure
                // while reading the grid saves nothing.
                domainService.Update(updateDomain, true);
            }
            catch (Exception ex)
            {
                // The message is the localized save-error text followed by the exception's full
                // text; a return value of "" means success.
                strError = this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_SaveError") as string + ex;
            }
            return strError;
        }
#endregion
        /// <summary>
        /// 保存安全绝缘证的操作内容（临时）
        /// </summary>
        public class ICListTemp
        {
            /// <summary>
            /// 绝缘安全证NO_P
            /// </summary>
            public string IC_IS_IC_NO
            {
                get;
                set;
            }
            /// <summary>
            /// 操作流水号
            /// </summary>
            public string IC_IS_PO_NO
            {
                get;
                set;
            }
            /// <summary>
            /// 操作内容
            /// </summary>
            public string IC_IS_SC
            {
                get;
                set;
            }
            /// <summary>
            /// 指令内容
            /// </summary>
            public string SY_IB
            {
                get;
                set;
            }

            /// <summary>
            /// 公司ID
            /// </summary>
            public string strCompanyID
            {
                get;
                set;
            }
            /// <summary>
            /// 监护人
            /// </summary>
            public string IC_IS_PO_QF
            {
                get;
                set;
            }
            /// <summary>
            /// 指令类型
            /// </summary>
            public string IC_IS_DE
            {
                get;
                set;
            }
            /// <summary>
            /// Nullable position value with the same name as the field used to order isolation
            /// points when commands are generated above.
            /// </summary>
            public int? IC_IS_OR
            {
                get;
                set;
            }
        }
    }
  }
}
