/*
 * Manages isolation point records in SA_IS_PO for a page class. It reads a point and two lookup
 * lists into DataSets, saves a point by updating or inserting it, copies equipment status onto a
 * point, checks whether a point is still linked to equipment or a key safe, and soft-deletes or
 * restores it. The query methods send SQL through DBHelper using the connection string taken in
 * the constructor, and treat an empty returned string as success. SaveIsolationPoint calls
 * ChangeIsoPointNowStatue after saving, and DeleteIsoPoint runs both link checks before writing
 * the delete flag. Most failures come back as a message in ref strInfo alongside a bool or int
 * code.
 */
namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation
{
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Together;
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Collections;
    using Sys.BLL;
    using System.Data;
using System.Data.Common;

    /// <summary>
    /// 安措服务层
    /// </summary>
    public class Isolation : System.Web.UI.Page
    {

        /// <summary>
        /// Backed by strPerson, which starts empty; only UnDeleteIsoPoint reads it, as DELETEID, so
        /// set it before calling that method.
        /// </summary>
        public string Person { get { return strPerson; } set { strPerson = value; } }

        /// <summary>
        /// One service instance per page object; every save, status, link and restore method goes
        /// through these rather than through raw SQL.
        /// </summary>
        SA_IS_PO_Service _SA_IS_PO_Service = new SA_IS_PO_Service();
        LK_EQ_IS_Service _LK_EQ_IS_Service = new LK_EQ_IS_Service();
        LK_KS_IS_Service _LK_KS_IS_Service = new LK_KS_IS_Service();
        CM_EQ_MA_Service _CM_EQ_MA_Service = new CM_EQ_MA_Service();

        private string strPerson = ""; // 人员
        /// <summary>
        /// Filled once in the constructor and used by the three DataSet query methods;
        /// DeleteIsoPoint reads DBHelper.ConnectString directly instead.
        /// </summary>
        private string strCon = ""; // 连接字符串

        /// <summary>
        /// 配置文件
        /// </summary>
        public Isolation()
        {
             strCon = DBHelper.ConnectString;      
        }

        /// <summary>
        /// 获取安措信息
        /// </summary>
        /// <param name="strIsoPointNo">安措编号</param>
        /// <param name="dstIsolation">dstIsolation</param>
        /// <param name="strTableName">strTableName</param>
        /// <param name="strInfo">反馈信息</param>
        /// <returns>查询正确返回true;否则返回false并反馈错误信息</returns>
        public bool IsolationPointData(string strIsoPointNo, ref DataSet dstIsolation, string strTableName, ref string strInfo)
        {
            // Doubling single quotes keeps a number such as AB'1 inside the literal as AB''1.
            // Unlike the lookups, this query filters on neither DELETEFLAG nor company, so
            // soft-deleted rows and rows of other companies with the same number are loaded too.
            string strSql = "SELECT * FROM SA_IS_PO WHERE IS_PO_NO_P = '" + (strIsoPointNo ?? string.Empty).Replace("'", "''") + "'";

            // QueryToDataSet fills the table named strTableName and returns an empty string on
            // success or an error message otherwise, which becomes both strInfo and the bool
            // result.
            strInfo = DBHelper.QueryToDataSet(strCon, strSql, dstIsolation, strTableName);
            if (strInfo == "") return true;
            else return false;
        }

        /// <summary>
        /// 安措类型
        /// </summary>
        /// <param name="dstIsolationType">dstIsolationType</param>
        /// <param name="strTableName">strTableName</param>
        /// <param name="strInfo">反馈信息</param>
        /// <returns>查询正确返回true;否则返回false并反馈错误信息</returns>
        public bool IsolationType(ref DataSet dstIsolationType, string strTableName, ref string strInfo)
        {
            // Lists only type codes not marked deleted, as code/description pairs.
            string strSql = "SELECT LU_CODE,LU_DESC FROM LU_SD_IT WHERE DELETEFLAG=0";

            strInfo = DBHelper.QueryToDataSet(strCon, strSql, dstIsolationType, strTableName);
            if (strInfo == "") return true;
            else return false;
        }

        /// <summary>
        /// 安措方法
        /// </summary>
        /// <param name="dstIsolationMethod">dstIsolationMethod</param>
        /// <param name="strTableName">strTableName</param>
        /// <param name="strInfo">反馈信息</param>
        /// <returns>查询正确返回true;否则返回false并反馈错误信息</returns>
        public bool IsolationMethod(ref DataSet dstIsolationMethod, string strTableName, ref string strInfo)
        {
            // Same shape as IsolationType, but over the method lookup table.
            string strSql = "SELECT LU_CODE,LU_DESC FROM LU_SD_IC WHERE DELETEFLAG=0";

            strInfo = DBHelper.QueryToDataSet(strCon, strSql, dstIsolationMethod, strTableName);
            if (strInfo == "") return true;
            else return false;
        }

        /// <summary>
        /// 保存安措
        /// </summary>
        /// <param name="strIsoPointNo">安措号</param>
        /// <param name="slIsoData">安措数据</param>
        /// <param name="strInfo">反馈信息</param>
        /// <returns>保存正确返回1;保存出错返回0并反馈错误信息</returns>
        public int SaveIsolationPoint(ref string strIsoPointNo, ref SortedList slIsoData, ref string strInfo, string companyID)
        {
            // All keys are read before the try block, so a failure here propagates to the caller
            // instead of landing in strInfo.
            string strEqName = slIsoData["EQUIPMENT_NO"].ToString();
            string strIsoType = slIsoData["ISOLATION_TYPE"].ToString();
            string strDesc = slIsoData["ISOLATION_DESCRIPTION"].ToString();
            string strIsoMethod = slIsoData["ISOLATION_METHOD"].ToString();
            string strStNo = slIsoData["ISOLATION_NOST"].ToString();
            string strStIso = slIsoData["ISOLATION_ST"].ToString();
            string strNotes = slIsoData["ISOLATION_JXZY"].ToString();
            // Empty or non-numeric danger text comes back as 0 with the message. Missing keys in
            // slIsoData throw on ToString.
            int? intIS_DANGER;
            try { intIS_DANGER = Convert.ToInt32(slIsoData["ISOIS_DANGER"].ToString()); }
            catch (FormatException ex) { strInfo = ex.Message; return 0; }
            string strDangerAttr = slIsoData["ISOIS_PO_DG_DE"].ToString();
            string strIsoPointStep = slIsoData["ISOIS_PO_QF"].ToString();
            string strSY_IB = slIsoData["ISOSY_IB"].ToString();
            string strSY_IS = slIsoData["ISOSY_IS"].ToString();

            // SY_UB is written only on update and SY_IB only on insert; the SY_IS and SY_US values
            // read here are not stored, and both dates are taken from DateTime.Now instead.
            string strSY_UB = slIsoData["ISOSY_UB"].ToString();
            string strSY_US = slIsoData["ISOSY_US"].ToString();

            // Stays 0 and is written to SA_IS_LS on both the update and the insert path.
            int intIsThisVersion = 0;

            S_AutoCode myAC = new S_AutoCode();
            // An empty number means a new point: a fresh ID is drawn per company, and because the
            // parameter is ref, the caller receives the generated number.
            if (strIsoPointNo == "")
                strIsoPointNo = myAC.GetRecNewID("Q_Root_SA_IS_PO", companyID);

            try
            {
                // Whether a record with this number exists for the company decides between
                // updating it and inserting a new one.
                SA_IS_PO objSA_IS_PO = _SA_IS_PO_Service.GetOne(strIsoPointNo, companyID);
                if (objSA_IS_PO != null)
                {
                    objSA_IS_PO.IS_PO_TY = strIsoType;
                    objSA_IS_PO.IS_PO_DE = strDesc;
                    objSA_IS_PO.IS_PO_CO = strIsoMethod;
                    objSA_IS_PO.IS_PO_NO_ST = strStNo;
                    objSA_IS_PO.IS_PO_IS_ST = strStIso;
                    objSA_IS_PO.IS_PO_EQ = strEqName;
                    objSA_IS_PO.IS_PO_ZY = strNotes;

                    objSA_IS_PO.SY_UB = strSY_UB;

                    objSA_IS_PO.SA_IS_LS = intIsThisVersion;

                    // On update, the modify date becomes now and the counter is bumped, for
                    // example 3 to 4; the creation fields, DELETEFLAG and the confirm or check
                    // flags keep their stored values.
                    objSA_IS_PO.SY_US = DateTime.Now;
                    objSA_IS_PO.CM_TIMESTAMP = objSA_IS_PO.CM_TIMESTAMP + 1;

                    objSA_IS_PO.IS_DANGER = intIS_DANGER;
                    objSA_IS_PO.IS_PO_DG_DE = strDangerAttr;
                    objSA_IS_PO.IS_PO_QF =strIsoPointStep ;

                    _SA_IS_PO_Service.Update(objSA_IS_PO, true);
                    
                }
                else
                {
                    // New records start with timestamp 0, DELETEFLAG 0 and every confirm, check
                    // and HASLD flag at 0, with the creation date set to now.
                    SA_IS_PO objNewIsoPoint = new SA_IS_PO();
                    objNewIsoPoint.IS_PO_NO_P = strIsoPointNo;
                    objNewIsoPoint.IS_PO_EQ = strEqName;
                    objNewIsoPoint.IS_PO_TY = strIsoType;
                    objNewIsoPoint.IS_PO_DE = strDesc;
                    objNewIsoPoint.IS_PO_CO = strIsoMethod;
                    objNewIsoPoint.IS_PO_NO_ST = strStNo;
                    objNewIsoPoint.IS_PO_IS_ST = strStIso;
                    objNewIsoPoint.SY_IB = strSY_IB;
                    objNewIsoPoint.SY_IS = DateTime.Now;
                    objNewIsoPoint.IS_PO_ZY = strNotes;
                    objNewIsoPoint.DELETEFLAG = 0;
                    objNewIsoPoint.CM_TIMESTAMP = 0;
                    objNewIsoPoint.COMPANY_ID = companyID;
                    objNewIsoPoint.IS_DANGER = intIS_DANGER;
                    objNewIsoPoint.IS_PO_DG_DE = strDangerAttr;
                    objNewIsoPoint.IS_PO_QF = strIsoPointStep;
                    objNewIsoPoint.SA_IS_LS = intIsThisVersion;
                    objNewIsoPoint.IS_PO_CO_CF = 0;
                    objNewIsoPoint.IS_PO_ST_CF = 0;
                    objNewIsoPoint.IS_PO_CA_CO = 0;
                    objNewIsoPoint.IS_PO_CO_CK = 0;
                    objNewIsoPoint.IS_PO_ST_CK = 0;
                    objNewIsoPoint.IS_PO_AC = 0;
                    objNewIsoPoint.HASLD = 0;
                    // SITEID and ORGID are filled only on insert, and only when
                    // Helper.FromMaximoView is set.
                    if (Helper.FromMaximoView)
                    {
                        objNewIsoPoint.SITEID = Helper.SiteName;
                        objNewIsoPoint.ORGID = companyID;
                    }
                    _SA_IS_PO_Service.Add(objNewIsoPoint);
                }
                // Passing null as the status makes ChangeIsoPointNowStatue copy the status from
                // this equipment. If that step fails, 0 is returned even though the point itself
                // is already saved.
                if (!String.IsNullOrEmpty(strEqName))
                {
                    strInfo = ChangeIsoPointNowStatue(strIsoPointNo,null, strEqName, companyID);
                    if (!String.IsNullOrEmpty(strInfo)) { return 0; }
                }
            }
            catch (Exception ex)
            {
                strInfo = ex.Message;
                return 0;
            }
            // Success always clears strInfo, so callers can rely on an empty message together with
            // 1.
            strInfo = string.Empty;
            return 1;
        }

        /// <summary>
        /// 变更状态
        /// </summary>
        /// <param name="strIso">安措点</param>
        /// <param name="strNowSt">设备状态</param>
        /// <param name="strEq">设备值</param>
        /// <returns></returns>
        public string ChangeIsoPointNowStatue(string strIso, string strNowSt, string strEq, string strCompanyID)
        {
            // Returns an empty string on success; a missing point, missing equipment or equipment
            // without a status also gives an empty string, with nothing changed.
            var strInfo = string.Empty;
            SA_IS_PO objIS_PO;
            CM_EQ_MA objCM_EQ;
            try
            {
                objIS_PO = _SA_IS_PO_Service.GetOne(strIso, strCompanyID);
                if (objIS_PO != null)
                {
                    // When a status is given it is written directly, and the equipment table is
                    // not consulted.
                    if (!string.IsNullOrEmpty(strNowSt))
                    {
                        objIS_PO.IS_PO_CU_ST = strNowSt;
                        _SA_IS_PO_Service.Update(objIS_PO, true);
                    }
                    else
                    {
                        // With no equipment number passed, the point's own stored equipment is
                        // used.
                        if (string.IsNullOrEmpty(strEq)) strEq = objIS_PO.IS_PO_EQ;

                        objCM_EQ = _CM_EQ_MA_Service.GetOne(a => a.EQ_MA_NO_P == strEq && a.COMPANY_ID == strCompanyID);
                        if (objCM_EQ != null)
                        {
                            // A null equipment status becomes empty and skips the update, so the
                            // point keeps its previous status; a value of 2 is stored as the text
                            // "2".
                            strNowSt = !objCM_EQ.EQ_MA_EL_ST.HasValue ? string.Empty : objCM_EQ.EQ_MA_EL_ST.ToString();
                            if (!string.IsNullOrEmpty(strNowSt))
                            {
                                objIS_PO.IS_PO_CU_ST = strNowSt;
                                _SA_IS_PO_Service.Update(objIS_PO, true);
                            }
                        }
                    }
                }
            }
            catch (Exception s)
            {
                strInfo = s.Message;
            }
            return strInfo;
        }

        /// <summary>
        /// 验证安措是否使用
        /// </summary>
        /// <returns>未被使用返回0,被使用返回1,出错返回2</returns>
        public int IsoPointIsInEquipment(string strIsoPointNo, ref string strInfo)
        {
            LK_EQ_IS objLK_EQ_IS;
            try
            {
                strInfo = string.Empty;
                // Any link row not marked deleted counts as in use; the match is on point number
                // only, not on company.
                objLK_EQ_IS = _LK_EQ_IS_Service.GetOne(a => a.EQ_IS_PO_NO == strIsoPointNo && a.DELETEFLAG == 0);
                if (objLK_EQ_IS != null) return 1;
                else return 0;

            }
            catch (Exception s)
            {
                strInfo = s.Message;
                return 2;
            }
        }

        /// <summary>
        /// 验证安措是否使用
        /// </summary>
        /// <returns>未被使用返回0,被使用返回1,出错返回2</returns>
        public int IsoPointIsInKeySafe(string strIsoPointNo, ref string strInfo)
        {
            LK_KS_IS objLK_KS_IS;
            try
            {
                strInfo = string.Empty;
                // Same check as IsoPointIsInEquipment, against the key safe link table.
                objLK_KS_IS = _LK_KS_IS_Service.GetOne(a => a.KS_IS_PO_NO == strIsoPointNo && a.DELETEFLAG == 0);
                if (objLK_KS_IS !=null)return 1;
                else return 0;

            }
            catch (Exception s)
            {
                strInfo = s.Message;
                return 2;
            }
        }

        /// <summary>
        /// 删除安措
        /// </summary>
        /// <param name="strIsoPointNo">安措号</param>
        /// <returns>成功true;否则false,并反馈相关信息</returns>
        public bool DeleteIsoPoint(string strIsoPointNo, string strCompanyID, ref string strInfo)
        {
            // The equipment link is checked before the key safe link. A code of 2 returns false
            // with the message already set by the check, and a code of 1 replaces it with a
            // localized reason.
            int iC = IsoPointIsInEquipment(strIsoPointNo, ref strInfo);
            if (iC == 2) return false;
            else if (iC == 1)
            {
                // The message comes from the global resource class named SafetyIsolation.cs; the
                // as cast yields null if the entry is not a string.
                strInfo = this.GetGlobalResourceObject("SafetyIsolation.cs", "Safety_CanNotDelE") as string;
                return false;
            }

            iC = IsoPointIsInKeySafe(strIsoPointNo, ref strInfo);
            if (iC == 2) return false;
            else if (iC == 1)
            {
                strInfo = this.GetGlobalResourceObject("SafetyIsolation.cs", "Safety_CanNotDelS") as string;
                return false;
            }

            try
            {
                // 新增删除旗标逻辑
                DbConnection myConn = DBHelper.CreateConnection(DBHelper.ConnectString);
                myConn.Open();

                DbCommand cmd = DBHelper.CreateCommand(null, null, null);
                // The delete is a soft delete done in raw SQL: DELETEFLAG=1 plus who and when,
                // matched on the point number and the company. The date text is written in the
                // to_date pattern whatever the server's culture.
                string strSql = " update SA_IS_PO set DELETEDATE=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')," +
                                " DELETEID='" + (LoginInfo.UserId + string.Empty).Replace("'", "''") + "',DELETEFLAG=1 where is_po_no_p='" + (strIsoPointNo ?? string.Empty).Replace("'", "''") + "' and COMPANY_ID=@COMPANY_ID";
                // Only the company ID is bound as a parameter; the date, user and point number are
                // inlined with their quotes doubled.
                cmd.Parameters.Add(DBHelper.CreateParameter("@COMPANY_ID", strCompanyID));
                // A failed update returns false with its message; no matching row still returns true.
                string strResult = DBHelper.UpdataToDatabase(myConn, cmd, strSql);
                if (strResult != "") { strInfo = strResult; return false; }
            }
            catch (Exception s)
            {
                strInfo = s.Message;
                return false;
            }

            strInfo = string.Empty;
            return true;
        }

        /// <summary>
        /// 删除安措恢复
        /// </summary>
        /// <param name="strIsoPointNo">安措号</param>
        /// <returns>成功true;否则false,并反馈相关信息</returns>
        public bool UnDeleteIsoPoint(string strIsoPointNo, string strCompanyID, ref string strInfo)
        {
            try
            {
                // Restoring clears DELETEFLAG but overwrites DELETEDATE and DELETEID with the
                // restore time and Person, so those fields then describe the last restore. If no
                // record is found, the method still returns true.
                SA_IS_PO objSA_IS_PO = _SA_IS_PO_Service.GetOne(strIsoPointNo, strCompanyID);

                if (objSA_IS_PO != null)
                {
                    objSA_IS_PO.DELETEFLAG = 0;
                    objSA_IS_PO.DELETEDATE = DateTime.Now;
                    objSA_IS_PO.DELETEID = strPerson;
                    // Bumped as in SaveIsolationPoint, so that every Update through the service
                    // advances the counter.
                    objSA_IS_PO.CM_TIMESTAMP += 1;
                    _SA_IS_PO_Service.Update(objSA_IS_PO, true);
                }
            }
            catch (Exception e)
            {
                strInfo = e.Message;
                return false;
            }

            strInfo = string.Empty;
            return true;
        }
    }
}
