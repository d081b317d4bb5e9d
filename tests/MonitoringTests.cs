/*
 * Checks that changes to certificate measures and permits are written as LK_IS_MT monitoring rows.
 * Each row snapshots the measure, the certificate's state and the latest workflow step of the
 * permit on that certificate. Rows reads rows back by IC_CODE, which holds the certificate number
 * for measure records and the permit number for permit records. Permit and FullMeasure give every
 * copied field a distinct value, so each column can be traced to its source. The background
 * variant is checked by waiting until the expected rows appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class MonitoringTests : TestBase
    {
        private readonly IC_IS_Monitoring m = new IC_IS_Monitoring();
        /// <summary>
        /// The fixed time the workflow log times are set against, and the UP_DATETIME rows must
        /// carry.
        /// </summary>
        private readonly DateTime t = new DateTime(2021, 3, 4, 5, 6, 7);

        private static IList<LK_IS_MT> Rows(string strIc)
        {
            return new LK_IS_MT_Service().GetList(o => o.IC_CODE == strIc);
        }

        /// <summary>A permit on the certificate whose latest step of this company went from 2 to 3.</summary>
        private SA_WO_SD Permit(string strIc)
        {
            // State 4 and owner FZR2 are the values MonitoringRecordByPE copies into STATU and
            // PE_FZR.
            var pe = new SA_WO_SD { WO_SD_NO_P = No("W"), COMPANY_ID = Co, WO_SD_IC = strIc, WO_SD_ST_NO = 4, WO_SD_IS_ID = "FZR2", DELETEFLAG = 0 };
            new SA_WO_SD_Service().Add(pe);
            var logs = new OA_ADDWORKFLOWLOG_Service();
            logs.Add(new OA_ADDWORKFLOWLOG { FORMNAME = "PE_Permit", WORKFLOWNAME = pe.WO_SD_NO_P, GN_FR_ST = "2", GN_TO_ST = "3", SETTIME = t.AddHours(-1), COMPANYID = Co });
            logs.Add(new OA_ADDWORKFLOWLOG { FORMNAME = "PE_Permit", WORKFLOWNAME = pe.WO_SD_NO_P, GN_FR_ST = "1", GN_TO_ST = "2", SETTIME = t.AddHours(-2), COMPANYID = Co });
            // The other company's 8→9 step is the newest, and 1→2 is older than 2→3. The expected
            // 2/3 therefore shows that the lookup keeps only Co's logs and takes the latest
            // SETTIME.
            logs.Add(new OA_ADDWORKFLOWLOG { FORMNAME = "PE_Permit", WORKFLOWNAME = pe.WO_SD_NO_P, GN_FR_ST = "8", GN_TO_ST = "9", SETTIME = t, COMPANYID = "other" + Co });
            return pe;
        }

        private LK_IC_IS FullMeasure(string strIc, string strPo, int intOr)
        {
            // Fills every measure column a monitoring row copies with a distinct value.
            var lk = Measure(strIc, strPo, intOr, "SC1", "TY1", 1);
            lk.IC_IS_KY_NO = "K9"; lk.IC_IS_ST = "5"; lk.IC_IS_PO_QF = "QF1"; lk.LK_GL_US = "GL";
            new LK_IC_IS_Service(Co).Update(lk);
            return lk;
        }

        [Fact]
        public void MonitoringRecord_WritesMeasureWithCertificateStateAndLatestPermitStep()
        {
            string a = No("A"), p = No("P");
            Ic(a, 3);
            FullMeasure(a, p, 2);
            Permit(a);

            // The "Delete" type gives delete flag 1, STATU 3 comes from the certificate's state,
            // and the step comes from the permit's latest log.
            Assert.Equal("", m.MonitoringRecord(a, p, t, User, "Delete", No("M"), null, Co));

            var row = Assert.Single(Rows(a));
            Assert.Equal(No("M"), row.CODE_ID);
            Assert.Equal(p, row.IS_CODE);
            Assert.Equal(t, row.UP_DATETIME);
            Assert.Equal(User, row.UP_USER_CODE);
            Assert.Equal("Delete", row.MT_TYPE);
            Assert.Equal(1, row.IC_IS_DELETEFLAG);
            Assert.Equal(2, row.IC_IS_OR);
            Assert.Equal("K9", row.IC_IS_KY_NO);
            Assert.Equal(1, row.IC_IS_LK);
            Assert.Equal("SC1", row.IC_IS_SC);
            Assert.Equal("5", row.IC_IS_ST);
            Assert.Equal("QF1", row.IC_IS_PO_QF);
            Assert.Equal("GL", row.LK_GL_US);
            Assert.Equal(3, row.STATU);
            Assert.Equal("2", row.GN_FR_ST);
            Assert.Equal("3", row.GN_TO_ST);
            Assert.Equal(Co, row.COMPANY_ID);
        }

        [Fact]
        public void MonitoringRecord_GivenStateWinsOnlyExactDeleteFlagsAndMissingLinkWritesNothing()
        {
            string a = No("A"), p = No("P");
            Ic(a, 3);
            FullMeasure(a, p, 1);

            // Lowercase "delete" does not count as a delete, so the flag stays 0; the given state
            // 9 replaces the certificate's 3, and with no permit the step stays null.
            Assert.Equal("", m.MonitoringRecord(a, p, t, User, "delete", No("M"), 9, Co));
            // A point with no measure link returns "" and writes nothing, which is why only two
            // rows exist.
            Assert.Equal("", m.MonitoringRecord(a, No("X"), t, User, "Delete", No("N"), null, Co));
            // A null code id still writes a row, carrying the certificate's state 3.
            Assert.Equal("", m.MonitoringRecord(a, p, t, User, "Update", null, null, Co));

            var rows = Rows(a);
            Assert.Equal(2, rows.Count);
            var given = rows.Single(o => o.CODE_ID == No("M"));
            Assert.Equal(9, given.STATU);
            Assert.Equal(0, given.IC_IS_DELETEFLAG);
            Assert.Null(given.GN_FR_ST);
            Assert.Equal(3, rows.Single(o => o.CODE_ID != No("M")).STATU);
        }

        [Fact]
        public void MonitoringRecordByList_WritesOneRowPerMeasureWithNewIds()
        {
            string a = No("A");
            Ic(a, 4);
            var lks = new List<LK_IC_IS> { FullMeasure(a, No("P1"), 1), FullMeasure(a, No("P2"), 2) };
            Permit(a);

            // Writes one row per measure, each with a new distinct CODE_ID rather than the one
            // passed in; "Insert" gives delete flag 0.
            Assert.Equal("", m.MonitoringRecordByList(lks, t, User, "Insert", Co, No("M")));

            var rows = Rows(a).OrderBy(o => o.IC_IS_OR).ToList();
            Assert.Equal(new[] { No("P1"), No("P2") }, rows.Select(o => o.IS_CODE));
            Assert.DoesNotContain(rows, o => o.CODE_ID == No("M"));
            Assert.NotEqual(rows[0].CODE_ID, rows[1].CODE_ID);
            Assert.All(rows, o => { Assert.Equal(4, o.STATU); Assert.Equal(0, o.IC_IS_DELETEFLAG); Assert.Equal("3", o.GN_TO_ST); });
        }

        [Fact]
        public void MonitoringRecordByPE_RecordsPermitStateOwnersAndStep()
        {
            var pe = Permit(No("A"));

            Assert.Equal("", m.MonitoringRecordByPE(pe, t, User, "Update", "FZR1"));
            // A null permit returns "" and writes nothing.
            Assert.Equal("", m.MonitoringRecordByPE(null, t, User, "Update", "FZR1"));

            // The row is keyed by the permit number, with no measure; STATU comes from the
            // permit's state, PE_FZR from WO_SD_IS_ID, and the old owner from the argument.
            var row = Assert.Single(Rows(pe.WO_SD_NO_P));
            Assert.Null(row.IS_CODE);
            Assert.Equal(4, row.STATU);
            Assert.Equal("FZR2", row.PE_FZR);
            Assert.Equal("FZR1", row.PE_OLDFZR);
            Assert.Equal("2", row.GN_FR_ST);
            Assert.Equal("3", row.GN_TO_ST);
            Assert.Equal(Co, row.COMPANY_ID);
        }

        [Fact]
        public void IC_IS_MonitoringInfo_WritesRowsInTheBackground()
        {
            string a = No("A"), b = No("B");
            Ic(a, 3); Ic(b, 5);
            var lks = new List<LK_IC_IS> { FullMeasure(a, No("P1"), 1), FullMeasure(a, No("P2"), 2) };
            var single = FullMeasure(b, No("P3"), 1);

            // The list call applies state 7 to every row. The list is cleared straight after the
            // call, and two rows for a are still expected.
            IC_IS_MonitoringThread.IC_IS_MonitoringInfo(lks, t, User, "Insert", Co, null, 7);
            lks.Clear();
            // The single-measure call takes b's state 5 and, for "Delete", delete flag 1.
            IC_IS_MonitoringThread.IC_IS_MonitoringInfo(single, t, User, "Delete", Co);

            // The rows are written on another thread, so the test waits for them before asserting.
            WaitFor(() => Rows(a).Count == 2 && Rows(b).Count == 1);
            Assert.All(Rows(a), o => { Assert.Equal(7, o.STATU); Assert.Equal(0, o.IC_IS_DELETEFLAG); Assert.Equal("Insert", o.MT_TYPE); });
            var row = Rows(b).Single();
            Assert.Equal(No("P3"), row.IS_CODE);
            Assert.Equal(5, row.STATU);
            Assert.Equal(1, row.IC_IS_DELETEFLAG);
        }
    }
}
