/*
 * Checks and updates links between items in SA_SA_IC and certificate rows in SA_IS_PO, which are
 * joined through LK_IC_IS link rows. Some methods query through entity services with lambda
 * filters. Others build SQL text, embed values through EscapeSqlValue and run it with DBHelper,
 * and one hands the state update to a stored procedure. Failures mostly come back as strings,
 * return values or out parameters rather than thrown exceptions, so callers must inspect them.
 * Several methods take the company from LoginInfo instead of a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrateRex.Qx.Together;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsForceTicket.Service;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Sys;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Security.Domain;
using System.Data.Common;

namespace BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate
{
    public partial class IsolationCertificate : System.Web.UI.Page
    {

        #region 检查指派的单元是否属于多个隔离票
        /// <summary>
        /// 检查指派的单元是否属于当前隔离票及对象是否属于多个隔离票
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strIsoCo"></param>
        /// <param name="strIsoSc"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool CheckISO_CO_CK(string strIcCo, string strIsoCo, string strIsoSc, out string strErr,string companyId)
        {
            // Returns true when a non-deleted link row for strIsoCo belongs to another item number
            // and has a non-null IC_IS_SC that differs from strIsoSc. Rows with a null IC_IS_SC
            // never count. Example: rows {IC=A, SC=1} and {IC=B, SC=2} with strIcCo=A and
            // strIsoSc=1 match row B, so the result is true. An exception also yields false, so
            // callers must check strErr to tell failure from "no conflict".
            bool blResult = false;
            strErr = string.Empty;

            try
            {
                LK_IC_IS_Service lkIcIsSvc = new LK_IC_IS_Service(companyId);
                var lkIsList = lkIcIsSvc.GetList(a => a.IC_IS_PO_NO == strIsoCo && a.DELETEFLAG == 0);
                // The outer null check only skips the search on an empty list; the filtered
                // FirstOrDefault would give null there anyway.
                if (null != lkIsList && null != lkIsList.FirstOrDefault())
                {
                    var lkIs = lkIsList.FirstOrDefault(a => a.IC_IS_IC_NO != strIcCo && a.IC_IS_SC != null && a.IC_IS_SC != strIsoSc);
                    if (null != lkIs)
                    {
                        return blResult = true;
                    }
                }
            }
            catch (Exception exp)
            {
                strErr = exp.Message;
                return false;
            }

            return blResult;
        }

        #endregion

        #region 规范隔离票、操作票及级联网票的状态
        /// <summary>
        /// 规范隔离票、操作票及级联网票的状态
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strIsoCo"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public string CheckAndUpdateIC_IS_ST(string strIcCo, string strIsoCo, string strIc_Is_St, string strCompanyID, out string strRemain)
        {
            // Returns a database error text, or an empty string on success. strRemain carries a
            // user message only when a state conflict is found. The certificate row is loaded
            // first, then the other items linked to it, and the branch below decides which UPDATE
            // statements to batch.
            string strErr = "";
            string strSql = "";
            System.Data.DataSet ds = new System.Data.DataSet();
            string mConStr = DBHelper.ConnectString;
            strRemain = "";
            string strCuFStateISO = "";
            bool blFirst = false;
            bool blNext = false;
            bool blFlag = false;
            bool blCheck = false;

            //查询隔离票
            strSql = @"SELECT IS_PO_NO_P,IS_PO_EQ,IS_PO_TY,IS_PO_DE,IS_PO_CO,IS_PO_NO_ST,IS_PO_IS_ST,IS_PO_CU_ST,IS_PO_ST_CF,IS_PO_ST_CK,COMPANY_ID FROM SA_IS_PO WHERE DELETEFLAG=0 AND " +
                                       " IS_PO_NO_P='" + EscapeSqlValue(strIsoCo) + "'";
            // Both queries fill the same DataSet under the table names "ISO" and "IS_IC", which
            // the code below reads back by name.
            strErr = DBHelper.QueryToDataSet(mConStr, strSql, ds, "ISO");
            if (strErr != "") return strErr;

            //查询隔离对象
            strSql = "SELECT IC_IS_IC_NO,IC_IS_PO_NO,IC_IS_OR,IC_IS_SC,IC_IS_ST ";
            strSql += " FROM LK_IC_IS,SA_IS_PO ";
            // Excludes the current item, so the "IS_IC" table holds only the other items linked to
            // this certificate within strCompanyID.
            strSql += " WHERE LK_IC_IS.IC_IS_PO_NO=SA_IS_PO.IS_PO_NO_P AND SA_IS_PO.DELETEFLAG=0 AND LK_IC_IS.IC_IS_PO_NO='" + EscapeSqlValue(strIsoCo) + "'AND IC_IS_IC_NO not in ('" + EscapeSqlValue(strIcCo) + "')  AND SA_IS_PO.COMPANY_ID='" + EscapeSqlValue(strCompanyID) + "'";

            strErr = DBHelper.QueryToDataSet(mConStr, strSql, ds, "IS_IC");
            if (strErr != "") return strErr;
            // With no certificate row, nothing is written and an empty string is returned, so the
            // caller sees success and strRemain stays empty.
            if ((ds.Tables["ISO"].Rows.Count) < 1) return strErr;

            // The certificate's current state is compared below with the incoming item state.
            strCuFStateISO = ds.Tables["ISO"].Rows[0]["IS_PO_CU_ST"].ToString();

            strSql = "";

            //没有除当前隔离对象外的隔离对象
            if (!(ds.Tables["IS_IC"].Rows.Count > 0))
                blFirst = true;

            // When the current item is the only one linked, the certificate simply takes the new
            // state and its IS_PO_ST_CF flag is cleared. If strIc_Is_St is empty in that case,
            // nothing is written at all.
            if (blFirst && !string.IsNullOrEmpty(strIc_Is_St))
            {
                //更改隔离票状态
                strSql = "Update SA_IS_PO Set IS_PO_ST_CF='0',IS_PO_CU_ST='" + EscapeSqlValue(strIc_Is_St) + "' Where IS_PO_NO_P='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0 And COMPANY_ID='" + EscapeSqlValue(strCompanyID) + "';";
                //更改隔离对象状态
                strSql += "Update LK_IC_IS Set IC_IS_ST='" + EscapeSqlValue(strIc_Is_St) + "' Where IC_IS_IC_NO='" + EscapeSqlValue(strIcCo) + "' And IC_IS_PO_NO='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0;";
                strErr = DBHelper.UpdataToDatabase(strSql);
                return strErr;
            }
            // With other items linked, a conflict means the certificate state differs from the new
            // one. An empty certificate state never counts as a conflict.
            if (!blFirst)
            {
                //当前隔离票状态和隔离对象状态不一致
                if (strCuFStateISO != strIc_Is_St && !string.IsNullOrEmpty(strCuFStateISO))
                {
                    blNext = true;
                }
                //检测隔离票是否锁定状态修改
                if (ds.Tables["ISO"].Rows[0]["IS_PO_ST_CK"].ToString() == "1")
                {
                    // IS_PO_ST_CK equal to "1" blocks writing the new state when a conflict
                    // exists.
                    blFlag = true;
                }

                //状态不正确
                if (blNext)
                {
                    // A conflict always sets IS_PO_ST_CF to '1'. Example: certificate state "2",
                    // new state "3" and IS_PO_ST_CK "1" write only this flag, and strRemain uses
                    // the SIC_NotChangeSt text. Without the lock, the new state is still written
                    // below.
                    strSql = "Update SA_IS_PO Set IS_PO_ST_CF='1' Where IS_PO_NO_P='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0 And COMPANY_ID='" + EscapeSqlValue(strCompanyID) + "';";
                    if (blFlag)
                    {
                        // The message is built from resource strings placed around the item and
                        // certificate numbers.
                        strRemain = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_NotChangeSt") as string) + strIcCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_Point") as string) + strIsoCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_StConflict") as string);
                        blCheck = false;
                    }
                    else
                    {
                        strRemain = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_IC") as string) + strIcCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_Point") as string) + strIsoCo + (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_StConflict") as string);
                        blCheck = true;
                    }
                }
                else
                {
                    // Matching states clear the flag, and the new state is then written to both
                    // tables.
                    strSql = "Update SA_IS_PO Set IS_PO_ST_CF='0' Where IS_PO_NO_P='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0 And COMPANY_ID='" + EscapeSqlValue(strCompanyID) + "';";
                    blCheck = true;
                }

                // These statements are appended to the same semicolon-separated batch, so the flag
                // and the state changes go out in one UpdataToDatabase call.
                if (blCheck)
                {
                    //更改隔离对象状态
                    strSql += "Update LK_IC_IS Set IC_IS_ST='" + EscapeSqlValue(strIc_Is_St) + "' Where IC_IS_IC_NO='" + EscapeSqlValue(strIcCo) + "' And IC_IS_PO_NO='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0;";
                    strSql += "Update SA_IS_PO Set IS_PO_CU_ST='" + EscapeSqlValue(strIc_Is_St) + "' Where IS_PO_NO_P='" + EscapeSqlValue(strIsoCo) + "' And DELETEFLAG=0 And COMPANY_ID='" + EscapeSqlValue(strCompanyID) + "';";
                }

                strErr = DBHelper.UpdataToDatabase(strSql);
                if (strErr != "") return strErr;
            }
            return strErr;
        }
        public string CheckAndUpdateIC_IS_STByProcedure(string strIcCo, string strIsoCo, string strIc_Is_St, string strCompanyID, out string strRemain)
        {
            // Delegates the same check to the stored procedure CheckAndUpdateIC_IS_ST with four
            // inputs and one output; null inputs are sent as empty strings. On failure it returns
            // ex + "", which is the exception's full ToString text, and strRemain is set to empty.
            // The shared DBHelper.Connection is closed in the finally block whatever the outcome.
            var result = "";
            DbConnection dbcon = BrateRex.Qx.Extensions.DBHelper.Connection;
            
             try
             {

            using (DbCommand dbcom = dbcon.CreateCommand())
            {
                dbcom.CommandType = CommandType.StoredProcedure;
                dbcom.CommandText = "CheckAndUpdateIC_IS_ST";
                DbParameter para1 = dbcom.CreateParameter();
                para1.ParameterName = "strIcCo";
                para1.Value = strIcCo ?? "";
                para1.DbType = DbType.String;
                para1.Direction = ParameterDirection.Input;
                DbParameter para2 = dbcom.CreateParameter();
                para2.ParameterName = "strIsoCo";
                para2.Value = strIsoCo ?? "";
                para2.DbType = DbType.String;
                para2.Direction = ParameterDirection.Input;
                DbParameter para3 = dbcom.CreateParameter();
                para3.ParameterName = "strIc_Is_St";
                para3.Value = strIc_Is_St ?? "";
                para3.DbType = DbType.String;
                para3.Direction = ParameterDirection.Input;
                DbParameter para4 = dbcom.CreateParameter();
                para4.ParameterName = "strCompanyID";
                para4.Value = strCompanyID ?? "";
                para4.DbType = DbType.String;
                para4.Direction = ParameterDirection.Input;
                DbParameter para5 = dbcom.CreateParameter();
                para5.ParameterName = "strRemain";
                // The output parameter gets an empty initial value. Its value is read back after
                // execution, and + "" turns a null result into an empty string.
                para5.Value = "";
                para5.DbType = DbType.String;
                para5.Direction = ParameterDirection.Output;

                dbcom.Parameters.Add(para1);
                dbcom.Parameters.Add(para2);
                dbcom.Parameters.Add(para3);
                dbcom.Parameters.Add(para4);
                dbcom.Parameters.Add(para5);

         dbcom.ExecuteNonQuery();
         strRemain = para5.Value + "";
           }
             }
             catch (Exception ex)
         {
                result = ex + "";
                strRemain = "";
             }
             finally
             {
                 dbcon.Close();
             }
            return result;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit between quotes in the SQL text built
            // above; for example, O'Neil becomes O''Neil. Null stays null, which concatenates as
            // empty text.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region 判断确认状态和复查状态
        /// <summary>
        /// 判断确认状态和复查状态
        /// </summary>
        /// <param name="strIsoCo"></param>
        /// <param name="blCoCf"></param>
        /// <param name="blStCf"></param>
        /// <returns></returns>
        public string CheckCF_ISO(string strIsoCo, out bool blCoCf, out bool blStCf)
        {
            // Loads the certificate by number and LoginInfo.CompanyCode. blCoCf is set only when
            // IS_PO_CO_CF is 1, and blStCf only when IS_PO_ST_CF is 1, the flag
            // CheckAndUpdateIC_IS_ST writes. A missing row leaves both false with no error, and an
            // exception returns its message with both flags false.
            string strErr = string.Empty;
            blCoCf = false;
            blStCf = false;
            SA_IS_PO_Service isPoSvc = new SA_IS_PO_Service();
            
            try
            {
                SA_IS_PO isPo = isPoSvc.GetOne(strIsoCo, LoginInfo.CompanyCode);
                if (null != isPo)
                {
                    if (isPo.IS_PO_CO_CF == 1) blCoCf = true; 
                    if (isPo.IS_PO_ST_CF == 1) blStCf = true; 
                }
            }
            catch (Exception exp)
            {
                return strErr = exp.Message;
            }

            return strErr ;
        }
        #endregion

        #region 根据隔离票对象的状态显示状态
        /// <summary>
        /// 根据隔离票对象的状态显示状态
        /// </summary>
        /// <param name="strISO">隔离票编号</param>
        /// <param name="strIC">隔离对象编号</param>
        /// <returns>0：可复查交还；1：不可复查交还，可修改;2:不可修改；默认为0</returns>
        public int GetColorWithIsoCer_ST(string strISO, string strIC,string strCompanyID)
        {


            // Runs up to three count queries over the other items linked to strISO, and the first
            // hit decides the result. It returns 2 if any of them has a link row with IC_IS_LK =
            // -1, 2 if any has state "6", and 1 if any has a state outside both "6" and the
            // configured list. Otherwise, or on any exception, it returns 0.
            SA_SA_IC_Service saicService = new SA_SA_IC_Service();

           

            int colorNumber = 0;


          bool ColorWithIsoCer_ST = Helper.PE_Check_bool(strCompanyID, "IC_ColorWithIso");
          // The configured state values are joined with commas and placed unquoted inside the NOT
          // IN list of the third query.
          List<string> State_FZ = Helper.PE_Check_FZ_ST(strCompanyID, "ColorWithIsoCer_ST");
          List<string> State_QY=new List<string>{"6"};
            

            try
            {
                int count = 0;

                // The subquery limits matches to items registered in SA_SA_IC for the given
                // company.
                string strSql = String.Format(@" SELECT count(1) FROM LK_IC_IS L 
                     WHERE L.IC_IS_IC_NO !='{0}' AND L.IC_IS_PO_NO='{1}' AND L.IC_IS_LK=-1
                     AND L.IC_IS_IC_NO IN 
                     (SELECT S.SA_IC_NO_P FROM SA_SA_IC S WHERE S.COMPANY_ID='{2}')", EscapeSqlValue(strIC), EscapeSqlValue(strISO), EscapeSqlValue(strCompanyID));
                // The count comes back as an object and is converted with Convert.ToInt32.
                count = Convert.ToInt32(saicService.GetCountBySQL<object>(strSql, new DbParameter[0]));
                if (count > 0)
                {
                    return colorNumber = 2;
                }

                strSql = String.Format(@"
                        select count(1) from SA_SA_IC  a where a.COMPANY_ID = '{0}' and 
                         a.SA_IC_NO_P IN
                        (SELECT DISTINCT L.IC_IS_IC_NO FROM LK_IC_IS L
                         WHERE L.IC_IS_IC_NO !='{1}' AND L.IC_IS_PO_NO='{2}')
                         and a.sa_ic_st in ({3})", EscapeSqlValue(strCompanyID), EscapeSqlValue(strIC), EscapeSqlValue(strISO), string.Join(",", State_QY).TrimEnd(','));
                count = Convert.ToInt32(saicService.GetCountBySQL<object>(strSql, new DbParameter[0]));
                if (count > 0)
                {

                    return colorNumber = 2;

                }
                // Example: if the other items have states "6" and "3", the second query already
                // returns 2. If they all hold configured states, this query counts 0 and the
                // result stays 0.
                strSql = String.Format(@"
                        select count(1) from SA_SA_IC  a where a.COMPANY_ID = '{0}' and 
                         a.SA_IC_NO_P IN
                        (SELECT DISTINCT L.IC_IS_IC_NO FROM LK_IC_IS L
                         WHERE L.IC_IS_IC_NO !='{1}' AND L.IC_IS_PO_NO='{2}')
                         and (a.sa_ic_st not in ({3}) and a.sa_ic_st not in ({4}))", EscapeSqlValue(strCompanyID), EscapeSqlValue(strIC), EscapeSqlValue(strISO), string.Join(",", State_QY).TrimEnd(','), string.Join(",", State_FZ).TrimEnd(','));
                count = Convert.ToInt32(saicService.GetCountBySQL<object>(strSql, new DbParameter[0]));
                if (count > 0)
                {
                    return colorNumber = 1;
                }
            }
            catch (Exception)
            {

                return colorNumber = 0;
            }
            return colorNumber;
        }

        #endregion

        #region 或者指派对象的Lo和Lc

        /// <summary>
        /// 或者指派对象的Lo和Lc
        /// </summary>
        /// <param name="strIcCo">指派对象编号</param>
        /// <param name="strCompanyID">单位</param>
        /// <returns>Lo</returns>
        public string GetIcOfEqLo(string strIcCo, string strCompanyID)
        {
            // Picks the Lo value from one of two sources. If exactly one LK_RA_IC row links the
            // item, it uses RA_RA_LO_NO of that RA_RA_RA record in the company. Otherwise it
            // follows the item's SA_IC_EQ to the CM_EQ_MA row and uses EQ_MA_LO. Any missing
            // lookup leaves the result empty.
            string strLo = string.Empty;
            string strEqNo = string.Empty;
            string strRaCo = string.Empty;
            bool blResult = true;

            LK_RA_IC_Service lkRaIcSvc = new LK_RA_IC_Service();
            SA_SA_IC_Service saSaIcSvc = new SA_SA_IC_Service();
            CM_EQ_MA_Service cmEqMaSvc = new CM_EQ_MA_Service();

            var lkRaIcList = lkRaIcSvc.GetList(a=>a.RA_IC_IC_NO==strIcCo);
            if (null != lkRaIcList.FirstOrDefault())
            {
                // Two or more links fall back to the equipment path, just as no link does.
                if (lkRaIcList.Count() == 1)
                {
                    strRaCo = lkRaIcList.FirstOrDefault().RA_IC_RA_NO;
                    blResult = false;
                }
            }

            if (blResult)
            {
                //直接根据对象编号查询设备编号
                SA_SA_IC saSaIc = saSaIcSvc.GetOne(a => a.SA_IC_NO_P == strIcCo);
                if (null != saSaIc)
                {
                    strEqNo = saSaIc.SA_IC_EQ;
                    if (!string.IsNullOrEmpty(strEqNo))
                    {
                        CM_EQ_MA cmEqMa = cmEqMaSvc.GetOne(a => a.EQ_MA_NO_P == strEqNo && a.COMPANY_ID == strCompanyID);
                        if (null != cmEqMa)
                        {
                            strLo = cmEqMa.EQ_MA_LO;
                        }
                    }
                }
            }
            else
            {
                // A single link with an empty RA number returns an empty string without trying the
                // equipment path.
                if (!string.IsNullOrEmpty(strRaCo))
                {
                    RA_RA_RA_Service raRaRaSvc = new RA_RA_RA_Service();
                    RA_RA_RA raRaRa = raRaRaSvc.GetOne(a => a.RA_RA_NO_P == strRaCo && a.COMPANY_ID == strCompanyID);
                    if(null!=raRaRa)
                        strLo = raRaRa.RA_RA_LO_NO;
                }
            }

            return strLo;
        }
        public string GetLo_Lc(string EQ_NO, string CompanyID)
        {
            // Follows equipment number to EQ_MA_LO, then to the CM_EQ_LO row with that Lo in the
            // same company, and returns its EQ_LO_LC. An empty string results when the equipment
            // is missing, its Lo is empty, or no location row matches.
            CM_EQ_MA_Service ems = new CM_EQ_MA_Service();
            CM_EQ_LO_Service els = new CM_EQ_LO_Service();

            CM_EQ_MA em = ems.GetOne(EQ_NO, CompanyID);
            if (em != null)
            {
                string strLO = em.EQ_MA_LO;
                if (!string.IsNullOrEmpty(strLO))
                {
                    CM_EQ_LO el = els.GetOne(o => o.EQ_LO_LO_P == strLO && o.COMPANY_ID==CompanyID);
                    return el != null ? el.EQ_LO_LC : "";
                }

            }

            return string.Empty;
        }
        #endregion

        #region 指派是否解除
        /// <summary>
        /// 指派是否解除
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool CheckIcHasRelax(string strIcCo, ref string strErr,string companyId)
        {
            // Returns false when any non-deleted link row of the item has IC_IS_LK = -1, and puts
            // the SIC_NotRelieved text, formatted with the item number, into strErr. Otherwise it
            // returns true and leaves strErr unchanged, since strErr is passed by ref.
            bool blResult = true;
            LK_IC_IS_Service lkIcIsSvc = new LK_IC_IS_Service(companyId);

            var lkIs = lkIcIsSvc.GetList(a => a.IC_IS_IC_NO == strIcCo && a.IC_IS_LK == -1 && a.DELETEFLAG == 0);
            if (null != lkIs.FirstOrDefault())
            {
                strErr = (this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_NotRelieved") as string).FormatWith(strIcCo);
                return blResult = false;
            }

            return blResult;
        }
        #endregion


        #region 指派对象的状态
        public string GetIcStateByCodeID(string strIC)
        {
            // Returns SA_IC_ST as text. The result is empty when no non-deleted row exists or the
            // state is null. The lookup is not filtered by company.
            string strResult = string.Empty;
            SA_SA_IC_Service service = new SA_SA_IC_Service();
            SA_SA_IC sa = service.GetOne(c => c.SA_IC_NO_P == strIC && c.DELETEFLAG == 0);
            if (null != sa)
            {
                strResult = sa.SA_IC_ST == null ? "" : sa.SA_IC_ST.ToString();
            }
            return strResult;
        }
        #endregion

        #region 添加相应类型的措施
        /// <summary>
        /// 添加相应类型的措施
        /// </summary>
        /// <param name="strIcCo"></param>
        /// <param name="strIcTy"></param>
        /// <param name="strEntity"></param>
        /// <returns></returns>
        public string AddMeasureByIsoCertType(string strIcCo, string strIcTy, string strEntity)
        {
            // Returns an empty string on success or when nothing matches. Otherwise it returns a
            // resource message for an empty number or type, or the exception message. Company and
            // user come from LoginInfo.
            string strResult = string.Empty;

            try
            {
                LU_MO_TY_Service luMoTyService = new LU_MO_TY_Service();
                C_MEMO_Service cMemoService = new C_MEMO_Service();

                string strCompanyID = LoginInfo.CompanyCode;
                string strRaID = LoginInfo.UserId;

                if (string.IsNullOrEmpty(strIcCo))
                {
                    return strResult = this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_OrderNoEmpty") as string;
                }
                if (string.IsNullOrEmpty(strIcTy))
                {
                    return strResult = this.GetGlobalResourceObject("SafeyIsolationCertificate.cs", "SIC_OrderTyEmpty") as string;
                }

                // Candidate templates share the company and entity, have a non-null sub-type list
                // and a MO_TY_TY other than "Log".
                var luMoTyComByEn = luMoTyService.GetList(t => t.COMPANYID == strCompanyID && t.MO_TY_EN == strEntity && t.MO_EN_SUB_TY != null && t.MO_TY_TY != "Log");
                if (null == luMoTyComByEn.FirstOrDefault())
                {
                    return strResult;
                }

                #region 循环只要符合类型的类别就添加至相应类型
                foreach (var luMoTy in luMoTyComByEn)
                {
                    string strMOSubTY = luMoTy.MO_EN_SUB_TY;
                    bool blIsLike = false;
                    // MO_EN_SUB_TY is split on commas and matched exactly, without trimming. For
                    // example, "A, B" does not match strIcType "B", because the second entry is "
                    // B".
                    foreach (string str in strMOSubTY.Split(','))
                    {
                        if (str == strIcTy)
                        {
                            blIsLike = true;
                            break;
                        }
                    }

                    //如果选择类别类型与措施类别类型相符
                    if (blIsLike)
                    {
                        //措施内容
                        string strMO_DE = luMoTy.MO_EN_DE;
                        //措施类型
                        string strMO_TY_ID = luMoTy.MO_TY_ID;

                        //判断该票是否存在措施（不可多次添加）
                        var cMemoComById = cMemoService.GetOne(c => c.COMPANYID == strCompanyID && c.MO_TY_EN == strEntity && c.MO_EN_ID == strIcCo && c.MO_TY_ID == strMO_TY_ID);
                        // Keeps at most one C_MEMO per company, entity, item and template type. An
                        // existing one only has its text refreshed.
                        if (null == cMemoComById)
                        {
                            // The new id is one above the largest MO_MO_ID among all rows
                            // GetList() returns, or 0 when there are none; for example, a maximum
                            // of 41 gives 42.
                            int intMO_MO_ID = 0;
                            var lstMO = cMemoService.GetList();
                            if (lstMO != null && lstMO.FirstOrDefault() != null)
                            {
                                intMO_MO_ID = lstMO.Max(a => a.MO_MO_ID) + 1;
                            }
                            C_MEMO cMemo = new C_MEMO();
                            cMemo.MO_MO_ID = intMO_MO_ID;
                            cMemo.MO_TY_EN = strEntity; ;
                            cMemo.MO_EN_ID = strIcCo;
                            cMemo.MO_TY_ID = strMO_TY_ID; ;
                            cMemo.MO_MO_DE = strMO_DE;
                            cMemo.MO_RA_ID = strRaID;
                            // DateTime.Now records local server time.
                            cMemo.MO_RA_DT = DateTime.Now;
                            cMemo.COMPANYID = strCompanyID;
                            cMemoService.Add(cMemo);
                        }
                        else
                        {
                            // The existing record's description is replaced with the template's
                            // current MO_EN_DE and passed to the service's Add.
                            cMemoComById.MO_MO_DE = strMO_DE;
                            cMemoService.Add(cMemoComById);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so templates after the failing one are not
                // processed.
                return strResult = ex.Message;
            }



            return strResult;
        }
        #endregion

    
    }
}
