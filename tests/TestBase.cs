using System;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using Xunit;

// The signed-in user (LoginInfo) is one per process, as in the web host's request: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrateRex.Qx.IsoCert.Tests
{
    /// <summary>
    /// Signs a user in for a company of its own, so that each test works on rows nobody else
    /// reads, and runs under the server culture zh-CN as the web host would. The builders add rows
    /// of that company.
    /// </summary>
    public abstract class TestBase
    {
        protected readonly string Co;
        protected readonly string User;

        protected TestBase()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            Co = "C" + Guid.NewGuid().ToString("N").Substring(0, 10);
            User = "U" + Co;
            LoginInfo.UserId = User;
            LoginInfo.CompanyCode = Co;
        }

        /// <summary>A number no other test uses.</summary>
        protected string No(string strPrefix)
        {
            return strPrefix + Co;
        }

        protected SA_SA_IC Ic(string strIcCo, int? intSt = 1, string strKsCo = null)
        {
            var ic = new SA_SA_IC { SA_IC_NO_P = strIcCo, COMPANY_ID = Co, SA_IC_ST = intSt, SA_IC_KS = strKsCo, DELETEFLAG = 0, SY_IB = User, SY_IS = DateTime.Now };
            new SA_SA_IC_Service().Add(ic, true);
            return ic;
        }

        protected SA_IS_PO Po(string strIsoCo, string strTy = null, string strCo = null, string strEq = null, string strDe = null)
        {
            var po = new SA_IS_PO { IS_PO_NO_P = strIsoCo, COMPANY_ID = Co, IS_PO_TY = strTy, IS_PO_CO = strCo, IS_PO_EQ = strEq, IS_PO_DE = strDe ?? "desc " + strIsoCo, DELETEFLAG = 0, CM_TIMESTAMP = 0 };
            new SA_IS_PO_Service().Add(po, true);
            return po;
        }

        protected LK_IC_IS Measure(string strIcCo, string strIsoCo, int? intOr, string strSc = null, string strTy = null, int? intLk = 0)
        {
            var lk = new LK_IC_IS { IC_IS_IC_NO = strIcCo, IC_IS_PO_NO = strIsoCo, IC_IS_OR = intOr, IC_IS_SC = strSc, IC_IS_TY = strTy, IC_IS_LK = intLk, DELETEFLAG = 0, SY_IS = DateTime.Now };
            new LK_IC_IS_Service(Co).Add(lk, true);
            return lk;
        }

        protected CM_EQ_MA Eq(string strEqCo, int? intSt = null, string strAddr = null)
        {
            var eq = new CM_EQ_MA { EQ_MA_NO_P = strEqCo, COMPANY_ID = Co, EQ_MA_DE = "eq " + strEqCo, EQ_MA_EL_ST = intSt, EQ_MA_ADDR = strAddr, DELETEFLAG = 0 };
            new CM_EQ_MA_Service().Add(eq, true);
            return eq;
        }

        /// <summary>The equipment's state as the database now holds it.</summary>
        protected int? EqSt(string strEqCo)
        {
            return new CM_EQ_MA_Service().GetOne(strEqCo, Co).EQ_MA_EL_ST;
        }

        /// <summary>Sets a company option (T_OPTIONSCENTRAL).</summary>
        protected void Option(string strKey, string strValue)
        {
            new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { STROPTION = strKey, COMPANYID = Co, STRVALUE = strValue }, true);
        }

        /// <summary>Runs SQL whose values are the parameters @p0, @p1, ...; returns the first column of the first row.</summary>
        protected static object Sql(string strSql, params object[] values)
        {
            using (DbConnection con = DBHelper.Connection)
            using (DbCommand cmd = DBHelper.CreateCommand(strSql, con, null))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    cmd.Parameters.Add(parameter);
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Waits up to ten seconds for work done on a background thread.</summary>
        protected static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }
    }
}
