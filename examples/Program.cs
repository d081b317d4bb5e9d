// The start of the library: a user signs in, saves two isolation points, puts them on a
// certificate and lists the certificate's measures as the page's grid would show them.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using Telerik.Web.UI;

public static class Program
{
    public static int Main()
    {
        // Both the formatting culture and the UI culture of this thread become zh-CN before
        // anything is created or printed.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
        // The company id is the time of day, e.g. 14:05:09 gives "EX140509", which keeps each
        // run's rows apart from earlier runs.
        string strCompanyID = "EX" + DateTime.Now.ToString("HHmmss");
        LoginInfo.UserId = "zhangsan";
        // Set before any service call, because the certificate and both points record
        // LoginInfo.UserId as their creator.
        LoginInfo.CompanyCode = strCompanyID;

        string strIcCo = "IC-" + strCompanyID;
        // The certificate row is written first, under the same company, so the points saved below
        // can be attached to it. For 14:05:09 its number is "IC-EX140509".
        new SA_SA_IC_Service().Add(new SA_SA_IC { SA_IC_NO_P = strIcCo, COMPANY_ID = strCompanyID, SA_IC_ST = 1, DELETEFLAG = 0, SY_IB = LoginInfo.UserId, SY_IS = DateTime.Now });

        var isolation = new Isolation();
        var certificate = new IsolationCertificate();
        foreach (string strDesc in new[] { "断开1号给水泵电源开关", "关闭1号给水泵出口阀" })
        {
            string strIsoCo = "", strInfo = "";
            var point = new SortedList
            {
                { "EQUIPMENT_NO", "" }, { "ISOLATION_TYPE", "" }, { "ISOLATION_DESCRIPTION", strDesc }, { "ISOLATION_METHOD", "" },
                { "ISOLATION_NOST", "" }, { "ISOLATION_ST", "" }, { "ISOLATION_JXZY", "" }, { "ISOIS_DANGER", "0" }, { "ISOIS_PO_DG_DE", "" },
                { "ISOIS_PO_QF", "" }, { "ISOSY_IB", LoginInfo.UserId }, { "ISOSY_IS", "" }, { "ISOSY_UB", LoginInfo.UserId }, { "ISOSY_US", "" }
            };
            // 1 means saved; any other result prints strInfo and ends with exit code 1 before the
            // point is linked.
            if (isolation.SaveIsolationPoint(ref strIsoCo, ref point, ref strInfo, strCompanyID) != 1) { Console.WriteLine(strInfo); return 1; }
            // "" means the point was linked to the certificate; anything else is the error text.
            string strErr = certificate.SaveISOToIC(strIcCo, strIsoCo, LoginInfo.UserId, strCompanyID);
            if (strErr != "") { Console.WriteLine(strErr); return 1; }
        }

        var grid = new RadGrid();
        new IsoBindHelper().BindIso_Cer_Main(grid, new RadGrid(), 0, strIcCo, strCompanyID);
        Console.WriteLine("隔离证 " + strIcCo);
        // The cast expects BindIso_Cer_Main to leave a DataView as the grid's DataSource; anything
        // else throws InvalidCastException here.
        foreach (DataRowView row in (DataView)grid.DataSource)
        {
            // Prints each measure's order number, point number and point description.
            Console.WriteLine("{0}. {1} {2}", row["IC_IS_OR"], row["IC_IS_PO_NO"], row["IS_PO_DE"]);
        }
        return 0;
    }
}
