/*
 * Tests for IsolationCertificate's ways of adding isolation points to a certificate as LK_IC_IS
 * measure rows. The sources are a single point, a batch, a search, an equipment's linked points, a
 * template, a history record, another certificate, or a risk analysis. Each test seeds points,
 * types, sign-off codes and options, calls one save method, and then reads the stored measures
 * back through M and Orders. They check the returned text (empty on success), the copied fields,
 * and the IC_IS_OR order numbers. The order number can come from a row count, a live maximum, the
 * given order or the source's order, depending on the method and option.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class CertificateMeasureTests : TestBase
    {
        /// <summary>
        /// One instance serves every test, and options set with Option are read on each call.
        /// </summary>
        private readonly IsolationCertificate cert = new IsolationCertificate();

        /// <summary>
        /// Tests rely on GetOne returning null when the certificate has no measure for that point.
        /// </summary>
        private LK_IC_IS M(string strIc, string strPo)
        {
            return new LK_IC_IS_Service(Co).GetOne(o => o.IC_IS_IC_NO == strIc && o.IC_IS_PO_NO == strPo);
        }

        private int?[] Orders(string strIc, params string[] strPos)
        {
            // Orders are returned in the order the points are given; a point with no measure makes
            // M return null and the lambda throw NullReferenceException.
            return strPos.Select(p => M(strIc, p).IC_IS_OR).ToArray();
        }

        private LK_IC_IS Row(string strIc, string strPo, int intOr, string strTl = null, int intDel = 0)
        {
            // The measure is written again with the tool and delete flag. intDel 1 gives a row
            // that the live-maximum rules skip but that a plain row count still sees.
            var lk = Measure(strIc, strPo, intOr);
            lk.PE_TL_NO = strTl; lk.DELETEFLAG = intDel;
            new LK_IC_IS_Service(Co).Update(lk);
            return lk;
        }

        private void Qf(params string[] strCodes)
        {
            // Codes are added in the order given; the default sign-off state the tests expect is
            // the lowest live code, not the first added.
            foreach (var s in strCodes) new LU_IC_QF_Service().Add(new LU_IC_QF { LU_CODE = s, COMPANY_ID = Co, DELETEFLAG = 0 });
        }

        private void Type(string strCode, int intSdTy, int intDxTy)
        {
            // The description is the prefix followed by the code, and the measure copies it into
            // IC_IS_TY_DE.
            new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = strCode, LU_DESC = "类型" + strCode, SD_IT_TY = intSdTy, DX_IT_TY = intDxTy, COMPANYID = Co, DELETEFLAG = 0 });
        }

        private void EqIs(int intId, string strEq, string strPo, string strSc = null, int intDel = 0, string strCo = null)
        {
            // EQ_IS_ID is set explicitly because the equipment-based saves take linked points in
            // ascending id order; strCo falls back to Co.
            new LK_EQ_IS_Service().Add(new LK_EQ_IS { EQ_IS_ID = intId, EQ_IS_EQ_NO = strEq, EQ_IS_PO_NO = strPo, EQ_IS_SC = strSc, COMPANYID = strCo ?? Co, DELETEFLAG = intDel });
        }

        [Fact]
        public void SaveISOToIC_AddsPointWithItsTypeMethodAndState()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Type(No("T"), 1, 0);
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = No("M"), LU_DESC = "方法", COMPANYID = Co, DELETEFLAG = 0 });
            var po = Po(No("P"), No("T"), No("M"));
            // The point's IS_PO_CU_ST is expected to be copied into the measure's IC_FR_ST.
            po.IS_PO_CU_ST = "5";
            new SA_IS_PO_Service().Update(po);
            Po(No("Q"), strDe: "");
            Eq(No("Q"));
            Qf("Q1");

            // Empty text means success. The caller passes no sign-off state and tool TL1, so
            // IC_IS_PO_QF takes the only live code, Q1.
            Assert.Equal("", cert.SaveISOToIC(ic, No("P"), User, Co, null, "TL1"));
            var m = M(ic, No("P"));
            Assert.Equal("desc " + No("P"), m.IC_IS_DE);
            Assert.Equal(No("M"), m.IC_IS_SC);
            Assert.Equal("方法", m.IC_IS_SC_DE);
            Assert.Equal(No("T"), m.IC_IS_TY);
            Assert.Equal("类型" + No("T"), m.IC_IS_TY_DE);
            Assert.Equal("5", m.IC_FR_ST);
            Assert.Equal("TL1", m.PE_TL_NO);
            Assert.Equal("Q1", m.IC_IS_PO_QF);
            Assert.Equal(User, m.SY_IB);
            // The first measure on an empty certificate gets order 1.
            Assert.Equal(1, m.IC_IS_OR);

            // No description of its own: the equipment of the same number gives it; no type: no scope.
            Assert.Equal("", cert.SaveISOToIC(ic, No("Q"), User, Co));
            Assert.Equal("eq " + No("Q"), M(ic, No("Q")).IC_IS_DE);
            Assert.Equal("", M(ic, No("Q")).IC_IS_SC);
        }

        [Fact]
        public void SaveISOToIC_OrderCountsRowsOrTakesLiveMaxByIsMethod()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            // A at 3, B at 7, and D at 9 marked deleted.
            Row(ic, No("A"), 3);
            Row(ic, No("B"), 7);
            Row(ic, No("D"), 9, null, 1);
            Po(No("N1")); Po(No("N2"));

            Assert.Equal("", cert.SaveISOToIC(ic, No("N1"), User, Co));
            // Without the option, the order counts rows, deleted D included: three rows plus one
            // gives 4.
            Assert.Equal(4, M(ic, No("N1")).IC_IS_OR);

            Option("PEIso_IsMethod", "1");
            Assert.Equal("", cert.SaveISOToIC(ic, No("N2"), User, Co));
            // With PEIso_IsMethod 1 the order is the highest live order plus one: B's 7 plus one
            // gives 8, since D's 9 is skipped.
            Assert.Equal(8, M(ic, No("N2")).IC_IS_OR);
        }

        [Fact]
        public void SaveISOToIC_PointStarIdSetsHaEqIdOnNewAndExistingMeasure()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("P"));

            // Text after the star is stored as HA_EQ_ID, and the point number before it is used
            // for the measure.
            Assert.Equal("", cert.SaveISOToIC(ic, No("P") + "*H1", User, Co));
            Assert.Equal("H1", M(ic, No("P")).HA_EQ_ID);

            // Saving the held point again only replaces HA_EQ_ID, so the certificate still has one
            // row.
            Assert.Equal("", cert.SaveISOToIC(ic, No("P") + "*H2", User, Co));
            Assert.Equal("H2", M(ic, No("P")).HA_EQ_ID);
            Assert.Single(new LK_IC_IS_Service(Co).GetList(o => o.IC_IS_IC_NO == ic));

            // Only the new measure is audited; neither the held point nor an unknown one is.
            Assert.Equal("", cert.SaveISOToIC(ic, No("NONE"), User, Co));
            WaitFor(() => new LK_IS_MT_Service().GetList(o => o.COMPANY_ID == Co).Count > 0);
            // The audit rows are expected to appear after a delay, so after the first one is seen
            // the test waits longer before asserting that no second row arrived.
            Thread.Sleep(500);
            Assert.Equal(No("P"), Assert.Single(new LK_IS_MT_Service().GetList(o => o.COMPANY_ID == Co)).IS_CODE);
        }

        [Fact]
        public void SaveISOToIC_SignOffStateFromSettingElseCallerElseCompanyDefault()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("A")); Po(No("B")); Po(No("C"));
            Qf("Q2", "Q1");
            // Q0 is deleted, so Q1 is the lowest live code.
            new LU_IC_QF_Service().Add(new LU_IC_QF { LU_CODE = "Q0", COMPANY_ID = Co, DELETEFLAG = 1 });

            cert.SaveISOToIC(ic, No("A"), User, Co);
            cert.SaveISOToIC(ic, No("B"), User, Co, "QX");
            Option("PE_Check_QFState", "QC");
            // The PE_Check_QFState option overrides the caller's QX, which in turn overrides the
            // company default.
            cert.SaveISOToIC(ic, No("C"), User, Co, "QX");

            Assert.Equal("Q1", M(ic, No("A")).IC_IS_PO_QF);
            Assert.Equal("QX", M(ic, No("B")).IC_IS_PO_QF);
            Assert.Equal("QC", M(ic, No("C")).IC_IS_PO_QF);
        }

        [Fact]
        public void SaveISOToIC_DefaultPointsShiftedAfterTheNewPoint()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            // The defaults D1 and D2 sit at orders 2 and 4 among X at 1 and Y at 3; D3 is not on
            // the certificate.
            Row(ic, No("X"), 1); Row(ic, No("D1"), 2); Row(ic, No("Y"), 3); Row(ic, No("D2"), 4);
            Po(No("N"));
            Option("PEIso_IsMethod", "1");
            Option("PE_AddDefaultISO", "1");
            Option("PE_DefaultISO", No("D1") + "," + No("D2") + "," + No("D3"));

            Assert.Equal("", cert.SaveISOToIC(ic, No("N"), User, Co));
            // Next order 5 less 3 defaults gives 2; the two defaults present take 3 and 4.
            Assert.Equal(new int?[] { 1, 2, 3, 3, 4 }, Orders(ic, No("X"), No("N"), No("D1"), No("Y"), No("D2")));
        }

        [Fact]
        public void SaveISOToIC_ReusesPairedPointFromVoidedCertificateOrTicket()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            // Certificate V is in state 9, which ISO_SGW names below; ticket OP is in state 8,
            // which OP_SGW names.
            string voided = Ic(No("V"), 9).SA_IC_NO_P;
            // DX_IT_TY 2 on type T marks P1, P2 and P3 as needing a paired point.
            Type(No("T"), 0, 2);
            Option("ISO_SGW", "9");
            Option("OP_SGW", "8");
            Po(No("P1"), No("T")); Po(No("Q1")); Po(No("P2"), No("T")); Po(No("Q2")); Po(No("P3"), No("T"));
            Row(voided, No("Q1"), 1);
            var paired = Row(voided, No("P1"), 2);
            // In voided certificate V, P1's measure names Q1 in HA_EQ_ID; this is the pair that
            // saving P1 is expected to bring along.
            paired.HA_EQ_ID = No("Q1");
            new LK_IC_IS_Service(Co).Update(paired);
            new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = No("OP"), OP_ST_ID = 8, COMPANY_ID = Co });
            // The ticket command pairs P2 with Q2 in the same way.
            new LK_OP_CMD_Service().Add(new LK_OP_CMD { OP_CMD_ID = No("CMD"), OP_OP_ID = No("OP"), EQ_MA_NO_P = No("P2"), HA_EQ_ID = No("Q2"), COMPANY_ID = Co });

            Assert.Equal("", cert.SaveISOToIC(ic, No("P1"), User, Co));
            Assert.Equal("", cert.SaveISOToIC(ic, No("P2"), User, Co));
            // P3 has no pair in either source, so the message naming P3 is returned.
            Assert.Equal("隔离点" + No("P3") + "在其他隔离证或操作票中不存在！", cert.SaveISOToIC(ic, No("P3"), User, Co));

            var pos = new LK_IC_IS_Service(Co).GetList(o => o.IC_IS_IC_NO == ic).Select(o => o.IC_IS_PO_NO).OrderBy(s => s).ToList();
            // Both partners Q1 and Q2 arrive with their points, and P3 is listed as well.
            Assert.Equal(new[] { No("P1"), No("P2"), No("P3"), No("Q1"), No("Q2") }.OrderBy(s => s), pos);
        }

        [Fact]
        public void SaveISOToIC_AllFields_AddsCountingSameTicketClassOrUpdatesKeepingOrder()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Row(ic, No("A"), 1);
            Row(ic, No("B"), 2, "X");
            // B and C share tool X, C being deleted, while A has no tool.
            Row(ic, No("C"), 3, "X", 1);

            Assert.Equal("", cert.SaveISOToIC(ic, No("N"), "S1", User, Co, "QF1", "新点", "X", "CD1"));
            var n = M(ic, No("N"));
            // The new point with tool X gets 3, and every passed field is stored as given.
            Assert.Equal(3, n.IC_IS_OR);
            Assert.Equal(new[] { "S1", "QF1", "新点", "X", "CD1" }, new[] { n.IC_IS_SC, n.IC_IS_PO_QF, n.IC_IS_DE, n.PE_TL_NO, n.IC_IS_CD_NO });

            Assert.Equal("", cert.SaveISOToIC(ic, No("A"), "S2", User, Co, "QF2", "改过", "Y"));
            var a = M(ic, No("A"));
            // Updating an existing point replaces its fields but leaves its order at 1.
            Assert.Equal(1, a.IC_IS_OR);
            Assert.Equal(new[] { "S2", "QF2", "改过", "Y" }, new[] { a.IC_IS_SC, a.IC_IS_PO_QF, a.IC_IS_DE, a.PE_TL_NO });
        }

        [Fact]
        public void SaveISOToIC_BatchNumbersNewPointsAfterLiveMaxAndKeepsExistingOrders()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            // The live maximum is C's 5, since D's 9 is deleted.
            Row(ic, No("A"), 1); Row(ic, No("B"), 2); Row(ic, No("C"), 5); Row(ic, No("D"), 9, null, 1);
            var batch = new[] { "N1", "B", "N2" }.Select(p => new IsolationCertificate.ICListTemp
            {
                IC_IS_IC_NO = ic, IC_IS_PO_NO = No(p), IC_IS_SC = "S", IC_IS_PO_QF = "QF", IC_IS_DE = "批" + p, SY_IB = User
            }).ToList();

            Assert.Equal("", cert.SaveISOToIC(batch, ic));
            // New points take 6 and 7 in batch order after that maximum; B keeps 2 while its
            // fields are replaced.
            Assert.Equal(new int?[] { 6, 2, 7 }, Orders(ic, No("N1"), No("B"), No("N2")));
            var b = M(ic, No("B"));
            Assert.Equal(new[] { "S", "QF", "批B" }, new[] { b.IC_IS_SC, b.IC_IS_PO_QF, b.IC_IS_DE });
        }

        [Fact]
        public void SaveISOToIC_GivenOrderSetsNewAndOverwritesExisting()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Row(ic, No("A"), 1);

            // An explicit order is stored as given, 12 for a new point.
            Assert.Equal("", cert.SaveISOToIC(ic, No("N"), "S", User, Co, "QF", 12, "新"));
            // For an existing point the explicit order replaces the old one, so A moves from 1 to
            // 7.
            Assert.Equal("", cert.SaveISOToIC(ic, No("A"), "S2", User, Co, "QF2", 7, "改"));
            Assert.Equal(new int?[] { 12, 7 }, Orders(ic, No("N"), No("A")));
            Assert.Equal("改", M(ic, No("A")).IC_IS_DE);
        }

        [Fact]
        public void SaveISOToICFromSearch_ScopeFromCallerElsePointAndSkipsRepeats()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Row(ic, No("X"), 4);
            // Both points are set up with strCo PC.
            Po(No("A"), strCo: "PC"); Po(No("B"), strCo: "PC");
            Qf("Q3", "Q2");

            // An empty scope makes A take PC, and with no sign-off state given A takes Q2, the
            // lowest live code.
            Assert.Equal("", cert.SaveISOToICFromSearch(ic, No("A"), "", User, Co, "甲", "TL"));
            Assert.Equal("", cert.SaveISOToICFromSearch(ic, No("B"), "S9", User, Co, "乙", "QZ", "TL2"));
            // A is already on the certificate, so this call is expected to change nothing; A keeps
            // PC, its first description and order 5.
            Assert.Equal("", cert.SaveISOToICFromSearch(ic, No("A"), "S8", User, Co, "丙", "TL"));

            var a = M(ic, No("A"));
            var b = M(ic, No("B"));
            // Orders continue from X's 4: A gets 5 and B gets 6.
            Assert.Equal(new object[] { "PC", "Q2", "甲", "TL", 5 }, new object[] { a.IC_IS_SC, a.IC_IS_PO_QF, a.IC_IS_DE, a.PE_TL_NO, a.IC_IS_OR });
            Assert.Equal(new object[] { "S9", "QZ", "乙", "TL2", 6 }, new object[] { b.IC_IS_SC, b.IC_IS_PO_QF, b.IC_IS_DE, b.PE_TL_NO, b.IC_IS_OR });
        }

        [Fact]
        public void SaveEQ_ISOtoIC_AddsLiveLinkedPointsOfEquipment()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Row(ic, No("X"), 3);
            Po(No("P1"), strCo: "PC"); Po(No("P2"), strCo: "PC"); Po(No("P4"));
            EqIs(2, No("E"), No("P2"));
            // Only P1's link carries a scope of its own (SX); P2 falls back to PC from its setup.
            EqIs(1, No("E"), No("P1"), "SX");
            // P3 has no point row and P4's link is deleted, so neither is added.
            EqIs(3, No("E"), No("P3"));
            EqIs(4, No("E"), No("P4"), intDel: 1);
            Qf("Q1");
            string strErr = "";

            cert.SaveEQ_ISOtoIC(ic, No("E"), User, Co, ref strErr);
            Assert.Equal("", strErr);
            // P1 (id 1) and P2 (id 2) follow X's 3 in link-id order.
            Assert.Equal(new int?[] { 4, 5 }, Orders(ic, No("P1"), No("P2")));
            Assert.Equal(new[] { "SX", "PC" }, new[] { M(ic, No("P1")).IC_IS_SC, M(ic, No("P2")).IC_IS_SC });
            Assert.Equal("Q1", M(ic, No("P1")).IC_IS_PO_QF);
            Assert.Null(M(ic, No("P3")));
            Assert.Null(M(ic, No("P4")));
        }

        [Fact]
        public void SaveEQ_ISOtoIC_AddsFixedDefaultPointOrReportsErr865WhenMissing()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("P"));
            EqIs(1, No("E"), No("P"));
            Option("PE_AddDefaultISO", "1");
            Option("PE_Check_QFState", "QC");
            string strErr = "";

            cert.SaveEQ_ISOtoIC(ic, No("E"), User, Co, ref strErr);
            // With PE_AddDefaultISO 1 and the fixed point 00UAA00WL001 absent, err:865 comes back
            // through strErr and nothing is added, not even P.
            Assert.Equal("err:865", strErr);
            Assert.Null(M(ic, No("P")));

            Po("00UAA00WL001", strCo: "WC");
            strErr = "";
            cert.SaveEQ_ISOtoIC(ic, No("E"), User, Co, ref strErr);
            Assert.Equal("", strErr);
            // Once the fixed point exists it is added after the equipment's point, taking the
            // scope WC from its setup.
            Assert.Equal(new int?[] { 1, 2 }, Orders(ic, No("P"), "00UAA00WL001"));
            Assert.Equal("WC", M(ic, "00UAA00WL001").IC_IS_SC);
            // The sign-off state comes from PE_Check_QFState.
            Assert.Equal("QC", M(ic, No("P")).IC_IS_PO_QF);
        }

        [Fact]
        public void SaveIsoFromICTemplateToIC_CopiesLiveRowsInTemplateOrder()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("P1")); Po(No("P2")); Po(No("P3"));
            Qf("Q1");
            var tp = new LK_IC_TP_IS_Service();
            tp.Add(new LK_IC_TP_IS { IC_TP_IS_IC_NO = No("TP"), IC_TP_IS_PO_NO = No("P1"), IC_TP_IS_OR = 2, DELETEFLAG = 0 });
            tp.Add(new LK_IC_TP_IS { IC_TP_IS_IC_NO = No("TP"), IC_TP_IS_PO_NO = No("P2"), IC_TP_IS_OR = 1, IC_TP_IS_SC = "S2", IC_TP_IS_DE = "模板二", PE_TL_NO = "TL", DELETEFLAG = 0 });
            // P3's template row is deleted, so it is not copied.
            tp.Add(new LK_IC_TP_IS { IC_TP_IS_IC_NO = No("TP"), IC_TP_IS_PO_NO = No("P3"), IC_TP_IS_OR = 3, DELETEFLAG = 1 });

            Assert.Equal("", cert.SaveIsoFromICTemplateToIC(ic, No("TP"), Co));
            // Template orders 2 and 1 are copied as they are, not renumbered.
            Assert.Equal(new int?[] { 2, 1 }, Orders(ic, No("P1"), No("P2")));
            var m = M(ic, No("P2"));
            // Scope, description and tool come from the template; sign-off state is the default
            // Q1, and the creator is User although only Co is passed.
            Assert.Equal(new[] { "S2", "模板二", "TL", "Q1", User }, new[] { m.IC_IS_SC, m.IC_IS_DE, m.PE_TL_NO, m.IC_IS_PO_QF, m.SY_IB });
            Assert.Null(M(ic, No("P3")));
        }

        [Fact]
        public void SaveIsoFromICHisToIC_CopiesHistoryRowsWithTheirSignOffState()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("P1")); Po(No("P2"));
            var hc = new LK_HC_IS_Service();
            hc.Add(new LK_HC_IS { HC_IS_IC_NO = No("H"), HC_IS_PO_NO = No("P1"), HC_IS_IS_OR = 2, HC_IS_SA_CO = "S1", HC_IS_PO_DE = "历史一", HC_IS_PO_QF = "QH", DELETEFLAG = 0 });
            hc.Add(new LK_HC_IS { HC_IS_IC_NO = No("H"), HC_IS_PO_NO = No("P2"), HC_IS_IS_OR = 1, DELETEFLAG = 0 });

            Assert.Equal("", cert.SaveIsoFromICHisToIC(ic, No("H"), "u7", Co));
            Assert.Equal(new int?[] { 2, 1 }, Orders(ic, No("P1"), No("P2")));
            var m = M(ic, No("P1"));
            // The history row's own sign-off state QH is kept. The missing tool becomes empty
            // text, and the creator is the u7 passed in.
            Assert.Equal(new[] { "S1", "历史一", "QH", "", "u7" }, new[] { m.IC_IS_SC, m.IC_IS_DE, m.IC_IS_PO_QF, m.PE_TL_NO, m.SY_IB });
        }

        [Fact]
        public void SaveIsoFromICToIC_CopiesLiveMeasuresNotYetOnTarget()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            string other = Ic(No("O")).SA_IC_NO_P;
            Po(No("A")); Po(No("B")); Po(No("C"));
            // B is already on the target, so only A is new; C is deleted in the source.
            Row(ic, No("B"), 1);
            var a = Row(other, No("A"), 2, "TL");
            a.IC_IS_SC = "SA"; a.IC_IS_DE = "其他"; a.IC_IS_PO_QF = "Q7";
            new LK_IC_IS_Service(Co).Update(a);
            Row(other, No("B"), 1);
            Row(other, No("C"), 3, null, 1);

            Assert.Equal("", cert.SaveIsoFromICToIC(ic, other, "u7", Co));
            var m = M(ic, No("A"));
            // A keeps its source order 2 along with its other fields, and the creator becomes u7.
            Assert.Equal(new object[] { "SA", "其他", "Q7", "TL", "u7", 2 }, new object[] { m.IC_IS_SC, m.IC_IS_DE, m.IC_IS_PO_QF, m.PE_TL_NO, m.SY_IB, m.IC_IS_OR });
            Assert.Null(M(ic, No("C")));
            // Two rows remain, B and A: the source's B is not added a second time.
            Assert.Equal(2, new LK_IC_IS_Service(Co).GetCount(o => o.IC_IS_IC_NO == ic));
        }

        [Fact]
        public void SaveIsoFromRa_EqAndSubEq_AddsPointsOfAnalysedEquipment()
        {
            string ic = Ic(No("IC")).SA_IC_NO_P;
            Po(No("P1")); Po(No("P2")); Po(No("P3"));
            new LK_RA_EQ_Service().Add(new LK_RA_EQ { RA_EQ_RA_ID = No("RA"), RA_EQ_EQ_ID = No("E1") });
            new LK_RA_EQ_Service().Add(new LK_RA_EQ { RA_EQ_RA_ID = No("RA"), RA_EQ_EQ_ID = No("E2") });
            EqIs(2, No("E1"), No("P2"));
            // E1 has P1 (id 1) and P2 (id 2) and E2 has P3.
            EqIs(1, No("E1"), No("P1"));
            EqIs(1, No("E2"), No("P3"));

            Assert.Equal("", cert.SaveIsoFromRa_EqAndSubEq(ic, No("RA"), Co));
            // The expected orders 1, 2, 3 run through E1's points in link-id order and then E2's.
            Assert.Equal(new int?[] { 1, 2, 3 }, Orders(ic, No("P1"), No("P2"), No("P3")));
            // The creator is User although the call passes no user.
            Assert.Equal(User, M(ic, No("P3")).SY_IB);
        }
    }
}
