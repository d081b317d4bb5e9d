/*
 * Tests IsolationCertificate against the database. The areas covered are archiving a finished
 * certificate into history tables, refusing to archive in the wrong state, reading the certificate
 * row through a caller's command, resolving locations, checking open measures, reading state and
 * workflow time, listing linked assessments and measures, and writing memo notes. Most tests add
 * their own rows, call one method, then read the tables back through services or the Count helper.
 * Failures come back as message strings, either returned or through ref parameters, and the
 * asserts check the text as well as the result.
 */
using System;
using System.Data.Common;
using System.Linq;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo.SafetyIsolationCertificate;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Together;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    /// <summary>
    /// Shares its setup members with the other test classes through TestBase.
    /// </summary>
    public class CertificateTests : TestBase
    {
        /// <summary>
        /// Counts matching rows across every company and delete flag. It is used to prove that rows
        /// were removed or kept.
        /// </summary>
        private static long Count(string strTable, string strColumn, string strValue)
        {
            // The table and column are joined into the SQL text, so only fixed names from the
            // tests go here; the value travels as the @p0 parameter. Convert.ToInt64 accepts
            // whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt64(Sql("SELECT COUNT(*) FROM " + strTable + " WHERE " + strColumn + "=@p0", strValue));
        }

        /// <summary>
        /// Applies the edit in memory, then writes the whole entity back. It returns the same
        /// object, so it can wrap another call inline, as in Change(Ic(...), ...).
        /// </summary>
        private SA_SA_IC Change(SA_SA_IC ic, Action<SA_SA_IC> change)
        {
            change(ic);
            new SA_SA_IC_Service().Update(ic, true);
            return ic;
        }

        private static C_MEMO[] Memos(string strIc)
        {
            // Reads the memo notes whose MO_EN_ID is the certificate number. ToArray lets callers
            // use Single or Empty on the result.
            return new C_MEMO_Service().GetList(m => m.MO_EN_ID == strIc).ToArray();
        }

        [Fact]
        public void TransferIcToHistory_ArchivesFinishedCertificateWithMeasures()
        {
            string ic = No("IC"), ks = No("B1"), eq = No("E1");
            // The key-box row gives the history row its HI_IC_KS_DE text "box".
            new SA_LK_BO_Service().Add(new SA_LK_BO { LK_BO_NO_P = ks, COMPANY_ID = Co, LK_BO_DE = "box", DELETEFLAG = 0 }, true);
            Change(Ic(ic, 10), o => { o.SA_IC_HI_KS = ks; o.SA_IC_EQ = eq; });
            Eq(eq);
            // This lookup row supplies the description "断开" that the first history measure must
            // carry for method M1.
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = "M1", LU_DESC = "断开", COMPANYID = Co, DELETEFLAG = 0 }, true);
            Po(No("P1"), "T1", "M1"); Po(No("P2"), "T2");
            Measure(ic, No("P1"), 1); Measure(ic, No("P2"), 2);
            // A favourite for the certificate, which archiving must move to T_FAVORITY_HIS.
            new T_FAVORITY_Service().Add(new T_FAVORITY { US_CODE = User, BILLNO = ic, ENTITYID = "PE_IsoCert" }, true);
            string info = null;

            Assert.True(new IsolationCertificate().TransferIcToHistory(ic, ref info));
            // On success the info text is set to the empty string, not left null.
            Assert.Equal("", info);
            var hi = new SA_HI_IC_Service().GetOne(o => o.HI_IC_NO_P == ic);
            // State, key box, key-box description, equipment description and company are all
            // copied into the history row. The equipment description is expected as "eq " followed
            // by the equipment number.
            Assert.Equal(new object[] { 10, ks, "box", "eq " + eq, Co }, new object[] { hi.HI_IC_ST, hi.HI_IC_KS, hi.HI_IC_KS_DE, hi.HI_IC_EQ_DE, hi.COMPANY_ID });
            // Ordering by HC_IS_IS_OR makes the index positions below stable.
            var hc = new LK_HC_IS_Service().GetList(o => o.HC_IS_IC_NO == ic).OrderBy(o => o.HC_IS_IS_OR).ToArray();
            Assert.Equal(new[] { "T1", "M1", "断开" }, new[] { hc[0].HC_IS_PO_TY, hc[0].HC_IS_SA_CO, hc[0].HC_IS_CO_DE });
            // The second measure has no method lookup row, so its description is null.
            Assert.Equal(new[] { "T2", null }, new[] { hc[1].HC_IS_PO_TY, hc[1].HC_IS_CO_DE });
            // The sum is zero only if the live certificate, its measure links and its favourite
            // are all gone.
            Assert.Equal(0, Count("SA_SA_IC", "SA_IC_NO_P", ic) + Count("LK_IC_IS", "IC_IS_IC_NO", ic) + Count("T_FAVORITY", "BILLNO", ic));
            Assert.Equal(1, Count("T_FAVORITY_HIS", "BILLNO", ic));
        }

        [Fact]
        public void TransferIcToHistory_RefusesUnfinishedUnknownOrArchivedCertificate()
        {
            // Certificate a is in state 5 with one measure. Certificate b is in state 11 with
            // none, which shows that a measure is not required for archiving.
            string a = No("ICA"), b = No("ICB");
            Ic(a, 5); Measure(a, No("P1"), 1);
            Ic(b, 11); // no measures
            var cert = new IsolationCertificate();
            string info = null;

            Assert.False(cert.TransferIcToHistory(a, ref info));
            // A refused transfer names the certificate in the message, here for the state-5 case.
            Assert.Equal("隔离证" + a + "状态不正确，不能转入历史！", info);
            Assert.False(cert.TransferIcToHistory(No("ICX"), ref info));
            Assert.Equal("隔离证【" + No("ICX") + "】不存在！", info);
            Assert.True(cert.TransferIcToHistory(b, ref info));
            // A live row under b's number again, so the next transfer meets an existing history
            // row.
            Ic(b, 11);
            Assert.False(cert.TransferIcToHistory(b, ref info));
            Assert.Equal("隔离证【" + b + "】已在历史记录中！", info);

            Assert.Equal(0, Count("SA_HI_IC", "HI_IC_NO_P", a));
            // The refusal touched nothing: a's certificate row plus its single link gives 1 + 1 =
            // 2.
            Assert.Equal(2, Count("SA_SA_IC", "SA_IC_NO_P", a) + Count("LK_IC_IS", "IC_IS_IC_NO", a));
            // The refused second transfer of b left its live row in place.
            Assert.Equal(1, Count("SA_SA_IC", "SA_IC_NO_P", b));
        }

        [Fact]
        public void IcDataBaseInfo_ReadsTheCertificateRowEvenWithQuoteInNumber()
        {
            // The quote in the number checks that the lookup still finds the row when the number
            // contains a quote.
            string ic = No("I'C");
            Ic(ic, 7);
            DbDataReader dr = null;
            // The caller owns the command and its connection. The method fills dr from it, and the
            // finally block disposes the connection whatever the asserts do.
            DbCommand com = DBHelper.CreateCommand(null, DBHelper.Connection, null);
            try
            {
                // An empty return means the reader was opened, and exactly one row follows.
                Assert.Equal("", new IsolationCertificate().IcDataBaseInfo(ic, ref dr, ref com));
                Assert.True(dr.Read());
                Assert.Equal(Co, dr["COMPANY_ID"]);
                Assert.Equal(7, Convert.ToInt32(dr["SA_IC_ST"]));
                Assert.False(dr.Read());
                dr.Close();
                // With the reader and connection closed, the same call must fail and report an
                // error text that begins with this prefix.
                com.Connection.Close();
                Assert.StartsWith("读取隔离证出错：", new IsolationCertificate().IcDataBaseInfo(ic, ref dr, ref com));
            }
            finally { com.Connection.Dispose(); }
        }

        [Fact]
        public void GetIcOfEqLo_UsesSoleRiskAssessmentElseEquipment_GetLo_LcFollowsLocation()
        {
            string ic = No("IC"), eq = No("E1");
            Change(Ic(ic), o => o.SA_IC_EQ = eq);
            new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = eq, COMPANY_ID = Co, EQ_MA_LO = "L1", DELETEFLAG = 0 }, true);
            new CM_EQ_LO_Service().Add(new CM_EQ_LO { EQ_LO_LO_P = "L1", EQ_LO_LC = "LC1", COMPANY_ID = Co, DELETEFLAG = 0 }, true);
            new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = No("RA1"), RA_RA_LO_NO = "L2", COMPANY_ID = Co, DELETEFLAG = 0 }, true);
            var cert = new IsolationCertificate();

            // With no risk assessment linked, the location comes from the equipment's EQ_MA_LO.
            Assert.Equal("L1", cert.GetIcOfEqLo(ic, Co));
            new LK_RA_IC_Service().Add(new LK_RA_IC { RA_IC_RA_NO = No("RA1"), RA_IC_IC_NO = ic }, true);
            // Exactly one linked assessment wins over the equipment, so its RA_RA_LO_NO L2 is
            // returned.
            Assert.Equal("L2", cert.GetIcOfEqLo(ic, Co));
            new LK_RA_IC_Service().Add(new LK_RA_IC { RA_IC_RA_NO = No("RA2"), RA_IC_IC_NO = ic }, true);
            // A second link, even to an assessment with no row, sends the lookup back to the
            // equipment location L1.
            Assert.Equal("L1", cert.GetIcOfEqLo(ic, Co));

            // Follows equipment to location L1, then to that location's EQ_LO_LC.
            Assert.Equal("LC1", cert.GetLo_Lc(eq, Co));
            Eq(No("E2"));
            // Equipment without a location, and a company with no rows, both give the empty string
            // rather than null.
            Assert.Equal("", cert.GetLo_Lc(No("E2"), Co));
            Assert.Equal("", cert.GetLo_Lc(eq, "other"));
        }

        [Fact]
        public void CheckIcHasRelax_FalseWhileLiveMeasureIsAssigned()
        {
            string ic = No("IC");
            Ic(ic);
            var lk = Measure(ic, No("P1"), 1, intLk: -1);
            lk.DELETEFLAG = 1;
            // The soft-deleted link must not count as an open measure.
            new LK_IC_IS_Service(Co).Update(lk, true);
            var cert = new IsolationCertificate();
            string err = "";

            Assert.True(cert.CheckIcHasRelax(ic, ref err, Co));
            Assert.Equal("", err);
            Measure(ic, No("P2"), 2, intLk: -1);
            // A live link built the same way makes the check fail and fills err with the
            // certificate's message.
            Assert.False(cert.CheckIcHasRelax(ic, ref err, Co));
            Assert.Equal("隔离证【" + ic + "】中有隔离点尚未解除，不能执行！", err);
        }

        [Fact]
        public void GetIcStateByCodeID_EmptyForNullStateOrDeletedCertificate()
        {
            var cert = new IsolationCertificate();
            Ic(No("IC1"), 6);
            // A null state reads back as the empty string, the same as a deleted certificate.
            Ic(No("IC2"), null);
            Change(Ic(No("IC3"), 6), o => o.DELETEFLAG = 1);

            Assert.Equal("6", cert.GetIcStateByCodeID(No("IC1")));
            Assert.Equal("", cert.GetIcStateByCodeID(No("IC2")));
            Assert.Equal("", cert.GetIcStateByCodeID(No("IC3")));
        }

        [Fact]
        public void GetInsulateTime_LatestStepFromFiveToSix()
        {
            string ic = No("IC");
            var logs = new OA_ADDWORKFLOWLOG_Service();
            var cert = new IsolationCertificate();
            Assert.Equal("", cert.GetInsulateTime(ic));
            // t2 is two hours after t1. The 6→7 log at t2 plus one hour is the latest log overall,
            // but it is not a 5→6 step.
            DateTime t1 = new DateTime(2024, 3, 1, 8, 0, 0), t2 = t1.AddHours(2);
            logs.Add(new OA_ADDWORKFLOWLOG { WORKFLOWNAME = ic, GN_FR_ST = "5", GN_TO_ST = "6", SETTIME = t1, COMPANYID = Co }, true);
            logs.Add(new OA_ADDWORKFLOWLOG { WORKFLOWNAME = ic, GN_FR_ST = "5", GN_TO_ST = "6", SETTIME = t2, COMPANYID = Co }, true);
            logs.Add(new OA_ADDWORKFLOWLOG { WORKFLOWNAME = ic, GN_FR_ST = "6", GN_TO_ST = "7", SETTIME = t2.AddHours(1), COMPANYID = Co }, true);

            // The latest 5→6 log wins, and its time is compared as DateTime.ToString() text in the
            // current culture.
            Assert.Equal(t2.ToString(), cert.GetInsulateTime(ic));
        }

        [Fact]
        public void GetRA_ListWithIsoCert_SkipsLinksToMissingAssessments()
        {
            string ic = No("IC");
            new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = No("RA1"), RA_RA_DE = "ra", COMPANY_ID = Co, DELETEFLAG = 0 }, true);
            new LK_RA_IC_Service().Add(new LK_RA_IC { RA_IC_RA_NO = No("RA1"), RA_IC_IC_NO = ic }, true);
            // RAX has no assessment row, so this link must be dropped from the list.
            new LK_RA_IC_Service().Add(new LK_RA_IC { RA_IC_RA_NO = No("RAX"), RA_IC_IC_NO = ic }, true);

            var list = new IsolationCertificate().GetRA_ListWithIsoCert(ic);
            Assert.Equal(new[] { "ra" }, list.Select(r => r.RA_RA_DE));
            Assert.Empty(new IsolationCertificate().GetRA_ListWithIsoCert(No("ICX")));
        }

        [Fact]
        public void GetAllIsoWithIC_LiveMeasuresWhosePointExistsInCompany()
        {
            string ic = No("IC");
            Ic(ic);
            Po(No("P1")); Po(No("P2"));
            // P3 is linked but has no point row, so it is left out. P2 is soft-deleted just below.
            // Only P1 remains.
            Measure(ic, No("P1"), 1); Measure(ic, No("P3"), 3);
            var gone = Measure(ic, No("P2"), 2);
            gone.DELETEFLAG = 1;
            new LK_IC_IS_Service(Co).Update(gone, true);

            var list = new IsolationCertificate().GetAllIsoWithIC(ic, Co);
            Assert.Equal(new[] { No("P1") }, list.Select(o => o.IC_IS_PO_NO));
            // The company filter also applies, so another company sees nothing.
            Assert.Empty(new IsolationCertificate().GetAllIsoWithIC(ic, "other"));
        }

        [Fact]
        public void AddMeasureByIsoCertType_NotesEachMatchingMemoTypeOnce()
        {
            string ic = No("IC"), en = No("EN");
            var types = new LU_MO_TY_Service();
            // Only M1 matches "B". M2's " B" keeps its leading space, M3 is excluded by its
            // MO_TY_TY "Log", and M4 has no sub-types.
            types.Add(new LU_MO_TY { MO_TY_ID = No("M1"), MO_TY_EN = en, MO_EN_SUB_TY = "A,B", MO_EN_DE = "close valve", COMPANYID = Co }, true);
            types.Add(new LU_MO_TY { MO_TY_ID = No("M2"), MO_TY_EN = en, MO_EN_SUB_TY = "A, B", MO_EN_DE = "x", COMPANYID = Co }, true);
            types.Add(new LU_MO_TY { MO_TY_ID = No("M3"), MO_TY_EN = en, MO_EN_SUB_TY = "B", MO_TY_TY = "Log", MO_EN_DE = "x", COMPANYID = Co }, true);
            types.Add(new LU_MO_TY { MO_TY_ID = No("M4"), MO_TY_EN = en, MO_EN_DE = "x", COMPANYID = Co }, true);
            var cert = new IsolationCertificate();

            Assert.Equal("", cert.AddMeasureByIsoCertType(ic, "B", en));
            var memo = Memos(ic).Single();
            // The note records the entity, type id and type description, with the current user in
            // MO_RA_ID.
            Assert.Equal(new[] { en, No("M1"), "close valve", User, Co }, new[] { memo.MO_TY_EN, memo.MO_TY_ID, memo.MO_MO_DE, memo.MO_RA_ID, memo.COMPANYID });
            memo.MO_MO_DE = "edited";
            new C_MEMO_Service().Update(memo, true);
            // A second run adds no second note and resets the existing note's text to the type
            // description.
            Assert.Equal("", cert.AddMeasureByIsoCertType(ic, "B", en));
            Assert.Equal("close valve", Memos(ic).Single().MO_MO_DE);
        }

        [Fact]
        public void AddMeasureByIsoCertType_RefusesMissingNumberOrType()
        {
            var cert = new IsolationCertificate();
            // Each missing argument returns its own message before any lookup.
            Assert.Equal("隔离证编号不能为空！", cert.AddMeasureByIsoCertType("", "B", "E"));
            Assert.Equal("隔离证类型不能为空！", cert.AddMeasureByIsoCertType(No("IC"), null, "E"));
        }

        [Fact]
        public void AddMeasureAfterQZ_NotesForcedSignalOnlyWithMemoTypeAndKeepsOneNote()
        {
            string ic = No("IC");
            var cert = new IsolationCertificate();
            // Without a memo type whose MO_TY_DE is "强制单" for the entity, the call still returns
            // empty but writes nothing.
            Assert.Equal("", cert.AddMeasureAfterQZ(ic, "PE_IsoCert", "Q1", "N1", Co, User));
            Assert.Empty(Memos(ic));
            new LU_MO_TY_Service().Add(new LU_MO_TY { MO_TY_ID = No("MQ"), MO_TY_EN = "PE_IsoCert", MO_TY_DE = "强制单", COMPANYID = Co }, true);

            Assert.Equal("", cert.AddMeasureAfterQZ(ic, "PE_IsoCert", "Q1", "N1", Co, User));
            Assert.Equal("", cert.AddMeasureAfterQZ(ic, "PE_IsoCert", "Q2", "N2", Co, User));
            // Two calls leave a single note, rewritten with the later number and signal name in
            // the fixed text format.
            var memo = Memos(ic).Single();
            Assert.Equal(new[] { "强制单编号：Q2，强制单信号名称：N2", No("MQ"), "PE_IsoCert", User }, new[] { memo.MO_MO_DE, memo.MO_TY_ID, memo.MO_TY_EN, memo.MO_RA_ID });
        }
    }
}
