/*
 * Tests for IsoBindHelper's grid binds and lookups, each run against rows it seeds through the
 * domain services and raw SQL. A test builds its rows with helpers such as Basic, KeySafes, Cert,
 * State and PointType. It then calls a bind method on a fresh RadGrid and reads back what the
 * method left in DataSource and VirtualItemCount. Count, Val and One read that source uniformly,
 * whether it is a DataSet, DataView, DataTable or a list of objects. Paged binds are checked
 * against the grid's page size of 2 and page index 1. Split binds are checked by which of two
 * grids stays null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using Telerik.Web.UI;
using Xunit;

namespace BrateRex.Qx.IsoCert.Tests
{
    public class BindHelperTests : TestBase
    {
        /// <summary>
        /// One helper serves every test; it keeps nothing the assertions read, since each call is
        /// handed its grid and the results are taken from that grid.
        /// </summary>
        private readonly IsoBindHelper h = new IsoBindHelper();

        /// <summary>
        /// Page size 2 with zero-based page index 1 asks for the second page. A paged bind over
        /// three matching rows therefore leaves only the third row in DataSource, while
        /// VirtualItemCount still reports 3.
        /// </summary>
        private static RadGrid Grid()
        {
            return new RadGrid { PageSize = 2, CurrentPageIndex = 1 };
        }

        /// <summary>
        /// A DataSet counts only its first table. Any other source must be an ICollection, or the
        /// cast throws InvalidCastException. A null source fails the assertion before any cast.
        /// </summary>
        private static int Count(object src)
        {
            Assert.NotNull(src);
            if (src is DataSet) return ((DataSet)src).Tables[0].Rows.Count;
            if (src is DataView) return ((DataView)src).Count;
            if (src is DataTable) return ((DataTable)src).Rows.Count;
            return ((ICollection)src).Count;
        }

        /// <summary>
        /// Reads the same four shapes as Count. For list rows it looks up a public property named
        /// strCol by reflection, so a wrong name makes GetProperty return null and the GetValue
        /// call throw NullReferenceException.
        /// </summary>
        private static object Val(object src, int i, string strCol)
        {
            if (src is DataSet) return ((DataSet)src).Tables[0].Rows[i][strCol];
            if (src is DataView) return ((DataView)src)[i][strCol];
            if (src is DataTable) return ((DataTable)src).Rows[i][strCol];
            object row = ((IList)src)[i];
            return row.GetType().GetProperty(strCol).GetValue(row, null);
        }

        /// <summary>The column of the grid's only row.</summary>
        private static object One(RadGrid g, string strCol)
        {
            // Exactly one bound row is required, so every value check made through One also checks
            // that filtering or paging left nothing else.
            Assert.Equal(1, Count(g.DataSource));
            return Val(g.DataSource, 0, strCol);
        }

        /// <summary>
        /// After Ic, the workflow version, type, equipment and issuer are set and written back with
        /// Update. SY_IS is a fixed base time plus intMinute minutes, so certificates built with
        /// minutes 1, 2 and 3 differ only in that time.
        /// </summary>
        private SA_SA_IC Cert(string strNo, int intSt = 1, string strTy = null, string strEq = null, string strKs = null, int intMinute = 0)
        {
            var ic = Ic(strNo, intSt, strKs);
            ic.IC_WF_VE = "V1"; ic.SA_IC_TY = strTy; ic.SA_IC_EQ = strEq; ic.SA_IC_IS_ID = User;
            ic.SY_IS = new DateTime(2020, 1, 1).AddMinutes(intMinute);
            new SA_SA_IC_Service().Update(ic);
            return ic;
        }

        private void State(string strEn, int intSt, string strDe)
        {
            // The status row carries flag V1, the same version Cert sets on certificates. The
            // status-text assertions (GN_ST_DE, STATE_DESC) expect the description stored here.
            new LU_GN_ST_Service().Add(new LU_GN_ST { GN_ST_ST_P = intSt, GN_ST_DE = strDe, GN_ST_EN = strEn, GN_ST_FL = "V1", SYS_ID = Co, DELETEFLAG = 0 });
        }

        private void PointType(string strCode, int? intKind, string strDe)
        {
            // intKind is stored as SD_IT_TY. The split tests put kind-1 and kind-2 points on
            // different grids, and a null kind leaves the type with no kind at all.
            new LU_SD_IT_Service().Add(new LU_SD_IT { LU_CODE = strCode, LU_DESC = strDe, SD_IT_TY = intKind, COMPANYID = Co, DELETEFLAG = 0 });
        }

        /// <summary>Certificate A (state 1, type CT, equipment E) with one measure on point P, and a permit W on A in area AR.</summary>
        private string Basic()
        {
            State("PE_IsoCert", 1, "编制");
            // Type codes exist only as this raw row, and their description is what BindIsoMain and
            // BindICGridData are expected to report.
            Sql("INSERT INTO LU_SA_CT (LU_CODE,LU_DESC,COMPANYID) VALUES (@p0,@p1,@p2)", No("CT"), "电气票", Co);
            Eq(No("E"));
            Po(No("P"));
            Cert(No("A"), 1, No("CT"), No("E"));
            Measure(No("A"), No("P"), 1);
            new SA_WO_SD_Service().Add(new SA_WO_SD { WO_SD_NO_P = No("W"), COMPANY_ID = Co, WO_SD_IC = No("A"), DELETEFLAG = 0 });
            // The area is written by a separate SQL update after Add. The area queries reach
            // certificate A only through this permit.
            Sql("UPDATE SA_WO_SD SET WO_SD_AR_LO=@p0 WHERE WO_SD_NO_P=@p1", No("AR"), No("W"));
            return No("A");
        }

        [Fact]
        public void CertificateLists_FindCertificateByNumberPointEquipmentAndArea()
        {
            // Basic leaves certificate A with one measure on point P, equipment E and, through
            // permit W, area AR; each call below must find A or its rows by one of these.
            string a = Basic(), p = No("P");
            // The user code is the issuer that Cert stores, so BindSelectIC can report this name
            // for A.
            Sql("INSERT INTO C_USER (US_CODE,US_NAME) VALUES (@p0,@p1)", User, "张三");
            new SA_HI_IC_Service().Add(new SA_HI_IC { HI_IC_NO_P = No("H"), COMPANY_ID = Co, HI_IC_ST = 1, IC_WF_VE = "V1", DELETEFLAG = 0 });

            // Every lookup here has a single match and is expected to bind it, even though the
            // grid asks for page index 1.
            var g = Grid(); h.BindIsoMain(g, No("CT"), ""); Assert.Equal("电气票", One(g, "LU_DESC"));
            g = Grid(); h.GetIC_ISByIS_NO(g, "", p, Co); Assert.Equal(a, One(g, "IC_IS_IC_NO"));
            // Filters are passed as raw SQL text. This one starts with and, while BindICGridData's
            // starts with where, so the text has to suit the method it goes to.
            g = Grid(); h.BindICHistory(g, $" and SA_HI_IC.COMPANY_ID='{Co}'"); Assert.Equal(No("H"), One(g, "HI_IC_NO_P"));
            g = Grid(); h.BindSearchIso_IC(g, ""); Assert.Equal("编制", One(g, "GN_ST_DE"));
            g = Grid(); h.BindSearchDetail(g, a, a); Assert.Equal(p, One(g, "IS_PO_NO_P"));
            g = Grid(); h.BindSelectIC(g, Co, ""); Assert.Equal("张三", One(g, "US_NAME"));
            // The first argument is a form name. PE_IsoCert reads the certificate's measures here,
            // while later tests pass PE_ICTemplate and PE_ICHistory to read template and history
            // rows through the same methods.
            g = Grid(); h.BindIC_Information(g, "PE_IsoCert", a, Co); Assert.Equal(p, One(g, "隔离点号"));
            g = Grid(); h.LoadIS(g, "PE_IsoCert", Co, a); Assert.Equal("desc " + p, One(g, "隔离点描述"));
            // Null stands for each filter list this lookup is not given; only the equipment number
            // narrows it.
            g = Grid(); h.GetICListByEQ(g, null, No("E"), null, Co); Assert.Equal(a, One(g, "SA_IC_NO_P"));
            g = Grid(); h.GetICListByAR_LO(g, null, No("AR"), null, Co); Assert.Equal(a, One(g, "SA_IC_NO_P"));
            g = Grid(); h.GetICListByISO(g, null, p, null, Co); Assert.Equal(a, One(g, "SA_IC_NO_P"));
        }

        [Fact]
        public void BindICGridData_ReturnsRequestedPageAndTotal()
        {
            State("PE_IsoCert", 1, "编制");
            Sql("INSERT INTO LU_SA_CT (LU_CODE,LU_DESC,COMPANYID) VALUES (@p0,@p1,@p2)", No("CT"), "电气票", Co);
            // Three certificates share type and state and differ only in SY_IS minutes 1, 2 and 3.
            for (int i = 1; i <= 3; i++) Cert(No("A" + i), 1, No("CT"), null, null, i);

            var g = Grid();
            h.BindICGridData(g, $" where SA_SA_IC.COMPANY_ID='{Co}'");

            // This bind stores a list of LS_INFO rather than a table, so the first row is cast to
            // that type directly.
            var row = (IsoBindHelper.LS_INFO)((IList)g.DataSource)[0];
            Assert.Equal(1, Count(g.DataSource));
            Assert.Equal(No("A1"), row.SA_IC_NO_P);
            // A1, the earliest, is the only row on page index 1 and carries Order_Num 3. The
            // expected order therefore puts it third, which with page size 2 is the lone row of
            // the second page.
            Assert.Equal(3, row.Order_Num);
            Assert.Equal("编制", row.GN_ST_DE);
            Assert.Equal("电气票", row.SA_IC_TY_C);
            // The total counts all three certificates, not just the one shown.
            Assert.Equal(3, g.VirtualItemCount);
        }

        [Fact]
        public void PointLists_ShowPointsWithTheirTypesMethodsAndPages()
        {
            PointType(No("T"), 2, "接地线");
            new LU_SD_IC_Service().Add(new LU_SD_IC { LU_CODE = No("M"), LU_DESC = "断开", COMPANYID = Co, DELETEFLAG = 0 });
            new LK_PE_TL_Service().Add(new LK_PE_TL { LU_CODE = No("TL"), LU_DESC = "禁止合闸", COMPANYID = Co, DELETEFLAG = 0 });
            new LU_IC_QF_Service().Add(new LU_IC_QF { LU_CODE = No("QF"), LU_DESC = "已签", COMPANY_ID = Co, DELETEFLAG = 0 });
            string e = No("E"), a = No("A"), p1 = No("P1"), p2 = No("P2"), p3 = No("P3");
            Eq(e); Eq(No("E3"));
            // P1 and P2 belong to equipment E and P3 to E3, all with type T of kind 2 and method
            // M.
            Po(p1, No("T"), No("M"), e, "d1"); Po(p2, No("T"), No("M"), e, "d2"); Po(p3, No("T"), No("M"), No("E3"), "d3");
            Cert(a);
            var lk = Measure(a, p1, 1, No("M"));
            // Only P1's measure gets tool and sign-off codes, so BindCreate_Iso can show their
            // descriptions on P1's row.
            lk.PE_TL_NO = No("TL"); lk.IC_IS_PO_QF = No("QF");
            new LK_IC_IS_Service(Co).Update(lk);
            Measure(a, p2, 2, No("M"));
            // Marks only P1's measure with IC_IS_IS_ST=1; BindIso_Cer_Scantion is expected to
            // return that row alone.
            Sql("UPDATE LK_IC_IS SET IC_IS_IS_ST=1 WHERE IC_IS_IC_NO=@p0 AND IC_IS_PO_NO=@p1", a, p1);
            foreach (string p in new[] { p1, p2 })
                new LK_EQ_IS_Service().Add(new LK_EQ_IS { EQ_IS_EQ_NO = e, EQ_IS_PO_NO = p, COMPANYID = Co, DELETEFLAG = 0 });
            // E's LK_EQ_AP rows name all three points, while LK_EQ_IS links only P1 and P2;
            // GetAPList's total of 3 follows the former.
            foreach (string p in new[] { p1, p2, p3 }) Sql("INSERT INTO LK_EQ_AP (EQ_AP_EQ_NO,EQ_AP_PO_NO) VALUES (@p0,@p1)", e, p);
            // Template TP holds P2 only, with the same method M.
            new LK_IC_TP_IS_Service().Add(new LK_IC_TP_IS { IC_TP_IS_IC_NO = No("TP"), IC_TP_IS_PO_NO = p2, IC_TP_IS_OR = 1, IC_TP_IS_SC = No("M"), DELETEFLAG = 0 });

            var g = Grid(); h.BindSupplementary(g, $" and t.company_id='{Co}'");
            // Each of these paged lists has three rows in total, so page index 1 of size 2 shows
            // just the third row, which is expected to be P1.
            Assert.Equal(p1, One(g, "IS_PO_NO_P")); Assert.Equal(3, g.VirtualItemCount);
            g = Grid(); h.BindEqIsolation(g, "");
            Assert.Equal(p1, One(g, "IS_PO_NO_P")); Assert.Equal(3, g.VirtualItemCount);
            g = Grid(); h.BindIso_List(g, $" and SA_IS_PO.COMPANY_ID='{Co}'");
            Assert.Equal(p1, One(g, "IS_PO_NO_P")); Assert.Equal(3, g.VirtualItemCount);
            // This bind takes LINQ predicates rather than SQL text, one for each of the two tables
            // it filters.
            g = Grid(); h.BindSelect_Ground(g, o => o.COMPANY_ID == Co, t => t.COMPANYID == Co);
            Assert.Equal(No("E3"), One(g, "EQ_MA_NO_P")); Assert.Equal(3, g.VirtualItemCount);
            // The batch list for E holds its two linked points and is not cut to the page.
            g = Grid(); h.BindBatchAddFrom(g, e);
            Assert.Equal(2, Count(g.DataSource)); Assert.Equal("断开", Val(g.DataSource, 0, "LU_IC_QF")); Assert.Equal("接地线", Val(g.DataSource, 0, "LU_DESC"));
            g = Grid(); h.BindCreate_Iso(g, "PE_IsoCert", Co, a);
            Assert.Equal(2, Count(g.DataSource));
            Assert.Equal("接地线", Val(g.DataSource, 0, "IS_PO_TY_C")); Assert.Equal("断开", Val(g.DataSource, 0, "IC_IS_SC_C"));
            Assert.Equal("禁止合闸", Val(g.DataSource, 0, "PE_TL")); Assert.Equal("已签", Val(g.DataSource, 0, "IS_PO_QF_C"));
            g = Grid(); h.LoadIS(g, "PE_ICTemplate", Co, No("TP")); Assert.Equal(e, One(g, "KKS编码"));
            g = Grid(); h.BindIC_Information(g, "PE_ICTemplate", No("TP"), Co); Assert.Equal(p2, One(g, "隔离点号"));
            g = Grid(); h.BindCreate_Iso(g, "PE_ICTemplate", Co, No("TP"));
            // A template row with no tool shows the HTML non-breaking space rather than an empty
            // value.
            Assert.Equal("接地线", One(g, "IS_PO_TY_C")); Assert.Equal("&nbsp;", One(g, "PE_TL"));
            // JumentIS_TY is true for P1, whose type has kind 2, and false for a null point.
            Assert.True(h.JumentIS_TY(p1, Co));
            Assert.False(h.JumentIS_TY(null, Co));
            g = Grid(); h.BindIso_Cer_Scantion(g, a, Co); Assert.Equal(p1, One(g, "IC_IS_PO_NO"));
            g = Grid(); h.BindMakeSureIC_Iso(g, Co, a); Assert.Equal(2, Count(g.DataSource)); Assert.Equal(p1, Val(g.DataSource, 0, "IC_IS_PO_NO"));
            g = Grid(); h.BindResetIC_IS(g, Co, a); Assert.Equal(2, Count(g.DataSource)); Assert.Equal("断开", Val(g.DataSource, 1, "IC_IS_SC_C"));
            // The filter names the link table by the alias L.
            g = Grid(); h.GetAPList(g, $" where L.EQ_AP_EQ_NO='{e}'", Co);
            Assert.Equal(p1, One(g, "EQ_AP_PO_NO")); Assert.Equal("接地线", One(g, "IS_PO_TY_DE")); Assert.Equal(3, g.VirtualItemCount);
        }

        [Fact]
        public void BindSearchIso_List_ReturnsRequestedPageAndTotal()
        {
            PointType(No("T"), 2, "接地线");
            for (int i = 1; i <= 3; i++) Po(No("P" + i), No("T"));
            Po(No("X"));

            var g = Grid();
            // Descending point order gives P3, P2, P1, and X drops out because it has no type.
            // That leaves P1 alone on page index 1, with a total of 3.
            h.BindSearchIso_List(g, Co, "order by SA_IS_PO.IS_PO_NO_P desc", $" where SA_IS_PO.COMPANY_ID='{Co}' and LU_SD_IT.LU_DESC='接地线'");

            Assert.Equal(No("P1"), One(g, "IS_PO_NO_P"));
            Assert.Equal(3, g.VirtualItemCount);
        }

        [Fact]
        public void BindIso_Cer_Main_SplitsRowsBetweenGridsByTypeKind()
        {
            string a = No("A");
            PointType(No("T1"), 1, "挂牌"); PointType(No("T2"), 2, "接地线");
            Po(No("P1"), No("T1")); Po(No("P2"), No("T2")); Po(No("P3"));
            Cert(a);
            Measure(a, No("P1"), 1); Measure(a, No("P2"), 2); Measure(a, No("P3"), 3);

            RadGrid g = Grid(), o = Grid();
            // Kind 1 binds only the second grid, with the kind-1 point. Kind 0 binds only the
            // first grid, with every other measure including untyped P3, and neither list is cut
            // to the page.
            h.BindIso_Cer_Main(g, o, 1, a, Co);
            Assert.Null(g.DataSource);
            Assert.Equal(No("P1"), One(o, "IC_IS_PO_NO"));

            g = Grid(); o = Grid();
            h.BindIso_Cer_Main(g, o, 0, a, Co);
            Assert.Null(o.DataSource);
            Assert.Equal(2, Count(g.DataSource));
            Assert.Equal(No("P2"), Val(g.DataSource, 0, "IC_IS_PO_NO"));
            Assert.Equal(No("P3"), Val(g.DataSource, 1, "IC_IS_PO_NO"));
            // JumentIS_TY is true for P2's kind-2 type and false for P1's kind-1 type.
            Assert.True(h.JumentIS_TY(No("P2"), Co));
            Assert.False(h.JumentIS_TY(No("P1"), Co));
        }

        /// <summary>Boxes KS1 and KS2 of state S; KS1 holds keys K1 (cascaded into KS2), K2 and K3; certificate B (state 6) uses KS1 and isolates P.</summary>
        private void KeySafes()
        {
            Sql("INSERT INTO LU_KS_ST (LU_CODE,LU_DESC) VALUES (@p0,@p1)", No("S"), "正常");
            new SA_LK_BO_Service().Add(new SA_LK_BO { LK_BO_NO_P = No("KS1"), COMPANY_ID = Co, LK_BO_DE = "一号箱", LK_BO_ST = No("S"), DELETEFLAG = 0 });
            new SA_LK_BO_Service().Add(new SA_LK_BO { LK_BO_NO_P = No("KS2"), COMPANY_ID = Co, LK_BO_DE = "二号箱", LK_BO_ST = No("S"), DELETEFLAG = 0 });
            var keys = new SA_KS_KY_Service();
            // K1 is the only key with KS_KY_SE_KS set, so the cascade runs from KS1 into KS2 and
            // nowhere else.
            keys.Add(new SA_KS_KY { KS_KY_KS_NO = No("KS1"), KS_KY_NO = "K1", KS_KY_SE_KS = No("KS2"), KS_KY_LK = -1, COMPANYID = Co, DELETEFLAG = 0 });
            keys.Add(new SA_KS_KY { KS_KY_KS_NO = No("KS1"), KS_KY_NO = "K2", KS_KY_LK = 0, COMPANYID = Co, DELETEFLAG = 0 });
            keys.Add(new SA_KS_KY { KS_KY_KS_NO = No("KS1"), KS_KY_NO = "K3", KS_KY_LK = -1, COMPANYID = Co, DELETEFLAG = 0 });
            Po(No("P"));
            // Certificate B is in state 6 and records box KS1.
            Cert(No("B"), 6, null, null, No("KS1"));
            Measure(No("B"), No("P"), 1);
            // Box KS1 also lists point P, which BindKeySafe_Detail is expected to return.
            new LK_KS_IS_Service().Add(new LK_KS_IS { KS_IS_KS_NO = No("KS1"), KS_IS_PO_NO = No("P"), KS_IS_OR = 1, DELETEFLAG = 0 });
        }

        [Fact]
        public void KeySafeLists_ShowBoxesKeysAndCascades()
        {
            KeySafes();
            string ks1 = No("KS1"), ks2 = No("KS2");
            // The SA_TP_BO row uses ks1 as both its id and its box number and ties the box to OT,
            // which BindCascadeKey_List looks up.
            Sql("INSERT INTO SA_TP_BO (TP_BO_ID,SA_TP_NM,SA_OT_ID,LK_BO_NO_P) VALUES (@p0,@p1,@p2,@p0)", ks1, "一号", No("OT"));

            var g = Grid(); h.BindIC_KS_KY_Relation(g, ks1); Assert.Equal(3, Count(g.DataSource));
            // Two rows are expected here against three for BindIC_KS_KY_Relation on the same box.
            g = Grid(); h.BindIC_KS_Relation(g, ks1); Assert.Equal(2, Count(g.DataSource));
            // GetCA_LB returns ks1 for point P under unknown certificate X, but empty text under
            // B, the certificate that already records KS1.
            Assert.Equal(ks1, h.GetCA_LB(No("P"), No("X"), Co));
            Assert.Equal("", h.GetCA_LB(No("P"), No("B"), Co));
            // KeySafeIsoAndCrossKey follows cascades backwards: for KS2 it finds KS1, whose key K1
            // leads into KS2, with certificate B on KS1. The two variant follows them forwards,
            // from KS1 to KS2.
            g = Grid(); h.KeySafeIsoAndCrossKey(g, ks2, Co);
            Assert.Equal("一号箱", One(g, "LK_BO_DE")); Assert.Equal(No("B"), One(g, "SA_IC_NO_P"));
            g = Grid(); h.KeySafeIsoAndCrossKeytwo(g, ks1, Co); Assert.Equal("二号箱", One(g, "LK_BO_DE"));
            g = Grid(); h.BindSearchIso_KeySafe(g, Co, ""); Assert.Equal(2, Count(g.DataSource));
            g = Grid(); h.BindKey_List(g, $" and SA_LK_BO.LK_BO_NO_P='{ks2}'", Co); Assert.Equal("二号箱", One(g, "LK_BO_DE"));
            g = Grid(); h.BindKeySafe_Detail(g, ks1); Assert.Equal(No("P"), One(g, "KS_IS_PO_NO"));
            g = Grid(); h.BindCascadeKey_List(g, No("OT"));
            Assert.Equal("K1", One(g, "KS_KY_NO")); Assert.Equal("一号", One(g, "SA_TP_NM")); Assert.Equal(3, g.VirtualItemCount);

            DataSet keys = new DataSet(), kyInKs = new DataSet(), kyInPe = new DataSet(), ksIso = new DataSet(), ksInIc = new DataSet();
            // DataStorage fills the five DataSets passed by ref with named tables such as Keys,
            // KyInKs and KsIso, and is expected to return empty text.
            Assert.Equal("", h.DataStorage(ref keys, ref kyInKs, ref kyInPe, ref ksIso, ref ksInIc));
            Assert.Equal(4, keys.Tables["Keys"].Rows.Count);
            Assert.Equal(1, kyInKs.Tables["KyInKs"].Rows.Count);
            Assert.Equal(1, ksIso.Tables["KsIso"].Rows.Count);

            // A box number with a quote, as typed in the text box, is looked up as it is.
            string ks3 = No("KS'3");
            // KS'3 sits in the middle of a chain: K4 cascades KS1 into it and K5 cascades it into
            // KS2, so lookups in both directions must match the quoted number.
            new SA_LK_BO_Service().Add(new SA_LK_BO { LK_BO_NO_P = ks3, COMPANY_ID = Co, LK_BO_DE = "三号箱", DELETEFLAG = 0 });
            new SA_KS_KY_Service().Add(new SA_KS_KY { KS_KY_KS_NO = ks1, KS_KY_NO = "K4", KS_KY_SE_KS = ks3, COMPANYID = Co, DELETEFLAG = 0 });
            new SA_KS_KY_Service().Add(new SA_KS_KY { KS_KY_KS_NO = ks3, KS_KY_NO = "K5", KS_KY_SE_KS = ks2, COMPANYID = Co, DELETEFLAG = 0 });
            g = Grid(); h.KeySafeIsoAndCrossKey(g, ks3, Co); Assert.Equal("一号箱", One(g, "LK_BO_DE"));
            g = Grid(); h.KeySafeIsoAndCrossKeytwo(g, ks3, Co); Assert.Equal("二号箱", One(g, "LK_BO_DE"));
        }

        [Fact]
        public void HistoryViews_ShowPointsKeysRiskAnalysesAndPermits()
        {
            // KeySafes again supplies certificate B on box KS1 and the KS1 to KS2 cascade.
            KeySafes();
            string a = No("B"), hc = No("H");
            PointType(No("T1"), 1, "挂牌"); PointType(No("T2"), 2, "接地线");
            Po(No("P1"), No("T1")); Po(No("P2"), No("T2"));
            // History H lists P1 with kind-1 type T1 and P2 with kind-2 type T2, each history row
            // storing its own type.
            foreach (var t in new[] { Tuple.Create(No("P1"), No("T1")), Tuple.Create(No("P2"), No("T2")) })
                new LK_HC_IS_Service().Add(new LK_HC_IS { HC_IS_IC_NO = hc, HC_IS_PO_NO = t.Item1, HC_IS_PO_TY = t.Item2, DELETEFLAG = 0 });
            Eq(No("E"));
            // States 2 and 3 match RA_RA_ST_NO and WO_SD_ST_NO below, and their descriptions are
            // expected as STATE_DESC and State_Desc.
            State("PE_RiskAssess", 2, "审批");
            State("PE_Permit", 3, "许可");
            new LK_RA_IC_Service().Add(new LK_RA_IC { RA_IC_RA_NO = No("RA"), RA_IC_IC_NO = a });
            new LK_RA_EQ_Service().Add(new LK_RA_EQ { RA_EQ_RA_ID = No("RA"), RA_EQ_EQ_ID = No("E") });
            new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = No("RA"), RA_RA_ST_NO = 2, RA_WF_VE = "V1", COMPANY_ID = Co, DELETEFLAG = 0 });
            new SA_WO_SD_Service().Add(new SA_WO_SD { WO_SD_NO_P = No("W"), COMPANY_ID = Co, WO_SD_IC = a, WO_SD_ST_NO = 3, PE_WF_VE = "V1", DELETEFLAG = 0 });

            RadGrid g = Grid(), o = Grid();
            // The split matches BindIso_Cer_Main, but reads the rows of history H rather than B's
            // measures.
            h.BindIsoCerHistory(g, o, 1, a, hc, Co);
            Assert.Null(g.DataSource); Assert.Equal(No("P1"), One(o, "IC_IS_PO_NO"));
            g = Grid(); o = Grid();
            h.BindIsoCerHistory(g, o, 0, a, hc, Co);
            Assert.Null(o.DataSource); Assert.Equal(No("P2"), One(g, "IC_IS_PO_NO"));
            g = Grid(); h.BindIC_Information(g, "PE_ICHistory", hc, Co); Assert.Equal(2, Count(g.DataSource));
            g = Grid(); h.LoadIS(g, "PE_ICHistory", Co, hc); Assert.Equal(2, Count(g.DataSource));
            g = Grid(); h.BindIsoCertHistoryKey(g, No("KS2"), Co); Assert.Equal("一号箱", One(g, "LK_BO_DE"));
            g = Grid(); h.BindIsoCertHistoryIC_RA(g, a, Co); Assert.Equal("审批", One(g, "STATE_DESC"));
            g = Grid(); h.BindIsoCertHistory_PE(g, a, Co); Assert.Equal("许可", One(g, "State_Desc"));
            // Equipment is reached from B through the analysis link LK_RA_IC and then LK_RA_EQ.
            g = Grid(); h.dgMain_RA_EQ_Bind(g, a, Co); Assert.Equal(No("E"), One(g, "EQ_MA_NO_P"));
        }

        [Fact]
        public void CountsAndBillData_GroupCertificatesByEquipmentAreaAndPoint()
        {
            string a = Basic(), p = No("P"), e = No("E"), ar = No("AR");
            // Status "1" is the state Cert gives A by default.
            var one = new List<string> { "1" };

            var list = h.GetListByIS(one, No("CT"), new List<string> { p });
            Assert.Equal(a, Assert.Single(list).IC_IS_IC_NO);
            // The count methods return dictionaries keyed by the equipment, area or point asked
            // for, each holding 1 for certificate A.
            Assert.Equal(1, h.GetICCountByEQ(new List<string> { No("CT") }, new List<string> { e }, one, Co, null)[e]);
            Assert.Equal(1, h.GetICCountByAR_LO(null, new List<string> { ar }, one, Co, null)[ar]);
            Assert.Equal(1, h.GetICCountByISO(null, new List<string> { p }, one, Co, null)[p]);
            var bill = Assert.Single(h.GetBillDataByIC(Co, "1", null));
            Assert.Equal(e, bill.EQ_NO); Assert.Equal(a, bill.BILLNO);
            Assert.Equal(p, Assert.Single(h.GetBillDataByISO(Co, "1", a)).EQ_NO);
            // No bill data is returned for status "2", since A is in state 1.
            Assert.Empty(h.GetBillDataByISO(Co, "2", a));
        }
    }
}
