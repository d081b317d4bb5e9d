/*
 * Workflow hook methods for the SA_SA_IC certificate process. Each public method takes a
 * certificate number, usually named businessId or strIC, and mostly a company id. It then checks
 * related data and returns a message, or writes status changes. An empty string lets the step
 * proceed; any other string is text built from global resource entries, record numbers or an
 * exception message. The methods read and update the certificate, its LK_IC_IS rows, SA_IS_PO
 * points, CM_EQ_MA equipment, SA_WO_SD records and SA_LK_BO safes. Several hooks start with
 * GetKsOnIC, which loads the certificate and its SA_IC_KS value and supplies the company id. The
 * IC_IS_LK values written by some methods are checked by others: 0 by ICStatusToHasAdd and -1 by
 * IC_Check_CancelISO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using BrateRex.Qx.ORM.OpenAccess;
using System.Configuration;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Security.BLL;
using BrateRex.Qx.Security.Domain;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Domain;
namespace BrateRex.Qx.IsoCert.HelperInfo
{
    /// <summary>
    /// Deriving from Page is what makes GetGlobalResourceObject callable as an instance method
    /// here. Every message lookup uses the class key "IsoCertWFMethods.cs", so a missing resource
    /// entry makes the "as string" cast yield null, which string concatenation treats as empty. The
    /// service fields at the end of the class are created with each instance and shared by all its
    /// methods.
    /// </summary>
    public class IsoCertWFMethods : System.Web.UI.Page
    {
        /// <summary>
        /// 必须选择的现场工作
        /// </summary>
        /// <param name="IC_Code"></param>
        /// <param name="PE_Code"></param>
        /// <returns></returns>
        public string PE_CheckToCanToFinish(string IC_Code, string PE_Code)
        {
            string strErr = "";
            // Only this one SA_WO_SD lookup decides whether anything is checked. When no record
            // has WO_SD_NO_P equal to PE_Code, the method returns the empty string and the step
            // passes. IC_Code takes no part in the result.
            var SA_WO_SD_One = Extensions.SC<SA_WO_SD_Service>.I.GetOne(o => o.WO_SD_NO_P == PE_Code);
            if (SA_WO_SD_One != null)
            {
                // The returned list holds state numbers as text, so the query below turns
                // WO_SD_ST_NO into a string by appending "" before testing membership.
                List<string> listST = BrateRex.Qx.Together.Helper.LD_IC_PE_ST_XK(SA_WO_SD_One.COMPANY_ID);
                // Finds the other records on the same WO_SD_IC whose state is in that list,
                // excluding the record being finished. For example, if P1 is being finished and P2
                // and P3 share its WO_SD_IC with listed states, listPE holds P2 and P3.
                IList<SA_WO_SD> listPE = Extensions.SC<SA_WO_SD_Service>.I.GetList(o => o.WO_SD_IC == SA_WO_SD_One.WO_SD_IC && listST.Contains(o.WO_SD_ST_NO + "") && o.WO_SD_NO_P != SA_WO_SD_One.WO_SD_NO_P);
                if (listPE.Count() > 0)
                {
                    // The message is a resource prefix, then each record number followed by a
                    // comma, then a resource suffix. For P2 and P3 the middle part reads "P2,P3,".
                    strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_PE") as string;
                    foreach (SA_WO_SD c in listPE)
                    {
                        strErr += c.WO_SD_NO_P + ",";
                    }
                    strErr += GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_PEWork") as string;
                }
            }
            return strErr;
        }

        /// <summary>
        /// Copies the status chosen on each point row of a completed certificate onto the linked
        /// equipment, writes an equipment status history record, and then updates the point's own
        /// status through IsoClass. The method returns nothing, and strErr is assigned but never
        /// returned. Failures inside the try block are caught below, so a caller cannot tell
        /// whether the rows were processed.
        /// </summary>
        public void UpdateEqAndIsoStAfterIsoCertComplete(string BusinessID, string CompanyID)
        {
            var strErr = string.Empty;
            // Any exception, such as int.Parse meeting a non-numeric status, leaves this try
            // block. The remaining rows are then not processed.
            try
            {
                LK_IC_IS_Service _ISO_Service = new LK_IC_IS_Service(CompanyID);

                BrateRex.Qx.IsoCert.Service.SA_IS_PO_Service _SA_IS_PO_Service = new BrateRex.Qx.IsoCert.Service.SA_IS_PO_Service();
                BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service cmEQService = new Module.Common.Service.CM_EQ_MA_Service();
                BrateRex.Qx.OperTicket.HelperInfo.OPHelper op = new BrateRex.Qx.OperTicket.HelperInfo.OPHelper();
                // Only rows with DELETEFLAG 0 take part. An empty result skips all work.
                var list = _ISO_Service.GetList(a => a.IC_IS_IC_NO == BusinessID && a.DELETEFLAG == 0);
                if (list.FirstOrDefault() != null)
                {
                    // All referenced SA_IS_PO points are loaded in one call. They are then matched
                    // in memory for each row instead of being queried one at a time.
                    var listISONO = list.Select(o => o.IC_IS_PO_NO).ToArray();
                    var _isoList = _SA_IS_PO_Service.GetList(listISONO, CompanyID);
                    foreach (var a in list)
                    {
                        string strIso = a.IC_IS_PO_NO;
                        string strIsoStatus = a.IC_IS_ST;
                        if (!string.IsNullOrEmpty(strIso))
                        {
                            // The point is matched on both number and company, so a point loaded
                            // for another company is not used.
                            var _IS_PO_One = _isoList.Where(a1 => a1.IS_PO_NO_P == strIso && a1.COMPANY_ID == CompanyID).FirstOrDefault();
                            if (_IS_PO_One != null)
                            {
                                string strEq = _IS_PO_One.IS_PO_EQ;
                                if (!string.IsNullOrEmpty(strEq))
                                {
                                    var Eq = cmEQService.GetOne(a1 => a1.EQ_MA_NO_P == strEq && a1.COMPANY_ID == CompanyID);
                                    if (Eq != null)
                                    {
                                        // The equipment status is compared as text. A null
                                        // EQ_MA_EL_ST becomes "", which counts as different from
                                        // any non-empty point status.
                                        string strEqStatus = Eq.EQ_MA_EL_ST == null ? "" : Eq.EQ_MA_EL_ST.ToString();
                                        // When FromMaximoView is set, the equipment record and its
                                        // history are left unchanged. The point status change
                                        // further down still runs.
                                        if (!BrateRex.Qx.Together.Helper.FromMaximoView)
                                        {
                                            //如果传入的设备状态为空 设备的不改变
                                            if (!string.IsNullOrEmpty(strIsoStatus) && strEqStatus != strIsoStatus)//状态不一致修改
                                            {
                                                // Worked case: the point row carries IC_IS_ST "3"
                                                // and the equipment is at 2. "2" differs from "3",
                                                // so the equipment is set to 3 and saved. The
                                                // history record is then written with new value 3
                                                // and old value 2, or old value 0 if the equipment
                                                // status was empty.
                                                Eq.EQ_MA_EL_ST = int.Parse(strIsoStatus);
                                                cmEQService.Update(Eq);
                                                strErr = op.AddRecordAboutEqStatue("PE_IsoCert", strEq, DateTime.Now, int.Parse(strIsoStatus), string.IsNullOrEmpty(strEqStatus) ? 0 : int.Parse(strEqStatus), CompanyID);
                                                //写入修改记录
                                            }
                                        }
                                    }
                                }
                                //修改隔离点的状态
                                strErr = IsoClass.ChangeIsoPointNowStatue(strIso, strIsoStatus, strEq, CompanyID);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 保存工作票申请单状态
        /// </summary>
        /// <param name="BusinessID"></param>
        /// <param name="Account"></param>
        /// <param name="CompanyID"></param>
        /// <returns></returns>
        public string WF_UpdateIsoCertApp(string BusinessID, string Account, string CompanyID)
        {
            var strErr = string.Empty;
            try
            {
                // The certificate is looked up by number alone. The CompanyID parameter is not
                // applied to this filter.
                var ent = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == BusinessID);

                if (ent != null)
                {
                    DateTime? ToDayTime = DateTime.Now;
                    // The IC_updateGL setting is read for the signed-in company's code, not for
                    // the CompanyID passed in.
                    string strIsoGl = BrateRex.Qx.Together.Helper.getConfig_AST(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "IC_updateGL");
                    // SA_IC_IS_ID is replaced with Account unless the setting is exactly "1". For
                    // example, a missing setting or "0" writes Account, while "1" keeps the stored
                    // value. The two date fields below are written in every case.
                    if (strIsoGl.IsNullOrEmpty())
                    {
                        ent.SA_IC_IS_ID = Account;
                    }
                    else if (strIsoGl != "1")
                    {
                        ent.SA_IC_IS_ID = Account;
                    }
                    // Both the date and the time fields receive the same DateTime.Now value. Any
                    // split into date and time parts happens outside this method.
                    ent.SA_IC_IS_DA = ToDayTime;
                    ent.SA_IC_IS_TI = ToDayTime;
                    _SA_SA_IC_Service.Update(ent);
                }
            }
            catch (Exception ex)
            {
                // The update is not retried. The caller receives the exception text as the step's
                // message.
                strErr = ex.Message;
            }
            return strErr;
        }

        /// <summary>
        /// 检查隔离点的人员确认状态
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public string CK_IC_IS_ST(string businessId, string companyId)
        {
            string strErr = "";
            // Loads every LK_IC_IS row of the certificate without a DELETEFLAG filter, so rows
            // marked deleted are checked too.
            IList<LK_IC_IS> listIC = new BrateRex.Qx.IsoCert.Service.LK_IC_IS_Service(companyId).GetList(o => o.IC_IS_IC_NO == businessId);
            List<string> listSC = listIC.Select(l => l.IC_IS_SC).ToList();
            // One query fetches all LU_SD_IC rows whose LU_CODE appears among the rows' IC_IS_SC
            // values, for use in the loop.
            IList<LU_SD_IC> listDx = new LU_SD_IC_Service().GetList(o => listSC.Contains(o.LU_CODE));

            foreach (LK_IC_IS item in listIC)
            {
                // Counts lookup rows for this row's IC_IS_SC that have SD_IC_KY equal to 1. Any
                // count above zero makes IC_FR_ST required.
                int iCount = listDx.Where(l => l.LU_CODE == item.IC_IS_SC && l.SD_IC_KY == 1).Count();
                // A row is listed when IC_IS_ST is empty, or when its IC_IS_SC is flagged and
                // IC_FR_ST is empty. For example, an unflagged row with IC_IS_ST set and IC_FR_ST
                // empty passes, while the same row with a flagged IC_IS_SC is listed.
                if ((iCount > 0 && string.IsNullOrEmpty(item.IC_FR_ST)) || string.IsNullOrEmpty(item.IC_IS_ST))
                {
                    strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPoint") as string) + item.IC_IS_PO_NO + "，";
                }
            }
            // The closing resource text is added only when at least one point was listed, so a
            // clean certificate still yields the empty string.
            if (!string.IsNullOrEmpty(strErr))
            {
                strErr += GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_SelPoint") as string;
            }
            return strErr;

        }

        /// <summary>
        /// 根据ic查找KS
        /// </summary>
        public string GetKsOnIC(string strIC, out string strKS, out SA_SA_IC SA_SA_IC_One)
        {
            // Both out values are set before any other work, so every caller gets defined values
            // on every path. On the empty-number path the certificate is null, which callers turn
            // into a fallback to the signed-in company.
            SA_SA_IC_One = null;
            string strErr = string.Empty;
            strKS = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(strIC))
                {
                    return strErr;
                }
                // The certificate is matched by number only, and the first match is used. A
                // missing certificate leaves strKS empty and the entity null, and still returns
                // the empty string.
                SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIC);
                if (_ic_One != null)
                {
                    strKS = _ic_One.SA_IC_KS;
                    SA_SA_IC_One = _ic_One;
                }
            }
            catch (Exception ex)
            {
                // Only an exception during the lookup produces a non-empty result, made of a
                // resource prefix followed by the exception text.
                strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_LoadICError") as string) + ex.Message;
                return strErr;
            }
            return strErr;
        }

        /// <summary>
        /// 隔离证申请前工作流方法
        /// </summary>
        /// <param name="entityId">实体ID</param>
        /// <param name="businessId">业务ID</param>
        /// <returns></returns>
        public string ICStatusToApp(string entityId, string businessId, string CompanyID, string Account)
        {
            string strErr = string.Empty;
            string strKsCo = string.Empty;
            SA_SA_IC SA_SA_IC_One = new SA_SA_IC();
            // The key safe number and the entity from GetKsOnIC are not used here. The hook
            // therefore fails only when the certificate lookup throws.
            strErr = GetKsOnIC(businessId, out strKsCo, out SA_SA_IC_One);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            return strErr;
        }

        public string ICStatusToAppAfter(string entityId, string businessId)
        {
            string strErr = string.Empty;
            string strKS = string.Empty;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            strErr = GetKsOnIC(businessId, out strKS, out _SA_SA_IC_One);
            // The company comes from the loaded certificate, or from the signed-in company when
            // none was found. It must be resolved before the key safe call below.
            string companyId = _SA_SA_IC_One == null ? Extensions.LoginInfo.CompanyCode : _SA_SA_IC_One.COMPANY_ID;
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            // The key safe state is changed only when the certificate has an SA_IC_KS value; a
            // certificate without one passes with no change.
            if (!string.IsNullOrEmpty(strKS))
            {
                strErr = switchIc.ChangeKeySafeSt(strKS, companyId);
                if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            }
            return strErr;
        }

        /// <summary>
        /// 检查隔离证 是否有领取钥匙 保存领取的钥匙
        /// </summary>
        public string ICStatusToHasAdd(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strKsCo = string.Empty;
            string strCompanyID = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            // GetKsOnIC supplies both the key safe number used later and the certificate whose
            // COMPANY_ID scopes every following query.
            strErr = GetKsOnIC(strIcCo, out strKsCo, out _SA_SA_IC_One);
            strCompanyID = _SA_SA_IC_One == null ? Extensions.LoginInfo.CompanyCode : _SA_SA_IC_One.COMPANY_ID;
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            //丁检是判断有没有没确认归还点，是否可执行 其他工种有没有给谁发钥匙
            BrateRex.Qx.IsoCert.Service.LK_IC_IS_Service is_Service = new Service.LK_IC_IS_Service(strCompanyID);
            // Every LK_IC_IS row of the certificate is loaded, and the same list is used both for
            // the check and for the batch update below.
            IList<LK_IC_IS> listIS = is_Service.GetList(a => a.IC_IS_IC_NO == strIcCo);
            if (listIS != null && listIS.FirstOrDefault() != null)
            {
                //1、隔离、 如果有未确认的【隔离点】，申请时工作流出现隔离点确认的提示 
                if (listIS.FirstOrDefault(a => a.IC_IS_LK == 0) != null)
                {
                    // Any row with IC_IS_LK equal to 0 stops the step with a message naming the
                    // certificate, and no rows are changed. Rows with any other IC_IS_LK value
                    // pass this check.
                    strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Confirm") as string).FormatWith(strIcCo);
                    return strErr;
                }
                else
                {
                    //记录当前位置
                    foreach (LK_IC_IS item in listIS)
                    {
                        // Before saving, each row's current key number is copied into IS_HI_KY_NO.
                        // The one Update call on the list then saves all rows together.
                        item.IS_HI_KY_NO = item.IC_IS_KY_NO;//把钥匙NO带入隔离点下面的钥匙上个编号
                    }
                    is_Service.Update(listIS);
                }
            }
            string strSA_IC_TY = _SA_SA_IC_One == null ? string.Empty : _SA_SA_IC_One.SA_IC_TY;
            // The key safe steps below run only when the certificate type SA_IC_TY counts as a
            // main permit for the company. A missing certificate gives an empty type.
            bool bMain = BrateRex.Qx.Together.Helper.IsMainPermit(strSA_IC_TY, strCompanyID);
            if (bMain)//丁检
            {
                bool blCheckKS = false;
                // CheckLockISOAndKeySafe both validates the points and reports, through blCheckKS,
                // whether a key safe must be locked. Its message stops the step before anything is
                // written.
                strErr = CheckLockISOAndKeySafe(strIcCo, strCompanyID, out blCheckKS);
                if (!string.IsNullOrEmpty(strErr)) { return strErr; }
                // 锁定钥匙
                if (blCheckKS)
                {
                    if (!string.IsNullOrEmpty(strKsCo))
                    {
                        // The order is fixed: the safe is bound to the certificate, equipment
                        // names are copied to it, and only then are its SA_KS_KY keys checked.
                        // Each step returns its message at once, so a failure leaves the earlier
                        // steps applied.
                        strErr = switchIc.KeySafeToIcAva(strKsCo, strIcCo, strCompanyID);
                        if (!string.IsNullOrEmpty(strErr)) { return strErr; }
                        strErr = clsIc.CopyEqToKs(strKsCo, strIcCo, strCompanyID);//获取设备名称 器具名
                        if (!string.IsNullOrEmpty(strErr)) { return strErr; }
                        //IC_NO_1为空则检查KY是否已被领取
                        BrateRex.Qx.IsoCert.Service.SA_KS_KY_Service ks_ky_service = new BrateRex.Qx.IsoCert.Service.SA_KS_KY_Service();
                        // Any key of this safe with KS_KY_LK equal to 0 in the company blocks the
                        // step with a message naming the safe.
                        IList<SA_KS_KY> list = ks_ky_service.GetList(a => a.KS_KY_SE_KS == strKsCo && a.KS_KY_LK == 0 && a.COMPANYID == strCompanyID);
                        if (list.FirstOrDefault() != null)
                        {
                            strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Unlock") as string).FormatWith(strKsCo);
                            return strErr;
                        }
                    }
                }
            }
            return strErr;
        }

        /// <summary>
        /// 判断所有隔离点的类型和方式是否都已确定，假如有为空的不能申请隔离证且有提示
        /// </summary>
        public string IC_Check_CancelISO(string strIcCo, string strCompanyID)
        {
            // Passes with the empty string unless a row of the certificate has IC_IS_LK equal to
            // -1. In that case the message names the certificate and the first match ends the
            // check.
            string strErr = "";
            BrateRex.Qx.IsoCert.Service.LK_IC_IS_Service is_Service = new Service.LK_IC_IS_Service(strCompanyID);
            IList<LK_IC_IS> listIS = is_Service.GetList(a => a.IC_IS_IC_NO == strIcCo);
            if (listIS != null && listIS.FirstOrDefault() != null)
            {
                if (listIS.FirstOrDefault(a => a.IC_IS_LK == -1) != null)
                {
                    strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Cancel") as string).FormatWith(strIcCo);
                    return strErr;
                }
            }
            return strErr;
        }

        /// <summary>
        /// Requires both IC_FR_ST and IC_IS_ST on the point rows whose SA_IS_PO point has an
        /// IS_PO_C_NO starting with the CZS_ID application setting. Other rows are not checked.
        /// </summary>
        public string IC_Check_IS_ST_Null(string businessId, string companyId)
        {
            String strErr = "";
            SA_IS_PO_Service sa_is_po_service = new SA_IS_PO_Service();
            LK_IC_IS_Service lK_IC_IS_Service = new LK_IC_IS_Service(companyId);
            var listIS = lK_IC_IS_Service.GetList(o => o.IC_IS_IC_NO == businessId);
            // Point numbers are made distinct before the batch load, so a point shared by several
            // rows is fetched once.
            var IS_PO_NO_list = listIS.Select(o => o.IC_IS_PO_NO).Distinct().ToArray();
            var SA_IS_PO_List = sa_is_po_service.GetList(IS_PO_NO_list, companyId);
            //检查范围：生产设备停复役标识为null和空字符
            string czs_id = ConfigurationManager.AppSettings["CZS_ID"];
            List<string> IS_PO_C_NO_list = new List<string>();
            // Without a CZS_ID setting the list stays empty. No row then qualifies, and the method
            // returns the empty string.
            if (!string.IsNullOrEmpty(czs_id))
            {
                // The setting is placed into the pattern as is. For example, with CZS_ID "AB" the
                // pattern is ^AB+, which matches IS_PO_C_NO values such as "AB12" or "ABB3" but
                // not "XAB1".
                var czs_reg = new System.Text.RegularExpressions.Regex("^" + czs_id + "+");//以czs_ID开头
                foreach (SA_IS_PO po in SA_IS_PO_List)
                {
                    if (!string.IsNullOrEmpty(po.IS_PO_C_NO))
                    {
                        if (czs_reg.IsMatch(po.IS_PO_C_NO))
                        {
                            // The point's own number is collected, not IS_PO_C_NO, because the
                            // rows below are matched on IC_IS_PO_NO.
                            IS_PO_C_NO_list.Add(po.IS_PO_NO_P);
                        }

                    }


                }

            }
            var iLK = listIS.Where(o => IS_PO_C_NO_list.Contains(o.IC_IS_PO_NO));
            foreach (LK_IC_IS item in iLK)
            {
                // Unlike CK_IC_IS_ST, both fields are required for every selected row, whether or
                // not its IC_IS_SC is flagged in LU_SD_IC.
                if (string.IsNullOrEmpty(item.IC_FR_ST) || string.IsNullOrEmpty(item.IC_IS_ST))
                {
                    strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPoint") as string) + item.IC_IS_PO_NO + "，";
                }
            }
            if (!string.IsNullOrEmpty(strErr))
            {
                strErr += GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_SelPoint") as string;
            }
            return strErr;
        }

        /// <summary>
        /// 必须选择隔离证的值班负责人
        /// </summary>
        public string ICPrincipalAdd(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            // The certificate is fetched through the shared SC instance, which replaces the
            // placeholder created on the line above. A missing certificate passes this check.
            _SA_SA_IC_One = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == strIcCo);
            if (_SA_SA_IC_One != null)
            {
                // Only an empty SA_IC_ZZ blocks the step. The message is formatted with the
                // certificate number.
                if (string.IsNullOrEmpty(_SA_SA_IC_One.SA_IC_ZZ))
                {
                    strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_SelSupervisor") as string).FormatWith(strIcCo);
                    return strErr;
                }
            }
            return strErr;
        }

        /// <summary>
        /// 填写隔离证实际开始时间
        /// </summary>
        public string ICDI_DA_Update(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            _SA_SA_IC_One = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == strIcCo);
            if (_SA_SA_IC_One != null)
            {
                // Each call writes the current time again, so the most recent pass through this
                // hook sets the stored start time.
                _SA_SA_IC_One.SA_IC_DI_DA = DateTime.Now;
                SC<SA_SA_IC_Service>.I.Update(_SA_SA_IC_One);
            }
            return strErr;
        }


        /// <summary>
        /// 判断有必须填写 文本输入框的隔离证和类型判断
        /// </summary>
        public string IC_Check_BCAC(string strIC, string EntityID, string strCompanyID)
        {
            string strErr = string.Empty;
            if (!string.IsNullOrEmpty(strIC))
            {
                // At least one C_MEMO row must exist for this certificate number, entity id and
                // company. Its content is not examined.
                var lis = SC<C_MEMO_Service>.I.GetList(o => o.MO_EN_ID == strIC && o.MO_TY_EN == EntityID && o.COMPANYID == strCompanyID);
                if (lis.Count() == 0)
                {
                    strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_FillSafety") as string;
                }
            }
            else
            {
                // An empty certificate number is reported with its own message instead of running
                // the memo query.
                strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICNoEmpty") as string;
            }
            return strErr;

        }


        /// <summary>
        /// 检查隔离点【设备】是否归还
        /// </summary>
        public string IC_Check_EQReign(string businessId, string strCompanyID)
        {
            var strErr = string.Empty;
            try
            {
                LK_IC_IS_Service _isoNoBLL = new LK_IC_IS_Service(strCompanyID);
                if (!string.IsNullOrEmpty(businessId))
                {
                    // GetAllIsoWithIC returns the extended point rows, which carry the current
                    // point status IS_PO_CU_ST used below.
                    var listIs = _isoNoBLL.GetAllIsoWithIC(businessId, strCompanyID);
                    // GetOne picks a single LU_SD_IT row with SD_IT_TY 1 and DX_IT_TY 1. Only
                    // points whose IC_IS_TY equals that row's LU_CODE are checked.
                    var sa_lu_it = SC<LU_SD_IT_Service>.I.GetOne(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 1);
                    var list_PO_NO = listIs.Where(ls => ls.IC_IS_TY == sa_lu_it.LU_CODE).Select(ls => new { ls.IS_PO_CU_ST, ls.IC_IS_OR, ls.IC_IS_PO_NO, ls.IC_IS_DE }).ToList();
                    // The expected state for the "Reign" key comes from company configuration and
                    // is compared as text with each point's IS_PO_CU_ST.
                    var strSTState = BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "Reign");
                    foreach (var t in list_PO_NO)
                    {
                        if (t.IS_PO_CU_ST != strSTState)
                        {
                            // Every point not in that state adds its order, number and description
                            // to the message. Several points therefore produce one long string.
                            strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_The") as string) + t.IC_IS_OR + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPointK") as string) + t.IC_IS_PO_NO + "，" + t.IC_IS_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_EQNotReturn") as string);
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 检查隔离点【设备】是否归还
        /// </summary>
        public string IC_Check_EQReignNew(string businessId, string strCompanyID)
        {
            var strErr = string.Empty;
            try
            {
                LK_IC_IS_Service _ICService = new LK_IC_IS_Service(strCompanyID);
                CM_EQ_MA_Service cmService = new CM_EQ_MA_Service();
                if (!string.IsNullOrEmpty(businessId))
                {
                    // Unlike IC_Check_EQReign, every LU_SD_IT code with DX_IT_TY 2 qualifies, not
                    // just one row. The selected codes filter the certificate's rows on IC_IS_TY.
                    var lu_sd_it = SC<LU_SD_IT_Service>.I.GetList(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 2).Select(o => o.LU_CODE);
                    var listIC = _ICService.GetList(o => o.IC_IS_IC_NO == businessId && lu_sd_it.Contains(o.IC_IS_TY));
                    List<string> strlist=new List<string>();
                    // A row's point is kept for checking when no other certificate uses the same
                    // point number and IC_IS_SC. It is also kept when those other certificates
                    // exist but none has a status in the IC_CheckEQReign_Staus list.
                    foreach (var item in listIC) {
                      var all_list= _ICService.GetList(o => o.IC_IS_IC_NO != businessId && o.IC_IS_PO_NO==item.IC_IS_PO_NO && o.IC_IS_SC==item.IC_IS_SC).Select(o => o.IC_IS_IC_NO);
                        if (all_list.Count()>0) {
                            // For example, with the list ["5"], point P1 also on certificate B at
                            // status 5 is dropped from the check. If B is at status 9, P1 stays
                            // and its equipment must be in the expected state.
                            List<string> st_list = BrateRex.Qx.Together.Helper.getConfig_ST(strCompanyID, "IC_CheckEQReign_Staus");
                            var st_IC_No_list= SC<SA_SA_IC_Service>.I.GetList(o=>all_list.Contains(o.SA_IC_NO_P)&& st_list.Contains(o.SA_IC_ST.ToString()));
                            if (st_IC_No_list.Count()==0) { 
                             strlist.Add(item.IC_IS_PO_NO);
                            }
                        }
                        else {
                            strlist.Add(item.IC_IS_PO_NO);
                        
                        }
                    }
                    // The IC_IS_SC values of the kept rows name the CM_EQ_MA equipment, matched on
                    // EQ_MA_NO_P.
                    var ic_is_sc_list = listIC.Where(o=> strlist.Contains(o.IC_IS_PO_NO)).Select(o=>o.IC_IS_SC);
                    var listEQ = cmService.GetList(o=>ic_is_sc_list.Contains(o.EQ_MA_NO_P));
                    var lc_IS_list = _ICService.GetList(o => o.IC_IS_IC_NO == businessId);
                    // The join pairs each piece of equipment with every row of the certificate
                    // that has the same IC_IS_SC, whatever its type. GetDXName then runs one
                    // lookup per joined pair to fetch the display name.
                    var list_PO_List = listEQ.Join(lc_IS_list, o => o.EQ_MA_NO_P, k => k.IC_IS_SC, (o, k) => new { ls = o, lc = k }).Select(a => new { a.ls.EQ_MA_EL_ST, a.lc.IC_IS_OR, a.lc.IC_IS_PO_NO, a.lc.IC_IS_DE,IC_IS_SC_DE= GetDXName(a.lc.IC_IS_SC, strCompanyID) }).ToList();

                    var strSTState = BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "Reign");
                    foreach (var t in list_PO_List)
                    {
                        // EQ_MA_EL_ST is compared as text with the configured "Reign" state. A
                        // null status becomes "" and is listed whenever that state is not empty.
                        if (t.EQ_MA_EL_ST.ToString() != strSTState)
                        {
                            strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_The") as string) + t.IC_IS_OR + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPointK") as string) + t.IC_IS_PO_NO + "，" + t.IC_IS_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_EQ") as string) + t.IC_IS_SC_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotReturn") as string);
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 检查隔离点【设备】名称
        /// </summary>
        public string GetDXName(string CodeID, string strCompanyID)
        {

            string strErr = string.Empty;
            // Returns the LU_DESC of the matching LU_SD_IC row for the company, or the empty
            // string when there is none. The variable named strErr holds a name here, not an
            // error.
            var dxlu = SC<LU_SD_IC_Service>.I.GetOne(o => o.LU_CODE == CodeID && o.COMPANYID == strCompanyID);
            if (dxlu != null)
            {
                strErr = dxlu.LU_DESC;
            }
            return strErr;
        }

        /// <summary>
        /// 检查隔离点【设备】是否折除
        /// </summary>
        public string IC_Check_EQTakeaway(string businessId, string strCompanyID)
        {
            var strErr = string.Empty;
            try
            {
                LK_IC_IS_Service _ICService = new LK_IC_IS_Service(strCompanyID);
                CM_EQ_MA_Service cmService = new CM_EQ_MA_Service();
                if (!string.IsNullOrEmpty(businessId))
                {
                    // Same selection as IC_Check_EQReignNew, but every qualifying row's equipment
                    // is checked. Rows are not excluded for being used by other certificates.
                    var lu_sd_it = SC<LU_SD_IT_Service>.I.GetList(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 2).Select(o => o.LU_CODE);
                    var listIC = _ICService.GetList(o => o.IC_IS_IC_NO == businessId && lu_sd_it.Contains(o.IC_IS_TY));
                    var _LK_IC_IS_list = listIC.Select(o => o.IC_IS_SC);
                    var listEQ = cmService.GetList(o => _LK_IC_IS_list.Contains(o.EQ_MA_NO_P));
                    var lc_IS_list = _ICService.GetList(o => o.IC_IS_IC_NO == businessId);
                    var list_PO_List = listEQ.Join(lc_IS_list, o => o.EQ_MA_NO_P, k => k.IC_IS_SC, (o, k) => new { ls = o, lc = k }).Select(a => new { a.ls.EQ_MA_EL_ST, a.lc.IC_IS_OR, a.lc.IC_IS_PO_NO, a.lc.IC_IS_DE, IC_IS_SC_DE = GetDXName(a.lc.IC_IS_SC, strCompanyID) }).ToList();
                      
                    // The expected equipment state here is the configured "GW_Take" value, not
                    // "Reign".
                    var strSTState =  BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "GW_Take");
                    foreach (var t in list_PO_List)
                    {
                        if (t.EQ_MA_EL_ST.ToString() != strSTState)
                        {
                            // Every non-matching pair adds one sentence to the message, so nothing
                            // is short-circuited and all offenders are listed.
                            strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_The") as string) + t.IC_IS_OR + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPointK") as string) + t.IC_IS_PO_NO + "，" + t.IC_IS_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Ground") as string) + t.IC_IS_SC_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotHook") as string );
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 更新隔离点设备、 状态 为停电挂接
        /// </summary>
        public string IC_Update_EQHanging(string businessId, string strCompanyID)
        {
            var strErr = string.Empty;
            try
            {
                LK_IC_IS_Service _ICService = new LK_IC_IS_Service(strCompanyID);
                if (!string.IsNullOrEmpty(businessId))
                {
                    var lIcIs = _ICService.GetAllIsoWithIC(businessId, strCompanyID);
                    // GetOne picks one LU_SD_IT row with DX_IT_TY 2. Only rows whose IC_IS_TY
                    // equals its LU_CODE select points to update.
                    var sa_lu_it = SC<LU_SD_IT_Service>.I.GetOne(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 2);
                    var listEQ_NO = lIcIs.Where(ls => ls.IC_IS_TY == sa_lu_it.LU_CODE).Select(ls => new { ls.IC_IS_PO_NO }).ToList().Select(O => O.IC_IS_PO_NO);
                    // This query filters on point numbers only. The company appears in the GetOne
                    // reload below, not here.
                    var listEQPOInfo = SC<SA_IS_PO_Service>.I.GetList(o => listEQ_NO.Contains(o.IS_PO_NO_P));
                    var strSTState =  BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "IC_Hanging_State");
                    // Two configured states are read. IC_Hanging_State is written to points, and
                    // IC_GuaJie_State marks points that must not be changed.
                    var strSTStateGJ =  BrateRex.Qx.Together.Helper.PE_Config_Cancel(strCompanyID, "IC_GuaJie_State");
                    var updEQPOInfoList = new List<SA_IS_PO>();
                    foreach (SA_IS_PO_ tmpPOInfo in listEQPOInfo)
                    {
                        // A point already in the IC_GuaJie_State state adds a message. The other
                        // points are reloaded and queued for update.
                        if (tmpPOInfo.SA_US_ST == strSTStateGJ)//状态是不磁瓦解挂接的不允许修改
                        {
                            strErr += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_IC") as string) + businessId + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPointK") as string) + tmpPOInfo.IS_PO_NO_P + "，" + tmpPOInfo.IS_PO_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_EQHooked") as string);
                        }
                        else
                        {
                            SA_IS_PO ent = SC<SA_IS_PO_Service>.I.GetOne(tmpPOInfo.IS_PO_NO_P, strCompanyID);
                            ent.SA_US_ST = strSTState;
                            updEQPOInfoList.Add(ent);
                        }
                    }
                    // The update is all or nothing. For example, with three points where one is
                    // already in the blocked state, none of the three is saved and the message
                    // names the blocked one.
                    if (string.IsNullOrEmpty(strErr))
                    {
                        SC<SA_IS_PO_Service>.I.Update(updEQPOInfoList);
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 将对应的临时遮挡改为正式遮挡
        /// </summary>
        public string IC_Update_US_ST(string businessId, string strCompanyID)
        {
            var strErr = string.Empty;
            try
            {
                LK_IC_IS_Service _ICService = new LK_IC_IS_Service(strCompanyID);
                if (!string.IsNullOrEmpty(businessId))
                {
                    var lIcIs = _ICService.GetAllIsoWithIC(businessId, strCompanyID);
                    // Here the single LU_SD_IT row has DX_IT_TY 1, so a different set of points is
                    // handled than in IC_Update_EQHanging.
                    var sa_lu_it = SC<LU_SD_IT_Service>.I.GetOne(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 1);
                    var listEQ_NO = lIcIs.Where(ls => ls.IC_IS_TY == sa_lu_it.LU_CODE).Select(ls => new { ls.IC_IS_PO_NO }).ToList().Select(O => O.IC_IS_PO_NO);
                    var listEQPOInfo = SC<SA_IS_PO_Service>.I.GetList(o => listEQ_NO.Contains(o.IS_PO_NO_P));
                    foreach (SA_IS_PO_ tmpPOInfo in listEQPOInfo)
                    {
                        // Each loaded point is matched back to its row on this certificate to
                        // obtain the IC_IS_SC and certificate number used in the counts.
                        var isonpo = lIcIs.FirstOrDefault(a => a.IC_IS_PO_NO == tmpPOInfo.IS_PO_NO_P);
                        if (isonpo != null)
                        {
                            // The count adds rows on other point numbers with the same IC_IS_SC,
                            // and rows with this point number on other certificates. Both kinds
                            // must be not deleted and have IC_IS_LK -1.
                            int iLock = _ICService.GetCount(a => a.IC_IS_PO_NO != isonpo.IC_IS_PO_NO && a.DELETEFLAG == 0 && a.IC_IS_LK == -1 && a.IC_IS_SC == isonpo.IC_IS_SC);
                            iLock += _ICService.GetCount(a => a.IC_IS_PO_NO == isonpo.IC_IS_PO_NO && a.IC_IS_IC_NO != isonpo.IC_IS_IC_NO && a.DELETEFLAG == 0 && a.IC_IS_LK == -1 && a.IC_IS_SC == isonpo.IC_IS_SC);
                            // Only when both counts are zero is ChangeUS_ST called, with the value
                            // "13" and the signed-in company code rather than strCompanyID.
                            if (iLock == 0)
                            {
                                SC<BrateRex.Qx.GroundWire.HelperInfo.GWHelper>.I.ChangeUS_ST(isonpo.IC_IS_SC, BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "13");
                            } 
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }

        /// <summary>
        /// 判断所有隔离点的类型和方式（管控接地线需要），有为一的提示不能申请隔离证
        /// </summary>
        public string IC_IS_Method_Type(string strIC, string companyId)
        {
            string strErr = string.Empty;
            LK_IC_IS_Service lk_is_service = new LK_IC_IS_Service(companyId);
            // The service method decides the condition. A true result blocks the step with a
            // message naming the certificate.
            if (lk_is_service.GetListCountByIC_IS_TypeAndMethod(strIC))
                strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_IC") as string) + strIC + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_UnsafePoint") as string);
            return strErr;
        }

        /// <summary>
        /// 判断每个控件的必填性
        /// </summary>
        /// <param name="BillNo"></param>
        /// <param name="strNodeId"></param>
        /// <returns></returns>
        public string IC_CheckField(string BillNo, string strEntityID, string strNodeId, string strCompanyID)
        {
            string s = string.Empty;
            try
            {
                // A null number passes with the empty string. An empty number goes on to the
                // lookups.
                if (BillNo == null) { return s; }

                //得到实体
                var _ICEnt = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == BillNo);
                //得到树形控件属性表
                var service = SC<T_WO_BMBLL>.I;
                // The control properties are looked up for the fixed entity name "PE_IsoCert" at
                // the given workflow node and company.
                IList<T_WO_BM> v_IListCMCS = service.GetControlPropertyListByEntityAndState("PE_IsoCert", strNodeId, strCompanyID);

                int i = 0;
                // Only controls marked required (WO_MA_MN true) with a non-empty field name
                // WO_MA_FD are checked.
                var removeNoXH = v_IListCMCS.Where(o => o.WO_MA_MN == true && o.WO_MA_FD != null && o.WO_MA_FD != "");
                foreach (T_WO_BM item in removeNoXH)
                {
                    try
                    {
                        // Only a null value counts as missing, so an empty string passes. A
                        // failure while reading the field stops the loop with a configuration
                        // message that names the control.
                        object colValue = _ICEnt.GetValue(item.WO_MA_FD);
                        if (colValue == null)
                        {
                            // Missing controls are listed by their WO_MA_DE descriptions,
                            // separated by new lines. For example, two missing fields A and B give
                            // "A" followed by a new line and "B".
                            if (i == 0)
                            {
                                s = item.WO_MA_DE;
                            }
                            else
                            {
                                s = s + "\n" + item.WO_MA_DE;
                            }
                            i++;
                        }
                    }
                    catch (Exception)
                    {
                        s = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Table") as string) + "PE_IsoCert" + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_State") as string) + strNodeId + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_Control") as string) + item.WO_MA_CN + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotConfig") as string);
                        return s;
                    }
                }
                return s;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        ///允许申请工作票（包括 ：开工票、延期票、定期工作票）
        /// </summary>
        /// <param name="entityId">实体ID</param>
        /// <param name="businessId">业务ID</param>
        /// <returns></returns>
        public string ICStatusToCanRelease(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strKsCo = string.Empty;
            string strCompanyID = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            // The certificate supplies both the key safe number for the lock check and the company
            // used to filter the SA_WO_SD records.
            strErr = GetKsOnIC(strIcCo, out strKsCo, out _SA_SA_IC_One);
            strCompanyID = _SA_SA_IC_One == null ? Extensions.LoginInfo.CompanyCode : _SA_SA_IC_One.COMPANY_ID;
            if (strErr != "")
            { return strErr; }
            // Every live permit under the certificate must have a state that is one of the
            // PE_Check_WorkFinished entries.
            var s_wo_sd_list = _SA_WO_SD_Service.GetList(a => a.WO_SD_IC == strIcCo && a.DELETEFLAG == 0 && a.COMPANY_ID == strCompanyID);
            if (s_wo_sd_list.FirstOrDefault() != null)
            {
                // The first record with an empty state, or a state not in this list, ends the
                // method with a message naming that record. Later records are not examined.
                var _pe_st_List = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "PE_Check_WorkFinished");
                foreach (var item in s_wo_sd_list)
                {
                    string strPeSt = item.WO_SD_ST_NO == null ? string.Empty : item.WO_SD_ST_NO.ToString();
                    string strPeNo = item.WO_SD_NO_P;
                    if (string.IsNullOrEmpty(strPeSt))
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStEmpty") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                    if (_pe_st_List.FirstOrDefault(a => a == strPeSt) == null)
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStError") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                }
            }

            bool bkss = true;
            // The key safe check runs even when the certificate has no safe number. Its result
            // alone decides whether the step passes after the state checks.
            bkss = switchIc.CheckKsIsLock(strKsCo);
            if (!bkss)
            {
                return strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICSafety") as string) + strKsCo + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotUnlock") as string);
            }
            strErr = string.Empty;
            return strErr;
        }
        /// <summary>
        ///允许申请工作票（包括 ：开工票、延期票、定期工作票）
        /// </summary>
        /// <param name="entityId">实体ID</param>
        /// <param name="businessId">业务ID</param>
        /// <returns></returns>
        public string ICStatusToCanRelease_DL(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strCompanyID = string.Empty;
            strIcCo = businessId;
            // The permits are filtered by the certificate's company, or the signed-in company
            // when the certificate is not found.
            SA_SA_IC _SA_SA_IC_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIcCo);
            // Unlike ICStatusToCanRelease, no key safe is looked up or checked, and the
            // certificate is loaded directly without GetKsOnIC's exception handling.
            strCompanyID = _SA_SA_IC_One == null ? Extensions.LoginInfo.CompanyCode : _SA_SA_IC_One.COMPANY_ID;
            var s_wo_sd_list = _SA_WO_SD_Service.GetList(a => a.WO_SD_IC == strIcCo && a.DELETEFLAG == 0 && a.COMPANY_ID == strCompanyID);
            if (s_wo_sd_list.FirstOrDefault() != null)
            {
                // Each record must have a non-empty state that appears in the
                // PE_Check_WorkFinished list, and the first failing record is named in the
                // message.
                var _pe_st_List = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "PE_Check_WorkFinished");
                foreach (var item in s_wo_sd_list)
                {
                    string strPeSt = item.WO_SD_ST_NO == null ? string.Empty : item.WO_SD_ST_NO.ToString();
                    string strPeNo = item.WO_SD_NO_P;
                    if (string.IsNullOrEmpty(strPeSt))
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStEmpty") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                    if (_pe_st_List.FirstOrDefault(a => a == strPeSt) == null)
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStError") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                }
            }
            return strErr;
        }
        /// <summary>
        ///允许申请工作票（包括 ：开工票、延期票、定期工作票）
        /// </summary>
        /// <param name="entityId">实体ID</param>
        /// <param name="businessId">业务ID</param>
        /// <returns></returns>
        public string ICStatusToCanRelease_QD(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strCompanyID = string.Empty;
            strIcCo = businessId;
            // The company is found the same way as in the _DL variant.
            SA_SA_IC _SA_SA_IC_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIcCo);
            // This variant runs exactly the same record-state checks as ICStatusToCanRelease_DL.
            strCompanyID = _SA_SA_IC_One == null ? Extensions.LoginInfo.CompanyCode : _SA_SA_IC_One.COMPANY_ID;
            var s_wo_sd_list = _SA_WO_SD_Service.GetList(a => a.WO_SD_IC == strIcCo && a.DELETEFLAG == 0 && a.COMPANY_ID == strCompanyID);
            if (s_wo_sd_list.FirstOrDefault() != null)
            {
                // A certificate with no live records passes, because the loop only runs when at
                // least one record exists.
                var _pe_st_List = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "PE_Check_WorkFinished");
                foreach (var item in s_wo_sd_list)
                {
                    string strPeSt = item.WO_SD_ST_NO == null ? string.Empty : item.WO_SD_ST_NO.ToString();
                    string strPeNo = item.WO_SD_NO_P;
                    if (string.IsNullOrEmpty(strPeSt))
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStEmpty") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                    if (_pe_st_List.FirstOrDefault(a => a == strPeSt) == null)
                    {
                        strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEStError") as string).FormatWith(strPeNo);
                        return strErr;
                    }
                }
            }
            return strErr;
        }

        /// <summary>
        /// 完成后隔离证前工作流方法
        /// </summary>
        /// <param name="businessId">业务ID</param>
        /// <param name="Account"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public string ICStatusBeforeRelease(string businessId, string Account, string companyId)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strKsCo = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            strErr = GetKsOnIC(strIcCo, out strKsCo, out _SA_SA_IC_One);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            //在解除隔离证前，需要检查“热工保护和自动装置退出热工保护”内输入的所有热工保护必须恢复投入，若隔离证无法保存或执行以上操作则不允许保存或执行隔离证,给出提醒
            bool bRgb = clsIc.CheckIcHasRelax(strIcCo, ref strErr, companyId);
            if (!bRgb) { return strErr; }
            return strErr;
        }

        /// <summary>
        /// 工作票执行完成取消后执行器状态变量为1
        /// </summary>
        /// <param name="businessId">业务ID</param>
        /// <param name="Account"></param>
        /// <returns></returns>
        public string ICStatusAfterRelease(string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strKsCo = string.Empty;
            string strID = string.Empty;
            strIcCo = businessId;
            strID = Account;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            strErr = GetKsOnIC(strIcCo, out strKsCo, out _SA_SA_IC_One);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            // A certificate without a key safe needs no release, so the step passes without
            // changing anything.
            if (string.IsNullOrEmpty(strKsCo)) return strErr;
            // A new local service shadows the shared field. The certificate is then reloaded, so
            // the changes below apply to a fresh copy.
            var _SA_SA_IC_Service = new SA_SA_IC_Service();
            SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIcCo);
            string companyId = string.Empty;
            if (_ic_One != null)
            {
                companyId = _ic_One.COMPANY_ID;
                // The key safe moves from SA_IC_KS to SA_IC_HI_KS, and the account is recorded in
                // SY_UB. SA_IC_DI_ID is written only when IC_updateJC is enabled for the signed-in
                // company.
                _ic_One.SA_IC_KS = null;
                _ic_One.SY_UB = strID;
                bool isSt = BrateRex.Qx.Together.Helper.GetCheckBool(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "IC_updateJC");
                if (isSt)
                {
                    _ic_One.SA_IC_DI_ID = strID;
                }
                _ic_One.SA_IC_HI_KS = strKsCo;
                _SA_SA_IC_Service.Update(_ic_One, true);
            }
            //删除钥匙，钥匙绑定的设备 and ks_ky 状态变为0然后钥匙下挂着的器具绑定的器具 and ks_ky 状态变为0
            strErr = switchIc.DeleteKsOfEqAndIso(strKsCo);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            strErr = switchIc.ChangeKeySafeSt(strKsCo, companyId);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            return strErr;
        }

        /// <summary>
        /// 工作票执行完成取消后执行器状态变量为*
        /// </summary>
        /// <param name="entityId">实体ID</param>
        /// <param name="businessId">业务ID</param>
        /// <returns></returns>
        public string ICStatusToCancel(string entityId, string businessId, string Account)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            string strKsCo = string.Empty;
            strIcCo = businessId;
            SA_SA_IC _SA_SA_IC_One = new SA_SA_IC();
            strErr = GetKsOnIC(strIcCo, out strKsCo, out _SA_SA_IC_One);
            // Any lookup error is replaced by a generic search-error message rather than being
            // passed through.
            if (!string.IsNullOrEmpty(strErr)) return (strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_SearchError") as string);
            // As in ICStatusAfterRelease, a certificate without a key safe passes unchanged. The
            // remaining steps match that method, with Account written instead of a copied id.
            if (string.IsNullOrEmpty(strKsCo)) return strKsCo = string.Empty;
            var _SA_SA_IC_Service = new SA_SA_IC_Service();
            SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIcCo);
            string companyId = string.Empty;
            if (_ic_One != null)
            {
                companyId = _ic_One.COMPANY_ID;
                _ic_One.SA_IC_KS = null;
                _ic_One.SY_UB = Account;
                bool isSt = BrateRex.Qx.Together.Helper.GetCheckBool(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "IC_updateJC");
                if (isSt)
                {
                    _ic_One.SA_IC_DI_ID = Account;
                }
                _ic_One.SA_IC_HI_KS = strKsCo;
                _SA_SA_IC_Service.Update(_ic_One, true);
            }
            //删除钥匙，钥匙绑定的设备 钥匙状态变为*然后钥匙下挂着的器具绑定的器具 器具状态变为*
            strErr = switchIc.DeleteKsOfEqAndIso(strKsCo);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            strErr = switchIc.ChangeKeySafeSt(strKsCo, companyId);
            if (!string.IsNullOrEmpty(strErr)) { return strErr; }
            return strErr;
        }

        /// <summary>
        /// 修改隔离证上所有隔离点的状态为已恢复
        /// </summary>
        public string IC_Update_Statu(string entityId, string businessId, string strCompanyID)
        {
            string strErr = string.Empty;
            string strIcCo = string.Empty;
            strIcCo = businessId;
            LK_IC_IS_Service _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                IList<LK_IC_IS> listISO = _ISO_Service.GetList(O => O.IC_IS_IC_NO == strIcCo);
                // The target status is the LU_GN_ST row for entity "PE_Equipment" in this company
                // whose description equals the literal in the filter. If that row is missing, the
                // method returns the empty string and changes nothing.
                LU_GN_ST _gn_ST_One = SC<BrateRex.Qx.Safety.WorkFlow.Service.LU_GN_ST_Service>.I.GetOne(a => a.GN_ST_EN == "PE_Equipment" && a.SYS_ID == strCompanyID && a.DELETEFLAG == 0 && a.GN_ST_DE == "已恢复");
                if (_gn_ST_One == null)
                {
                    return strErr;
                }
                foreach (var iso in listISO)
                {
                    // Every row of the certificate, with no DELETEFLAG filter, receives the status
                    // number as text. Each row is saved with its own Update call.
                    iso.IC_IS_ST = _gn_ST_One.GN_ST_ST_P.ToString();
                    _ISO_Service.Update(iso);
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return strErr;
            }
            return strErr;
        }

        /// <summary>
        ///获取钥匙方法
        /// </summary>
        /// <param name="businessId">业务ID</param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string IC_RandomAllotKey(string businessId, string strCompanyID)
        {
            string strErr = string.Empty;
            try
            {
                // A key safe is allotted only when the certificate exists for this company and has
                // no SA_IC_KS yet. Otherwise the method returns the empty string and does nothing.
                SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(o => o.SA_IC_NO_P == businessId && o.COMPANY_ID == strCompanyID);
                if (_ic_One != null)
                {
                    if (string.IsNullOrEmpty(_ic_One.SA_IC_KS))
                    {
                        // The role comes from the first live SA_WO_SD record on the certificate.
                        // With no record, the role is empty and the role filter below is skipped.
                        var _pe_ic_one = _SA_WO_SD_Service.GetOne(o => o.WO_SD_IC == businessId && o.DELETEFLAG == 0 && o.COMPANY_ID == strCompanyID);
                        string strRole = _pe_ic_one == null ? "" : _pe_ic_one.WO_SD_ROLE;
                        Expression<Func<SA_LK_BO, bool>> expr = Extend<SA_LK_BO>.TrueExpr;
                        // Candidate safes must be in this company, not deleted, have LK_BO_CK 0,
                        // LK_BO_ST "AVA" and LK_BO_RV 0. A role adds an LK_BO_XK match.
                        expr = expr.And(o => o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0 && o.LK_BO_CK == 0 && o.LK_BO_ST == "AVA" && o.LK_BO_RV == 0);
                        if (!string.IsNullOrEmpty(strRole))
                        {
                            expr = expr.And(o => o.LK_BO_XK == strRole);
                        }
                        // Candidates are fetched first and then sorted in memory by ORDER_ID, and
                        // the lowest is taken. No candidate means no allotment and an empty
                        // result.
                        var _Lk_BO_One = SC<SA_LK_BO_Service>.I.GetList(expr).OrderBy(o => o.ORDER_ID).FirstOrDefault();
                        if (_Lk_BO_One != null)
                        {
                            BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate.IsolationCertificate _IsolationCertificate = new BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate.IsolationCertificate();
                            // Saving is delegated to IsolationCertificate.SaveKeySafeToIC, and its
                            // message becomes this hook's result.
                            strErr = _IsolationCertificate.SaveKeySafeToIC(_Lk_BO_One.LK_BO_NO_P, businessId, _ic_One);
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
               
                return strErr = ex.Message;
                
            }

           
        }

        /// <summary>
        /// 变更隔离点状态
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns>已执行的移到BLL层异步事项处理</returns>
        public string ISOUpdateStatus(string strIC, string strCompanyID)
        {
            var strErr = string.Empty;
            var _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                IList<LK_IC_IS> _IsoNo = _ISO_Service.GetList(a => a.IC_IS_IC_NO == strIC);
                foreach (LK_IC_IS IS_NO in _IsoNo)
                {
                    // Every row of the certificate gets IC_IS_LK 0, the value that
                    // ICStatusToHasAdd reports as unconfirmed. Each row is saved separately, so an
                    // exception part way leaves earlier rows updated.
                    IS_NO.IC_IS_LK = 0;
                    _ISO_Service.Update(IS_NO);
                }
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }
            return strErr;
        }

        /// <summary>
        /// 变更隔离点状态
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns>已执行的移到BLL层异步事项处理</returns> 
        public string CancelISOUpdateStatus(string strIC, string strCompanyID)
        {
            var strErr = string.Empty;
            var _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                IList<LK_IC_IS> _IsoNo = _ISO_Service.GetList(a => a.IC_IS_IC_NO == strIC);
                foreach (LK_IC_IS IS_NO in _IsoNo)
                {
                    // This does the same as ISOUpdateStatus, resetting IC_IS_LK to 0 on every row
                    // of the certificate.
                    IS_NO.IC_IS_LK = 0;
                    _ISO_Service.Update(IS_NO);
                }
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }
            return strErr;

        }

        /// <summary>
        /// 隔离证执行完成时相关判断
        /// </summary>
        public string ICStatusToEnd(string entityId, string businessId, string Account, string AccountName, string NextPersonIDs, string strNodeID, string strCompanyID)
        {
            string strErr = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(businessId))
                {
                    return strErr;
                }
                // A local singleton shadows the field of the same name for this method.
                var _SA_WO_SD_Service = SC<SA_WO_SD_Service>.I;
                var _pe_st_List = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "PE_Check_WorkFinished");
                // Records with a null state are excluded here, while the CanRelease checks reject
                // an empty state. For example, a record with no state does not block the end of
                // the certificate.
                var listPE = _SA_WO_SD_Service.GetList(p => p.COMPANY_ID == strCompanyID && p.DELETEFLAG == 0 && p.WO_SD_IC == businessId && p.WO_SD_ST_NO != null && !_pe_st_List.Contains(p.WO_SD_ST_NO.ToString()));
                if (listPE == null || listPE.FirstOrDefault() == null) { return strErr; }
                if (listPE.Count() > 0)
                {
                    // The message names the certificate, not the records still open.
                    strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPEWorked") as string).FormatWith(businessId);
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return strErr;
            }
            return strErr;
        }
        /// <summary>
        /// 检查是否加锁
        /// </summary>
        /// <param name="strIC">工作票ID</param>
        /// <param name="strCompanyID">电厂ID</param>
        /// <param name="isCheckKS">是否检查挂锁</param>
        /// <returns></returns>
        public string CheckLockISOAndKeySafe(string strIC, string strCompanyID, out bool isCheckKS)
        {
            string strErr = string.Empty;
            // The out flag starts false, so every early return reports that no key safe lock is
            // needed.
            isCheckKS = false;
            try
            {
                SA_SA_IC_Service sa_sa_ic = new SA_SA_IC_Service();
                LK_IC_IS_Service lk_ic_is = new LK_IC_IS_Service(strCompanyID);
                LU_SD_IC_Service lu_sd_ic = new LU_SD_IC_Service();
                if (string.IsNullOrEmpty(strIC))
                {
                    return strErr;
                }
                SA_SA_IC _IC_One = sa_sa_ic.GetOne(a => a.SA_IC_NO_P == strIC);
                if (_IC_One != null)
                {
                    //检查隔离点是否未加钢片
                    //1.根据隔离证号获取所有隔离点
                    IList<LK_IC_IS_Service.LS_IC_IS> listIS = lk_ic_is.GetAllIsoWithIC(strIC, strCompanyID);
                    bool IsFl = false;
                    IList<LU_SD_IC> IsFlList = null;
                    if (listIS != null && listIS.FirstOrDefault() != null)
                    {
                        //2.根据隔离点类型获取设备
                        listIS = listIS.OrderBy(a => a.IC_IS_OR).ToList();
                        // Rows are sorted by IC_IS_OR first, so the points named in the message
                        // appear in that order. The distinct IC_IS_SC codes select the lookup
                        // rows.
                        var _sc_List = listIS.Select(a => a.IC_IS_SC).Distinct();
                        IList<LU_SD_IC> _LU_SD_IC_List = lu_sd_ic.GetList(a => a.LU_CODE != null && _sc_List.Contains(a.LU_CODE) && a.COMPANYID == strCompanyID && a.DELETEFLAG == 0);
                        if (_LU_SD_IC_List != null && _LU_SD_IC_List.FirstOrDefault() != null)
                        {
                            // Lookup rows flagged with SD_IC_KY 1 mark the IC_IS_SC values whose
                            // points must carry a key number.
                            IsFlList = _LU_SD_IC_List.Where(a => a.SD_IC_KY == 1).ToList();
                            if (IsFlList != null && IsFlList.FirstOrDefault() != null)
                            {
                                IsFl = true;

                            }
                        }
                    }

                    //如果要加锁
                    if (IsFl)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        int iIndex = 0;
                        if (IsFlList != null)
                        {
                            foreach (var item in IsFlList)
                            {
                                var strSC_ID = item.LU_CODE;
                                // Rows with a flagged IC_IS_SC and no IC_IS_KY_NO are collected.
                                // For example, points P1 and P3 give "P1，P3" in the message,
                                // joined with a full-width comma.
                                IEnumerable<LK_IC_IS_Service.LS_IC_IS> v_lp =
                                    listIS.Where(a => a.IC_IS_SC == strSC_ID && a.IC_IS_KY_NO == null);

                                foreach (LK_IC_IS_Service.LS_IC_IS PO_NO in v_lp)
                                {
                                    string strPO_NO = PO_NO.IC_IS_PO_NO;
                                    if (iIndex == 0)
                                    {
                                        sb.Append(strPO_NO);
                                    }
                                    else
                                    {
                                        sb.Append("，" + strPO_NO);
                                    }

                                    iIndex++;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICPointUnlock") as string).FormatWith(sb.ToString());
                            return strErr;

                        }

                        // When IC_IsCheckSTKEY is enabled, the certificate's current safe must
                        // have LK_BO_CK 1. A safe number with no matching row passes this check.
                        bool blCheckKeySt = BrateRex.Qx.Together.Helper.PE_Check_bool(strCompanyID, "IC_IsCheckSTKEY");
                        //检查原有的钥匙是否已经加钢片
                        if (blCheckKeySt)
                        {
                            SA_LK_BO _LK_BO_One = SC<SA_LK_BO_Service>.I.GetOne(o => o.LK_BO_NO_P == _IC_One.SA_IC_KS && o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0);
                            if (_LK_BO_One != null)
                            {
                                if (_LK_BO_One.LK_BO_CK != 1)
                                {
                                    strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICSafetyMust") as string;
                                    return strErr;
                                }
                            }
                        }



                        // The lock flag is set only after all flagged points carry keys and the
                        // safe check passed.
                        isCheckKS = true;
                    }
                    else
                    {
                        // With no flagged points, the flag comes from the company-wide
                        // OP_BoolAllNeedLock setting alone.
                        bool IsAllLock = BrateRex.Qx.Together.Helper.OP_BoolAllNeedLock(strCompanyID);
                        if (IsAllLock)
                        {
                            isCheckKS = true;
                        }
                    }

                    if (isCheckKS)
                    {
                        string KSNo = _IC_One.SA_IC_KS;
                        // Whenever a lock is required, the certificate must already name a key
                        // safe, or the step stops with a message.
                        if (string.IsNullOrEmpty(KSNo))
                        {
                            strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotSelSafety") as string;
                            return strErr;
                        }
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                // An exception is reported through a resource format that includes its text, and
                // the out flag keeps its last value.
                return strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_LockError") as string).FormatWith(ex.Message);
            }
        }

        /// <summary>
        /// 如果操作票类型是继电保护操作票
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string CheckOP_Type(string strIC, string strCompanyID)
        {
            var msg = string.Empty;
            var _OP_OP_TK_Service = new BrateRex.Qx.OperTicket.Service.OP_OP_TK_Service();
            try
            {
                // The OP_OP_TK tickets are found through their OP_IC_NO link to the certificate
                // within the company.
                IList<BrateRex.Qx.OperTicket.Domain.OP_OP_TK> _OP_OP_TK_List = _OP_OP_TK_Service.GetList(a => a.OP_IC_NO == strIC && a.COMPANY_ID == strCompanyID);
                if (_OP_OP_TK_List != null)
                {
                    foreach (var operTK in _OP_OP_TK_List)
                    {
                        var strOP_ST_ID = operTK.OP_ST_ID.ToString();
                        var strOP_ID = operTK.OP_OP_ID.ToString();
                        // A ticket whose status converts to an empty string is not checked.
                        if (!string.IsNullOrEmpty(strOP_ST_ID))
                        {
                            // The OT_Check_Status list is read again for each ticket. A ticket
                            // whose status is not in it adds a message naming its OP_OP_ID, and
                            // all such tickets are listed.
                            var _op_st_List = BrateRex.Qx.Together.Helper.PE_Check_FZ_ST(strCompanyID, "OT_Check_Status");
                            if (_op_st_List != null)
                            {
                                if (!_op_st_List.Contains(strOP_ST_ID))
                                {
                                    msg += (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_RelateOp") as string) + strOP_ID + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ErrorSt") as string);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return msg = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ErrorCheckOp") as string).FormatWith(ex.Message);
            }
            return msg;
        }

        /// <summary>
        /// 修改隔离证上所有隔离点状态变为2,利于操作票
        /// </summary>
        public string ISO_Check_ZXQK(string strIC, string strCompanyID)
        {
            string strErr = string.Empty;
            var _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                IList<LK_IC_IS> _IsoNo = _ISO_Service.GetList(a => a.IC_IS_IC_NO == strIC);
                foreach (LK_IC_IS IS_NO in _IsoNo)
                {
                    // Every row of the certificate gets IC_IS_LK 2, saved one row at a time.
                    IS_NO.IC_IS_LK = 2;
                    _ISO_Service.Update(IS_NO);
                }
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }
            return strErr;

        }

        /// <summary>
        /// 校验隔离证上所有隔离点类型和方式是否为空
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string ISO_Check_TypeNull(string strIC, string strCompanyID)
        {
            string strErr = string.Empty;
            var _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                IList<LK_IC_IS> _IsoNo = _ISO_Service.GetList(a => a.IC_IS_IC_NO == strIC);
                foreach (LK_IC_IS IS_NO in _IsoNo)
                {
                    
                    // The first row missing either IC_IS_SC or IC_IS_TY ends the check, and both
                    // cases return the same message naming the certificate.
                    if (string.IsNullOrEmpty(IS_NO.IC_IS_SC))
                    {
                        return strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICK") as string) + strIC + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotSelMethod") as string);
                    }
                    if (string.IsNullOrEmpty(IS_NO.IC_IS_TY))
                    {
                        return strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICK") as string) + strIC + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_NotSelMethod") as string);
                    
                    }
                }
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }
            return strErr;

        }
        /// <summary>
        /// 校验隔离种类是否是热工保护时，热工保护名称不为空
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string IC_Check_RGBHNull(string strIC, string strCompanyID)
        {
            string strErr = string.Empty;
            try
            {
                SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIC);
                if (_ic_One != null)
                {
                    // The check applies only when the certificate type is in the IC_TypeByRGBHNull
                    // list. Its message is a fixed literal, not a resource entry.
                    List<string> _sa_ic_list = BrateRex.Qx.Together.Helper.getConfig_ST(strCompanyID, "IC_TypeByRGBHNull");
                    if (_sa_ic_list.Contains(_ic_One.SA_IC_TY))
                    {
                        if (string.IsNullOrEmpty(_ic_One.SA_IC_RGBH))
                        {
                            strErr = "需要退出热工保护或自动装置名称不能为空！";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }
            return strErr;
        }
        /// <summary>
        /// 临时关闭：解开接地线
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string UnLockGW(string strIC, string strCompanyID, string strOPDesc = "", string strPE = "")
        {
            List<string> _Send_List = new List<string>();
            var _ISO_Service = new LK_IC_IS_Service(strCompanyID);
            string strErr = string.Empty;
            try
            {

                // The certificate must exist in the given company. Otherwise the method returns at
                // once, before any equipment is contacted.
                SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P.Equals(strIC) && a.COMPANY_ID == strCompanyID);
                if (_ic_One == null)
                {
                    return strErr = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ICNoEmpty") as string;
                }
                if (string.IsNullOrEmpty(strOPDesc))
                {
                    strOPDesc = GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_ManualUnlock") as string;

                }
                // Only rows whose IC_IS_TY is one of the DX_IT_TY 2 codes are handled.
                var sa_lu_it = SC<LU_SD_IT_Service>.I.GetList(o => o.COMPANYID == strCompanyID && o.SD_IT_TY == 1 && o.DX_IT_TY == 2).Select(o=>o.LU_CODE);
                IList<LK_IC_IS> listIS = _ISO_Service.GetList(a => a.IC_IS_IC_NO == strIC && (sa_lu_it).Contains(a.IC_IS_TY));
                var _LK_IC_IS_list = listIS.Select(o => o.IC_IS_SC);
                // Only equipment with a non-empty EQ_MA_ADDR is selected, since that address is
                // where the command is sent.
                IList<CM_EQ_MA> listEQ = SC<CM_EQ_MA_Service>.I.GetList(o => _LK_IC_IS_list.Contains(o.EQ_MA_NO_P) && !string.IsNullOrEmpty(o.EQ_MA_ADDR) && o.COMPANY_ID == strCompanyID && o.DELETEFLAG == 0);
                BrateRex.Qx.GroundWire.HelperInfo.GWHelper _GWHelper = new GroundWire.HelperInfo.GWHelper();
                // The "Reign" state is read for the signed-in company, not strCompanyID. Equipment
                // already in that state skips the other-certificate check and goes straight to the
                // send.
                var strReign = BrateRex.Qx.Together.Helper.PE_Config_Cancel(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "Reign");
                foreach (CM_EQ_MA item in listEQ)
                {
                    // The first row on this certificate whose IC_IS_SC names the equipment
                    // supplies the point number and IC_IS_SC for the log entry.
                    LK_IC_IS IS_NO = listIS.FirstOrDefault(o => o.IC_IS_SC == item.EQ_MA_NO_P);
                    if (IS_NO != null)
                    {
                        if (item.EQ_MA_EL_ST.ToString() != strReign)
                        {

                            // These are the rows on other certificates that hold the same point
                            // and the same equipment.
                            IList<LK_IC_IS> listOtherIS = _ISO_Service.GetList(o => o.IC_IS_IC_NO != strIC && o.IC_IS_PO_NO == IS_NO.IC_IS_PO_NO && o.IC_IS_SC == item.EQ_MA_NO_P && o.DELETEFLAG == 0);
                            //根据接地线类型的隔离点是否被其他工作票中的隔离点占用来判断是否释放地线
                            List<string> st_list = BrateRex.Qx.Together.Helper.getConfig_ST(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "IC_CheckEQReign_Staus");
                            // This loads every certificate in the listed statuses, not only those
                            // in listOtherIS.
                            IList<SA_SA_IC> sa_sa_ic_list = SC<SA_SA_IC_Service>.I.GetList(o => st_list.Contains(o.SA_IC_ST.ToString()));
                            var sa_sa_ic = sa_sa_ic_list.Select(o => o.SA_IC_NO_P);
                            var st = listOtherIS.Where(o => sa_sa_ic.Contains(o.IC_IS_IC_NO));
                            // When none of those rows belongs to a certificate in a listed status,
                            // the method returns a message naming the equipment. Equipment handled
                            // earlier in the loop has already been sent the command.
                            if (st.Count() == 0)
                            {
                                return strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_GroundWire") as string) + item.EQ_MA_DE + (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_OtherWorkUse") as string);
                            }

                        }
                    }

                    // The command payload is a single zero byte.
                    byte[] s = new byte[1];
                    s[0] = 0x00;

                    //关闭指令0x30
                    int iResult = _GWHelper.Send(item.EQ_MA_ADDR, 0x30, s, "PE_GroundWire");

                    // Only a result of 1 writes the DX_USE_LOG entry, and any other result is not
                    // reported. The method still returns the empty string after the loop.
                    if (iResult == 1)//关闭接地线成功
                    {
                        SC<BrateRex.Qx.GroundWire.Service.DX_USE_LOG_Service>.I.WriteUseLog(BrateRex.Qx.Extensions.LoginInfo.UserId, strCompanyID, IS_NO.IC_IS_PO_NO, IS_NO.IC_IS_SC, item.EQ_MA_NO_P, item.EQ_MA_DE, strOPDesc, string.Empty, strPE, _ic_One.SA_IC_SC, strIC);
                    }
                }
                return strErr;
            }
            catch (Exception ex)
            {
                return strErr = ex.Message;
            }

        }

        /// <summary>
        /// 检查钥匙是否扣在其他隔离证中
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string ChekcICIS_KY(string strIC, string strCompanyID)
        {
            string strErr = string.Empty;
            LK_IC_IS_Service objISOBLL = new LK_IC_IS_Service(strCompanyID);
            //判断所有方式为电气的收到钥匙（目的是过滤）
            var IC_ST_List = BrateRex.Qx.Together.Helper.getConfig_ST(BrateRex.Qx.Extensions.LoginInfo.CompanyCode, "OP_Phone_ICWC");
            // Only rows of the certificate that carry a key number are considered.
            IList<LK_IC_IS> _iQuery = objISOBLL.GetList(a => a.IC_IS_IC_NO == strIC && !string.IsNullOrEmpty(a.IC_IS_KY_NO));
            if (_iQuery.Count() > 0)
            {
                // Distinct key numbers are used to find rows on other certificates that hold the
                // same keys.
                List<string> listKY = _iQuery.Select(a => a.IC_IS_KY_NO).Distinct().ToList();
                //过滤隔离点对应的钥匙NO是否存在其他已在执行的隔离证（排除自己）(有的话则判重了)
                var _iQuery_1 = objISOBLL.GetList(a => a.IC_IS_IC_NO != strIC && listKY.Contains(a.IC_IS_KY_NO));
                if (_iQuery_1.Count() > 0)
                {
                    //执行的钥匙工作票号列表
                    var listIC = _iQuery_1.Select(a => a.IC_IS_IC_NO).Distinct();
                    // Those other certificates count only when they are in this company and their
                    // status is in the OP_Phone_ICWC list, which is read for the signed-in
                    // company.
                    var listRunIC = _SA_SA_IC_Service.GetList(a => a.COMPANY_ID == strCompanyID && listIC.Contains(a.SA_IC_NO_P)
                         && a.SA_IC_ST != null && IC_ST_List.Contains(a.SA_IC_ST.ToString()));
                    // The first own row whose key is held by a counted certificate ends the check.
                    // For example, key K7 on point P2 held by certificates B and C gives a message
                    // with the order, P2, K7 and "B,C".
                    foreach (var item in _iQuery)
                    {
                        string strKY_NO = item.IC_IS_KY_NO;
                        var ic_list = _iQuery_1.Where(A => A.IC_IS_KY_NO.Equals(strKY_NO)).Select(a => a.IC_IS_IC_NO).Distinct();
                        if (ic_list.Count() > 0)
                        {
                            var lc = listRunIC.Where(A => ic_list.Contains(A.SA_IC_NO_P)).Select(a => a.SA_IC_NO_P).Distinct();
                            if (lc.Count() > 0)
                            {
                                strErr = (GetGlobalResourceObject("IsoCertWFMethods.cs", "IsoWF_KeyNoUsed") as string).FormatWith(item.IC_IS_OR, item.IC_IS_PO_NO, strKY_NO, string.Join(",", lc));
                                return strErr;
                            }
                        }
                    }
                }
            }
            return strErr;
        }

        /// <summary>
        /// 更新当前操作人
        /// </summary>
        /// <param name="BillNo"></param>
        /// <param name="strPersonID"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public string UpICIS_User(string BillNo, string strPersonID, string strCompanyID)
        {
            string strErr = string.Empty;
            try
            {
                var _IC_Entity = SC<SA_SA_IC_Service>.I.GetOne(o => o.SA_IC_NO_P == BillNo && o.COMPANY_ID == strCompanyID);
                if (_IC_Entity != null)
                {
                    // The operator is written only when none is stored, so the first call fixes
                    // it. WF_UpdateIsoCertApp, in contrast, can overwrite it.
                    if (_IC_Entity.SA_IC_IS_ID == null)
                    {
                        _IC_Entity.SA_IC_IS_ID = strPersonID;
                        SC<SA_SA_IC_Service>.I.Update(_IC_Entity);
                    }
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            return strErr;
        }

        public string ISO_Check_PLWK(string strIC, string strCompanyID)
        {
            string strErr = string.Empty;
            try
            {
                SA_SA_IC _ic_One = _SA_SA_IC_Service.GetOne(a => a.SA_IC_NO_P == strIC);
                if (_ic_One != null)
                {
                    // A certificate without planned hours gets a fixed literal message. A missing
                    // certificate passes.
                    if (!_ic_One.SA_IC_PL_WK.HasValue)
                    {
                        strErr = "计划工时（小时）为空!";
                    }
                }
            }
            catch (Exception ex)
            {

                return strErr = ex.Message;
            }

            return strErr;
        }
        /// <summary>
        /// switchIc carries out the key safe state changes and checks used by the release, cancel
        /// and key hooks.
        /// </summary>
        BrateRex.Qx.Together.Switch switchIc = new BrateRex.Qx.Together.Switch();
        /// <summary>
        /// clsIc supplies CopyEqToKs and CheckIcHasRelax. IC_RandomAllotKey creates its own
        /// IsolationCertificate instead.
        /// </summary>
        BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate.IsolationCertificate clsIc = new BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate.IsolationCertificate();
        BrateRex.Qx.IsForceTicket.Service.SA_IC_IP_Service _SA_IC_IP_Service = new BrateRex.Qx.IsForceTicket.Service.SA_IC_IP_Service();
        /// <summary>
        /// This shared service serves most certificate lookups. ICStatusAfterRelease and
        /// ICStatusToCancel create their own instance.
        /// </summary>
        BrateRex.Qx.IsoCert.Service.SA_SA_IC_Service _SA_SA_IC_Service = new BrateRex.Qx.IsoCert.Service.SA_SA_IC_Service();
        BrateRex.Qx.Permit.Serivce.SA_WO_SD_Service _SA_WO_SD_Service = new BrateRex.Qx.Permit.Serivce.SA_WO_SD_Service();
        /// <summary>
        /// IsoClass changes point status only inside UpdateEqAndIsoStAfterIsoCertComplete.
        /// </summary>
        BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation.Isolation IsoClass = new BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation.Isolation();

    }
}
