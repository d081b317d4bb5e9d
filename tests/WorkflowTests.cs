/*
 * Drives the check and update steps of IsoCertWFMethods that the certificate workflow calls, using
 * rows built for the test's own company. Check steps return an empty string to pass, or a message
 * naming the blocking certificate, point, permit, key or key safe. Update steps write states of
 * certificates, points, equipment, key safes and keys. Many tests set a company option through
 * Option to choose which states count as finished, live or returned, then build a few rows and
 * compare the exact message. The UnLockGW tests send to a ground wire device, or to a local port
 * where nothing listens.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrateRex.Qx.GroundWire.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Security.BLL;
using BrateRex.Qx.Security.Domain;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class WorkflowTests : TestBase
    {
        /// <summary>
        /// One instance serves every test in the class; each call is given the certificate and
        /// company numbers.
        /// </summary>
        private readonly IsoCertWFMethods W = new IsoCertWFMethods();

        /// <summary>
        /// Adds a measure that is already locked (IC_IS_LK 1), with state "1" and confirmation "1"
        /// by default. The point messages quote its description, "d" plus the order, e.g. "d2" for
        /// order 2.
        /// </summary>
        private LK_IC_IS M(string ic, string po, int or, string sc = null, string ty = null, int lk = 1, string st = "1", string fr = "1", string ky = null)
        {
            var m = new LK_IC_IS { IC_IS_IC_NO = ic, IC_IS_PO_NO = po, IC_IS_OR = or, IC_IS_DE = "d" + or, IC_IS_SC = sc, IC_IS_TY = ty, IC_IS_LK = lk, IC_IS_ST = st, IC_FR_ST = fr, IC_IS_KY_NO = ky, DELETEFLAG = 0 };
            new LK_IC_IS_Service(Co).Add(m);
            return m;
        }

        /// <summary>
        /// Adds the certificate through Ic, lets the caller change fields, then saves them, since
        /// Ic writes only its own defaults.
        /// </summary>
        private SA_SA_IC IcSet(string no, Action<SA_SA_IC> set)
        {
            var c = Ic(no);
            set(c);
            new SA_SA_IC_Service().Update(c);
            return c;
        }

        private void Pe(string no, string ic, int? st, string role = null)
        {
            new SA_WO_SD_Service().Add(new SA_WO_SD { WO_SD_NO_P = no, WO_SD_IC = ic, COMPANY_ID = Co, WO_SD_ST_NO = st, WO_SD_ROLE = role, DELETEFLAG = 0 });
        }

        /// <summary>
        /// Registers point type T plus dx with DX_IT_TY dx. The tests use 2 for wire points and 1
        /// for the equipment checks of IC_Check_EQReign and IC_Update_US_ST.
        /// </summary>
        private string ItType(int dx)
        {
            string code = No("T" + dx);
            new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = code, SD_IT_TY = 1, DX_IT_TY = dx, COMPANYID = Co, DELETEFLAG = 0 });
            return code;
        }

        /// <summary>
        /// Registers an isolation method. SD_IC_KY 1 marks a method whose points need a key, and
        /// LU_DESC is the name GetDXName returns.
        /// </summary>
        private void Method(string code, int ky, string de = null)
        {
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = code, LU_DESC = de, SD_IC_KY = ky, COMPANYID = Co, DELETEFLAG = 0 });
        }

        /// <summary>
        /// Adds a key safe, free ("AVA") and unchecked (LK_BO_CK 0) by default. ORDER_ID and the
        /// role LK_BO_XK decide which safe IC_RandomAllotKey picks.
        /// </summary>
        private void Box(string no, int order = 0, string st = "AVA", int ck = 0, string xk = null)
        {
            new SA_LK_BO_Service().Add(new SA_LK_BO { LK_BO_NO_P = no, COMPANY_ID = Co, LK_BO_ST = st, LK_BO_CK = ck, LK_BO_RV = 0, LK_BO_XK = xk, ORDER_ID = order, DELETEFLAG = 0 });
        }

        /// <summary>
        /// Adds a key to key safe ks. KS_KY_LK is the key's lock flag. KS_KY_SE_KS names another
        /// safe, which the main permit check uses to find the keys of a safe.
        /// </summary>
        private void Key(string ks, string no, int lk, string se = null)
        {
            new SA_KS_KY_Service().Add(new SA_KS_KY { KS_KY_KS_NO = ks, KS_KY_NO = no, KS_KY_SE_KS = se, KS_KY_LK = lk, COMPANYID = Co, DELETEFLAG = 0 });
        }

        /// <summary>
        /// These helpers read rows back from the database after a step has run, so assertions see
        /// what was saved.
        /// </summary>
        private SA_SA_IC IcOf(string no) { return new SA_SA_IC_Service().GetOne(o => o.SA_IC_NO_P == no && o.COMPANY_ID == Co); }
        private LK_IC_IS LkOf(string ic, string po) { return new LK_IC_IS_Service(Co).GetOne(o => o.IC_IS_IC_NO == ic && o.IC_IS_PO_NO == po); }
        private CM_EQ_MA EqOf(string no) { return new CM_EQ_MA_Service().GetOne(no, Co); }
        private SA_IS_PO PoOf(string no) { return new SA_IS_PO_Service().GetOne(no, Co); }
        private SA_LK_BO BoxOf(string no) { return new SA_LK_BO_Service().GetOne(o => o.LK_BO_NO_P == no && o.COMPANY_ID == Co); }
        /// <summary>
        /// Counts the ground wire use log entries of this company.
        /// </summary>
        private int LogCount() { return new DX_USE_LOG_Service().GetCount(o => o.COMPANY_ID == Co); }

        [Fact]
        public void StepChecks_PassForACompleteCertificate_UntilAPermitIsUnfinished()
        {
            // This certificate passes every check below: it has a supervisor, planned hours, a key
            // safe, a key method point holding a key, and one permit in a finished state.
            string ic = No("IC"), po = No("PO"), m = No("M"), ks = No("KS");
            Option("PE_Check_WorkFinished", "5,6");
            Box(ks);
            var c = IcSet(ic, o => { o.SA_IC_ZZ = "zz"; o.SA_IC_PL_WK = 8; o.SA_IC_KS = ks; });
            Method(m, 1);
            Po(po);
            M(ic, po, 1, m, "T", ky: No("K"));
            Pe(No("P1"), ic, 5);

            string strKs; SA_SA_IC one; bool blKs;
            // GetKsOnIC returns the certificate's key safe and the loaded certificate through out
            // parameters.
            Assert.Equal("", W.GetKsOnIC(ic, out strKs, out one));
            Assert.Equal(ks, strKs);
            Assert.Equal(Co, one.COMPANY_ID);
            Assert.Equal("", W.ICStatusToApp("PE_IsoCert", ic, Co, User));
            Assert.Equal("", W.CK_IC_IS_ST(ic, Co));
            Assert.Equal("", W.ICPrincipalAdd("PE_IsoCert", ic, User));
            Assert.Equal("", W.ISO_Check_TypeNull(ic, Co));
            Assert.Equal("", W.ISO_Check_PLWK(ic, Co));
            Assert.Equal("", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
            // The point's method needs a key, so blKs reports that a key safe is required.
            Assert.True(blKs);
            Assert.Equal("", W.ICStatusToCanRelease("PE_IsoCert", ic, User));
            Assert.Equal("", W.ICStatusToEnd("PE_IsoCert", ic, User, "", "", "", Co));

            // One unfinished permit makes both release and end fail. The release message names the
            // permit; the end message names the certificate.
            Pe(No("P2"), ic, 3);
            Assert.Equal("工作票【" + No("P2") + "】未处于完成状态！", W.ICStatusToCanRelease("PE_IsoCert", ic, User));
            Assert.Equal("隔离证【" + ic + "】下还有未完成的工作票！", W.ICStatusToEnd("PE_IsoCert", ic, User, "", "", "", Co));
        }

        [Fact]
        public void PE_CheckToCanToFinish_ListsOtherPermitsInConfiguredStates()
        {
            string ic = No("IC");
            Option("LD_IC_PE_ST_XK", "2,3");
            Pe(No("P1"), ic, 2); Pe(No("P2"), ic, 3); Pe(No("P3"), ic, 9);
            // Permits in states 2 or 3, other than the one being finished, are listed. Checking P1
            // names P2, but not P1 itself and not P3 in state 9.
            Assert.Equal("该隔离证下的工作票" + No("P2") + ",仍在工作中，不能完成！", W.PE_CheckToCanToFinish(ic, No("P1")));
            // For a permit number not on the certificate the check passes, even though P1 and P2
            // are in listed states.
            Assert.Equal("", W.PE_CheckToCanToFinish(ic, No("PX")));
        }

        [Fact]
        public void CK_IC_IS_ST_NeedsStateAlways_AndConfirmationOnlyForKeyMethods()
        {
            string ic = No("IC"), key = No("MK"), plain = No("MP");
            Ic(ic);
            Method(key, 1); Method(plain, 0);
            // Point A uses a key method without confirmation, B uses a plain method without
            // confirmation, and C has no state. Only A and C are reported, so a state is always
            // needed while confirmation is needed only with a key method.
            M(ic, No("A"), 1, key, "T", fr: null);
            M(ic, No("B"), 2, plain, "T", fr: null);
            M(ic, No("C"), 3, plain, "T", st: null);
            string s = W.CK_IC_IS_ST(ic, Co);
            Assert.Contains("隔离点" + No("A") + "，", s);
            Assert.Contains("隔离点" + No("C") + "，", s);
            Assert.DoesNotContain(No("B"), s);
            Assert.EndsWith("状态为空，请先选择状态！", s);
            // CZS_ID is not set, so no point is in scope of IC_Check_IS_ST_Null.
            Assert.Equal("", W.IC_Check_IS_ST_Null(ic, Co));
        }

        [Fact]
        public void CancelAndRelease_BlockWhileAPointIsStillAssigned()
        {
            string ic = No("IC"), po = No("PO");
            Ic(ic);
            // A point with IC_IS_LK -1 blocks both cancelling and release; setting it to 1 clears
            // both checks.
            var m = M(ic, po, 1, lk: -1);
            Assert.Equal("隔离证【" + ic + "】中有隔离点尚未解除！", W.IC_Check_CancelISO(ic, Co));
            Assert.Equal("隔离证【" + ic + "】中有隔离点尚未解除，不能执行！", W.ICStatusBeforeRelease(ic, User, Co));
            m.IC_IS_LK = 1;
            new LK_IC_IS_Service(Co).Update(m);
            Assert.Equal("", W.IC_Check_CancelISO(ic, Co));
            Assert.Equal("", W.ICStatusBeforeRelease(ic, User, Co));
        }

        [Fact]
        public void RequiredFields_SupervisorSafetyMemoRgbhAndPlannedHours()
        {
            string ic = No("IC"), rg = No("RG");
            // Certificates of the type named in IC_TypeByRGBHNull must fill SA_IC_RGBH.
            Option("IC_TypeByRGBHNull", rg);
            IcSet(ic, o => { o.SA_IC_TY = rg; o.SA_IC_PL_WK = 0; });
            // No supervisor (SA_IC_ZZ) is set, so ICPrincipalAdd refuses.
            Assert.Equal("请选择隔离证【" + ic + "】的值班负责人！", W.ICPrincipalAdd("", ic, User));
            Assert.Equal("需要退出热工保护或自动装置名称不能为空！", W.IC_Check_RGBHNull(ic, Co));
            // Zero planned hours passes; only a null value is reported, as the second certificate
            // shows.
            Assert.Equal("", W.ISO_Check_PLWK(ic, Co));
            Assert.Equal("隔离证编号为空或不存在！", W.IC_Check_BCAC("", "PE_IsoCert", Co));
            Assert.Equal("请填写安全措施！", W.IC_Check_BCAC(ic, "PE_IsoCert", Co));
            // A PE_IsoCert memo on the certificate counts as its safety measures. The memo id is a
            // non-negative number taken from a new Guid's hash.
            new C_MEMO_Service().Add(new C_MEMO { MO_MO_ID = Guid.NewGuid().GetHashCode() & 0x7fffffff, MO_EN_ID = ic, MO_TY_EN = "PE_IsoCert", COMPANYID = Co });
            Assert.Equal("", W.IC_Check_BCAC(ic, "PE_IsoCert", Co));

            string other = No("IC2");
            IcSet(other, o => o.SA_IC_TY = "X");
            // A type other than the configured one does not need SA_IC_RGBH.
            Assert.Equal("", W.IC_Check_RGBHNull(other, Co));
            Assert.Equal("计划工时（小时）为空!", W.ISO_Check_PLWK(other, Co));
        }

        [Fact]
        public void IC_Check_EQReign_FlagsPointsNotInReignState_AndFailsWithoutTheType()
        {
            string ic = No("IC");
            Ic(ic);
            // Points whose current state is 5 count as returned.
            Option("Reign", "5");
            foreach (var st in new[] { "5", "4" })
            {
                var p = Po(No("PO" + st)); p.IS_PO_CU_ST = st; new SA_IS_PO_Service().Update(p);
            }
            M(ic, No("PO5"), 1, "S", No("T1"));
            M(ic, No("PO4"), 2, "S", No("T1"));
            // Without a lookup row for the points' type the check gives a message. Once ItType(1)
            // registers T1, only PO4, in state 4, is reported, with its order and description.
            Assert.NotEqual("", W.IC_Check_EQReign(ic, Co));
            ItType(1);
            Assert.Equal("序号2，隔离点" + No("PO4") + "，d2的设备未归还！", W.IC_Check_EQReign(ic, Co));
        }

        [Fact]
        public void IC_Check_EQReignNew_ReportsWiresNotReturned_UnlessALiveCertificateStillHoldsThem()
        {
            string ic = No("IC"), ic2 = No("IC2"), t = ItType(2);
            // Equipment in state 1 counts as returned. Certificates in state 3 are the ones that
            // may still hold equipment.
            Option("Reign", "1");
            Option("IC_CheckEQReign_Staus", "3");
            Ic(ic); Ic(ic2, 3);
            Eq(No("E1"), 2); Eq(No("E2"), 2); Eq(No("E3"), 1);
            Method(No("E1"), 0, "线一");
            M(ic, No("PO1"), 1, No("E1"), t);
            M(ic, No("PO2"), 2, No("E2"), t);
            M(ic, No("PO3"), 3, No("E3"), t);
            M(ic2, No("PO2"), 1, No("E2"), t);
            // E3 is in state 1 and passes. E2 is not returned, but ic2, in state 3, still uses it.
            // So only E1 is reported, with its method description as the name.
            Assert.Equal("序号1，隔离点" + No("PO1") + "，d1的设备【线一】未归还！", W.IC_Check_EQReignNew(ic, Co));
            Assert.Equal("线一", W.GetDXName(No("E1"), Co));
            // With no method row of that code, the name is empty.
            Assert.Equal("", W.GetDXName(No("E2"), Co));
        }

        [Fact]
        public void IC_Check_EQTakeaway_ReportsWiresNotInTakeState()
        {
            string ic = No("IC"), t = ItType(2);
            // Wires must be in state 7. E2 has no state, so it is reported, and because no method
            // row names it, the brackets stay empty.
            Option("GW_Take", "7");
            Ic(ic);
            Eq(No("E1"), 7); Eq(No("E2"));
            M(ic, No("PO1"), 1, No("E1"), t);
            M(ic, No("PO2"), 2, No("E2"), t);
            Assert.Equal("序号2，隔离点" + No("PO2") + "，d2的接地线【】未挂接！", W.IC_Check_EQTakeaway(ic, Co));
        }

        [Fact]
        public void TypeAndMethodChecks_BlockAPointMissingEither()
        {
            string a = No("A"), b = No("B"), ok = No("OK");
            Ic(a); Ic(b); Ic(ok);
            // Certificate a lacks the method and b lacks the type. Both checks reject each of
            // them, while a point with both passes.
            M(a, No("P"), 1, null, "T");
            M(b, No("P"), 1, "S", null);
            M(ok, No("P"), 1, "S", "T");
            foreach (var ic in new[] { a, b })
            {
                Assert.Equal("隔离证" + ic + "中有隔离点的类型和方式不符合要求，不能申请！", W.IC_IS_Method_Type(ic, Co));
                Assert.Equal("隔离证【" + ic + "】中有隔离点未选择类型或方式！", W.ISO_Check_TypeNull(ic, Co));
            }
            Assert.Equal("", W.IC_IS_Method_Type(ok, Co));
        }

        [Fact]
        public void IC_CheckField_ListsMandatoryFieldsLeftNull_AndReportsAnUnknownField()
        {
            string ic = No("IC"), node = No("S");
            // The note is an empty string, not null.
            IcSet(ic, o => o.SA_IC_NT = "");
            var bm = new T_WO_BMBLL();
            // Each row makes field WO_MA_FD of the certificate mandatory at the state node when
            // WO_MA_MN is true. WO_MA_DE is the text reported for it.
            Action<string, string, string, bool> add = (cn, fd, de, mn) => bm.Add(new T_WO_BM { WO_MA_EN = "PE_IsoCert", WO_MA_ST = node, WO_MA_CN = cn, COMPANYID = Co, WO_MA_FD = fd, WO_MA_DE = de, WO_MA_MN = mn });
            add("C1", "SA_IC_ZZ", "值班负责人", true);
            add("C2", "SA_IC_RGBH", "热工保护", true);
            add("C3", "SA_IC_NT", "备注", true);
            add("C4", "SA_IC_OR", "其他", false);
            // SA_IC_ZZ and SA_IC_RGBH are null and are listed by description, one per line. The
            // empty SA_IC_NT is not listed, and SA_IC_OR is optional.
            Assert.Equal("值班负责人\n热工保护", W.IC_CheckField(ic, "PE_IsoCert", node, Co));
            // With no certificate number the check passes.
            Assert.Equal("", W.IC_CheckField(null, "PE_IsoCert", node, Co));
            add("C5", "NO_SUCH", "无", true);
            // A configured field the certificate does not have replaces the list with a
            // configuration error naming the control.
            Assert.Equal("表PE_IsoCert的状态" + node + "中的控件C5配置错误！", W.IC_CheckField(ic, "PE_IsoCert", node, Co));
        }

        [Fact]
        public void ICStatusToCanRelease_NeedsFinishedPermitStates_AndAnUnlockedKeySafe()
        {
            string a = No("A"), b = No("B"), c = No("C"), ks = No("KS");
            Option("PE_Check_WorkFinished", "11");
            Ic(a, 1, ks); Ic(b); Ic(c);
            Pe(No("PA"), a, 11);
            Pe(No("PB"), b, null);
            Pe(No("PC"), c, 1); // "1" is not "11"
            // The key is locked and tied to another safe. Since a's permit is finished, only the
            // key safe blocks a.
            Key(ks, "1", 1, No("OTHER"));
            Assert.Equal("钥匙箱【" + ks + "】未解锁！", W.ICStatusToCanRelease("", a, User));
            // A permit with no state is reported as such, rather than as unfinished.
            Assert.Equal("工作票【" + No("PB") + "】的状态为空！", W.ICStatusToCanRelease("", b, User));
            Assert.Equal("工作票【" + No("PC") + "】未处于完成状态！", W.ICStatusToCanRelease("", c, User));
        }

        [Fact]
        public void ICStatusToCanRelease_DL_QD_BlockOnAnUnfinishedPermitOfTheCertificate()
        {
            string ic = No("IC");
            Option("PE_Check_WorkFinished", "35"); // "3" is not "35"
            Ic(ic);
            // With no permits the check passes.
            Assert.Equal("", W.ICStatusToCanRelease_DL("", ic, User));
            Pe(No("P"), ic, 3);
            string msg = "工作票【" + No("P") + "】未处于完成状态！";
            Assert.Equal(msg, W.ICStatusToCanRelease_DL("", ic, User));
            // The QD variant gives the same message.
            Assert.Equal(msg, W.ICStatusToCanRelease_QD("", ic, User));
        }

        [Fact]
        public void ICStatusToEnd_PassesOnlyWhenPermitStatesAreSetAsFinished()
        {
            string ic = No("IC");
            Ic(ic);
            Pe(No("P1"), ic, 4);
            Pe(No("P2"), ic, null);
            // Without PE_Check_WorkFinished no state counts as finished. Once 4 is listed the
            // check passes even though P2 has no state, unlike ICStatusToCanRelease, which reports
            // a null state.
            Assert.Equal("隔离证【" + ic + "】下还有未完成的工作票！", W.ICStatusToEnd("", ic, User, "", "", "", Co));
            Option("PE_Check_WorkFinished", "4");
            Assert.Equal("", W.ICStatusToEnd("", ic, User, "", "", "", Co));
        }

        [Fact]
        public void CheckLockISOAndKeySafe_KeyPointsNeedKeyThenKeySafeThenCheckedSafe()
        {
            string ic = No("IC"), po = No("PO"), m = No("M"), ks = No("KS");
            var c = Ic(ic);
            Method(m, 1);
            Po(po);
            var lk = M(ic, po, 1, m, "T");
            bool blKs;
            // A key method point without a key is reported as not locked, and blKs stays false.
            Assert.Equal("隔离点【" + po + "】未上锁！", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
            Assert.False(blKs);
            lk.IC_IS_KY_NO = No("K");
            new LK_IC_IS_Service(Co).Update(lk);
            // With a key, the certificate needs a key safe, so blKs turns true.
            Assert.Equal("请先选择钥匙箱！", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
            Assert.True(blKs);
            // With IC_IsCheckSTKEY at 1, the chosen safe must also be checked (LK_BO_CK), and ck 0
            // is not.
            Option("IC_IsCheckSTKEY", "1");
            Box(ks, ck: 0);
            c.SA_IC_KS = ks;
            new SA_SA_IC_Service().Update(c);
            Assert.Equal("钥匙箱未检查确认，请先确认！", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
        }

        [Fact]
        public void CheckLockISOAndKeySafe_AllNeedLockRequiresAKeySafeWithoutKeyPoints()
        {
            string ic = No("IC"), po = No("PO");
            Ic(ic);
            Method(No("M"), 0);
            Po(po);
            M(ic, po, 1, No("M"), "T");
            bool blKs;
            // A plain method needs no key safe until OP_BoolAllNeedLock is "true".
            Assert.Equal("", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
            Assert.False(blKs);
            Option("OP_BoolAllNeedLock", "true");
            Assert.Equal("请先选择钥匙箱！", W.CheckLockISOAndKeySafe(ic, Co, out blKs));
            Assert.True(blKs);
        }

        [Fact]
        public void CheckOP_Type_ReportsEachTicketNotInCheckedStates()
        {
            string ic = No("IC");
            Option("OT_Check_Status", "5");
            var svc = new OP_OP_TK_Service();
            // Tickets of the certificate pass only in the states of OT_Check_Status; each other
            // ticket is named.
            svc.Add(new OP_OP_TK { OP_OP_ID = No("OK"), OP_IC_NO = ic, OP_ST_ID = 5, COMPANY_ID = Co });
            Assert.Equal("", W.CheckOP_Type(ic, Co));
            svc.Add(new OP_OP_TK { OP_OP_ID = No("BAD"), OP_IC_NO = ic, OP_ST_ID = 3, COMPANY_ID = Co });
            Assert.Equal("关联的操作票" + No("BAD") + "状态不正确！", W.CheckOP_Type(ic, Co));
        }

        [Fact]
        public void ChekcICIS_KY_BlocksAKeyUsedByAnotherCertificateInAListedState()
        {
            string ic = No("IC"), idle = No("IDLE"), live = No("LIVE"), ky = No("K");
            Option("OP_Phone_ICWC", "2");
            // A certificate in state 9 that shares the key does not block. One in a state listed
            // in OP_Phone_ICWC does.
            Ic(ic); Ic(idle, 9);
            M(ic, No("PO"), 1, ky: ky);
            M(idle, No("PO"), 1, ky: ky);
            Assert.Equal("", W.ChekcICIS_KY(ic, Co));
            Ic(live, 2);
            M(live, No("PO"), 1, ky: ky);
            Assert.Equal("序号1，隔离点【" + No("PO") + "】的钥匙【" + ky + "】已被隔离证【" + live + "】使用！", W.ChekcICIS_KY(ic, Co));
        }

        [Fact]
        public void StepUpdates_TakeTheKeySafe_RecordEquipmentState_AndGiveTheSafeBack()
        {
            string ic = No("IC"), po = No("PO"), eq = No("EQ"), ks = No("KS"), ky = No("K");
            Box(ks);
            Ic(ic, 1, ks);
            Eq(eq);
            Po(po, strEq: eq);
            // The point has state 3 and a key; the equipment starts with no state.
            M(ic, po, 1, "S", "T", st: "3", ky: ky);

            // The steps run in workflow order: apply, after apply, add, date update, completion,
            // release.
            Assert.Equal("", W.WF_UpdateIsoCertApp(ic, "acc", Co));
            Assert.Equal("", W.ICStatusToAppAfter("", ic));
            // After the apply steps, the key safe is taken (USE).
            Assert.Equal("USE", BoxOf(ks).LK_BO_ST);
            Assert.Equal("", W.ICStatusToHasAdd("", ic, "acc"));
            // The add step copies the point's key into IS_HI_KY_NO.
            Assert.Equal(ky, LkOf(ic, po).IS_HI_KY_NO);
            Assert.Equal("", W.ICDI_DA_Update("", ic, "acc"));
            var c = IcOf(ic);
            Assert.Equal("acc", c.SA_IC_IS_ID);
            // By now SA_IC_IS_ID holds the user passed in, and SA_IC_IS_DA equals SA_IC_IS_TI.
            Assert.Equal(c.SA_IC_IS_DA, c.SA_IC_IS_TI);
            Assert.NotNull(c.SA_IC_DI_DA);

            // Completion copies the point's state 3 to the equipment and to the point's current
            // state, and records the change. The equipment's old null state is written as 0.
            W.UpdateEqAndIsoStAfterIsoCertComplete(ic, Co);
            Assert.Equal(3, EqOf(eq).EQ_MA_EL_ST);
            Assert.Equal("3", PoOf(po).IS_PO_CU_ST);
            var rd = new OP_EQ_ST_RD_Service().GetList(o => o.COMPANY_ID == Co).Single();
            Assert.Equal(new object[] { "PE_IsoCert", eq, 3, 0 }, new object[] { rd.ST_RD_EN, rd.EQ_MA_NO_P, rd.ST_RD_NEW, rd.ST_RD_OLD });

            // Release moves the key safe to SA_IC_HI_KS, records the user and frees the safe.
            Assert.Equal("", W.ICStatusAfterRelease(ic, "acc"));
            c = IcOf(ic);
            Assert.Null(c.SA_IC_KS);
            Assert.Equal(ks, c.SA_IC_HI_KS);
            Assert.Equal("acc", c.SY_UB);
            Assert.Equal("AVA", BoxOf(ks).LK_BO_ST);
        }

        [Fact]
        public void UpdateEqAndIsoSt_SameStateWritesNoRecord_EmptyStateTakesTheEquipments()
        {
            string ic = No("IC");
            Ic(ic);
            Eq(No("E1"), 3); Eq(No("E2"), 6);
            Po(No("P1"), strEq: No("E1")); Po(No("P2"), strEq: No("E2"));
            // P1's state 3 equals E1's, so no record is written. P2 has no state, so the point
            // takes E2's state 6 and E2 is left as it was.
            M(ic, No("P1"), 1, st: "3");
            M(ic, No("P2"), 2, st: null);
            W.UpdateEqAndIsoStAfterIsoCertComplete(ic, Co);
            Assert.Equal(0, new OP_EQ_ST_RD_Service().GetCount(o => o.COMPANY_ID == Co));
            Assert.Equal("3", PoOf(No("P1")).IS_PO_CU_ST);
            Assert.Equal("6", PoOf(No("P2")).IS_PO_CU_ST);
            Assert.Equal(6, EqOf(No("E2")).EQ_MA_EL_ST);
        }

        [Fact]
        public void WF_UpdateIsoCertApp_KeepsTheAssigneeWhenIC_updateGLIsOne()
        {
            string ic = No("IC");
            IcSet(ic, o => o.SA_IC_IS_ID = "old");
            // With IC_updateGL at 1 the assignee is kept, but the date is still set.
            Option("IC_updateGL", "1");
            Assert.Equal("", W.WF_UpdateIsoCertApp(ic, "acc", Co));
            Assert.Equal("old", IcOf(ic).SA_IC_IS_ID);
            Assert.NotNull(IcOf(ic).SA_IC_IS_DA);
        }

        [Fact]
        public void ICStatusToHasAdd_UnconfirmedPointBlocksBeforeAnythingIsWritten()
        {
            string ic = No("IC"), po = No("PO");
            Ic(ic);
            // IC_IS_LK 0 marks an unconfirmed point; the step returns before copying its key.
            M(ic, po, 1, lk: 0, ky: No("K"));
            Assert.Equal("隔离证【" + ic + "】中有未确认的隔离点，请先确认！", W.ICStatusToHasAdd("", ic, "acc"));
            Assert.Null(LkOf(ic, po).IS_HI_KY_NO);
        }

        [Fact]
        public void ICStatusToHasAdd_MainPermitNeedsAFreeKeySafeWithItsKeysLocked()
        {
            string ic = No("IC"), ic2 = No("IC2"), po = No("PO"), m = No("M"), ks = No("KS"), eq = No("EQ");
            // Certificates of type MAIN need their key safe free of other certificates, and every
            // key tied to it locked.
            Option("IsMainPermit", "MAIN");
            Box(ks);
            Eq(eq);
            IcSet(ic, o => { o.SA_IC_TY = "MAIN"; o.SA_IC_KS = ks; o.SA_IC_EQ = eq; });
            var other = Ic(ic2, 1, ks);
            Method(m, 1);
            Po(po);
            M(ic, po, 1, m, "T", ky: No("K"));
            // ic2 holds the same safe, so the step stops here.
            Assert.Equal("钥匙箱【" + ks + "】已被隔离证【" + ic2 + "】占用！", W.ICStatusToHasAdd("", ic, "acc"));
            other.SA_IC_KS = null;
            new SA_SA_IC_Service().Update(other);
            // With the safe freed, the check moves on to the keys: KS0's key is tied to ks through
            // KS_KY_SE_KS and is unlocked.
            Key(No("KS0"), "1", 0, ks);
            Assert.Equal("钥匙箱【" + ks + "】中有未上锁的钥匙！", W.ICStatusToHasAdd("", ic, "acc"));
            // After the two calls, one link between the safe and the certificate's equipment is
            // stored.
            Assert.Equal(1, new LK_SD_EQ_Service().GetCount(o => o.SD_EQ_SD_NO == ks && o.SD_EQ_EQ_NO == eq));
        }

        [Fact]
        public void IC_Update_EQHanging_SetsHangingState_UnlessAPointIsAlreadyHooked()
        {
            string ic = No("IC"), t = ItType(2);
            // H is the hanging state to write; G marks a point that is already hooked.
            Option("IC_Hanging_State", "H");
            Option("IC_GuaJie_State", "G");
            Ic(ic);
            Po(No("P1")); var p2 = Po(No("P2"), strDe: "二");
            p2.SA_US_ST = "G"; new SA_IS_PO_Service().Update(p2);
            M(ic, No("P1"), 1, "S", t);
            M(ic, No("P2"), 2, "S", t);
            // P2 is hooked, so the step refuses, and P1 is not changed either.
            Assert.Equal("隔离证" + ic + "，隔离点" + No("P2") + "，二的设备已挂接，不允许修改！", W.IC_Update_EQHanging(ic, Co));
            Assert.Null(PoOf(No("P1")).SA_US_ST);
            p2.SA_US_ST = "X"; new SA_IS_PO_Service().Update(p2);
            // Once no point is in G, every point gets H.
            Assert.Equal("", W.IC_Update_EQHanging(ic, Co));
            Assert.Equal("H", PoOf(No("P1")).SA_US_ST);
            Assert.Equal("H", PoOf(No("P2")).SA_US_ST);
        }

        [Fact]
        public void IC_Update_US_ST_SetsEquipment13_OnlyWhenNoOtherPointStillLocksIt()
        {
            string ic = No("IC"), ic2 = No("IC2"), t = ItType(1);
            Ic(ic); Ic(ic2);
            Eq(No("E1"), 1); Eq(No("E2"), 1);
            Po(No("P1")); Po(No("P2"));
            M(ic, No("P1"), 1, No("E1"), t);
            M(ic, No("P2"), 2, No("E2"), t);
            // E2 is also used by ic2's point with IC_IS_LK -1, so only E1 is set to 13.
            M(ic2, No("P3"), 1, No("E2"), t, lk: -1);
            Assert.Equal("", W.IC_Update_US_ST(ic, Co));
            Assert.Equal(13, EqOf(No("E1")).EQ_MA_EL_ST);
            Assert.Equal(1, EqOf(No("E2")).EQ_MA_EL_ST);
        }

        [Fact]
        public void ICStatusToCancel_FreesTheKeySafe_AndRecordsTheReleaserWhenIC_updateJCIsOn()
        {
            string ic = No("IC"), ks = No("KS"), plain = No("PLAIN");
            // With IC_updateJC at 1, cancelling also writes the user to SA_IC_DI_ID.
            Option("IC_updateJC", "1");
            Box(ks, st: "USE");
            Ic(ic, 1, ks); Ic(plain);
            Key(ks, "1", 1);
            new LK_SD_EQ_Service().Add(new LK_SD_EQ { SD_EQ_SD_NO = ks, SD_EQ_EQ_NO = No("EQ"), DELETEFLAG = 0 });
            // Cancelling moves the safe to SA_IC_HI_KS, frees it, unlocks its keys and removes its
            // equipment links.
            Assert.Equal("", W.ICStatusToCancel("", ic, "acc"));
            var c = IcOf(ic);
            Assert.Equal(new[] { null, ks, "acc", "acc" }, new[] { c.SA_IC_KS, c.SA_IC_HI_KS, c.SY_UB, c.SA_IC_DI_ID });
            Assert.Equal("AVA", BoxOf(ks).LK_BO_ST);
            Assert.Equal(0, new SA_KS_KY_Service().GetOne(o => o.KS_KY_KS_NO == ks).KS_KY_LK);
            Assert.Equal(0, new LK_SD_EQ_Service().GetCount(o => o.SD_EQ_SD_NO == ks));
            // A certificate without a key safe passes and gets no SY_UB.
            Assert.Equal("", W.ICStatusToCancel("", plain, "acc"));
            Assert.Null(IcOf(plain).SY_UB);
        }

        [Fact]
        public void IC_Update_Statu_SetsTheRestoredStateOnlyWhenItIsConfigured()
        {
            string ic = No("IC"), po = No("PO");
            Ic(ic);
            M(ic, po, 1, st: "1");
            // Without a restored state row for PE_Equipment the point keeps state 1. With one
            // numbered 9, the point gets "9".
            Assert.Equal("", W.IC_Update_Statu("", ic, Co));
            Assert.Equal("1", LkOf(ic, po).IC_IS_ST);
            new LU_GN_ST_Service().Add(new LU_GN_ST { GN_ST_ST_P = 9, GN_ST_DE = "已恢复", GN_ST_EN = "PE_Equipment", SYS_ID = Co, DELETEFLAG = 0 });
            Assert.Equal("", W.IC_Update_Statu("", ic, Co));
            Assert.Equal("9", LkOf(ic, po).IC_IS_ST);
        }

        [Fact]
        public void IC_RandomAllotKey_TakesTheFirstFreeBoxOfThePermitRole_Once()
        {
            string ic = No("IC"), ic2 = No("IC2");
            // B1 is the only free, unchecked safe of role R. B2 and B5 have role X, B3 is in use
            // and B4 is checked.
            Box(No("B1"), 2, xk: "R"); Box(No("B2"), 1, xk: "X"); Box(No("B5"), 3, xk: "X");
            Box(No("B3"), 0, "USE", xk: "R"); Box(No("B4"), 0, ck: 1, xk: "R");
            Ic(ic); Ic(ic2);
            Pe(No("P"), ic, 1, "R");
            // ic's permit has role R, so ic gets B1; the safe is taken and the permit records it
            // in WO_SD_LB_NO.
            Assert.Equal("", W.IC_RandomAllotKey(ic, Co));
            Assert.Equal(No("B1"), IcOf(ic).SA_IC_KS);
            Assert.Equal("USE", BoxOf(No("B1")).LK_BO_ST);
            Assert.Equal(No("B1"), new SA_WO_SD_Service().GetOne(o => o.WO_SD_NO_P == No("P")).WO_SD_LB_NO);
            // ic2 has no permit and gets B2 ahead of B5, which has a higher ORDER_ID.
            Assert.Equal("", W.IC_RandomAllotKey(ic2, Co));
            Assert.Equal(No("B2"), IcOf(ic2).SA_IC_KS);
            // A certificate that already has a safe keeps it.
            Assert.Equal("", W.IC_RandomAllotKey(ic, Co));
            Assert.Equal(No("B1"), IcOf(ic).SA_IC_KS);
        }

        [Fact]
        public void LockStateUpdates_SetEveryPointOfTheCertificate()
        {
            string ic = No("IC");
            Ic(ic);
            M(ic, No("P1"), 1, lk: -1); M(ic, No("P2"), 2, lk: 1);
            Func<int?[]> lks = () => new[] { LkOf(ic, No("P1")).IC_IS_LK, LkOf(ic, No("P2")).IC_IS_LK };
            // ISO_Check_ZXQK sets every point to 2. ISOUpdateStatus and CancelISOUpdateStatus each
            // set every point to 0, whatever the earlier value.
            Assert.Equal("", W.ISO_Check_ZXQK(ic, Co));
            Assert.Equal(new int?[] { 2, 2 }, lks());
            Assert.Equal("", W.ISOUpdateStatus(ic, Co));
            Assert.Equal(new int?[] { 0, 0 }, lks());
            W.ISO_Check_ZXQK(ic, Co);
            Assert.Equal("", W.CancelISOUpdateStatus(ic, Co));
            Assert.Equal(new int?[] { 0, 0 }, lks());
        }

        [Fact]
        public void UpICIS_User_FillsTheOperatorOnlyOnce()
        {
            string ic = No("IC");
            Ic(ic);
            // The operator is written only while SA_IC_IS_ID is empty, so the second call changes
            // nothing.
            Assert.Equal("", W.UpICIS_User(ic, "first", Co));
            Assert.Equal("", W.UpICIS_User(ic, "second", Co));
            Assert.Equal("first", IcOf(ic).SA_IC_IS_ID);
        }

        private string GroundWire(string ic, string eqAddr, int? eqSt)
        {
            // Sets up one wire point. The equipment number is also the point's method code, the
            // equipment gets the given state and device address, and the certificate gets
            // SA_IC_SC.
            string t = ItType(2), eq = No("EQ");
            IcSet(ic, o => o.SA_IC_SC = "SC1");
            Eq(eq, eqSt, eqAddr);
            M(ic, No("PO"), 1, eq, t);
            return eq;
        }

        [Fact]
        public void UnLockGW_SendsTheCloseCommandAndLogsTheUse()
        {
            // The device is created with 0 and its port is read from Port. Executed lists what the
            // device was sent.
            var device = new GroundWireDevice.GroundWireDevice(0);
            device.Start();
            try
            {
                string ic = No("IC");
                Option("Reign", "1");
                // State 1 is the Reign state, so the wire may be unlocked directly.
                string eq = GroundWire(ic, "127.0.0.1:" + device.Port, 1);
                // The call sends one byte and writes one use log entry with the user, point,
                // equipment, certificate and the permit number passed in.
                Assert.Equal("", W.UnLockGW(ic, Co, "", No("PE")));
                Assert.Equal(new byte[] { 0x30 }, device.Executed);
                var log = new DX_USE_LOG_Service().GetList(o => o.COMPANY_ID == Co).Single();
                Assert.Equal(new[] { User, No("PO"), eq, eq, "eq " + eq, "手动解锁", No("PE"), "SC1", ic },
                    new[] { log.DX_US_ID, log.DX_IS_PO_NO, log.DX_IS_SC, log.DX_EQ_NO, log.DX_EQ_DE, log.DX_OP_DE, log.DX_PE_NO, log.DX_IC_SC, log.DX_IC_NO });
            }
            finally { device.Stop(); }
        }

        [Fact]
        public void UnLockGW_UnreachableDeviceLeavesNoLog()
        {
            // Binding to port 0 and stopping at once gives a local port where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string ic = No("IC");
            GroundWire(ic, "127.0.0.1:" + port, null);
            // A failed send still returns an empty string but writes no log.
            Assert.Equal("", W.UnLockGW(ic, Co));
            Assert.Equal(0, LogCount());
            // An unknown certificate is reported.
            Assert.Equal("隔离证编号为空或不存在！", W.UnLockGW(No("NONE"), Co));
        }

        [Fact]
        public void UnLockGW_WireNotInReignIsReleasedOnlyWhileAnotherLiveCertificateUsesIt()
        {
            var device = new GroundWireDevice.GroundWireDevice(0);
            device.Start();
            try
            {
                string ic = No("IC"), ic2 = No("IC2");
                Option("Reign", "1");
                Option("IC_CheckEQReign_Staus", "3");
                string eq = GroundWire(ic, "127.0.0.1:" + device.Port, 2);
                // State 2 is not the Reign state, and no certificate in state 3 uses the wire, so
                // the unlock is refused before anything is sent.
                Assert.Equal("接地线【eq " + eq + "】正在被其他工作使用，不能解锁！", W.UnLockGW(ic, Co));
                Assert.Empty(device.Executed);
                Assert.Equal(0, LogCount());
                Ic(ic2, 3);
                M(ic2, No("PO"), 1, eq, "T");
                // Once ic2, in state 3, has a point on the wire, the unlock goes ahead: one
                // command is sent and one log entry is written.
                Assert.Equal("", W.UnLockGW(ic, Co));
                Assert.Equal(1, device.Executed.Count);
                Assert.Equal(1, LogCount());
            }
            finally { device.Stop(); }
        }
    }
}
