/*
 * Builds isolation certificates whose measures carry point types, then checks how
 * IsolationCertificate turns them into operation tickets and ordered commands. Each test reads the
 * written rows back through Ticket and Commands. In these tests, GetAddOP_OP_TK and
 * GetAddOP_OP_TKByISO pick a measure when its type's SD_IT_OP shares a bit with the requested
 * kind, and they number the picked commands from 1. GetAddLK_OP_CMD derives a work ticket from an
 * outage ticket. BatchUpdateLK_OP_CMD writes grid combo box choices back onto the commands of each
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using Telerik.Web.UI;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class OperationTicketTests : TestBase
    {
        // Measures 1..4 of the certificate with types allowing outage (1), work (2), both (3) and none known.
        private string CertWithTypedMeasures(string strIc)
        {
            Ic(strIc);
            // The order matters. P1 gets T2 (SD_IT_OP 2), P2 gets T1 (1), P3 gets TX, which has no
            // lookup row, and P4 gets T3 (3). So work tickets pick P1 and P4, and outage tickets
            // pick P2 and P4.
            var types = new[] { No("T2"), No("T1"), No("TX"), No("T3") };
            for (int i = 0; i < types.Length; i++)
            {
                // TX gets no lookup row. For the others, the digit after the leading T is the
                // SD_IT_OP value: for "T2"+Co, Substring(1, 1) is "2".
                if (types[i] != No("TX"))
                    new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = types[i], SD_IT_OP = int.Parse(types[i].Substring(1, 1)), COMPANYID = Co, DELETEFLAG = 0 }, true);
                var lk = Measure(strIc, No("P" + (i + 1)), i + 1, null, types[i]);
                // Measure adds the row without a description, so the description is set here and
                // saved afterwards. The tests read it back as the command text.
                lk.IC_IS_DE = "step " + (i + 1);
                new LK_IC_IS_Service(Co).Update(lk, true);
            }
            return strIc;
        }

        private static IList<LK_OP_CMD> Commands(string strOp)
        {
            // Sorting by CMD_ORDER lets the assertions compare commands by position.
            return new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == strOp).OrderBy(o => o.CMD_ORDER).ToList();
        }

        private static OP_OP_TK Ticket(string strOp)
        {
            return new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == strOp);
        }

        [Fact]
        public void GetAddOP_OP_TK_MakesWorkTicketFromCertificateAndPermit()
        {
            string ic = CertWithTypedMeasures(No("IC"));
            new SA_WO_SD_Service().Add(new SA_WO_SD { WO_SD_NO_P = No("WO"), COMPANY_ID = Co, WO_SD_IC = ic, WO_SD_DE = "permit", WO_SD_ROLE = "R1", DELETEFLAG = 0 }, true);

            // Kind 2 with a permit on the certificate makes the ticket copy the permit's number,
            // role and description into OP_PE_ID, OP_FR_XK and OP_OP_NM. The signed-in user goes
            // into OP_RA_ID.
            string op = new IsolationCertificate().GetAddOP_OP_TK(ic, 2, Co);

            Assert.False(string.IsNullOrEmpty(op));
            var tk = Ticket(op);
            Assert.Equal(new object[] { 2, 2, 1, ic, No("WO"), "R1", "permit", User, Co },
                new object[] { tk.OP_OP_TY, tk.OP_TD_TY, tk.OP_ST_ID, tk.OP_IC_NO, tk.OP_PE_ID, tk.OP_FR_XK, tk.OP_OP_NM, tk.OP_RA_ID, tk.COMPANY_ID });
            Assert.NotNull(tk.OP_OP_YX_ID);
            var cmds = Commands(op);
            // P2 (SD_IT_OP 1) and P3 (no lookup row) are left out. Each command carries its
            // measure's description, and its measure's type as CMD_TY_ID.
            Assert.Equal(new[] { No("P1"), No("P4") }, cmds.Select(c => c.OP_IC_NO));
            Assert.Equal(new[] { "step 1", "step 4" }, cmds.Select(c => c.OP_CMD_DE));
            Assert.Equal(No("T2"), cmds[0].CMD_TY_ID);
        }

        [Fact]
        public void GetAddOP_OP_TK_SdItOpMaskChoosesCommandsNumberedWithoutGaps()
        {
            string ic = CertWithTypedMeasures(No("IC"));
            var cert = new IsolationCertificate();

            // The outage ticket picks measures 2 and 4 but numbers their commands 1 and 2, not 2
            // and 4.
            var outage = Commands(cert.GetAddOP_OP_TK(ic, 1, Co, true, 1));
            Assert.Equal(new[] { No("P2"), No("P4") }, outage.Select(c => c.OP_IC_NO));
            Assert.Equal(new int?[] { 1, 2 }, outage.Select(c => c.CMD_ORDER));
            Assert.Equal(new int?[] { 1, 2 }, Commands(cert.GetAddOP_OP_TK(ic, 2, Co)).Select(c => c.CMD_ORDER));

            // Kind 0 still writes a ticket of type 0, but no measure is picked for it.
            string root = cert.GetAddOP_OP_TK(ic, 0, Co);
            Assert.Equal(0, Ticket(root).OP_OP_TY);
            Assert.Empty(Commands(root));
            // With the fourth argument false, no commands are found for the returned id.
            Assert.Empty(Commands(cert.GetAddOP_OP_TK(ic, 2, Co, false)));
        }

        [Fact]
        public void GetAddOP_OP_TK_EmptyWithoutCertificateAndNullOnFailure()
        {
            string ic = No("IC");
            Ic(ic);
            var cert = new IsolationCertificate();

            // A company other than the certificate's, and an unknown certificate, both give an
            // empty string, and no ticket row is written for the certificate.
            Assert.Equal("", cert.GetAddOP_OP_TK(ic, 2, "other"));
            Assert.Equal("", cert.GetAddOP_OP_TK(No("ICX"), 2, Co));
            Assert.Empty(new OP_OP_TK_Service().GetList(o => o.OP_IC_NO == ic));
            // typeid 5 draws no ticket id, so the insert fails.
            Assert.Null(cert.GetAddOP_OP_TK(ic, 5, Co));
        }

        [Fact]
        public void GetAddOP_OP_TKByISO_TakesOnlyListedPointsAndSetsTicketKinds()
        {
            string ic = CertWithTypedMeasures(No("IC"));
            var cert = new IsolationCertificate();

            // Only listed points are considered. P1 has SD_IT_OP 2 and P3 has no lookup row, so
            // only P2 becomes a command, numbered 1.
            string outage = cert.GetAddOP_OP_TKByISO(ic, new[] { No("P1"), No("P2"), No("P3") }, 1, Co);
            Assert.Equal(new object[] { 1, 0 }, new object[] { Ticket(outage).OP_OP_TY, Ticket(outage).OP_TD_TY });
            Assert.Equal(new[] { No("P2") }, Commands(outage).Select(c => c.OP_IC_NO));
            Assert.Equal(1, Commands(outage)[0].CMD_ORDER);

            string work = cert.GetAddOP_OP_TKByISO(ic, new[] { No("P4"), No("P2") }, 2, Co);
            // GetAddOP_OP_TK sets both kinds to 2 for a work ticket. This method sets only the
            // kind matching the request and leaves the other at 0.
            Assert.Equal(new object[] { 0, 2 }, new object[] { Ticket(work).OP_OP_TY, Ticket(work).OP_TD_TY });
            Assert.Equal(new[] { No("P4") }, Commands(work).Select(c => c.OP_IC_NO));
            // A null point list returns null rather than an empty string.
            Assert.Null(cert.GetAddOP_OP_TKByISO(ic, null, 2, Co));
        }

        [Fact]
        public void GetAddLK_OP_CMD_DerivesWorkTicketWithCommandsAndOutageMemos()
        {
            string ic = CertWithTypedMeasures(No("IC"));
            var cert = new IsolationCertificate();
            string src = cert.GetAddOP_OP_TK(ic, 1, Co, true, 1);
            var cmd = Commands(src)[1];
            // The second command gets a CMD_VB_ID so that its copy on the derived ticket can be
            // checked.
            cmd.CMD_VB_ID = "V1";
            new LK_OP_CMD_Service().Update(cmd, true);
            var types = new LU_MO_TY_Service();
            types.Add(new LU_MO_TY { MO_TY_ID = No("MS"), MO_TY_EN = "PE_Stopsending", MO_TY_DE = "note", COMPANYID = Co }, true);
            types.Add(new LU_MO_TY { MO_TY_ID = No("MW"), MO_TY_EN = "PE_OperationTask", MO_TY_DE = "note", COMPANYID = Co }, true);
            var memos = new C_MEMO_Service();
            // The memo id is the largest existing id plus one, which is 1 on an empty table. The
            // memo is attached to the source ticket as a PE_Stopsending memo.
            memos.Add(new C_MEMO { MO_MO_ID = memos.GetList().Select(m => m.MO_MO_ID).DefaultIfEmpty(0).Max() + 1, MO_TY_EN = "PE_Stopsending", MO_EN_ID = src, MO_TY_ID = No("MS"), MO_MO_DE = "memo", MO_RA_ID = "someone", COMPANYID = Co }, true);

            string op = cert.GetAddLK_OP_CMD(src, Co);

            var tk = Ticket(op);
            // The derived ticket is a work ticket (both kinds 2) on the same certificate, linked
            // to no permit.
            Assert.Equal(new object[] { 2, 2, ic, null }, new object[] { tk.OP_OP_TY, tk.OP_TD_TY, tk.OP_IC_NO, tk.OP_PE_ID });
            var copies = Commands(op);
            Assert.Equal(new[] { No("P2"), No("P4") }, copies.Select(c => c.OP_IC_NO));
            Assert.Equal(new[] { null, "V1" }, copies.Select(c => c.CMD_VB_ID));
            // The source's PE_Stopsending memo is copied as a PE_OperationTask memo. The copy
            // takes the memo type registered under that name and keeps the description and author.
            var memo = memos.GetOne(m => m.MO_EN_ID == op);
            Assert.Equal(new[] { "PE_OperationTask", No("MW"), "memo", "someone" }, new[] { memo.MO_TY_EN, memo.MO_TY_ID, memo.MO_MO_DE, memo.MO_RA_ID });
            // A company other than the ticket's gives an empty string.
            Assert.Equal("", cert.GetAddLK_OP_CMD(src, "other"));
        }

        private static GridDataItem Row(string strPoint, params string[] values)
        {
            // The row carries the point number as its data value OP_IC_NO. Combo boxes are added
            // in the fixed order cmbIS_TY, cmbCMD_VB_ID, cmbType_ID, one per value, so passing
            // fewer values leaves the later ones out.
            var item = new GridDataItem(new Dictionary<string, object> { { "OP_IC_NO", strPoint } });
            string[] ids = { "cmbIS_TY", "cmbCMD_VB_ID", "cmbType_ID" };
            for (int i = 0; i < values.Length; i++) item.Controls.Add(new RadComboBox { ID = ids[i], SelectedValue = values[i] });
            return item;
        }

        [Fact]
        public void BatchUpdateLK_OP_CMD_WritesGridChoicesToCommandsOfTheirPoint()
        {
            string ic = CertWithTypedMeasures(No("IC"));
            var cert = new IsolationCertificate();
            string op = cert.GetAddOP_OP_TK(ic, 1, Co, true, 1);
            var grid = new RadGrid();
            // The P2 row sets all three choices; the P4 row sets only cmbIS_TY.
            grid.Items.Add(Row(No("P2"), "TY", "VB", "OT"));
            grid.Items.Add(Row(No("P4"), "TY4"));
            Assert.NotNull(grid.Items[0].FindControl("cmbType_ID"));
            var err = new StringBuilder();

            Assert.Equal("", cert.BatchUpdateLK_OP_CMD(op, grid, Co, ref err));
            var cmds = Commands(op);
            // cmbIS_TY goes to CMD_TY_ID, cmbCMD_VB_ID to CMD_VB_ID and cmbType_ID to OP_CMD_TY. A
            // combo the row lacks writes an empty string.
            Assert.Equal(new[] { "TY", "VB", "OT" }, new[] { cmds[0].CMD_TY_ID, cmds[0].CMD_VB_ID, cmds[0].OP_CMD_TY });
            Assert.Equal(new[] { "TY4", "", "" }, new[] { cmds[1].CMD_TY_ID, cmds[1].CMD_VB_ID, cmds[1].OP_CMD_TY });

            // A row without OP_IC_NO, added after a changed first row, makes the whole call fail.
            grid.Items.Add(new GridDataItem(new Dictionary<string, object>()));
            grid.Items[0].Controls.OfType<RadComboBox>().First().SelectedValue = "NEW";
            Assert.StartsWith("保存出错：", cert.BatchUpdateLK_OP_CMD(op, grid, Co, ref err));
            // The NEW choice on the first row was not kept, so nothing of the failed batch is
            // saved.
            Assert.Equal("TY", Commands(op)[0].CMD_TY_ID);
        }
    }
}
