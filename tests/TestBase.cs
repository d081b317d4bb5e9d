using System;
using System.Globalization;
using System.Threading;
using BrateRex.Qx.Extensions;

namespace BrateRex.Qx.IsoCert.Tests
{
    /// <summary>
    /// Signs a user in for a company of its own, so that each test works on rows nobody else
    /// reads, and runs under the server culture zh-CN as the web host would.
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
    }
}
