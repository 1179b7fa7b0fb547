/*
 * Runs CSumJet end to end on a temporary database seeded with product P1 and report R1. SumReport
 * writes detail rows to the report's Detl table, a header to its Head table and its number to
 * ItemRpt, and the tests read these back with TestDb.Rows. Some tests add definition rows to
 * RptDesc, RptFld, RptFrom, RptCondDesc and the type tables, or change RptType to choose another
 * layout. The calls follow one order: ConnectToDb, then SumReport or GenRptNo, then the exports
 * that read stored rows, and DisConnect last.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CydaTix.Tests
{
	public class ReportTests
	{
		// A product whose id holds its part's id B1.
		const string SecondProduct = "INSERT INTO ItemDetl (ItemId, ChildId, Code, Name, Qnty, ItemType) VALUES ('0', 'PB1', 'P-002', 'Gear motor', 1, 1), ('PB1', 'B1', 'B-01', 'Bolt M8', 6, 3);";

		[Fact]
		public void SumReportListsTotalsHeaderAndNumberAndExportsThem()
		{
			string db = TestDb.Create("");
			CSumJet jet = TestDb.Connect(db);

			// The first report number is 1000000000000001, and success means a return of 1 with
			// gErrorCode 0.
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(0, jet.gErrorCode);
			// Each part appears once with its quantity, numbered in RowNo order, and the product
			// comes last.
			Assert.Equal(new[] {
				"1|1|0|A1|A-01|Housing asm|2",
				"2|2|0|B1|B-01|Bolt M8|10",
				"3|3|0|C1|C-01|Cover|2",
				"4|4|0|P1|P-001|Gear pump|1" },
				TestDb.Rows(db, "select RowNo, SerialNo, SRowNo, PaperId, PartCode, PartName, Qnty from R1Detl where RptNo='1000000000000001' order by RowNo"));
			Assert.Equal(new[] { "1000000000000001|1|P-001" }, TestDb.Rows(db, "select * from R1Head"));
			// ItemRpt ties the number to the two paper ids and the report id.
			Assert.Equal(new[] { "1000000000000001|P1|P1|R1" }, TestDb.Rows(db, "select * from ItemRpt"));

			string xml = Path.ChangeExtension(db, ".xml");
			Assert.Equal(1, jet.ExportXMLFile("P1", "R1", xml));
			XElement data = XElement.Load(xml);
			Assert.Equal("P-001", (string)data.Element("HEAD").Element("ProdCode"));
			// The first column heading is a fixed literal, followed by R1's output field names.
			Assert.Equal(new[] { "序号", "PartCode", "PartName", "Qnty" }, data.Elements("CONTENTCOLUMNS").Select(c => (string)c.Element("CONTENTCOLUMN")));
			// Each CONTENT element holds the serial number and then that row's field values.
			Assert.Equal(new[] { "1 A-01 Housing asm 2", "2 B-01 Bolt M8 10", "3 C-01 Cover 2", "4 P-001 Gear pump 1" },
				data.Elements("CONTENT").Select(c => string.Join(" ", c.Elements().Select(e => e.Value))));
			jet.DisConnect();
		}

		[Fact]
		public void GenRptNoOnAFreshConnectionGivesTheRecordedOrTheNextNumber()
		{
			string db = TestDb.Create("");
			CSumJet jet = TestDb.Connect(db);

			// An existing (paper, report) pair gets its recorded number back, and a new report id
			// gets the next one, so R9 gets 1000000000000002.
			Assert.Equal("1000000000000001", jet.GenRptNo("P1", "P1", "R1"));
			Assert.Equal("1000000000000001", jet.GenRptNo("P1", "P1", "R1"));
			Assert.Equal("1000000000000002", jet.GenRptNo("P1", "P1", "R9"));
			Assert.Equal(new[] { "1000000000000001|P1|P1|R1", "1000000000000002|P1|P1|R9" }, TestDb.Rows(db, "select * from ItemRpt order by RptNo"));
		}

		[Fact]
		public void ReportTypesEachFillTheirOwnConditionUnderTheirNameRow()
		{
			string db = TestDb.Create(@"
				INSERT INTO RptDesc VALUES ('R2', 1, 'R2Head', 'R2Detl', 1, 0, 0, '', '', '');
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, Length, OrderFld, GroupFld, SortOrder) VALUES
					('R2', 'G1', 1, 'PartCode', 'ItemDetl.Code', 1, 0, 1, 0, 20, 1, 0, 0);
				INSERT INTO RptFrom VALUES ('R2', 'G1', 1, 'ItemDetl');
				INSERT INTO RptSortDisp VALUES ('R2', 0, 1, 'G1', 2, '');
				INSERT INTO RptTypeDesc VALUES ('R2', 'T1', 'Assemblies'), ('R2', 'T2', 'Parts'), ('R2', 'T21', 'Covers'), ('R2', 'T22', 'Bolts');
				INSERT INTO RptTypeRela VALUES ('0', 'T1', 1), ('0', 'T2', 2), ('T2', 'T21', 1), ('T2', 'T22', 2);
				INSERT INTO RptCondDesc (ItemId, Cond) VALUES ('T1', 'ItemDetl.ItemType<>3'), ('T2', 'ItemDetl.ItemType=3'),
					('T21', 'ItemDetl.Code=''C-01'''), ('T22', 'ItemDetl.Code=''B-01''');
				CREATE TABLE R2Head (RptNo TEXT, NewFlag INTEGER);
				CREATE TABLE R2Detl (RptNo TEXT, RowNo INTEGER, SerialNo TEXT, SRowNo INTEGER, PaperId TEXT, TypeId TEXT, NewFlag INTEGER, PartCode TEXT);");
			CSumJet jet = TestDb.Connect(db);

			Assert.Equal(1, jet.SumReport("P1", "R2"));
			// Types T1 and T2 hang under root '0'. Each writes a name row with SRowNo -1 and no
			// serial, then its matching rows numbered from 1. The rows for T2 come from its
			// children T21 then T22 in RptTypeRela order, so C-01 precedes B-01.
			Assert.Equal(new[] { "|-1|Assemblies", "1|0|A-01", "2|0|P-001", "|-1|Parts", "1|0|C-01", "2|0|B-01" },
				TestDb.Rows(db, "select SerialNo, SRowNo, PartCode from R2Detl order by RowNo"));
		}

		[Fact]
		public void ReRunningAReportUpdatesOnlyItsOwnHeader()
		{
			string db = TestDb.Create(SecondProduct);
			CSumJet jet = TestDb.Connect(db);

			// Running PB1 again reuses number 1000000000000001 and rewrites only that header and
			// its detail rows: 2 rows for PB1 and 4 for P1.
			Assert.Equal(1, jet.SumReport("PB1", "R1"));
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(1, jet.SumReport("PB1", "R1"));
			Assert.Equal(new[] { "1000000000000001|P-002", "1000000000000002|P-001" }, TestDb.Rows(db, "select RptNo, ProdCode from R1Head order by RptNo"));
			Assert.Equal(new[] { "1000000000000001|2", "1000000000000002|4" }, TestDb.Rows(db, "select RptNo, count(*) from R1Detl group by RptNo"));
		}

		const string Detail = "select RowNo, SerialNo, SRowNo, PaperId, PartCode, Qnty from R1Detl order by RowNo";

		[Fact]
		public void ConnectToDbFailsOnAMissingFileAndDisConnectCloses()
		{
			CSumJet missing = new CSumJet();
			// A missing file makes ConnectToDb return 0 and set gErrorCode to 1.
			Assert.Equal(0, missing.ConnectToDb("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(Path.GetTempPath(), "no-such-report.db")));
			Assert.Equal(1, missing.gErrorCode);

			CSumJet jet = TestDb.Connect(TestDb.Create(""));
			jet.DisConnect();
			// After DisConnect, GenRptNo can no longer read ItemRpt and returns "".
			Assert.Equal("", jet.GenRptNo("P1", "P1", "R1"));
		}

		[Fact]
		public void SumFieldsAreGroupedByTheOtherFieldsInTheirOrder()
		{
			// R1 is reduced to two fields: ItemType written into PartName, and
			// Sum(CadBom.TolQnty). Rows group by ItemType and come out 3, 2, 1, with PaperId '#'.
			// Type 3 totals 12.
			string db = TestDb.Create(@"
				DELETE FROM RptFld WHERE RptId='R1' AND TFlag=1;
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, OrderFld, GroupFld, SortOrder) VALUES
					('R1', 'F5', 1, 'PartName', 'ItemDetl.ItemType', 1, 0, 1, 0, 1, 0, 1),
					('R1', 'F6', 1, 'Qnty', 'Sum(CadBom.TolQnty)', 2, 0, 1, 2, 10000, 0, 0);");
			Assert.Equal(1, TestDb.Connect(db).SumReport("P1", "R1"));
			Assert.Equal(new[] { "1|#|3|12", "2|#|2|2", "3|#|1|1" }, TestDb.Rows(db, "select SerialNo, PaperId, PartName, Qnty from R1Detl order by RowNo"));
		}

		[Fact]
		public void ProductStructureReportListsTheProductThenEachAssemblyAndItsParts()
		{
			string db = TestDb.Create("UPDATE RptDesc SET RptType=15;");
			Assert.Equal(1, TestDb.Connect(db).SumReport("P1", "R1"));
			// RptType 15 lists the product, then each assembly and its parts, each group closed by
			// a separator row (SRowNo -2, PaperId '#', no serial). Serials count only real rows, 1
			// to 5.
			Assert.Equal(new[] { "1|1|0|P1|P-001|1", "2||-2|#||", "3|2|0|A1|A-01|2", "4||-2|#||", "5|3|0|A1|A-01|2", "6||-2|#||",
				"7|4|0|B1|B-01|10", "8|5|0|C1|C-01|2", "9||-2|#||" }, TestDb.Rows(db, Detail));
		}

		[Fact]
		public void LayerByLayerReportFollowsEachBranchBeforeTheProduct()
		{
			string db = TestDb.Create("UPDATE RptDesc SET RptType=19;");
			Assert.Equal(1, TestDb.Connect(db).SumReport("P1", "R1"));
			// RptType 19 lists the branches first and the product last, and B1 appears twice.
			Assert.Equal(new[] { "1|1|0|A1|A-01|2", "2|2|0|C1|C-01|2", "3|3|0|B1|B-01|10", "4|4|0|B1|B-01|10", "5|5|0|P1|P-001|1" }, TestDb.Rows(db, Detail));
		}

		[Fact]
		public void RouteReportJoinsAPartsStepsInOneWidenedCell()
		{
			// RptSet supplies the joiner "->" and the cell length 200. C1's three operations are
			// joined as Cut -> Paint -> Weld in one cell, the field's Type and Length become 0 and
			// 200, and R1 still has 4 rows.
			string db = TestDb.Create(@"
				UPDATE RptDesc SET RptType=8;
				INSERT INTO RptSet VALUES ('工艺路线连接符', '->'), ('工艺路线长度', '200');
				INSERT INTO Operation VALUES ('C1', 'Weld'), ('C1', 'Cut'), ('C1', 'Paint');
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, Length, OrderFld, GroupFld, SortOrder) VALUES
					('R1', 'F5', 1, 'Route', 'Operation.GxName', 1, 1, 1, 0, 10, 5, 0, 0);
				INSERT INTO RptFrom VALUES ('R1', 'F5', 1, 'Operation');
				ALTER TABLE R1Detl ADD COLUMN Route TEXT;");
			Assert.Equal(1, TestDb.Connect(db).SumReport("P1", "R1"));
			Assert.Equal(new[] { "3|C-01|Cut -> Paint -> Weld" }, TestDb.Rows(db, "select RowNo, PartCode, Route from R1Detl where PaperId='C1'"));
			Assert.Equal(4, TestDb.Rows(db, Detail).Count);
			Assert.Equal(new[] { "0|200" }, TestDb.Rows(db, "select Type, Length from RptFld where FldId='F5'"));
		}

		[Fact]
		public void DerivedReportAppendsItsRowsToTheTargetReport()
		{
			// R3 keeps parts with ItemType=3. With gAttachReportId set to R1, its rows go into
			// R1Detl under R1's number: RowNo continues at 5, serials restart at 1, and no ItemRpt
			// row is added.
			string db = TestDb.Create(@"
				INSERT INTO RptDesc (RptId, RptType, DescTab, DetlTab, SerialType, ISpaceRow) VALUES ('R3', 1, 'R3Head', 'R3Detl', 1, 0);
				INSERT INTO RptCondDesc (ItemId, Cond) VALUES ('R3', 'ItemDetl.ItemType=3');
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, OrderFld, GroupFld, SortOrder) VALUES
					('R3', 'H1', 1, 'PartCode', 'ItemDetl.Code', 1, 0, 1, 0, 1, 0, 0), ('R3', 'H2', 1, 'Qnty', 'CadBom.TolQnty', 1, 0, 1, 2, 2, 0, 0);
				INSERT INTO RptFrom VALUES ('R3', 'H1', 1, 'ItemDetl'), ('R3', 'H2', 1, 'CadBom');");
			CSumJet jet = TestDb.Connect(db);
			Assert.Equal(1, jet.SumReport("P1", "R1"));

			jet.gAttachReportId = "R1";
			Assert.Equal(1, jet.SumReport("P1", "R3"));
			Assert.Equal(new[] { "1000000000000001|5|1|0|B1|B-01|10", "1000000000000001|6|2|0|C1|C-01|2" },
				TestDb.Rows(db, "select RptNo, RowNo, SerialNo, SRowNo, PaperId, PartCode, Qnty from R1Detl where RowNo>4 order by RowNo"));
			Assert.Equal(4, TestDb.Rows(db, "select * from R1Detl where RowNo<=4").Count);
			Assert.Single(TestDb.Rows(db, "select * from ItemRpt"));
		}

		// Weight and twice the weight, each summed up the bill of materials from the components.
		static CSumJet ComponentSums(out string db, string rows = "")
		{
			// Adds two REAL fields, Wt and Wt2, with OrderFld above 10000 and DispName '1'. The
			// assertions show each summed up the structure, so the product row gets 15 and 30.
			db = TestDb.Create(rows + @"
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, OrderFld, GroupFld, SortOrder, DispName) VALUES
					('R1', 'F5', 1, 'Wt', 'ItemDetl.Weight', 1, 0, 1, 2, 10001, 0, 0, '1'), ('R1', 'F6', 1, 'Wt2', 'ItemDetl.Weight*2', 1, 0, 1, 2, 10002, 0, 0, '1');
				ALTER TABLE R1Detl ADD COLUMN Wt REAL;
				ALTER TABLE R1Detl ADD COLUMN Wt2 REAL;");
			CSumJet jet = TestDb.Connect(db);
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			return jet;
		}

		[Fact]
		public void ComponentFieldsSumUpTheBillOfMaterials()
		{
			string db;
			ComponentSums(out db);
			Assert.Equal(new[] { "A-01|7.3|14.6", "B-01|0.1|0.2", "C-01|2|4", "P-001|15|30" },
				TestDb.Rows(db, "select PartCode, round(Wt, 6), round(Wt2, 6) from R1Detl order by RowNo"));

			// With no code or name field each part still gets its row.
			ComponentSums(out db, "DELETE FROM RptFld WHERE FldId IN ('F1', 'F2');");
			// The rows are ordered by PaperId here, because RowNo order depends on the removed
			// fields.
			Assert.Equal(new[] { "A1|2|7.3", "B1|10|0.1", "C1|2|2", "P1|1|15" },
				TestDb.Rows(db, "select PaperId, Qnty, round(Wt, 6) from R1Detl order by PaperId"));
		}

		[Fact]
		public void GetPartAndGetPartPlanAttrReadTheSummedValues()
		{
			string db;
			CSumJet jet = ComponentSums(out db);
			// GetPart gives a part's parent id, or null for an unknown part. GetPartPlanAttr
			// indexes 1 and 2 read Wt and Wt2, and index 3 gives 0.
			Assert.Equal("P1", jet.GetPart("A1").m_csParentObjID);
			Assert.Equal(7.3, jet.GetPartPlanAttr("A1", 1), 6);
			Assert.Equal(14.6, jet.GetPartPlanAttr("A1", 2), 6);
			Assert.Equal(15, jet.GetPartPlanAttr("P1", 1), 6);
			Assert.Equal(0, jet.GetPartPlanAttr("A1", 3));
			Assert.Null(jet.GetPart("X9"));
		}

		[Fact]
		public void FieldConditionsAndMergedFieldsFillTheirCells()
		{
			// F5's condition, keyed by its field id, fills PartWt only where ItemType=3 (B1 and
			// C1). QType -100 evaluates over the row's own columns ("A-01/Housing asm"). -101
			// gives each row's Qnty sum. -103 totals all rows, 2 + 10 + 2 + 1 = 15, and writes it
			// only on the first row.
			string db = TestDb.Create(@"
				INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, OrderFld, GroupFld, SortOrder) VALUES
					('R1', 'F5', 1, 'PartWt', 'ItemDetl.Weight', 1, 0, 1, 2, 10001, 0, 0),
					('R1', 'F6', 1, 'Label', 'PartCode || ''/'' || PartName', -100, 0, 1, 0, 10002, 0, 0),
					('R1', 'F7', 1, 'ItemTotal', 'Sum(Qnty)', -101, 0, 1, 2, 10003, 0, 0),
					('R1', 'F8', 1, 'AllTotal', 'Sum(Qnty)', -103, 0, 1, 2, 10004, 0, 0);
				INSERT INTO RptCondDesc (ItemId, Cond) VALUES ('F5', 'ItemDetl.ItemType=3');
				ALTER TABLE R1Detl ADD COLUMN PartWt REAL;
				ALTER TABLE R1Detl ADD COLUMN Label TEXT;
				ALTER TABLE R1Detl ADD COLUMN ItemTotal REAL;
				ALTER TABLE R1Detl ADD COLUMN AllTotal REAL;");
			Assert.Equal(1, TestDb.Connect(db).SumReport("P1", "R1"));
			Assert.Equal(new[] { "A1||A-01/Housing asm|2|15", "B1|0.1|B-01/Bolt M8|10|", "C1|2|C-01/Cover|2|", "P1||P-001/Gear pump|1|" },
				TestDb.Rows(db, "select PaperId, PartWt, Label, ItemTotal, AllTotal from R1Detl order by RowNo"));
		}

		[Fact]
		public void ClearNewFlagClearsOnlyThatReportsRows()
		{
			string db = TestDb.Create(SecondProduct);
			CSumJet jet = TestDb.Connect(db);
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(1, jet.SumReport("PB1", "R1"));

			// With no header table given, ClearNewFlag returns 0 and clears nothing. With both
			// tables it clears NewFlag only for that number's rows.
			Assert.Equal(0, jet.ClearNewFlag("1000000000000001", "", "R1Detl"));
			Assert.Equal(1, jet.ClearNewFlag("1000000000000001", "R1Head", "R1Detl"));
			Assert.Equal(new[] { "1000000000000001|0|4", "1000000000000002|1|2" }, TestDb.Rows(db, "select RptNo, NewFlag, count(*) from R1Detl group by RptNo, NewFlag"));
			Assert.Equal(new[] { "1000000000000001|0", "1000000000000002|1" }, TestDb.Rows(db, "select RptNo, NewFlag from R1Head order by RptNo"));
		}

		[Fact]
		public void ExportReportInterfaceFileNamesTheDataFileAndTemplates()
		{
			string db = TestDb.Create("");
			CSumJet jet = TestDb.Connect(db);
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			string install = Path.ChangeExtension(db, null);
			string face = install + ".face.xml";

			// Writes the data file at install + "\Data\Parts.xml". The interface file lists the
			// name, that path, "1", the template "Parts.rpt" and two empty values. A missing
			// install folder returns -1.
			Assert.Equal(1, jet.ExportReportInterfaceFile("P1", "R1", "Parts", install, face));
			XElement data = XElement.Load(face).Element("REPORTDATAS");
			Assert.Equal(new[] { "Parts", install + "\\Data\\Parts.xml", "1", "Parts.rpt", "", "" }, data.Elements().Select(e => e.Value));
			Assert.Equal(4, XElement.Load(install + "\\Data\\Parts.xml").Elements("CONTENT").Count());

			Assert.Equal(-1, jet.ExportReportInterfaceFile("P1", "R1", "Parts", Path.Combine(install, "missing"), face));
		}
	}
}
