/*
 * Moves an isolation certificate and its point links from the live tables into history tables, and
 * adds or updates the point links attached to a live certificate. TransferIcToHistory checks the
 * certificate's state and copies its header and active links into history rows, adding equipment
 * and code descriptions. It then deletes the live rows and finally runs the history sign step. The
 * three SaveISOToIC overloads each match a link on certificate number plus point number, update it
 * if it exists, and otherwise insert it with an order number worked out in a different way.
 * GetIc_IsoPointOrder supplies the next free order for the first overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.GroundWire.HelperInfo;
using BrateRex.Qx.GroundWire.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Security;
using BrateRex.Qx.Together;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate : System.Web.UI.Page
    {
        protected string strDbCon = "";
        protected DatePick dtPicker = new DatePick();
        public IsolationCertificate()
        {
            // Replaces the empty initial value with the shared connection string each time a page
            // instance is constructed.
            strDbCon = DBHelper.ConnectString;
        }
        private string strPerson = "";
        public string Person
        {
            get { return strPerson; }
            set { strPerson = value; }
        }

        /// <summary>
        /// Sa_Hi_IC歷史醫令標籤表轉出
        /// </summary>
        /// <param name="strIcNo">醫令單號碼</param>
        /// <param name="strInfo">訊息</param>
        public bool TransferIcToHistory(string strIcNo, ref string strInfo)
        {
            // Returns true only when the history copy, the deletes and the sign step all finish;
            // every early exit sets strInfo to a localized message and returns false.
            Switch sw = new Switch();
            SA_HI_IC_Service HI_Service = new SA_HI_IC_Service();
            SA_SA_IC_Service SA_Service = new SA_SA_IC_Service();
            SA_IS_PO_Service ISO_Service = new SA_IS_PO_Service();
            LK_IC_IS_Service LK_Service = new LK_IC_IS_Service(LoginInfo.CompanyCode);

            string strSignStatus = string.Empty;
            bool result = false;
            try
            {
                // A certificate already in history is refused first, so a second call for the same
                // number does not insert a second history header.
                SA_HI_IC ic = HI_Service.GetOne(a => a.HI_IC_NO_P == strIcNo);
                if (ic != null)
                {
                    strInfo = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_ICInHis") as string).FormatWith(strIcNo);
                    return result;
                }

                SA_SA_IC sa_ic = SA_Service.GetOne(a => a.SA_IC_NO_P == strIcNo);
                if (sa_ic == null)
                {
                    strInfo = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_ICNotExist") as string).FormatWith(strIcNo);
                    result = false;
                    return result;
                }

                // A null status becomes an empty string and fails the check below; only the status
                // values "11" and "10" let the copy go ahead.
                strSignStatus = (sa_ic.SA_IC_ST == null) ? string.Empty : sa_ic.SA_IC_ST.ToString(); ;
                if (strSignStatus != "11" && strSignStatus != "10")
                {
                    strInfo = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_IC") as string) + strIcNo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_ICStError") as string);
                    return false;
                }

                string strCompanyID = sa_ic.COMPANY_ID;
                string strEQ = sa_ic.SA_IC_EQ;

                //儲存醫療標籤表
                SA_HI_IC hi_ic = new SA_HI_IC();
                hi_ic.HI_IC_NO_P = sa_ic.SA_IC_NO_P;
                hi_ic.HI_IC_KS = sa_ic.SA_IC_HI_KS;
                hi_ic.HI_IC_EQ = strEQ;
                hi_ic.HI_IC_SC = sa_ic.SA_IC_SC;
                hi_ic.HI_IC_ST = sa_ic.SA_IC_ST;
                hi_ic.HI_IC_TY = sa_ic.SA_IC_TY;
                hi_ic.HI_IC_IS_ID = sa_ic.SA_IC_IS_ID;
                hi_ic.HI_IC_IS_DA = sa_ic.SA_IC_IS_DA;
                hi_ic.HI_IC_IS_TI = sa_ic.SA_IC_IS_TI;
                hi_ic.HI_IC_CT_ID = sa_ic.SA_IC_CT_ID;
                hi_ic.HI_IC_CT_DA = sa_ic.SA_IC_CT_DA;
                hi_ic.HI_IC_CT_TI = sa_ic.SA_IC_CT_TI;
                hi_ic.HI_IC_CA_ID = sa_ic.SA_IC_CA_ID;
                hi_ic.HI_IC_CA_DA = sa_ic.SA_IC_CA_DA;
                hi_ic.HI_IC_CA_TI = sa_ic.SA_IC_CA_TI;
                hi_ic.HI_IC_DI_ID = sa_ic.SA_IC_DI_ID;
                hi_ic.HI_IC_DI_DA = sa_ic.SA_IC_DI_DA;
                hi_ic.HI_IC_DI_TI = sa_ic.SA_IC_DI_TI;
                hi_ic.HI_IC_OR = sa_ic.SA_IC_OR;
                hi_ic.HI_IC_OI = sa_ic.SA_IC_OI;
                hi_ic.HI_IC_NT = sa_ic.SA_IC_NT;
                hi_ic.HI_IC_PR = sa_ic.SA_IC_PR;
                hi_ic.SY_IB = sa_ic.SY_IB;
                hi_ic.SY_IS = sa_ic.SY_IS;
                hi_ic.SY_UB = sa_ic.SY_UB;
                hi_ic.SY_US = sa_ic.SY_US;
                hi_ic.DELETEFLAG = 0;
                hi_ic.CM_TIMESTAMP = sa_ic.CM_TIMESTAMP;
                hi_ic.SY_AS = sa_ic.SY_AS;
                hi_ic.SY_FI_DA = sa_ic.SY_FI_DA;
                hi_ic.COMPANY_ID = strCompanyID;
                hi_ic.IC_WF_VE = sa_ic.IC_WF_VE;
                hi_ic.HI_IC_MAP_ID = sa_ic.SA_IC_MAP_ID;

                hi_ic.HI_IC_KS_DE = sw.GetKS_DESC(strIcNo, strCompanyID);

                // Equipment description, location and SY fields are copied into the history row;
                // if no CM_EQ_MA row matches the equipment number and company, those three fields
                // stay unset and the transfer still continues.
                var eqService = new CM_EQ_MA_Service();
                var eq = eqService.GetOne(a => a.EQ_MA_NO_P == strEQ && a.COMPANY_ID == strCompanyID);
                if (eq != null)
                {
                    hi_ic.HI_IC_EQ_DE = eq.EQ_MA_DE;
                    hi_ic.HI_IC_EQ_LO = eq.EQ_MA_LO;
                    hi_ic.HI_IC_EQ_SY = eq.EQ_MA_SY;
                }

                // The header is written before the point rows and before any delete, so the
                // deletes below run only if every insert before them returned without throwing.
                HI_Service.Add(hi_ic, true);

                //儲存醫療檢點項目表
                IList<LK_IC_IS> LK_Icisos = LK_Service.GetList(a => a.IC_IS_IC_NO == strIcNo && a.DELETEFLAG == 0);
                IList<LK_HC_IS> HI_Lkisos = new List<LK_HC_IS>();
                // The lookup lists are loaded only when the certificate has at least one active
                // link.
                if (LK_Icisos.FirstOrDefault() != null)
                {
                    var cuService = new LU_SD_IC_Service();
                    var hiISOService = new LK_HC_IS_Service();
                    IList<LU_SD_IC> cuList = cuService.GetList(a => a.COMPANYID == strCompanyID && a.DELETEFLAG == 0);
                    // Distinct point numbers keep the point lookup to one batch call; links for
                    // points A, A and B query only A and B.
                    string[] isoNos = LK_Icisos.Select(a => a.IC_IS_PO_NO).Distinct().ToArray();
                    IList<SA_IS_PO> isos = ISO_Service.GetList(isoNos, strCompanyID);

                    foreach (var item in LK_Icisos)
                    {
                        string strISO = item.IC_IS_PO_NO;
                        var hiISO = new LK_HC_IS()
                        {
                            HC_IS_IC_NO = strIcNo,
                            HC_IS_PO_NO = strISO,
                            HC_IS_PO_DE = item.IC_IS_DE,
                            HC_IS_KY_NO = item.IC_IS_KY_NO,
                            HC_IS_KY_IS = item.IC_IS_KY_IS,
                            HC_IS_IS_OR = item.IC_IS_OR,
                            HC_IS_SNL = item.IC_IS_SNL,

                            SY_IB = item.SY_IB,
                            SY_IS = item.SY_IS,
                            SY_UB = item.SY_UB,
                            SY_US = item.SY_US,
                            DELETEFLAG = item.DELETEFLAG,
                            CM_TIMESTAMP = item.CM_TIMESTAMP,
                            SY_AS = item.SY_AS,
                            SY_FI_DA = item.SY_FI_DA,
                            HC_IS_PO_QF = item.IC_IS_PO_QF
                        };


                        // When no matching SA_IS_PO row is found, the history row keeps only the
                        // values copied from the link, and its equipment, type and CO fields stay
                        // unset.
                        if (isos != null)
                        {
                            SA_IS_PO iso = isos.FirstOrDefault(a => a.IS_PO_NO_P == strISO && a.COMPANY_ID == strCompanyID);
                            if (iso != null)
                            {
                                string strCO = iso.IS_PO_CO;
                                string Type = iso.IS_PO_TY;
                                hiISO.HC_IS_EQ_NO = iso.IS_PO_EQ;
                                // The same type value fills both HC_IS_TY_DE and HC_IS_PO_TY.
                                hiISO.HC_IS_TY_DE = Type;
                                hiISO.HC_IS_PO_TY = Type;
                                hiISO.HC_IS_SA_CO = strCO;
                                if (!string.IsNullOrEmpty(strCO))
                                {
                                    // The CO description comes from the company's LU_SD_IC list by
                                    // LU_CODE; an empty list or a code with no match leaves
                                    // HC_IS_CO_DE unset.
                                    LU_SD_IC CO = (cuList.FirstOrDefault() != null) ? cuList.Where(a => a.LU_CODE == strCO).FirstOrDefault() : null;
                                    if (CO != null)
                                    {
                                        hiISO.HC_IS_CO_DE = CO.LU_DESC;
                                    }
                                }
                            }
                        }
                        HI_Lkisos.Add(hiISO);
                    }

                    if (HI_Lkisos.FirstOrDefault() != null) hiISOService.Add(HI_Lkisos, true);
                }
                // This is the same list read above with DELETEFLAG 0, so links already flagged as
                // deleted are not passed to this delete.
                LK_Service.Delete(LK_Icisos, true);
                SA_Service.Delete(sa_ic, true);

                //因為兩個不同DB 無法使用TRANSACTION
                Favority fa = new Favority();
                // Runs after the live rows are deleted, so any non-empty text returned here is
                // reported as failure even though the data has already moved to history.
                strInfo = fa.SignToHistory(strIcNo, "PE_IsoCert");
                if (!string.IsNullOrEmpty(strInfo))
                {
                    result = false;
                    return result;
                }
                result = true;
            }
            catch (Exception ex) { strInfo = ex.Message; result = false; }
            return result;
        }

        /// <summary>
        /// Runs a select of the whole SA_SA_IC row for the given number on the caller's command and
        /// returns the open reader through dr. The caller owns com, its connection and the closing
        /// of dr. Returns an empty string on success, or the localized error prefix followed by the
        /// exception message.
        /// </summary>
        public string IcDataBaseInfo(string strIcCo, ref DbDataReader dr, ref DbCommand com)
        {
            string strRes = "";
            string sqlSelect;

            // Single quotes are doubled, so the number O'1 becomes 'O''1' in the literal; a null
            // number is treated as an empty string.
            sqlSelect = "Select * From SA_SA_IC Where SA_IC_NO_P  = '" + (strIcCo ?? "").Replace("'", "''") + "'";
            try
            {
                com.CommandText = sqlSelect;
                dr = com.ExecuteReader();
            }
            catch (Exception ex)
            {
                strRes = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_Error") as string) + ex.Message;
            }
            finally
            {
            }
            return strRes;
        }

        /// <summary>
        /// Adds or updates one link between certificate strIcCo and point strIsoCo. Returns an
        /// empty string on success or the exception message.
        /// </summary>
        public string SaveISOToIC(string strIcCo, string strIsoCo, string strIsoSc, string strUserID, string strCompanyID, string strQf, string strISO_DE, string strTL=null, string strCDNO = null)
        {
            var result = string.Empty;
            DateTime now = DateTime.Now;
            string strISC = strIsoSc;

            try
            {
                LK_IC_IS_Service service = new LK_IC_IS_Service(strCompanyID);
                LK_IC_IS isoIc = service.GetOne(a => a.IC_IS_IC_NO == strIcCo && a.IC_IS_PO_NO == strIsoCo);

                if (isoIc == null)
                {
                    int iIsoOrder = 0;
                    // Computes the highest active order plus one, so existing orders 1, 2 and 5
                    // give 6; this value is used only when PEIso_IsMethod is true.
                    GetIc_IsoPointOrder(strIcCo, ref iIsoOrder, strCompanyID);
                    LK_IC_IS addIsoIc = new LK_IC_IS();
                    addIsoIc.DELETEFLAG = 0;
                    addIsoIc.IC_IS_LK = 0;
                    addIsoIc.IC_IS_IC_NO = strIcCo;
                    addIsoIc.IC_IS_PO_NO = strIsoCo;
                    addIsoIc.IC_IS_DE = strISO_DE;
                    addIsoIc.IC_IS_PO_QF = strQf;
                    addIsoIc.IC_IS_CD_NO = strCDNO;
                    var isMethod = Helper.PE_Check_bool(strCompanyID, "PEIso_IsMethod");//false create 排序，true check 別人給的
                    if (!isMethod)
                    {
                        // Counts this certificate's links that have the same PE_TL_NO, with no
                        // DELETEFLAG filter, and places the new link after them; three such rows
                        // give order 4.
                        var cnt = service.GetCount(o => o.IC_IS_IC_NO == strIcCo && o.PE_TL_NO == strTL);//查詢該醫療裡有幾筆,然后加1
                        addIsoIc.IC_IS_OR = cnt + 1;
                    }
                    else
                    {                    
                        addIsoIc.IC_IS_OR = iIsoOrder;
                    }
                    addIsoIc.PE_TL_NO = strTL;
                    addIsoIc.IC_IS_SC = strISC;
                    addIsoIc.SY_IB = strUserID;
                    addIsoIc.SY_IS = now;

                    service.Add(addIsoIc);
                    // The monitoring entry is recorded only after Add returns, with the same
                    // timestamp as SY_IS.
                    IC_IS_MonitoringThread.IC_IS_MonitoringInfo(addIsoIc, now, strUserID, "Insert", LoginInfo.CompanyCode);
                }
                else
                {
                    // An existing link keeps its order; only the description, SC, QF and TL values
                    // change. IC_IS_CD_NO is set only on insert.
                    isoIc.IC_IS_DE = strISO_DE;//點檢項目說明
                    isoIc.IC_IS_SC = strISC;
                    isoIc.IC_IS_PO_QF = strQf;
                    isoIc.PE_TL_NO = strTL;
                    service.Update(isoIc, true);
                    IC_IS_MonitoringThread.IC_IS_MonitoringInfo(isoIc, now, strUserID, "Update", LoginInfo.CompanyCode);
                }

            }
            catch (Exception Er)
            {
                result += Er.Message;
            }

            return result;
        }

        /// <summary>
        /// Saves a batch in which new links get consecutive orders after the certificate's highest
        /// active order and existing links are updated in place. The order base comes from strIcCo,
        /// while each item is matched on its own IC_IS_IC_NO.
        /// </summary>
        public string SaveISOToIC(List<ICListTemp> ICListTemp, string strIcCo)
        {
            var result = string.Empty;
            LK_IC_IS_Service service = new LK_IC_IS_Service(LoginInfo.CompanyCode);
            int orderNo = 0;//單次儲存最大OrderNo
            try
            {
                List<LK_IC_IS> addList = new List<LK_IC_IS>();
                List<LK_IC_IS> updateList = new List<LK_IC_IS>();

                var query = service.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0).AsEnumerable();
                var sorted = query.OrderBy(o => o.IC_IS_OR).ToList();
                if (sorted.FirstOrDefault() != null)
                {
                    // Max skips null orders; if every order is null it yields null, and numbering
                    // starts from 0.
                    orderNo = sorted.Max(a => a.IC_IS_OR) ?? 0;
                }

                foreach (var item in ICListTemp)
                {
                    DateTime now = DateTime.Now;
                    // The match uses only the two numbers, so a row that already exists for the
                    // pair is updated rather than added again.
                    LK_IC_IS lc = service.GetOne(a => a.IC_IS_IC_NO == item.IC_IS_IC_NO && a.IC_IS_PO_NO == item.IC_IS_PO_NO);
                    if (lc == null)
                    {
                        LK_IC_IS addlk = new LK_IC_IS
                        {
                            DELETEFLAG = 0,
                            IC_IS_LK = 0,
                            IC_IS_IC_NO = item.IC_IS_IC_NO,
                            IC_IS_PO_NO = item.IC_IS_PO_NO,
                            IC_IS_DE = item.IC_IS_DE,
                            IC_IS_PO_QF = item.IC_IS_PO_QF,
                            IC_IS_OR = orderNo + 1,
                            IC_IS_SC = item.IC_IS_SC,
                            SY_IB = item.SY_IB,
                            SY_IS = now
                        };

                        addList.Add(addlk);
                        IC_IS_MonitoringThread.IC_IS_MonitoringInfo(addlk, now, item.SY_IB, "Insert", LoginInfo.CompanyCode);
                        // With a highest existing order of 4, three new items get orders 5, 6 and
                        // 7; updated items do not use up a number.
                        orderNo += 1;//orderNo加1之後繼續資料迴圈
                    }
                    else
                    {
                        lc.IC_IS_DE = item.IC_IS_DE;
                        lc.IC_IS_SC = item.IC_IS_SC;
                        lc.IC_IS_PO_QF = item.IC_IS_PO_QF;
                        updateList.Add(lc);
                        IC_IS_MonitoringThread.IC_IS_MonitoringInfo(lc, now, item.SY_IB, "Update", LoginInfo.CompanyCode);
                    }
                }

                // Both writes happen after the loop, so monitoring entries are recorded before the
                // rows are stored; an exception in either write skips the rest and returns its
                // message.
                service.Add(addList);
                service.Update(updateList, true);


            }
            catch (Exception Er)
            {
                result += Er.Message;
            }

            return result;
        }

        /// <summary>
        /// Works like the first overload, but the caller supplies the order, and an existing link
        /// takes intOR as well. isLog is passed only to Update, and no monitoring entry is recorded
        /// here.
        /// </summary>
        public string SaveISOToIC(string strIcCo, string strIsoCo, string strIsoSc, string strUserID, string strCompanyID, string strQf, int intOR, string strISO_DE, bool isLog = true)
        {
            var result = string.Empty;
            string strISC = strIsoSc;
            LK_IC_IS_Service service = new LK_IC_IS_Service(strCompanyID);
            try
            {
                LK_IC_IS icIsoLK = service.GetOne(a => a.IC_IS_IC_NO == strIcCo && a.IC_IS_PO_NO == strIsoCo);
                int iIsoOrder = intOR;

                if (icIsoLK == null)
                {
                    LK_IC_IS addIsoIc = new LK_IC_IS();
                    addIsoIc.DELETEFLAG = 0;
                    addIsoIc.IC_IS_LK = 0;
                    addIsoIc.IC_IS_IC_NO = strIcCo;
                    addIsoIc.IC_IS_PO_NO = strIsoCo;
                    addIsoIc.IC_IS_DE = strISO_DE;
                    addIsoIc.IC_IS_PO_QF = strQf;
                    addIsoIc.IC_IS_OR = iIsoOrder;
                    addIsoIc.IC_IS_SC = strISC;
                    addIsoIc.SY_IB = strUserID;
                    addIsoIc.SY_IS = DateTime.Now;

                    service.Add(addIsoIc);
                }
                else
                {
                    icIsoLK.IC_IS_OR = iIsoOrder;
                    icIsoLK.IC_IS_DE = strISO_DE;
                    icIsoLK.IC_IS_SC = strISC;
                    icIsoLK.IC_IS_PO_QF = strQf;
                    service.Update(icIsoLK, isLog);
                }

            }
            catch (Exception Er)
            {
                result += Er.Message;
            }

            return result;
        }

        /// <summary>
        /// Always returns true and delivers its result through iMaxOrder as the highest active
        /// IC_IS_OR plus one, so a certificate with no active links gives 1.
        /// </summary>
        private bool GetIc_IsoPointOrder(string strIcCo, ref int iMaxOrder, string companyId)
        {
            LK_IC_IS_Service service = new LK_IC_IS_Service(companyId);

            var query = service.GetList(a => a.IC_IS_IC_NO == strIcCo && a.DELETEFLAG == 0).AsEnumerable();
            var sorted = query.OrderBy(o => o.IC_IS_OR).ToList();
            int maxOrder = 0;
            if (sorted.FirstOrDefault() != null)
            {
                maxOrder = sorted.Max(p => p.IC_IS_OR) ?? 0;
            }
            iMaxOrder = maxOrder + 1;
            return true;
        }
    }
}
