/*
 * Page-side helpers for an isolation certificate that read and save related records through
 * service objects, most of them created per call: a memo for a forced-order change, the time the
 * certificate's workflow moved between two statuses, linked risk assessments, the key tied to a
 * key safe, and the isolation points linked to a certificate. The key methods follow a chain: a
 * key-safe row names a safe, that safe leads to a certificate, and the
 * certificate-to-isolation-point link supplies a key number. SaveKeySafeToIC changes records in a
 * fixed order: it validates, updates the certificate and work order, then passes the old and new
 * safes to Switch. Most methods report failure by returning a message string or null rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Together;


namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate:Page
    {
        /// <summary>
        /// 添加措施变更记录
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strEntityID">工作流类型ID</param>
        /// <param name="strQZ"></param>
        /// <param name="strQZ_Name"></param>
        /// <param name="strCompanyID"></param>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public string AddMeasureAfterQZ(string strIC,
                                        string strEntityID,
                                        string strQZ,
                                        string strQZ_Name,
                                        string strCompanyID,
                                        string strUserID)
        {
            // Stays empty on success and also when no matching memo type exists, so an empty
            // return does not tell the caller that a record was written.
            string result = string.Empty;
            try
            {
                LU_MO_TY_Service st = new LU_MO_TY_Service();
                C_MEMO_Service o_c_memo_sev = new C_MEMO_Service();
                string strTY_Name = "强制单";
                string strTY_EN = "PE_IsoCert";
                string strTY_ID = string.Empty;

                // Finds the company's memo type by a fixed display name and English code; without
                // it the method returns before touching any memo records.
                LU_MO_TY o_mo = st.GetOne(a => a.COMPANYID == strCompanyID &&
                                               a.MO_TY_DE == strTY_Name &&
                                               a.MO_TY_EN == strTY_EN);
                ///如果未找到对应的类型，则不记录
                if (o_mo != null)
                    strTY_ID = o_mo.MO_TY_ID;

                if (string.IsNullOrEmpty(strTY_ID))
                    return result;

                // The memo text embeds the forced-order number and name; it is rebuilt on every
                // call and replaces any earlier text.
                string strMEMO = "强制单编号：" + strQZ + "，强制单信号名称：" + strQZ_Name;
                //查询是否存在相同的信息
                C_MEMO o_c_memo = o_c_memo_sev.GetOne(c => c.COMPANYID == strCompanyID &&
                                                          c.MO_TY_EN == strEntityID &&
                                                          c.MO_EN_ID == strIC &&
                                                          c.MO_TY_ID == strTY_ID);
                // At most one memo is kept per company, entity type, certificate and memo type; an
                // existing one is reused instead of adding a second.
                if (o_c_memo == null)
                {
                    // New IDs are the table-wide maximum plus one, or 0 when the table is empty;
                    // e.g. existing IDs 3 and 41 give 42. GetList loads the whole list, and it is
                    // called twice here.
                    int intMO_MO_ID = o_c_memo_sev.GetList().FirstOrDefault() == null ? 0 : o_c_memo_sev.GetList().Max(c => c.MO_MO_ID) + 1;

                    C_MEMO _c_memo_add = new C_MEMO();
                    _c_memo_add.MO_MO_ID = intMO_MO_ID;
                    _c_memo_add.MO_TY_EN = strEntityID;
                    _c_memo_add.MO_EN_ID = strIC;
                    _c_memo_add.MO_TY_ID = strTY_ID;
                    _c_memo_add.MO_MO_DE = strMEMO;
                    // Records the calling user and the current server time as the recorder of a
                    // new memo.
                    _c_memo_add.MO_RA_ID = strUserID;
                    _c_memo_add.MO_RA_DT = DateTime.Now;
                    _c_memo_add.COMPANYID = strCompanyID;
                    o_c_memo_sev.Add(_c_memo_add);
                }
                else
                {
                    // The existing record keeps its ID, recorder and time; only the text changes
                    // before it is handed back to Add.
                    o_c_memo.MO_MO_DE = strMEMO;
                    o_c_memo_sev.Add(o_c_memo);
                }
            }
            catch (Exception ex)
            {
                // Failures come back as a localized prefix followed by the exception message.
                result = (GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_ICMeasureError") as string) + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns the SETTIME of the most recent workflow log entry for this certificate number
        /// whose status moved from 5 to 6, formatted by DateTime.ToString under the current
        /// culture; empty when there is no such entry or it has no time.
        /// </summary>
        public string GetInsulateTime(string strIcCo)
        {
            string outPut = string.Empty;
            OA_ADDWORKFLOWLOG_Service _OA_ADDWORKFLOWLOG_Service = new OA_ADDWORKFLOWLOG_Service();
            // Ordering by SETTIME descending puts the latest transition first, so repeated 5-to-6
            // moves report only the last one.
            var entity = _OA_ADDWORKFLOWLOG_Service.GetList(a => a.WORKFLOWNAME == strIcCo && a.GN_FR_ST == "5" && a.GN_TO_ST == "6").OrderByDescending(a => a.SETTIME).FirstOrDefault();
            if (entity != null)
                outPut = !entity.SETTIME.HasValue ? "" : entity.SETTIME.ToString();
            return outPut;
        }

        /// <summary>
        /// Collects the risk assessments linked to a certificate through LK_RA_IC rows, in link
        /// order; links whose assessment does not resolve are skipped, and any exception yields
        /// null instead of a list.
        /// </summary>
        public IList<RA_RA_RA> GetRA_ListWithIsoCert(string strIC)
        {
            LK_RA_IC_Service _LK_RA_IC_Service = new LK_RA_IC_Service();
            RA_RA_RA_Service _RA_RA_RA_Service = new RA_RA_RA_Service();
            IList<RA_RA_RA> outPut = new List<RA_RA_RA>();
            try
            {
                IList<LK_RA_IC> lisRaIc = _LK_RA_IC_Service.GetList(a => a.RA_IC_IC_NO == strIC);
                if (lisRaIc.FirstOrDefault() != null)
                {
                    foreach (LK_RA_IC raIc in lisRaIc)
                    {
                        string strRa = raIc.RA_IC_RA_NO;
                        // Each link costs one lookup; two links to the same assessment add it
                        // twice.
                        RA_RA_RA entiRA = _RA_RA_RA_Service.GetOne(a => a.RA_RA_NO_P == strRa);

                        if (entiRA != null)
                        {
                            outPut.Add(entiRA);
                        }
                    }
                }
            }
            catch { return null; }
            return outPut;
        }

        /// <summary>
        /// 获取验电钥匙
        /// </summary>
        /// <param name="strIC"></param>
        /// <param name="strISO"></param>
        /// <param name="strKS"></param>
        /// <returns></returns>
        public string GetGL_KeyWithReletionKS(string strIC, string strISO, string strKS, string strCompanyID, out string strKY)
        {
            // Only an exception changes the return value; the key that is found is reported
            // through strKY.
            string outPut = string.Empty;
            strKY = string.Empty;

            try
            {
                SA_SA_IC_Service _SA_IC_Service = new SA_SA_IC_Service();
                SA_KS_KY_Service _SA_KS_KY_Service = new SA_KS_KY_Service();
                LK_IC_IS_Service _LK_IC_IS_Service = new LK_IC_IS_Service(strCompanyID);

                // Rows whose KS_KY_SE_KS equals strKS are the safes chained under this safe; each
                // names its own safe in KS_KY_KS_NO. With no such rows strKY is left empty.
                IList<SA_KS_KY> list = _SA_KS_KY_Service.GetList(a => a.KS_KY_SE_KS == strKS && a.DELETEFLAG == 0 && a.COMPANYID == strCompanyID);

                if (list != null && list.Count > 0)
                {
                    // With several chained safes every one is checked, and the key is kept only if
                    // exactly one of them leads to a certificate linked to strISO.
                    if (list.Count > 1)
                    {
                        int count = 0;
                        foreach (SA_KS_KY dr in list)
                        {
                            string strKSNo = dr.KS_KY_KS_NO;
                            // A chained safe counts only when a certificate with DELETEFLAG 0 uses
                            // it and that certificate has a link row for the isolation point
                            // strISO.
                            SA_SA_IC _SA_SA_IC = _SA_IC_Service.GetOne(a => a.SA_IC_KS == strKSNo && a.DELETEFLAG == 0);
                            if (_SA_SA_IC != null)
                            {
                                string strICFirst = _SA_SA_IC.SA_IC_NO_P;

                                LK_IC_IS o_lk = _LK_IC_IS_Service.GetOne(a => a.IC_IS_IC_NO == strICFirst && a.IC_IS_PO_NO == strISO);
                                if (o_lk != null)
                                {
                                    count++;

                                    // If the chained safe has safes chained under it in turn, its
                                    // own key number is reported alone; otherwise the link's key
                                    // and the safe's key are joined as link/safe, e.g. K1 and 07
                                    // give K1/07.
                                    SA_KS_KY _SA_KS_KY = _SA_KS_KY_Service.GetOne(a => a.KS_KY_SE_KS == strKSNo && a.DELETEFLAG == 0 && a.COMPANYID == strCompanyID);
                                    if (_SA_KS_KY != null)
                                    {
                                        strKY = dr.KS_KY_NO;
                                    }
                                    else
                                    {
                                        strKY = o_lk.IC_IS_KY_NO + "/" + dr.KS_KY_NO;
                                    }

                                }
                            }
                        }

                        // Example: two chained safes that both match give count 2, so strKY
                        // becomes null even though a value was set in the loop; zero matches also
                        // give null.
                        if (count == 1)
                            return outPut;

                        strKY = null;
                        return outPut;
                    }
                    else
                    {

                        // With exactly one chained safe the same checks apply, but a match returns
                        // at once; when nothing matches, strKY stays empty rather than null.
                        SA_KS_KY dr = list.FirstOrDefault();
                        if (dr != null)
                        {
                            string strBe_Lock_KS = dr.KS_KY_KS_NO;
                            SA_SA_IC _sa_ic = _SA_IC_Service.GetOne(a => a.SA_IC_KS == strBe_Lock_KS && a.DELETEFLAG == 0);
                            if (_sa_ic != null)
                            {
                                string strIC2 = _sa_ic.SA_IC_NO_P;

                                LK_IC_IS o_lk = _LK_IC_IS_Service.GetOne(a => a.IC_IS_IC_NO == strIC2 && a.IC_IS_PO_NO == strISO);
                                if (o_lk != null)
                                {

                                    SA_KS_KY _SA_KS_KY = _SA_KS_KY_Service.GetOne(a => a.KS_KY_SE_KS == strBe_Lock_KS && a.DELETEFLAG == 0 && a.COMPANYID == strCompanyID);
                                    if (_SA_KS_KY != null)
                                    {
                                        strKY = dr.KS_KY_NO;
                                        return outPut;
                                    }
                                    strKY = o_lk.IC_IS_KY_NO + "/" + dr.KS_KY_NO;
                                    return outPut;

                                }
                            }
                        }

                    }

                }

            }
            catch (Exception ex) { strKY = null; return ex.Message; }

            return outPut;
        }

        /// <summary>
        /// Walks the chain of safes below strKS depth first and appends to keyList the key of each
        /// safe at the bottom of a chain whose certificate is linked to strISO; the return value is
        /// always an empty string.
        /// </summary>
        public string GetGL_Key(string strISO, string strKS, ref IList<string> keyList, string companyId)
        {
            SA_KS_KY_Service _SA_KS_KY_Service = new SA_KS_KY_Service();
            SA_SA_IC_Service _SA_IC_Service = new SA_SA_IC_Service();
            LK_IC_IS_Service _LK_IC_IS_Service = new LK_IC_IS_Service(companyId);

            IList<SA_KS_KY> lisKsKy = _SA_KS_KY_Service.GetList(a => a.KS_KY_SE_KS == strKS && a.DELETEFLAG == 0 && a.COMPANYID == companyId);
            if (lisKsKy.FirstOrDefault() != null)
            {
                foreach (SA_KS_KY ksKy in lisKsKy)
                {
                    string strBe_Lock_KS = ksKy.KS_KY_KS_NO;
                    string strKY = string.Empty;

                    // The key comes from the link between strISO and the certificate that uses
                    // this safe; unlike GetGL_KeyWithReletionKS, this link lookup also requires
                    // DELETEFLAG 0.
                    SA_SA_IC dr = _SA_IC_Service.GetOne(a => a.SA_IC_KS == strBe_Lock_KS && a.DELETEFLAG == 0);
                    if (dr != null)
                    {
                        string strIC_NO = dr.SA_IC_NO_P;
                        LK_IC_IS ls = _LK_IC_IS_Service.GetOne(a => a.IC_IS_IC_NO == strIC_NO && a.IC_IS_PO_NO == strISO && a.DELETEFLAG == 0);
                        if (ls != null)
                        {
                            strKY = ls.IC_IS_KY_NO;
                        }

                    }

                    // A safe that has safes chained under it adds nothing itself; the call
                    // recurses into it with the same list, so only leaves add keys. Example: A
                    // holds B and B holds C, so starting from A only C's key is added.
                    IList<SA_KS_KY> lisChainedKsKy = _SA_KS_KY_Service.GetList(a => a.KS_KY_SE_KS == strBe_Lock_KS && a.DELETEFLAG == 0 && a.COMPANYID == companyId);
                    if (lisChainedKsKy.FirstOrDefault() != null)
                    {
                        GetGL_Key(strISO, strBe_Lock_KS, ref keyList, companyId);
                    }
                    else
                    {
                        // Leaf safes without a resolved key are skipped, and repeated keys are not
                        // filtered out.
                        if (!string.IsNullOrEmpty(strKY))
                        {
                            keyList.Add(strKY);
                        }
                    }

                }

            }

            return "";
        }

        /// <summary>
        /// 保存钥匙柜编号至工作票
        /// </summary>
        /// <param name="strKsCo"></param>
        /// <param name="strIcCo"></param>
        /// <param name="_sa_sa_ic"></param>
        /// <returns></returns>
        public string SaveKeySafeToIC(string strKsCo, string strIcCo, SA_SA_IC _sa_sa_ic)
        {
            // Empty means success; any other value is a message from Switch, a localized occupancy
            // message or an exception message.
            string outPut = string.Empty;
            Together.Switch sw = new Together.Switch();
            SA_KS_KY_Service _SA_KS_KY_Service = new SA_KS_KY_Service();
            SA_SA_IC_Service _SA_IC_Service = new SA_SA_IC_Service();
            SA_WO_SD_Service _SA_WO_SD_Service = Extensions.SC<SA_WO_SD_Service>.I;

            try
            {
                // A null certificate returns success without changing anything.
                if (_sa_sa_ic == null)
                {
                    return outPut;
                }

                string strCompanyID = _sa_sa_ic.COMPANY_ID;

                // An empty strKsCo skips the availability check and clears the certificate's safe
                // number further down.
                if (!string.IsNullOrEmpty(strKsCo))
                {
                    outPut = sw.KeySafeToIcAva(strKsCo, strIcCo, strCompanyID);
                    if (!string.IsNullOrEmpty(outPut))
                    {
                        return outPut;
                    }
                }

                string strOldKs = _sa_sa_ic.SA_IC_KS;
                if (!string.IsNullOrEmpty(strOldKs))
                {
                    // The previous safe blocks the change when any of its key rows has KS_KY_SE_KS
                    // or KS_KY_PE_NO set; the message names the old and the requested safe.
                    IList<SA_KS_KY> lisOldKsKy = _SA_KS_KY_Service.GetList(a => a.KS_KY_KS_NO == strOldKs && a.COMPANYID == strCompanyID);

                    if (lisOldKsKy != null)
                    {
                        SA_KS_KY _SA_KS_KY = lisOldKsKy.FirstOrDefault(a => a.KS_KY_SE_KS != null || a.KS_KY_PE_NO != null);
                        if (_SA_KS_KY != null)
                        {
                            return outPut = string.Format(GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_SafetyOccupy") as string, strOldKs, strKsCo);//运行钥匙简【{0}】已被【{1}】占用
                        }
                    }
                }

                // The certificate and then the work order are saved before either safe is passed
                // to Switch, so a failure in those later calls leaves both records already
                // updated.
                _sa_sa_ic.SA_IC_KS = strKsCo;
                _SA_IC_Service.Update(_sa_sa_ic);

                // The certificate's work order, if one exists, mirrors the new safe number in
                // WO_SD_LB_NO.
                SA_WO_SD _SA_WO_SD = _SA_WO_SD_Service.GetOne(o => o.WO_SD_IC == strIcCo && o.COMPANY_ID == strCompanyID);
                if (_SA_WO_SD != null)
                {
                    _SA_WO_SD.WO_SD_LB_NO = strKsCo;
                    _SA_WO_SD_Service.Update(_SA_WO_SD);
                }

                // Status calls run only when the safe actually changes, old safe first; an empty
                // old or new number is skipped, and the first non-empty message stops the method.
                if (strOldKs != strKsCo)
                {
                    if (!string.IsNullOrEmpty(strOldKs))
                    {
                        outPut = sw.ChangeKeySafeSt(strOldKs, strCompanyID);
                        if (!string.IsNullOrEmpty(outPut))
                        {
                            return outPut;
                        }
                    }
                    if (!string.IsNullOrEmpty(strKsCo))
                    {
                        outPut = sw.ChangeKeySafeSt(strKsCo, strCompanyID);
                        if (!string.IsNullOrEmpty(outPut))
                        {
                            return outPut;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                return outPut = ex.Message;
            }

            return outPut;
        }

        /// <summary>
        /// Returns one link row with DELETEFLAG 0 per isolation point linked to the certificate,
        /// limited to the points the SA_IS_PO service returns for the company and in that service's
        /// order; an exception gives null, and no links give an empty list.
        /// </summary>
        public IList<LK_IC_IS> GetAllIsoWithIC(string strIC, string strCompanyID)
        {
            IList<LK_IC_IS> outPut = new List<LK_IC_IS>();
            try
            {
                LK_IC_IS_Service _LK_IC_IS_Service = new LK_IC_IS_Service(strCompanyID);
                SA_IS_PO_Service _SA_IS_PO_Service = new SA_IS_PO_Service();
                
                IList<LK_IC_IS> lisLkIcIs = _LK_IC_IS_Service.GetList(a => a.IC_IS_IC_NO == strIC && a.DELETEFLAG == 0);
               if (lisLkIcIs != null && lisLkIcIs.FirstOrDefault() != null)
                {
                    // Distinct point numbers keep the batch lookup to one entry per point; when a
                    // point has several link rows, only the first is returned.
                    string[] arryIcIs = lisLkIcIs.Select(a => a.IC_IS_PO_NO).Distinct().ToArray();
                    IList<SA_IS_PO> list = _SA_IS_PO_Service.GetList(arryIcIs, strCompanyID);
                    if (list != null)
                    {
                        foreach (SA_IS_PO dr in list)
                        {
                            string strISO = dr.IS_PO_NO_P;
                            LK_IC_IS o_lk = lisLkIcIs.FirstOrDefault(a => a.IC_IS_PO_NO == strISO);
                            if (o_lk != null)
                            {
                                outPut.Add(o_lk);
                            }
                        }
                    }
                }

            }
            catch (Exception) { return null; }

            return outPut;
        }
    }
}
