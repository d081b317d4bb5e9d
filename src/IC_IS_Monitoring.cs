/*
 * Writes LK_IS_MT monitoring rows, each stamped with the operation time, user, MonitoringType and
 * a generated or supplied CODE_ID. MonitoringRecord first finds one LK_IC_IS link by its two codes
 * and copies its fields. MonitoringRecordByList copies the fields of links the caller already
 * holds, and MonitoringRecordByPE logs an SA_WO_SD record instead. All three fill STATU and, when
 * an SA_WO_SD matches, copy GN_FR_ST and GN_TO_ST from the newest PE_Permit workflow log before
 * calling Add. Each returns an empty string on success and the exception text on failure rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.IsoCert.HelperInfo;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Permit.Serivce;

namespace BrateRex.Qx.IsoCert.HelperInfo
{
    /// <summary>
    /// Holds no state besides _SA_WO_SD_Service; IC_IS_MonitoringThread creates a fresh instance
    /// for each batch it processes.
    /// </summary>
    public class IC_IS_Monitoring
    {

        /// <summary>
        /// Used by all three methods to find the SA_WO_SD record whose workflow log supplies
        /// GN_FR_ST and GN_TO_ST.
        /// </summary>
        private SA_WO_SD_Service _SA_WO_SD_Service = SC<SA_WO_SD_Service>.I;
        #region 记录安规安措的监控

        /// <summary>
        /// 记录安措与安规的关系
        /// </summary>
        /// <param name="IC_Code">安全措施编号</param>
        /// <param name="IS_Code">安规条款编号</param>
        /// <param name="UP_DateTime">当前操作时间</param>
        /// <param name="UP_User_Code">当前操作人账号</param>
        /// <param name="MonitoringType">操作类型：add增加  new新增  delete删除 </param>
        /// <param name="SA_IC_ST">安规状态 不传则默认取</param>
        /// <param name="companyId">当前操作人公司</param>
        /// <param name="codeId">CODEID 为空自动生成</param>
        /// <returns></returns>
        public string MonitoringRecord(string IC_Code, string IS_Code, DateTime UP_DateTime, string UP_User_Code, string MonitoringType, string codeId = null,int? SA_IC_ST = null,string companyId = null)
        {
            // Stays empty unless an exception is caught. It is also empty when no link matches and
            // nothing is written, so an empty result does not prove a row was added.
            string responseValue = "";
            try
            {
                LK_IC_IS_Service _LK_IC_IS_Service = new LK_IC_IS_Service(companyId);
                // Finds the link by measure code and clause code; if none exists, the method
                // writes nothing and returns an empty string.
                LK_IC_IS _LK_IC_IS_Model = _LK_IC_IS_Service.GetOne(o => o.IC_IS_IC_NO == IC_Code && o.IC_IS_PO_NO == IS_Code);
                if (_LK_IC_IS_Model != null)
                {
                    // A caller-supplied codeId is used as is; only a null or empty one makes
                    // GetRecNewID produce a new ID under key Q_Root_LK_IS_MT for the company.
                    if (string.IsNullOrEmpty(codeId))
                    {
                        S_AutoCode autoCode = new S_AutoCode();
                        codeId = autoCode.GetRecNewID("Q_Root_LK_IS_MT", companyId);//生成关系六要素ID
                    }
                    LK_IS_MT _LK_IS_MT_Model = new LK_IS_MT();
                    _LK_IS_MT_Model.CODE_ID = codeId;
                    _LK_IS_MT_Model.IC_CODE = IC_Code;
                    _LK_IS_MT_Model.IS_CODE = IS_Code;
                    _LK_IS_MT_Model.UP_DATETIME = UP_DateTime;
                    _LK_IS_MT_Model.UP_USER_CODE = UP_User_Code;
                    // String == is ordinal and case-sensitive, so only the exact value "Delete"
                    // sets the flag to 1; "delete" or "Add" leave it 0. MT_TYPE keeps the raw
                    // value either way.
                    _LK_IS_MT_Model.IC_IS_DELETEFLAG = MonitoringType == "Delete" ? 1 : 0;

                    // Copies the link's current values into the row rather than referring to the
                    // link.
                    _LK_IS_MT_Model.IC_IS_KY_NO = _LK_IC_IS_Model.IC_IS_KY_NO;
                    _LK_IS_MT_Model.IC_IS_LK = _LK_IC_IS_Model.IC_IS_LK;
                    _LK_IS_MT_Model.IC_IS_OR = _LK_IC_IS_Model.IC_IS_OR;
                    _LK_IS_MT_Model.IC_IS_PO_QF = _LK_IC_IS_Model.IC_IS_PO_QF;
                    _LK_IS_MT_Model.IC_IS_SC = _LK_IC_IS_Model.IC_IS_SC;
                    _LK_IS_MT_Model.IC_IS_ST = _LK_IC_IS_Model.IC_IS_ST;
                    _LK_IS_MT_Model.LK_GL_US = _LK_IC_IS_Model.LK_GL_US;
                    _LK_IS_MT_Model.MT_TYPE = MonitoringType;
                    _LK_IS_MT_Model.COMPANY_ID = companyId;

                    // An explicit SA_IC_ST takes precedence. Otherwise STATU comes from the
                    // SA_SA_IC whose SA_IC_NO_P equals the measure code in this company, and stays
                    // null if none is found.
                    if (!SA_IC_ST.HasValue)
                    {
                      SA_SA_IC _SA_SA_IC_Model = new SA_SA_IC_Service().GetOne(o => o.SA_IC_NO_P == IC_Code && o.COMPANY_ID == companyId);
                      _LK_IS_MT_Model.STATU = _SA_SA_IC_Model ==null ? null : _SA_SA_IC_Model.SA_IC_ST;//取安规的状态
                    }
                    else
                    {
                        _LK_IS_MT_Model.STATU = SA_IC_ST;
                    }


                    // The SA_WO_SD is matched by WO_SD_IC alone; if none matches, GN_FR_ST and
                    // GN_TO_ST are left unset.
                    SA_WO_SD _PE_One = _SA_WO_SD_Service.GetOne(a => a.WO_SD_IC == IC_Code);
                    if (_PE_One != null)
                    {
                        OA_ADDWORKFLOWLOG_Service _OA_ADDWORKFLOWLOG_Service = SC<OA_ADDWORKFLOWLOG_Service>.I;
                        // The 10 passed to GetList is the fetch depth, not a row limit, so this is
                        // the permit's latest log by SETTIME.
                        OA_ADDWORKFLOWLOG _Log = _OA_ADDWORKFLOWLOG_Service.GetList(o => o.FORMNAME == "PE_Permit" && o.COMPANYID == companyId && o.WORKFLOWNAME == _PE_One.WO_SD_NO_P, null, 10, null).OrderByDescending(o => o.SETTIME).FirstOrDefault();
                        // With no log entry for the permit the row is still written, just without
                        // the two workflow states.
                        if (_Log != null)
                        {
                            _LK_IS_MT_Model.GN_FR_ST = _Log.GN_FR_ST;
                            _LK_IS_MT_Model.GN_TO_ST = _Log.GN_TO_ST;
                        }
                    }

                    // Any exception from this call or the lookups above lands in the catch and
                    // becomes the returned text.
                    new LK_IS_MT_Service().Add(_LK_IS_MT_Model, true);

                }
            }
            catch (Exception ex)
            {
                // ToString includes the exception type, message and stack trace, all handed back
                // to the caller instead of rethrown.
                responseValue = ex.ToString();
            }
            return responseValue;
        }

       


        /// <summary>
        /// 记录安措与安规的关系(批量)
        /// </summary>
        /// <param name="_LK_IC_IS_Model"></param>
        /// <param name="UP_DateTime">当前操作时间</param>
        /// <param name="UP_User_Code">当前操作人账号</param>
        /// <param name="MonitoringType">操作类型：add增加  new新增  delete删除 </param>
        /// <param name="CompanyCode">当前操作人公司</param>
        /// <param name="codeId">CODEID 为空自动生成</param>
        /// <returns></returns>
        public string MonitoringRecordByList(IList<LK_IC_IS> _LK_IC_IS_Model, DateTime UP_DateTime, string UP_User_Code, string MonitoringType, string CompanyCode, string codeId = null, int? SA_IC_ST = null)
        {
            string responseValue = "";
            try
            {
                S_AutoCode autoCode = new S_AutoCode();
                SA_SA_IC_Service _SA_SA_IC_Service = new SA_SA_IC_Service();
                // Requests one ID per entry in a single call; entry i gets newGUID[i]. For an
                // empty list the loop does not run and nothing is written.
                string[] newGUID = autoCode.GetNewRecordID("Q_Root_LK_IS_MT", CompanyCode, _LK_IC_IS_Model.Count);
                // An exception on any entry ends the loop, so later entries get no row and the
                // returned text describes only that first failure.
                for (int i = 0; i < _LK_IC_IS_Model.Count; i++)
                {
                    codeId = newGUID[i];
                    LK_IC_IS _LK_IC_IS_Model_1 = _LK_IC_IS_Model[i];
                    LK_IS_MT _LK_IS_MT_Model = new LK_IS_MT();
                    _LK_IS_MT_Model.CODE_ID = codeId;
                    // Unlike MonitoringRecord, codes and link fields come from the entry itself,
                    // with no LK_IC_IS lookup.
                    _LK_IS_MT_Model.IC_CODE = _LK_IC_IS_Model_1.IC_IS_IC_NO;
                    _LK_IS_MT_Model.IS_CODE = _LK_IC_IS_Model_1.IC_IS_PO_NO;
                    _LK_IS_MT_Model.UP_DATETIME = UP_DateTime;
                    _LK_IS_MT_Model.UP_USER_CODE = UP_User_Code;
                    _LK_IS_MT_Model.IC_IS_DELETEFLAG = MonitoringType == "Delete" ? 1 : 0;

                    _LK_IS_MT_Model.IC_IS_KY_NO = _LK_IC_IS_Model_1.IC_IS_KY_NO;
                    _LK_IS_MT_Model.IC_IS_LK = _LK_IC_IS_Model_1.IC_IS_LK;
                    _LK_IS_MT_Model.IC_IS_OR = _LK_IC_IS_Model_1.IC_IS_OR;
                    _LK_IS_MT_Model.IC_IS_PO_QF = _LK_IC_IS_Model_1.IC_IS_PO_QF;
                    _LK_IS_MT_Model.IC_IS_SC = _LK_IC_IS_Model_1.IC_IS_SC;
                    _LK_IS_MT_Model.IC_IS_ST = _LK_IC_IS_Model_1.IC_IS_ST;
                    _LK_IS_MT_Model.LK_GL_US = _LK_IC_IS_Model_1.LK_GL_US;
                    _LK_IS_MT_Model.MT_TYPE = MonitoringType;
                    _LK_IS_MT_Model.COMPANY_ID = CompanyCode;
                    if (!SA_IC_ST.HasValue)
                    {
                        // Same fallback as MonitoringRecord, but one SA_SA_IC_Service created
                        // before the loop serves every entry.
                        SA_SA_IC _SA_SA_IC_Model = _SA_SA_IC_Service.GetOne(o => o.SA_IC_NO_P == _LK_IC_IS_Model_1.IC_IS_IC_NO && o.COMPANY_ID == CompanyCode);
                        _LK_IS_MT_Model.STATU = _SA_SA_IC_Model == null ? null : _SA_SA_IC_Model.SA_IC_ST;//取安规的状态
                    }
                    else
                    {
                        _LK_IS_MT_Model.STATU = SA_IC_ST;
                    }
                    // Looked up per entry by that entry's measure code, so entries of one batch
                    // can pick up different permits' log states.
                    SA_WO_SD _PE_One = _SA_WO_SD_Service.GetOne(a => a.WO_SD_IC == _LK_IC_IS_Model_1.IC_IS_IC_NO);
                    if (_PE_One != null)
                    {
                        OA_ADDWORKFLOWLOG_Service _OA_ADDWORKFLOWLOG_Service = SC<OA_ADDWORKFLOWLOG_Service>.I;
                        // Takes the entry with the latest SETTIME among those returned, scoped to
                        // CompanyCode.
                        OA_ADDWORKFLOWLOG _Log = _OA_ADDWORKFLOWLOG_Service.GetList(o => o.FORMNAME == "PE_Permit" && o.COMPANYID == CompanyCode && o.WORKFLOWNAME == _PE_One.WO_SD_NO_P, null, 10, null).OrderByDescending(o => o.SETTIME).FirstOrDefault();
                        if (_Log != null)
                        {
                            _LK_IS_MT_Model.GN_FR_ST = _Log.GN_FR_ST;
                            _LK_IS_MT_Model.GN_TO_ST = _Log.GN_TO_ST;
                        }
                    }
                    new LK_IS_MT_Service().Add(_LK_IS_MT_Model, true);
                }
            }
            catch (Exception ex)
            {
                responseValue = ex.ToString();
            }
            return responseValue;
        }
        #endregion

        /// <summary>
        /// 记录票证监控数据
        /// </summary>
        /// <param name="_SA_WO_SD_Model"></param>
        /// <param name="UP_DateTime">当前操作时间</param>
        /// <param name="UP_User_Code">当前操作人账号</param>
        /// <param name="MonitoringType">操作类型：add增加  new新增  delete删除 </param>
        /// <param name="OldUS"></param>
        /// <returns></returns>
        public string MonitoringRecordByPE(SA_WO_SD _SA_WO_SD_Model, DateTime UP_DateTime, string UP_User_Code, string MonitoringType,string OldUS)
        {
            string responseValue = "";
            try
            {
                // A null model writes nothing and returns an empty string.
                if (_SA_WO_SD_Model != null)
                {
                    S_AutoCode autoCode = new S_AutoCode();
                    LK_IS_MT _LK_IS_MT_Model = new LK_IS_MT();
                    // CODE_ID is always generated here; this method takes no caller-supplied ID.
                    _LK_IS_MT_Model.CODE_ID = autoCode.GetRecNewID("Q_Root_LK_IS_MT", _SA_WO_SD_Model.COMPANY_ID);
                    // IC_CODE holds the permit number here, while IS_CODE and the copied link
                    // fields stay unset. PE_FZR and PE_OLDFZR record the current WO_SD_IS_ID and
                    // the OldUS passed in.
                    _LK_IS_MT_Model.IC_CODE = _SA_WO_SD_Model.WO_SD_NO_P;
                    _LK_IS_MT_Model.UP_DATETIME = UP_DateTime;
                    _LK_IS_MT_Model.UP_USER_CODE = UP_User_Code;
                    _LK_IS_MT_Model.IC_IS_DELETEFLAG = MonitoringType == "Delete" ? 1 : 0;
                    _LK_IS_MT_Model.PE_FZR = _SA_WO_SD_Model.WO_SD_IS_ID;
                    _LK_IS_MT_Model.MT_TYPE = MonitoringType;
                    _LK_IS_MT_Model.COMPANY_ID = _SA_WO_SD_Model.COMPANY_ID;
                    // STATU comes from the permit's WO_SD_ST_NO, not from SA_SA_IC.
                    _LK_IS_MT_Model.STATU = _SA_WO_SD_Model.WO_SD_ST_NO;
                    _LK_IS_MT_Model.PE_OLDFZR = OldUS;
                    // Re-reads the permit by number and only checks that it exists; the log query
                    // itself uses the passed model's COMPANY_ID and WO_SD_NO_P.
                    SA_WO_SD _PE_One = _SA_WO_SD_Service.GetOne(a => a.WO_SD_NO_P == _SA_WO_SD_Model.WO_SD_NO_P);
                    if (_PE_One != null)
                    {
                        OA_ADDWORKFLOWLOG_Service _OA_ADDWORKFLOWLOG_Service = SC<OA_ADDWORKFLOWLOG_Service>.I;
                        OA_ADDWORKFLOWLOG _Log = _OA_ADDWORKFLOWLOG_Service.GetList(o => o.FORMNAME == "PE_Permit" && o.COMPANYID == _SA_WO_SD_Model.COMPANY_ID && o.WORKFLOWNAME == _SA_WO_SD_Model.WO_SD_NO_P, null, 10, null).OrderByDescending(o => o.SETTIME).FirstOrDefault();
                        if (_Log != null)
                        {
                            _LK_IS_MT_Model.GN_FR_ST = _Log.GN_FR_ST;
                            _LK_IS_MT_Model.GN_TO_ST = _Log.GN_TO_ST;
                        }
                    }
                    new LK_IS_MT_Service().Add(_LK_IS_MT_Model, true);
                }
            }
            catch (Exception ex)
            {
                responseValue = ex.ToString();
            }
            return responseValue;

        }
    }
}
