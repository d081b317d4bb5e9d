/*
 * Checks how isolation measures on certificates and on certificate templates are added, removed
 * and reordered, with orders kept as a 1..N run. The helpers create rows directly through the
 * services and read back one order per point, using -1 for a point with no row, so a single array
 * assert shows both removals and renumbering. CertWithSheet also lists each measure on a key-box
 * sheet, so deletions can be seen to remove the sheet copy too. Every test uses one
 * IsolationCertificate instance, which xUnit creates afresh for each test.
 */
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class MeasureOrderTests : TestBase
    {
        private readonly IsolationCertificate cert = new IsolationCertificate();

        private string[] Nos(string strPrefix, int intCount)
        {
            return Enumerable.Range(1, intCount).Select(i => No(strPrefix + i)).ToArray();
        }

        /// <summary>
        /// Returns, for each point, the order of its measure on certificate strIcCo, or -1 if none
        /// is returned, keeping the result aligned with the points array.
        /// </summary>
        private int?[] Orders(string strIcCo, params string[] points)
        {
            var all = new LK_IC_IS_Service(Co).GetList(o => o.IC_IS_IC_NO == strIcCo);
            return points.Select(p => all.Where(o => o.IC_IS_PO_NO == p).Select(o => o.IC_IS_OR).DefaultIfEmpty(-1).First()).ToArray();
        }

        private static LK_IC_TP_IS TpRow(string strTp, string strIsoCo)
        {
            return new LK_IC_TP_IS_Service().GetOne(o => o.IC_TP_IS_IC_NO == strTp && o.IC_TP_IS_PO_NO == strIsoCo);
        }

        /// <summary>
        /// Same as Orders but for template strTp, giving -1 where TpRow finds nothing.
        /// </summary>
        private static int?[] TpOrders(string strTp, params string[] points)
        {
            return points.Select(p => { var r = TpRow(strTp, p); return r == null ? -1 : r.IC_TP_IS_OR; }).ToArray();
        }

        /// <summary>
        /// Adds a template measure with a chosen order; intDeleted 1 adds it already deleted, which
        /// the copy test needs.
        /// </summary>
        private static void Tp(string strTp, string strIsoCo, int? intOr, int intDeleted = 0)
        {
            new LK_IC_TP_IS_Service().Add(new LK_IC_TP_IS { IC_TP_IS_IC_NO = strTp, IC_TP_IS_PO_NO = strIsoCo, IC_TP_IS_OR = intOr, DELETEFLAG = intDeleted });
        }

        /// <summary>
        /// Links equipment strEq to point strIsoCo under id intId; strCompany lets a test put the
        /// link in another company so that the link is skipped.
        /// </summary>
        private void EqIs(string strEq, string strIsoCo, int intId, string strCompany = null)
        {
            new LK_EQ_IS_Service().Add(new LK_EQ_IS { EQ_IS_ID = intId, EQ_IS_EQ_NO = strEq, EQ_IS_PO_NO = strIsoCo, COMPANYID = strCompany ?? Co, DELETEFLAG = 0 });
        }

        private static bool OnSheet(string strKs, string strIsoCo)
        {
            return new LK_KS_IS_Service().GetOne(o => o.KS_IS_KS_NO == strKs && o.KS_IS_PO_NO == strIsoCo) != null;
        }

        /// <summary>
        /// Sets up certificate strIc on sheet strKs with intCount points whose measures take orders
        /// 1..intCount, each also added as a sheet row; returns the points for indexing.
        /// </summary>
        private string[] CertWithSheet(string strIc, string strKs, int intCount)
        {
            Ic(strIc, 1, strKs);
            var p = Nos("P", intCount);
            for (int i = 0; i < intCount; i++)
            {
                Measure(strIc, p[i], i + 1);
                new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = strKs, KS_IS_PO_NO = p[i], DELETEFLAG = 0 });
            }
            return p;
        }

        [Fact]
        public void DeleteIsoFromIC_RemovesMeasureAndSurveyCopyThenRenumbers()
        {
            string c = No("IC"), ks = No("KS");
            var p = CertWithSheet(c, ks, 3);

            Assert.Equal("", cert.DeleteIsoFromIC(c, p[0], Co));

            // p[0] is gone, and p[1] and p[2] close the gap, going from 2,3 to 1,2.
            Assert.Equal(new int?[] { -1, 1, 2 }, Orders(c, p));
            Assert.False(OnSheet(ks, p[0]));
            Assert.True(OnSheet(ks, p[1]));
        }

        [Fact]
        public void DeleteIsoFromIC_ListRemovesSelectedAndSurveyCopiesThenRenumbers()
        {
            string c = No("IC"), ks = No("KS");
            var p = CertWithSheet(c, ks, 4);

            Assert.Equal("", cert.DeleteIsoFromIC(c, new List<string> { p[0], p[2] }, Co));

            // From orders 1..4, removing p[0] and p[2] leaves p[1] as 1 and p[3] as 2, and both of
            // their sheet copies are removed too.
            Assert.Equal(new int?[] { -1, 1, -1, 2 }, Orders(c, p));
            Assert.Equal(new[] { false, true, false, true }, p.Select(x => OnSheet(ks, x)).ToArray());
        }

        [Fact]
        public void DeleteIsoFromIC_ReleasesGroundWireOnlyWhenNoOtherLiveMeasureHoldsScope()
        {
            // Only types listed in ISTY_JDZ count. g keeps 20 while a remaining measure on any
            // certificate with IC_IS_LK 0 or -1 names it. After the c2 p[0] deletion only c2 p[3]
            // with IC_IS_LK 1 is left, which does not hold g, so g moves to 13.
            Option("ISTY_JDZ", "JDZ,GW");
            string c1 = No("IC1"), c2 = No("IC2"), g = No("G"), g2 = No("H");
            var p = Nos("P", 4);
            Ic(c1); Ic(c2); Eq(g, 20); Eq(g2, 20);
            Measure(c1, p[0], 1, g, "JDZ", 0);
            Measure(c1, p[1], 2, g, "JDZ", -1);
            Measure(c1, p[2], 3, g2, "XX", 0);
            Measure(c2, p[0], 1, g, "JDZ", -1);
            Measure(c2, p[3], 2, g, "JDZ", 1);

            cert.DeleteIsoFromIC(c1, p[1], Co);   // another point of c1 still holds g
            Assert.Equal(20, EqSt(g));
            cert.DeleteIsoFromIC(c1, p[0], Co);   // the same point on c2 still holds g
            Assert.Equal(20, EqSt(g));
            cert.DeleteIsoFromIC(c1, p[2], Co);   // type not in ISTY_JDZ
            Assert.Equal(20, EqSt(g2));
            Assert.Equal("", cert.DeleteIsoFromIC(c2, p[0], Co));   // p[3] is released (IC_IS_LK = 1)
            Assert.Equal(13, EqSt(g));
        }

        [Fact]
        public void ChangeIC_IS_OR_MovesMeasureDownAndUpKeepingOrdersOneToN()
        {
            string c = No("IC");
            var p = CertWithSheet(c, No("KS"), 4);

            // Moving p[1] from 2 to 4 shifts p[2] and p[3] up one place: 1,4,2,3.
            Assert.Equal("", cert.ChangeIC_IS_OR("4", p[1], c, Co));
            Assert.Equal(new int?[] { 1, 4, 2, 3 }, Orders(c, p));

            // Moving p[1] back to 1 shifts p[0], p[2] and p[3] down one place: 2,1,3,4.
            Assert.Equal("", cert.ChangeIC_IS_OR("1", p[1], c, Co));
            Assert.Equal(new int?[] { 2, 1, 3, 4 }, Orders(c, p));
        }

        [Fact]
        public void ChangeIC_IS_OR_OrderOutOfRangeTakesItsPlace_NonNumberChangesNothing()
        {
            string c = No("IC");
            var p = CertWithSheet(c, No("KS"), 4);

            // 9 is past the end, so p[1] lands last, at 4.
            Assert.Equal("", cert.ChangeIC_IS_OR("9", p[1], c, Co));
            Assert.Equal(new int?[] { 1, 4, 2, 3 }, Orders(c, p));

            // 0 is before the start, so p[3], at 3, goes to 1, and p[0] and p[2] move from 1,2 to
            // 2,3.
            Assert.Equal("", cert.ChangeIC_IS_OR("0", p[3], c, Co));
            Assert.Equal(new int?[] { 2, 4, 3, 1 }, Orders(c, p));

            // A non-number returns an error and changes no order.
            Assert.NotEqual("", cert.ChangeIC_IS_OR("x", p[0], c, Co));
            Assert.Equal(new int?[] { 2, 4, 3, 1 }, Orders(c, p));
        }

        [Fact]
        public void ChangeICTemplate_IS_OR_MovesTemplateMeasure_EmptyOrderChangesNothing()
        {
            string tp = No("TP");
            var p = Nos("P", 3);
            for (int i = 0; i < 3; i++) Tp(tp, p[i], i + 1);

            // Moving p[0] from 1 to 3 shifts p[1] and p[2] to 1 and 2.
            Assert.Equal("", cert.ChangeICTemplate_IS_OR(tp, p[0], "3", Co));
            Assert.Equal(new int?[] { 3, 1, 2 }, TpOrders(tp, p));

            // An empty order returns "" without moving anything, unlike the certificate version,
            // which returns an error for "x".
            Assert.Equal("", cert.ChangeICTemplate_IS_OR(tp, p[0], "", Co));
            Assert.Equal(new int?[] { 3, 1, 2 }, TpOrders(tp, p));
        }

        [Fact]
        public void GetOrder_ShiftsOnlyOrdersBetweenOldAndNew()
        {
            int down = 4, up = 3, outside = 6, same = 2;
            // GetOrder(old, new, ref order) shifts an order lying strictly between old and new.
            // Moving from 2 to 5 turns 4 into 3; moving from 5 to 2 turns 3 into 4.
            Assert.True(cert.GetOrder("2", "5", ref down));
            Assert.Equal(3, down);
            Assert.True(cert.GetOrder("5", "2", ref up));
            Assert.Equal(4, up);
            // An order outside the range, or equal to the old order, is left unchanged and false
            // is returned.
            Assert.False(cert.GetOrder("2", "5", ref outside));
            Assert.Equal(6, outside);
            Assert.False(cert.GetOrder("2", "5", ref same));
            Assert.Equal(2, same);
        }

        [Fact]
        public void SaveISOToICTemplate_AddsPointAfterLastOrderWithSchemeTextOnce()
        {
            string tp = No("TP"), m = No("M");
            var p = Nos("P", 2);
            Po(p[0], "T", m, null, "泵A");
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = m, LU_DESC = "断开设备，挂牌KKS码", COMPANYID = Co, DELETEFLAG = 0 });
            // p[1] already holds order 4, so the new row takes 5.
            Tp(tp, p[1], 4);

            Assert.Equal("", cert.SaveISOToICTemplate(tp, p[0], User, Co, true, "QF9"));
            var row = TpRow(tp, p[0]);
            Assert.Equal(5, row.IC_TP_IS_OR);
            Assert.Equal(m, row.IC_TP_IS_SC);
            // In m's scheme text, "设备" is replaced by the point's description and "KKS码" by the
            // point number.
            Assert.Equal("断开泵A，挂牌" + p[0], row.IC_TP_IS_DE);
            Assert.Equal("QF9", row.IS_TP_PO_QF);

            // Saving p[0] a second time adds no row, leaving p[1] and p[0] only.
            Assert.Equal("", cert.SaveISOToICTemplate(tp, p[0], User, Co, false));
            Assert.Equal(2, new LK_IC_TP_IS_Service().GetCount(o => o.IC_TP_IS_IC_NO == tp));
        }

        [Fact]
        public void SaveISOToICTemplate_QfFromSettingElseCallerElseDefault_NoSchemeKeepsDescription()
        {
            string tp = No("TP"), m = No("M");
            var p = Nos("P", 2);
            Po(p[0], "T", m, null, "泵A");
            Po(p[1], "T", m, null, "泵B");
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = m, LU_DESC = "断开设备", COMPANYID = Co, DELETEFLAG = 0 });
            // B2 is added before A1, yet A1 is chosen when neither the setting nor the caller
            // gives a value, so insertion order does not decide.
            new LU_IC_QF_Service().Add(new LU_IC_QF { LU_CODE = "B2", COMPANY_ID = Co, DELETEFLAG = 0 });
            new LU_IC_QF_Service().Add(new LU_IC_QF { LU_CODE = "A1", COMPANY_ID = Co, DELETEFLAG = 0 });

            cert.SaveISOToICTemplate(tp, p[0], User, Co, false);
            // Once PE_Check_QFState is set, its value QS wins over the caller's QF9.
            Option("PE_Check_QFState", "QS");
            cert.SaveISOToICTemplate(tp, p[1], User, Co, false, "QF9");

            Assert.Equal("A1", TpRow(tp, p[0]).IS_TP_PO_QF);
            // With the flag argument false, the point's own description is kept instead of the
            // scheme text.
            Assert.Equal("泵A", TpRow(tp, p[0]).IC_TP_IS_DE);
            Assert.Equal("QS", TpRow(tp, p[1]).IS_TP_PO_QF);
            // On an empty template the two saves take orders 1 and 2.
            Assert.Equal(new int?[] { 1, 2 }, TpOrders(tp, p));
        }

        [Fact]
        public void DeleteIsoFromICTemplate_ShiftsLaterOrdersDown()
        {
            string tp = No("TP");
            var p = Nos("P", 4);
            for (int i = 0; i < 4; i++) Tp(tp, p[i], i + 1);

            Assert.Equal("", cert.DeleteIsoFromICTemplate(tp, p[1]));

            // Removing order 2 moves orders 3 and 4 down to 2 and 3.
            Assert.Equal(new int?[] { 1, -1, 2, 3 }, TpOrders(tp, p));
        }

        [Fact]
        public void SaveIsoFromEqAndSubEqToICTemplate_CopiesMainThenSubEquipmentMeasures()
        {
            string tp = No("TP"), main = No("E"), sub = No("S");
            var p = Nos("P", 4);
            EqIs(main, p[0], 1);
            EqIs(main, p[1], 2);
            EqIs(sub, p[2], 3);
            EqIs(No("X"), p[3], 4);
            // The second equipment link is in another company, so X's point p[3] is not copied.
            new LK_EQ_EQ_Service().Add(new LK_EQ_EQ { JX_EQ_NO = main, EQ_EQ_NO = sub, COMPANY_ID = Co });
            new LK_EQ_EQ_Service().Add(new LK_EQ_EQ { JX_EQ_NO = main, EQ_EQ_NO = No("X"), COMPANY_ID = Co + "X" });
            Tp(tp, p[1], 1);

            Assert.Equal("", cert.SaveIsoFromEqAndSubEqToICTemplate(main, tp, Co));

            // p[1] is already at 1 and stays there; main's p[0] follows as 2, then sub's p[2] as
            // 3.
            Assert.Equal(new int?[] { 2, 1, 3, -1 }, TpOrders(tp, p));
        }

        [Fact]
        public void CopyIsoFromEqToIcTp_SkipsMeasuresOnTemplateEvenDeleted_TakesScopeFromPoint()
        {
            string tp = No("TP"), eq = No("E"), m = No("M");
            var p = Nos("P", 4);
            Po(p[2], "T", m);
            // p[0] is on the template only as a deleted row with order 7.
            Tp(tp, p[0], 7, 1);
            Tp(tp, p[1], 2);
            EqIs(eq, p[0], 1);
            EqIs(eq, p[2], 2);
            EqIs(eq, p[3], 3, Co + "X");

            Assert.Equal("", cert.CopyIsoFromEqToIcTp(eq, tp, Co));

            // p[0] is not re-added and stays at 7. p[2] takes 3, after the live maximum 2, so the
            // deleted row's 7 is not counted. p[3] is linked in another company and is skipped.
            Assert.Equal(new int?[] { 7, 2, 3, -1 }, TpOrders(tp, p));
            Assert.Equal(1, TpRow(tp, p[0]).DELETEFLAG);
            Assert.Equal(m, TpRow(tp, p[2]).IC_TP_IS_SC);
        }

        [Fact]
        public void GetCopyIC_AppendsCertificateMeasuresInOrderAfterTemplateMax()
        {
            string c = No("IC"), tp = No("TP");
            var p = Nos("P", 3);
            Ic(c);
            // On the certificate, p[0] has order 2 and p[1] has order 1, while the template
            // maximum is 3.
            Measure(c, p[0], 2, "SC0");
            Measure(c, p[1], 1, "SC1");
            Tp(tp, p[2], 3);

            Assert.Equal("", cert.GetCopyIC(tp, c, Co));

            // Measures are appended in certificate order after 3: p[1] becomes 4 and p[0] becomes
            // 5, and each keeps its scheme code.
            Assert.Equal(new int?[] { 5, 4, 3 }, TpOrders(tp, p));
            Assert.Equal("SC0", TpRow(tp, p[0]).IC_TP_IS_SC);
        }
    }
}
