/*
 * Exercises key-box handling for isolation certificates through the service layer. Each test
 * creates box, key, certificate and link rows, calls IsolationCertificate or Switch, then reads
 * rows back to check statuses, owners and links. Box and Key write rows tagged with Co, with boxes
 * starting as "AVA" and keys starting locked (KS_KY_LK 1). BoxSt and IcKs read back what the
 * services stored. Boxes move between "AVA" and "USE" as certificates take and release them, and a
 * key counts as busy when it is locked into another box or held by a permit.
 */
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Together;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class KeySafeTests : TestBase
    {
        /// <summary>
        /// Adds a key box with status strSt, "AVA" by default, and description "box " plus the
        /// number, which GetKS_DESC results are compared against; intDel 1 adds it already deleted.
        /// </summary>
        private SA_LK_BO Box(string strNo, string strSt = "AVA", int intDel = 0)
        {
            var box = new SA_LK_BO { LK_BO_NO_P = strNo, COMPANY_ID = Co, LK_BO_DE = "box " + strNo, LK_BO_ST = strSt, LK_BO_CK = 0, LK_BO_RV = 0, DELETEFLAG = intDel };
            new SA_LK_BO_Service().Add(box, true);
            return box;
        }

        /// <summary>
        /// Adds a key in box strKs with KS_KY_LK 1. strSeKs locks it into a second box and strPe
        /// marks it as held by a permit, the two cases the box-change checks treat as busy.
        /// </summary>
        private SA_KS_KY Key(string strKs, string strNo, string strSeKs = null, string strPe = null, int intDel = 0)
        {
            var key = new SA_KS_KY { KS_KY_KS_NO = strKs, KS_KY_NO = strNo, KS_KY_SE_KS = strSeKs, KS_KY_PE_NO = strPe, KS_KY_LK = 1, COMPANYID = Co, DELETEFLAG = intDel };
            new SA_KS_KY_Service().Add(key, true);
            return key;
        }

        /// <summary>
        /// Reads the stored status of box strNo under Co, so assertions see what the services wrote
        /// rather than the local object.
        /// </summary>
        private string BoxSt(string strNo)
        {
            return new SA_LK_BO_Service().GetOne(o => o.LK_BO_NO_P == strNo && o.COMPANY_ID == Co).LK_BO_ST;
        }

        /// <summary>
        /// Reads certificate strIc's current box field SA_IC_KS from storage.
        /// </summary>
        private string IcKs(string strIc)
        {
            return new SA_SA_IC_Service().GetOne(o => o.SA_IC_NO_P == strIc && o.COMPANY_ID == Co).SA_IC_KS;
        }

        [Fact]
        public void SaveKeySafeToIC_TakesBoxRefusesItToOthersAndGivesItBack()
        {
            string b1 = No("B1"), b2 = No("B2"), a = No("ICA"), c = No("ICC");
            Box(b1); Box(b2);
            var icA = Ic(a);
            var icC = Ic(c);
            // A permit pointing at certificate a, used to check that taking a box also writes the
            // box number into the permit's WO_SD_LB_NO.
            var permit = new SA_WO_SD { WO_SD_NO_P = No("WO"), COMPANY_ID = Co, WO_SD_IC = a, DELETEFLAG = 0 };
            new SA_WO_SD_Service().Add(permit, true);
            var cert = new IsolationCertificate();

            Assert.Equal("", cert.SaveKeySafeToIC(b1, a, icA));
            Assert.Equal(b1, IcKs(a));
            Assert.Equal(b1, new SA_WO_SD_Service().GetOne(o => o.WO_SD_NO_P == permit.WO_SD_NO_P).WO_SD_LB_NO);
            Assert.Equal("USE", BoxSt(b1));

            // b1 is now held by a, so giving it to c is refused with a message naming a, and c
            // keeps no box.
            string strRefused = cert.SaveKeySafeToIC(b1, c, icC);
            Assert.Contains(a, strRefused);
            Assert.Null(IcKs(c));

            // Switching a from b1 to b2 releases b1 back to "AVA" in the same call.
            Assert.Equal("", cert.SaveKeySafeToIC(b2, a, icA));
            Assert.Equal("AVA", BoxSt(b1));
            Assert.Equal("USE", BoxSt(b2));
            Assert.Equal(b2, IcKs(a));
        }

        [Fact]
        public void SaveKeySafeToIC_RefusedWhileKeyOfOldBoxIsLockedIntoBoxOrHeldByPermit()
        {
            string b1 = No("B1"), b2 = No("B2"), a = No("ICA");
            Box(b1, "USE"); Box(b2);
            var ic = Ic(a, 1, b1);
            // K1 belongs to b1 but is locked into another box, which is enough to block replacing
            // b1.
            var key = Key(b1, No("K1"), strSeKs: No("B9"));
            var cert = new IsolationCertificate();

            // The refusal message names both the old box and the wanted one.
            Assert.Equal("钥匙箱【" + b1 + "】正在使用中，不能更换为【" + b2 + "】！", cert.SaveKeySafeToIC(b2, a, ic));
            // Moving the key out of the second box and onto a permit must still block the change;
            // the last three asserts confirm neither refused call wrote anything.
            key.KS_KY_SE_KS = null; key.KS_KY_PE_NO = No("WO");
            new SA_KS_KY_Service().Update(key, true);
            Assert.NotEqual("", cert.SaveKeySafeToIC(b2, a, ic));

            Assert.Equal(b1, IcKs(a));
            Assert.Equal("USE", BoxSt(b1));
            Assert.Equal("AVA", BoxSt(b2));
        }

        [Fact]
        public void SaveKeySafeToIC_EmptyBoxReleasesTheOldOne()
        {
            string b1 = No("B1"), a = No("ICA");
            Box(b1, "USE");
            var ic = Ic(a, 1, b1);

            // An empty box number sets the certificate's box to "" rather than null and frees the
            // old box.
            Assert.Equal("", new IsolationCertificate().SaveKeySafeToIC("", a, ic));
            Assert.Equal("", IcKs(a));
            Assert.Equal("AVA", BoxSt(b1));
        }

        [Fact]
        public void KeySafeToIcAva_RefusesUnknownDeletedOrHeldBoxOnly()
        {
            string b1 = No("B1"), bDel = No("BD"), bFree = No("BF"), a = No("ICA"), c = No("ICC");
            // bDel exists only as a deleted row, and bFree is marked "USE" although its only
            // holder, ICG, is deleted.
            Box(b1); Box(bDel, intDel: 1); Box(bFree, "USE");
            Ic(a, 1, b1);
            var gone = Ic(No("ICG"), 1, bFree);
            gone.DELETEFLAG = 1;
            new SA_SA_IC_Service().Update(gone, true);
            var sw = new Switch();

            // Unknown, deleted and other-company boxes all give a message containing "不存在".
            Assert.Contains("不存在", sw.KeySafeToIcAva(No("BX"), c, Co));
            Assert.Contains("不存在", sw.KeySafeToIcAva(bDel, c, Co));
            Assert.Contains("不存在", sw.KeySafeToIcAva(b1, c, "other"));
            // b1 is held by the live certificate a, so asking for c names a, while asking for a
            // itself passes.
            Assert.Contains(a, sw.KeySafeToIcAva(b1, c, Co));
            Assert.Equal("", sw.KeySafeToIcAva(b1, a, Co));
            // bFree passes despite its "USE" status, so availability is judged from live
            // certificates rather than the status field; ChangeKeySafeSt then reports an unknown
            // box as an error and resets bFree to "AVA".
            Assert.Equal("", sw.KeySafeToIcAva(bFree, c, Co));
            Assert.NotEqual("", sw.ChangeKeySafeSt(No("BX"), Co));
            Assert.Equal("USE", BoxSt(bFree));
            Assert.Equal("", sw.ChangeKeySafeSt(bFree, Co));
            Assert.Equal("AVA", BoxSt(bFree));
        }

        [Fact]
        public void CheckKsIsLock_FalseOnlyForLiveKeyLockedIntoBoxOrHeldByPermit()
        {
            string b1 = No("B1"), b2 = No("B2"), b3 = No("B3");
            var sw = new Switch();
            // K1 is plain, K2 in b2 is locked into b1, K3 in b3 is held by a permit, and the
            // deleted K4 in b1 would make b1 busy if deleted keys counted.
            Key(b1, No("K1"));
            Key(b2, No("K2"), strSeKs: b1);
            Key(b3, No("K3"), strPe: No("WO"));
            Key(b1, No("K4"), strSeKs: b2, intDel: 1);

            // An empty box number returns true, the same as a free box.
            Assert.True(sw.CheckKsIsLock(""));
            Assert.True(sw.CheckKsIsLock(b1));
            Assert.False(sw.CheckKsIsLock(b2));
            Assert.False(sw.CheckKsIsLock(b3));
        }

        [Fact]
        public void DeleteKsOfEqAndIso_RemovesLinksOfTheBoxAndFreesItsKeys()
        {
            string b1 = No("B1"), b2 = No("B2");
            // b1 and b2 both link to E1, so the check can show that only b1's link is removed.
            new LK_SD_EQ_Service().Add(new LK_SD_EQ { SD_EQ_SD_NO = b1, SD_EQ_EQ_NO = No("E1"), DELETEFLAG = 0 }, true);
            new LK_SD_EQ_Service().Add(new LK_SD_EQ { SD_EQ_SD_NO = b2, SD_EQ_EQ_NO = No("E1"), DELETEFLAG = 0 }, true);
            new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = b1, KS_IS_PO_NO = No("P1"), DELETEFLAG = 0 }, true);
            Key(b1, No("K1")); Key(b2, No("K2"));

            Assert.Equal("", new Switch().DeleteKsOfEqAndIso(b1));
            Assert.Empty(new LK_SD_EQ_Service().GetList(o => o.SD_EQ_SD_NO == b1));
            Assert.Empty(new LK_KS_IS_Service().GetList(o => o.KS_IS_KS_NO == b1));
            Assert.Single(new LK_SD_EQ_Service().GetList(o => o.SD_EQ_SD_NO == b2));
            // ToDictionary needs each box number once among Co's keys; b1's key drops to KS_KY_LK
            // 0 while b2's stays at 1.
            var keys = new SA_KS_KY_Service().GetList(o => o.COMPANYID == Co).ToDictionary(o => o.KS_KY_KS_NO, o => o.KS_KY_LK);
            Assert.Equal(0, keys[b1]);
            Assert.Equal(1, keys[b2]);
        }

        [Fact]
        public void GetKS_DESC_UsesCurrentBoxElseTheLastOne()
        {
            string b1 = No("B1"), b2 = No("B2"), a = No("ICA"), c = No("ICC");
            Box(b1); Box(b2);
            Ic(a, 1, b1);
            var icC = Ic(c);
            // c has no current box but records b2 in SA_IC_HI_KS, the fallback GetKS_DESC uses.
            icC.SA_IC_HI_KS = b2;
            new SA_SA_IC_Service().Update(icC, true);
            var sw = new Switch();

            Assert.Equal("box " + b1, sw.GetKS_DESC(a, Co));
            Assert.Equal("box " + b2, sw.GetKS_DESC(c, Co));
            Assert.Equal("", sw.GetKS_DESC(No("ICX"), Co));
        }

        [Fact]
        public void GetGL_KeyWithReletionKS_JoinsMeasureKeyAndBoxKeyUnlessBoxIsChained()
        {
            string s = No("S"), b1 = No("B1"), p = No("P1"), a = No("ICA");
            Ic(a, 1, b1);
            // The measure on a at p gets key "KA", while b1's key K1 is locked into s.
            var lk = Measure(a, p, 1);
            lk.IC_IS_KY_NO = "KA";
            new LK_IC_IS_Service(Co).Update(lk, true);
            Key(b1, "K1", strSeKs: s);
            var cert = new IsolationCertificate();
            string strKy;

            // The result joins the measure key and the box key with a slash: "KA/K1".
            Assert.Equal("", cert.GetGL_KeyWithReletionKS(a, p, s, Co, out strKy));
            Assert.Equal("KA/K1", strKy);
            // Once K2 is locked into b1, b1 is a chained box and only its own key K1 is returned;
            // an unknown point gives "".
            Key(No("B2"), "K2", strSeKs: b1);
            cert.GetGL_KeyWithReletionKS(a, p, s, Co, out strKy);
            Assert.Equal("K1", strKy);
            cert.GetGL_KeyWithReletionKS(a, No("PX"), s, Co, out strKy);
            Assert.Equal("", strKy);
        }

        [Fact]
        public void GetGL_KeyWithReletionKS_SeveralKeysGiveOneOnlyWhenExactlyOneMatches()
        {
            string s = No("S"), b1 = No("B1"), b2 = No("B2"), p = No("P1");
            Ic(No("ICA"), 1, b1);
            Ic(No("ICC"), 1, b2);
            Measure(No("ICA"), p, 1);
            Key(b1, "K1", strSeKs: s);
            Key(b2, "K2", strSeKs: s);
            var cert = new IsolationCertificate();
            string strKy;

            // The certificate argument is empty, so matching goes by point p and box s across
            // certificates. Only ICA has a measure at p, and because no measure key is set the
            // result begins with the slash.
            cert.GetGL_KeyWithReletionKS("", p, s, Co, out strKy);
            Assert.Equal("/K1", strKy);
            // A second certificate matching at p makes the match ambiguous: the call returns ""
            // and strKy is null.
            Measure(No("ICC"), p, 1);
            Assert.Equal("", cert.GetGL_KeyWithReletionKS("", p, s, Co, out strKy));
            Assert.Null(strKy);
        }

        [Fact]
        public void GetGL_Key_FollowsChainedBoxesAndListsOnlyTerminalKeys()
        {
            string s = No("S"), b1 = No("B1"), b2 = No("B2"), b3 = No("B3"), p = No("P1");
            // Each certificate gets its own box and a measure at p keyed KA, KC and KD.
            foreach (var pair in new[] { new[] { "ICA", b1, "KA" }, new[] { "ICC", b2, "KC" }, new[] { "ICD", b3, "KD" } })
            {
                Ic(No(pair[0]), 1, pair[1]);
                var lk = Measure(No(pair[0]), p, 1);
                lk.IC_IS_KY_NO = pair[2];
                new LK_IC_IS_Service(Co).Update(lk, true);
            }
            // b1 and b3 lock into s and b2 locks into b1. Because b1 is not terminal, the walk
            // goes on to b2 and yields KC, b3 yields KD, and KA is left out.
            Key(b1, "K1", strSeKs: s);
            Key(b2, "K2", strSeKs: b1);
            Key(b3, "K3", strSeKs: s);
            IList<string> keys = new List<string>();

            Assert.Equal("", new IsolationCertificate().GetGL_Key(p, s, ref keys, Co));
            // Sorted because the order of the collected keys is not asserted.
            Assert.Equal(new[] { "KC", "KD" }, keys.OrderBy(k => k));
        }

        [Fact]
        public void CopyEqToKs_AndSaveIcIsoToKs_LinkEquipmentAndMeasuresOnceToTheSheet()
        {
            string ks = No("SD"), e = No("E1"), a = No("ICA");
            var ic = Ic(a);
            ic.SA_IC_EQ = e;
            new SA_SA_IC_Service().Update(ic, true);
            var eq = Eq(e);
            var cert = new IsolationCertificate();
            var links = new LK_SD_EQ_Service();

            Assert.Equal("", cert.CopyEqToKs(ks, a, Co));
            var link = links.GetOne(o => o.SD_EQ_SD_NO == ks);
            Assert.Equal(e, link.SD_EQ_EQ_NO);
            // Marking the link deleted and copying again revives that row, leaving one live link
            // instead of a duplicate.
            link.DELETEFLAG = 1;
            links.Update(link, true);
            Assert.Equal("", cert.CopyEqToKs(ks, a, Co));
            Assert.Equal(0, links.GetList(o => o.SD_EQ_SD_NO == ks).Single().DELETEFLAG);

            // Deleted equipment makes CopyEqToKs return a message naming the equipment number.
            eq.DELETEFLAG = 1;
            new BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service().Update(eq, true);
            Assert.Equal("设备【" + e + "】已删除或不存在！", cert.CopyEqToKs(ks, a, Co));

            Po(No("P1"), strCo: "M1"); Po(No("P2"), strCo: "M2");
            Measure(a, No("P1"), 1);
            // P1 has order 1, and P2 has order 2 with key K2. The sheet rows copy point, scheme
            // M1/M2, lock flag, key and order, as the asserts below show.
            var lk = Measure(a, No("P2"), 2, intLk: 1);
            lk.IC_IS_KY_NO = "K2";
            new LK_IC_IS_Service(Co).Update(lk, true);
            Assert.Equal("", cert.SaveIcIsoToKs(a, ks, User));
            var rows = new LK_KS_IS_Service().GetList(o => o.KS_IS_KS_NO == ks).OrderBy(o => o.KS_IS_PO_NO).ToList();
            Assert.Equal(new[] { No("P1"), No("P2") }, rows.Select(o => o.KS_IS_PO_NO));
            Assert.Equal(new[] { "M1", "M2" }, rows.Select(o => o.KS_IS_SC));
            Assert.Equal(new int?[] { 0, 1 }, rows.Select(o => o.KS_IS_LK));
            Assert.Equal(new[] { null, "K2" }, rows.Select(o => o.KS_IS_KY_NO));
            Assert.Equal(new int?[] { 1, 2 }, rows.Select(o => o.KS_IS_OR));
            // Saving again adds no rows, so each point appears on the sheet only once.
            Assert.Equal("", cert.SaveIcIsoToKs(a, ks, User));
            Assert.Equal(2, new LK_KS_IS_Service().GetList(o => o.KS_IS_KS_NO == ks).Count);
            // BindKeySafe_Detail fills the grid from the sheet rows as a DataView, two rows here.
            var g = new Telerik.Web.UI.RadGrid();
            new BrateRex.Qx.IsoCert.HelperInfo.IsoBindHelper().BindKeySafe_Detail(g, ks);
            Assert.Equal(2, ((System.Data.DataView)g.DataSource).Count);
        }
    }
}
