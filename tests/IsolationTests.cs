using System.Collections;
using System.Data;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class IsolationTests : TestBase
    {
        private static SortedList Point(string strEq, string strType, string strDesc)
        {
            var sl = new SortedList();
            sl["EQUIPMENT_NO"] = strEq; sl["ISOLATION_TYPE"] = strType; sl["ISOLATION_DESCRIPTION"] = strDesc;
            sl["ISOLATION_METHOD"] = "M1"; sl["ISOLATION_NOST"] = ""; sl["ISOLATION_ST"] = ""; sl["ISOLATION_JXZY"] = "";
            sl["ISOIS_DANGER"] = "0"; sl["ISOIS_PO_DG_DE"] = ""; sl["ISOIS_PO_QF"] = "QF1";
            sl["ISOSY_IB"] = "u1"; sl["ISOSY_IS"] = ""; sl["ISOSY_UB"] = "u2"; sl["ISOSY_US"] = "";
            return sl;
        }

        [Fact]
        public void SaveIsolationPoint_NewPoint_IsReadBack()
        {
            var iso = new Isolation();
            string strNo = "", strInfo = "";
            var sl = Point("", "T1", "隔离点一");

            Assert.Equal(1, iso.SaveIsolationPoint(ref strNo, ref sl, ref strInfo, Co));
            Assert.NotEqual("", strNo);

            var ds = new DataSet();
            Assert.True(iso.IsolationPointData(strNo, ref ds, "ISO", ref strInfo));
            DataRow row = ds.Tables["ISO"].Rows[0];
            Assert.Equal("隔离点一", row["IS_PO_DE"]);
            Assert.Equal(Co, row["COMPANY_ID"]);
        }
    }
}
