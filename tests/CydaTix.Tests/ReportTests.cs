using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CydaTix.Tests
{
	public class ReportTests
	{
		[Fact]
		public void SumReportListsTotalsHeaderAndNumberAndExportsThem()
		{
			string db = TestDb.Create("");
			CSumJet jet = TestDb.Connect(db);

			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(0, jet.gErrorCode);
			Assert.Equal(new[] {
				"1|1|0|A1|A-01|Housing asm|2",
				"2|2|0|B1|B-01|Bolt M8|10",
				"3|3|0|C1|C-01|Cover|2",
				"4|4|0|P1|P-001|Gear pump|1" },
				TestDb.Rows(db, "select RowNo, SerialNo, SRowNo, PaperId, PartCode, PartName, Qnty from R1Detl where RptNo='1000000000000001' order by RowNo"));
			Assert.Equal(new[] { "1000000000000001|1|P-001" }, TestDb.Rows(db, "select * from R1Head"));
			Assert.Equal(new[] { "1000000000000001|P1|P1|R1" }, TestDb.Rows(db, "select * from ItemRpt"));

			string xml = Path.ChangeExtension(db, ".xml");
			Assert.Equal(1, jet.ExportXMLFile("P1", "R1", xml));
			XElement data = XElement.Load(xml);
			Assert.Equal("P-001", (string)data.Element("HEAD").Element("ProdCode"));
			Assert.Equal(new[] { "序号", "PartCode", "PartName", "Qnty" }, data.Elements("CONTENTCOLUMNS").Select(c => (string)c.Element("CONTENTCOLUMN")));
			Assert.Equal(new[] { "1 A-01 Housing asm 2", "2 B-01 Bolt M8 10", "3 C-01 Cover 2", "4 P-001 Gear pump 1" },
				data.Elements("CONTENT").Select(c => string.Join(" ", c.Elements().Select(e => e.Value))));
			jet.DisConnect();
		}
	

		[Fact]
		public void GenRptNoOnAFreshConnectionGivesTheRecordedOrTheNextNumber()
		{
			string db = TestDb.Create("");
			CSumJet jet = TestDb.Connect(db);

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
				INSERT INTO RptTypeDesc VALUES ('R2', 'T1', 'Assemblies'), ('R2', 'T2', 'Parts');
				INSERT INTO RptTypeRela VALUES ('0', 'T1', 1), ('0', 'T2', 2);
				INSERT INTO RptCondDesc (ItemId, Cond) VALUES ('T1', 'ItemDetl.ItemType<>3'), ('T2', 'ItemDetl.ItemType=3');
				CREATE TABLE R2Head (RptNo TEXT, NewFlag INTEGER);
				CREATE TABLE R2Detl (RptNo TEXT, RowNo INTEGER, SerialNo TEXT, SRowNo INTEGER, PaperId TEXT, TypeId TEXT, NewFlag INTEGER, PartCode TEXT);");
			CSumJet jet = TestDb.Connect(db);

			Assert.Equal(1, jet.SumReport("P1", "R2"));
			Assert.Equal(new[] { "|-1|Assemblies", "1|0|A-01", "2|0|P-001", "|-1|Parts", "1|0|B-01", "2|0|C-01" },
				TestDb.Rows(db, "select SerialNo, SRowNo, PartCode from R2Detl order by RowNo"));
		}

		[Fact]
		public void ReRunningAReportUpdatesOnlyItsOwnHeader()
		{
			string db = TestDb.Create("INSERT INTO ItemDetl (ItemId, ChildId, Code, Name, Qnty, ItemType) VALUES ('0', 'P2', 'P-002', 'Gear motor', 1, 1), ('P2', 'B1', 'B-01', 'Bolt M8', 6, 3);");
			CSumJet jet = TestDb.Connect(db);

			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(1, jet.SumReport("P2", "R1"));
			Assert.Equal(1, jet.SumReport("P1", "R1"));
			Assert.Equal(new[] { "1000000000000001|P-001", "1000000000000002|P-002" }, TestDb.Rows(db, "select RptNo, ProdCode from R1Head order by RptNo"));
		}
	}
}
