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
	}
}
