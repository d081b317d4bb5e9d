/*
 * Tests the Isolation helper for isolation points. Points are saved from a SortedList of named
 * fields, where an empty number means a new point and the number is returned by ref. Points, types
 * and methods are read into named DataSet tables. Tests also cover the point's current state
 * following its equipment, and soft delete with restore and its refusals. Results come back as
 * bool or int, with messages in ref strInfo.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolation;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Service;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class IsolationTests : TestBase
    {
        /// <summary>
        /// Builds the field list that SaveIsolationPoint reads. Only equipment, type and
        /// description vary; the rest are fixed, with the users u1 and u2 and a numeric danger
        /// value "0".
        /// </summary>
        private static SortedList Point(string strEq, string strType, string strDesc)
        {
            var sl = new SortedList();
            sl["EQUIPMENT_NO"] = strEq; sl["ISOLATION_TYPE"] = strType; sl["ISOLATION_DESCRIPTION"] = strDesc;
            sl["ISOLATION_METHOD"] = "M1"; sl["ISOLATION_NOST"] = ""; sl["ISOLATION_ST"] = ""; sl["ISOLATION_JXZY"] = "";
            sl["ISOIS_DANGER"] = "0"; sl["ISOIS_PO_DG_DE"] = ""; sl["ISOIS_PO_QF"] = "QF1";
            sl["ISOSY_IB"] = "u1"; sl["ISOSY_IS"] = ""; sl["ISOSY_UB"] = "u2"; sl["ISOSY_US"] = "";
            return sl;
        }

        private SA_IS_PO Read(string strNo)
        {
            return new SA_IS_PO_Service().GetOne(strNo, Co);
        }

        [Fact]
        public void SaveIsolationPoint_NewPoint_IsReadBack()
        {
            var iso = new Isolation();
            string strNo = "", strInfo = "";
            var sl = Point("", "T1", "隔离点一");

            // A return of 1 means saved. The empty ref number is replaced by a new one.
            Assert.Equal(1, iso.SaveIsolationPoint(ref strNo, ref sl, ref strInfo, Co));
            Assert.NotEqual("", strNo);

            var ds = new DataSet();
            // The point is read back into a table named "ISO" inside the supplied DataSet.
            Assert.True(iso.IsolationPointData(strNo, ref ds, "ISO", ref strInfo));
            DataRow row = ds.Tables["ISO"].Rows[0];
            Assert.Equal("隔离点一", row["IS_PO_DE"]);
            Assert.Equal(Co, row["COMPANY_ID"]);
        }

        [Fact]
        public void IsolationLookups_FindPointAndListLiveTypesAndMethods()
        {
            var iso = new Isolation();
            string strInfo = "";
            Po(No("P'q"), strDe: "带引号");
            new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = No("T"), LU_DESC = "类型", COMPANYID = Co, DELETEFLAG = 0 });
            new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = No("TD"), LU_DESC = "旧类型", COMPANYID = Co, DELETEFLAG = 1 });
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = No("M"), LU_DESC = "方法", COMPANYID = Co, DELETEFLAG = 0 });
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = No("MD"), LU_DESC = "旧方法", COMPANYID = Co, DELETEFLAG = 1 });

            var ds = new DataSet();
            Assert.True(iso.IsolationPointData(No("P'q"), ref ds, "ISO", ref strInfo));
            // Single proves the quoted number matched exactly one row.
            Assert.Equal("带引号", ds.Tables["ISO"].Rows.Cast<DataRow>().Single()["IS_PO_DE"]);
            Assert.True(iso.IsolationType(ref ds, "TY", ref strInfo));
            Assert.True(iso.IsolationMethod(ref ds, "MT", ref strInfo));
            Assert.Equal("", strInfo);

            // Types and methods exclude soft-deleted lookup rows.
            var types = ds.Tables["TY"].Rows.Cast<DataRow>().Select(r => (string)r["LU_CODE"]).ToList();
            var methods = ds.Tables["MT"].Rows.Cast<DataRow>().Select(r => (string)r["LU_CODE"]).ToList();
            Assert.Contains(No("T"), types);
            Assert.DoesNotContain(No("TD"), types);
            Assert.Contains(No("M"), methods);
            Assert.DoesNotContain(No("MD"), methods);
        }

        [Fact]
        public void SaveIsolationPoint_UpdateCountsTimestampKeepsCreatorAndTakesEquipmentState()
        {
            var iso = new Isolation();
            var eq = Eq(No("E"), 3);
            string strNo = No("P"), strInfo = "";
            var sl = Point(eq.EQ_MA_NO_P, "T1", "第一版");

            Assert.Equal(1, iso.SaveIsolationPoint(ref strNo, ref sl, ref strInfo, Co));
            // A given number is kept as it is, not replaced.
            Assert.Equal(No("P"), strNo);
            var po = Read(strNo);
            // A first save stores timestamp 0, and each update adds 1.
            Assert.Equal(0, po.CM_TIMESTAMP);
            Assert.Equal("3", po.IS_PO_CU_ST);

            eq.EQ_MA_EL_ST = 4;
            new CM_EQ_MA_Service().Update(eq);
            sl = Point(eq.EQ_MA_NO_P, "T2", "第二版");
            sl["ISOSY_IB"] = "u9"; sl["ISOSY_UB"] = "u8";
            // The equipment's EQ_MA_EL_ST is now 4, so the saved point takes state "4".
            Assert.Equal(1, iso.SaveIsolationPoint(ref strNo, ref sl, ref strInfo, Co));
            Assert.Equal("", strInfo);

            po = Read(strNo);
            Assert.Equal(1, po.CM_TIMESTAMP);
            // SY_IB keeps the first save's u1, and the u9 sent for it is ignored. SY_UB takes the
            // new u8.
            Assert.Equal("u1", po.SY_IB);
            Assert.Equal("u8", po.SY_UB);
            Assert.Equal("第二版", po.IS_PO_DE);
            Assert.Equal("T2", po.IS_PO_TY);
            Assert.Equal("4", po.IS_PO_CU_ST);
        }

        [Fact]
        public void SaveIsolationPoint_NonNumericDangerGivesZeroBeforeDrawingNumber()
        {
            string strNo = "", strInfo = "";
            var sl = Point("", "T1", "x");
            sl["ISOIS_DANGER"] = "";

            // A non-numeric danger value makes the save fail with 0 and a message, before any
            // number is drawn.
            Assert.Equal(0, new Isolation().SaveIsolationPoint(ref strNo, ref sl, ref strInfo, Co));
            Assert.NotEqual("", strInfo);
            Assert.Equal("", strNo);
        }

        [Fact]
        public void ChangeIsoPointNowStatue_CallerStateWinsElseStoredEquipmentsNonNullState()
        {
            var iso = new Isolation();
            var eq = Eq(No("E"));
            Po(No("P"), strEq: eq.EQ_MA_NO_P);

            // A non-empty state from the caller is stored as it is.
            Assert.Equal("", iso.ChangeIsoPointNowStatue(No("P"), "7", null, Co));
            Assert.Equal("7", Read(No("P")).IS_PO_CU_ST);

            // The equipment has no state: the point keeps its own.
            Assert.Equal("", iso.ChangeIsoPointNowStatue(No("P"), null, null, Co));
            Assert.Equal("7", Read(No("P")).IS_PO_CU_ST);

            eq.EQ_MA_EL_ST = 2;
            new CM_EQ_MA_Service().Update(eq);
            // An empty string also falls back to the equipment, whose state 2 is now set.
            Assert.Equal("", iso.ChangeIsoPointNowStatue(No("P"), "", null, Co));
            Assert.Equal("2", Read(No("P")).IS_PO_CU_ST);
        }

        [Fact]
        public void DeleteIsoPoint_FlagsRowAndUnDeleteRestoresIt()
        {
            var iso = new Isolation();
            // Starts non-empty to prove that a successful call clears it.
            string strInfo = "x";
            Po(No("P"));
            new SA_IS_PO_Service().Add(new SA_IS_PO { IS_PO_NO_P = No("P"), COMPANY_ID = Co + "X", DELETEFLAG = 0, CM_TIMESTAMP = 0 });

            Assert.True(iso.DeleteIsoPoint(No("P"), Co, ref strInfo));
            Assert.Equal("", strInfo);
            // Deletion is per company, so the same number in another company is untouched.
            Assert.Equal(0, new SA_IS_PO_Service().GetOne(No("P"), Co + "X").DELETEFLAG);
            var po = Read(No("P"));
            Assert.Equal(1, po.DELETEFLAG);
            Assert.Equal(User, po.DELETEID);
            // The window tolerates clock skew between the test and the stored time.
            Assert.InRange(po.DELETEDATE.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));

            iso.Person = "恢复人";
            // Person becomes the DELETEID on restore, and the restore is counted in CM_TIMESTAMP.
            Assert.True(iso.UnDeleteIsoPoint(No("P"), Co, ref strInfo));
            po = Read(No("P"));
            Assert.Equal(0, po.DELETEFLAG);
            Assert.Equal("恢复人", po.DELETEID);
            Assert.Equal(1, po.CM_TIMESTAMP);
        }

        [Fact]
        public void DeleteIsoPoint_RefusedWhileKeySafeOrEquipmentUsesIt()
        {
            var iso = new Isolation();
            string strInfo = "";
            Po(No("PK")); Po(No("PE")); Po(No("PX"));
            new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = No("K"), KS_IS_PO_NO = No("PK"), DELETEFLAG = 0 });
            new LK_EQ_IS_Service().Add(new LK_EQ_IS { EQ_IS_EQ_NO = No("E"), EQ_IS_PO_NO = No("PE"), COMPANYID = Co, DELETEFLAG = 0 });
            new LK_EQ_IS_Service().Add(new LK_EQ_IS { EQ_IS_EQ_NO = No("E"), EQ_IS_PO_NO = No("PX"), COMPANYID = Co, DELETEFLAG = 1 });

            Assert.False(iso.DeleteIsoPoint(No("PK"), Co, ref strInfo));
            // A key-safe link refuses the delete, leaves the row live, and gives its own message.
            Assert.Equal("该安措已被钥匙箱使用，不能删除！", strInfo);
            Assert.Equal(0, Read(No("PK")).DELETEFLAG);

            Assert.False(iso.DeleteIsoPoint(No("PE"), Co, ref strInfo));
            // A live equipment link refuses the delete with a different message.
            Assert.Equal("该安措已被设备使用，不能删除！", strInfo);
            Assert.Equal(0, Read(No("PE")).DELETEFLAG);

            // A soft-deleted link is no use.
            Assert.Equal(0, iso.IsoPointIsInEquipment(No("PX"), ref strInfo));
            Assert.True(iso.DeleteIsoPoint(No("PX"), Co, ref strInfo));
            Assert.Equal(1, Read(No("PX")).DELETEFLAG);
        }
    }
}
