/*
 * Tests how IsolationCertificate detects and records conflicts when several certificates hold the
 * same isolation point. One axis is the scope value on each link (IC_IS_SC), which also moves
 * equipment states. The other is the point state on each link (IC_IS_ST), both as C# logic and as
 * a stored procedure that must match it case by case. The point's lock fields decide whether a
 * conflict refuses the change or only warns. The conflict flags IS_PO_CO_CF and IS_PO_ST_CF record
 * the outcome. Colour lookups for points held in key safes or by other certificates are also
 * covered.
 */
using System.Drawing;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Service;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class ConflictCheckTests : TestBase
    {
        /// <summary>
        /// xUnit builds a new test-class instance per test, so this instance is not shared between
        /// tests.
        /// </summary>
        private readonly IsolationCertificate cert = new IsolationCertificate();

        /// <summary>
        /// Sets the two lock fields and the current state on the point and stores them. A null
        /// argument is stored as null.
        /// </summary>
        private SA_IS_PO Point(string strIsoCo, int? intCoCk = null, int? intStCk = null, string strCuSt = null, string strSc = null)
        {
            var po = Po(strIsoCo, "T", strSc);
            po.IS_PO_CO_CK = intCoCk; po.IS_PO_ST_CK = intStCk; po.IS_PO_CU_ST = strCuSt;
            new SA_IS_PO_Service().Update(po);
            return po;
        }

        private SA_IS_PO Read(string strIsoCo)
        {
            // Reloads from the database so that asserts see what the methods stored, not this
            // test's objects.
            return new SA_IS_PO_Service().GetOne(strIsoCo, Co);
        }

        private LK_IC_IS Link(string strIcCo, string strIsoCo)
        {
            // Finds the link even when it is soft-deleted; filtering is left to the caller.
            return new LK_IC_IS_Service(Co).GetOne(o => o.IC_IS_IC_NO == strIcCo && o.IC_IS_PO_NO == strIsoCo);
        }

        [Fact]
        public void CheckISO_CO_CK_ConflictOnlyWhenAnotherCertificateHoldsAnotherScope()
        {
            string c1 = No("IC1"), c2 = No("IC2"), c3 = No("IC3"), p = No("P"), err;
            Ic(c1); Ic(c2); Ic(c3);
            Measure(c1, p, 1, "B");
            Measure(c2, p, 1, "A");
            Measure(c3, p, 1, null);

            // true means conflict. c2 holds A, which matches, c3's null scope is ignored, and c1's
            // own B does not count.
            Assert.False(cert.CheckISO_CO_CK(c1, p, "A", out err, Co));
            // Against C, c2's A differs, which is a conflict. err stays empty because this is a
            // result, not a failure.
            Assert.True(cert.CheckISO_CO_CK(c1, p, "C", out err, Co));
            Assert.Equal("", err);

            var lk = Link(c2, p);
            lk.DELETEFLAG = 1;
            new LK_IC_IS_Service(Co).Update(lk);
            // With c2's link soft-deleted, only c3's null scope remains, so there is no conflict.
            Assert.False(cert.CheckISO_CO_CK(c1, p, "C", out err, Co));
        }

        [Fact]
        public void NeedCheckISO_CO_CK_And_ST_CK_FollowThePointLocks()
        {
            string p1 = No("P1"), p2 = No("P2");
            Point(p1, 1, 0);
            Point(p2, null, 1);

            // Only a value of 1 asks for the check; null and 0 do not.
            Assert.True(cert.NeedCheckISO_CO_CK(p1, Co));
            Assert.False(cert.NeedCheckISO_ST_CK(p1, Co));
            Assert.False(cert.NeedCheckISO_CO_CK(p2, Co));
            Assert.True(cert.NeedCheckISO_ST_CK(p2, Co));
            // The lookup is scoped by company, so an unknown company gives false.
            Assert.False(cert.NeedCheckISO_CO_CK(p1, Co + "X"));
        }

        [Fact]
        public void CheckAndUpdateISO_CO_CK_RefusesConflictWhenPointRequiresCheck()
        {
            string c1 = No("IC1"), c2 = No("IC2"), p = No("P"), a = No("GA"), b = No("GB"), c = No("GC"), strRemain;
            Point(p, 1);
            Ic(c1); Ic(c2); Eq(a, 20); Eq(c, 13);
            Measure(c1, p, 1, a);
            Measure(c2, p, 1, b);

            // The arguments are the new scope c, then the old scope a. The method returns empty
            // even when it refuses; the refusal goes into strRemain.
            Assert.Equal("", cert.CheckAndUpdateISO_CO_CK(c1, p, c, a, Co, out strRemain));

            Assert.Equal("不能修改：隔离点" + p + "与其他隔离证冲突！", strRemain);
            // Locked point: the link keeps a, the conflict flag is still set to 1, and neither
            // equipment state changes.
            Assert.Equal(a, Link(c1, p).IC_IS_SC);
            Assert.Equal(1, Read(p).IS_PO_CO_CF);
            Assert.Equal(20, EqSt(a));
            Assert.Equal(13, EqSt(c));
        }

        [Fact]
        public void CheckAndUpdateISO_CO_CK_WarnsOnConflictOtherwise_MovesGroundWireStates()
        {
            string c1 = No("IC1"), c2 = No("IC2"), c3 = No("IC3"), p = No("P"), q = No("Q"), strRemain;
            string a = No("GA"), b = No("GB"), c = No("GC");
            Point(p, 0);
            Ic(c1); Ic(c2); Ic(c3); Eq(a, 20); Eq(b, 20); Eq(c, 13);
            Measure(c1, p, 1, a);
            Measure(c2, p, 1, b);
            Measure(c3, q, 1, a, null, -1);

            // Unlocked point: the same conflict is saved, with a warning in strRemain.
            Assert.Equal("", cert.CheckAndUpdateISO_CO_CK(c1, p, c, a, Co, out strRemain));
            Assert.Equal("已保存，但隔离点" + p + "与其他隔离证冲突！", strRemain);
            Assert.Equal(c, Link(c1, p).IC_IS_SC);
            Assert.Equal(1, Read(p).IS_PO_CO_CF);
            // The new scope c moves from 13 to 20.
            Assert.Equal(20, EqSt(c));
            Assert.Equal(20, EqSt(a));   // q still holds a

            // c2 moves to the scope c1 now holds: no conflict, the flag is cleared, b is released.
            Assert.Equal("", cert.CheckAndUpdateISO_CO_CK(c2, p, c, b, Co, out strRemain));
            Assert.Equal("", strRemain);
            Assert.Equal(c, Link(c2, p).IC_IS_SC);
            Assert.Equal(0, Read(p).IS_PO_CO_CF);
            // b has no other holder after the move, so it goes back to 13.
            Assert.Equal(13, EqSt(b));
        }

        [Fact]
        public void CheckAndUpdateIC_IS_ST_OnlyMeasure_WritesState()
        {
            string c = No("IC"), p = No("P"), strRemain;
            var po = Point(p, null, 1, "2");
            po.IS_PO_ST_CF = 1;
            new SA_IS_PO_Service().Update(po);
            Ic(c);
            Measure(c, p, 1);

            // c is the point's only holder, so state 3 is written to the point and the link, and
            // the old flag of 1 is cleared.
            Assert.Equal("", cert.CheckAndUpdateIC_IS_ST(c, p, "3", Co, out strRemain));

            Assert.Equal("", strRemain);
            Assert.Equal("3", Read(p).IS_PO_CU_ST);
            Assert.Equal(0, Read(p).IS_PO_ST_CF);
            Assert.Equal("3", Link(c, p).IC_IS_ST);
        }

        [Fact]
        public void CheckAndUpdateIC_IS_ST_ConflictingState_LockedRefuses_UnlockedWritesAndFlags()
        {
            string c1 = No("IC1"), c2 = No("IC2"), p1 = No("P1"), p2 = No("P2"), strRemain;
            Point(p1, null, 1, "2");
            Point(p2, null, 0, "2");
            Ic(c1); Ic(c2);
            foreach (var p in new[] { p1, p2 }) { Measure(c1, p, 1); Measure(c2, p, 1); }

            // p1 is locked, and c2 holds it too, so the change is refused: the point stays at 2,
            // the flag is set and the link state stays null.
            Assert.Equal("", cert.CheckAndUpdateIC_IS_ST(c1, p1, "3", Co, out strRemain));
            Assert.Equal("不能修改状态：" + c1 + "中的隔离点" + p1 + "状态与其他隔离证冲突！", strRemain);
            Assert.Equal("2", Read(p1).IS_PO_CU_ST);
            Assert.Equal(1, Read(p1).IS_PO_ST_CF);
            Assert.Null(Link(c1, p1).IC_IS_ST);

            // p2 is unlocked: the state is written everywhere, with a warning and the flag set.
            Assert.Equal("", cert.CheckAndUpdateIC_IS_ST(c1, p2, "3", Co, out strRemain));
            Assert.Equal("隔离证" + c1 + "中的隔离点" + p2 + "状态与其他隔离证冲突！", strRemain);
            Assert.Equal("3", Read(p2).IS_PO_CU_ST);
            Assert.Equal(1, Read(p2).IS_PO_ST_CF);
            Assert.Equal("3", Link(c1, p2).IC_IS_ST);

            // The same state as the point's: no conflict, the flag is cleared.
            Assert.Equal("", cert.CheckAndUpdateIC_IS_ST(c2, p2, "3", Co, out strRemain));
            Assert.Equal("", strRemain);
            Assert.Equal(0, Read(p2).IS_PO_ST_CF);
            Assert.Equal("3", Link(c2, p2).IC_IS_ST);
        }

        /// <summary>Builds one situation on fresh rows, runs the C# or the procedure form and returns what it left.</summary>
        private string Run(bool blProcedure, int intCase, bool blOther, int? intStCk, string strCuSt, string strNewSt)
        {
            // The tag differs for the C# and procedure runs and for each case, so the two runs
            // never share rows.
            string tag = (blProcedure ? "S" : "C") + intCase, c = No("IC" + tag), p = No("P" + tag), strRemain;
            Point(p, null, intStCk, strCuSt);
            Ic(c);
            Measure(c, p, 1);
            if (blOther) { Ic(No("IO" + tag)); Measure(No("IO" + tag), p, 1); }

            string strErr = blProcedure
                ? cert.CheckAndUpdateIC_IS_STByProcedure(c, p, strNewSt, Co, out strRemain)
                : cert.CheckAndUpdateIC_IS_ST(c, p, strNewSt, Co, out strRemain);
            var po = Read(p);
            // The numbers are replaced with placeholders so the output text of both runs can be
            // compared. The five parts are the return, the message, the point state, the flag and
            // the link state.
            return string.Join("|", strErr, strRemain.Replace(c, "<IC>").Replace(p, "<P>"), po.IS_PO_CU_ST, po.IS_PO_ST_CF, Link(c, p).IC_IS_ST);
        }

        [Fact]
        public void CheckAndUpdateIC_IS_STByProcedure_FollowsTheSameRulesAsCSharp()
        {
            // Each row holds: another certificate also holds the point, the IS_PO_ST_CK lock, the
            // current state, and the new state. Row 4, for example, asks for 3 while the point is
            // already 3.
            var cases = new[]
            {
                new object[] { false, null, null, "3" },
                new object[] { false, null, "2", "" },
                new object[] { true, 1, "2", "3" },
                new object[] { true, 0, "2", "3" },
                new object[] { true, 1, "3", "3" },
                new object[] { true, 1, null, "3" },
                new object[] { true, 0, "2", "" },
            };
            for (int i = 0; i < cases.Length; i++)
            {
                var k = cases[i];
                string expected = Run(false, i, (bool)k[0], (int?)k[1], (string)k[2], (string)k[3]);
                // The procedure must leave exactly what the C# path left for the same inputs.
                Assert.Equal(expected, Run(true, i, (bool)k[0], (int?)k[1], (string)k[2], (string)k[3]));
            }
        }

        [Fact]
        public void CheckCF_ISO_ReadsConflictFlags()
        {
            string p1 = No("P1"), p2 = No("P2");
            bool blCo, blSt;
            var po = Point(p1);
            po.IS_PO_CO_CF = 1; po.IS_PO_ST_CF = 0;
            new SA_IS_PO_Service().Update(po);
            po = Point(p2);
            po.IS_PO_ST_CF = 1;
            new SA_IS_PO_Service().Update(po);

            // A flag of 1 reads as true, and 0 or null reads as false.
            Assert.Equal("", cert.CheckCF_ISO(p1, out blCo, out blSt));
            Assert.True(blCo); Assert.False(blSt);
            cert.CheckCF_ISO(p2, out blCo, out blSt);
            Assert.False(blCo); Assert.True(blSt);
            // An unknown point is not an error: the call returns empty and both flags are false.
            Assert.Equal("", cert.CheckCF_ISO(No("NONE"), out blCo, out blSt));
            Assert.False(blCo || blSt);
        }

        [Fact]
        public void GetColorWithIsoCer_ST_HeldElsewhereGivesTwo_ThenByOtherCertificateStates()
        {
            // The option lists states 3 and 4 for the colour rule.
            Option("ColorWithIsoCer_ST", "3,4");
            string c0 = No("IC0"), c1 = No("IC1"), c3 = No("IC3"), c5 = No("IC5"), c6 = No("IC6"), cx = No("ICX");
            string pHeld = No("PH"), p6 = No("P6"), p5 = No("P5"), p3 = No("P3"), pX = No("PX");
            Ic(c0, 3); Ic(c1, 3); Ic(c3, 3); Ic(c5, 5); Ic(c6, 6);
            new SA_SA_IC_Service().Add(new SA_SA_IC { SA_IC_NO_P = cx, COMPANY_ID = Co + "X", SA_IC_ST = 3, DELETEFLAG = 0 });
            Measure(c1, pHeld, 1, null, null, -1);
            Measure(c6, p6, 1);
            Measure(c5, p5, 1);
            Measure(c3, p3, 1);
            Measure(c0, p3, 1, null, null, -1);
            Measure(cx, pX, 1, null, null, -1);

            // pHeld is held by c1 through a link built with -1, which gives 2 even though c1 is in
            // state 3.
            Assert.Equal(2, cert.GetColorWithIsoCer_ST(pHeld, c0, Co));
            Assert.Equal(2, cert.GetColorWithIsoCer_ST(p6, c0, Co));
            Assert.Equal(1, cert.GetColorWithIsoCer_ST(p5, c0, Co));
            // p3's other holder c3 is in state 3, which is in the option list, so the result is 0.
            // State 5 gives 1 and state 6 gives 2.
            Assert.Equal(0, cert.GetColorWithIsoCer_ST(p3, c0, Co));
            // cx belongs to another company, so its hold on pX is not seen.
            Assert.Equal(0, cert.GetColorWithIsoCer_ST(pX, c0, Co));
        }

        [Fact]
        public void OnKeySafeOrIsoCert_RedInKeySafe_OrangeOnAnotherCertificate_ElseBlack()
        {
            string c0 = No("IC0"), c1 = No("IC1"), p1 = No("P1"), p2 = No("P2"), p3 = No("P3");
            Color color;
            Ic(c0); Ic(c1);
            Measure(c0, p1, 1); Measure(c1, p1, 1);
            Measure(c0, p2, 2); Measure(c1, p2, 2);
            Measure(c0, p3, 3);
            new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = No("KS"), KS_IS_PO_NO = p1, DELETEFLAG = 0 });
            new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = No("KS"), KS_IS_PO_NO = p3, DELETEFLAG = 1 });

            // A live key-safe link wins over another certificate's hold and gives red.
            Assert.Equal("", cert.OnKeySafeOrIsoCert(p1, c0, out color, Co));
            Assert.Equal(Color.Red, color);
            cert.OnKeySafeOrIsoCert(p2, c0, out color, Co);
            Assert.Equal(Color.DarkOrange, color);
            cert.OnKeySafeOrIsoCert(p3, c0, out color, Co);
            // p3's only key-safe link is soft-deleted, and no other certificate holds it, so the
            // colour is black.
            Assert.Equal(Color.Black, color);
        }
    }
}
