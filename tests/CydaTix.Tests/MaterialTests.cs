using Xunit;

namespace CydaTix.Tests
{
	public class MaterialTests
	{
		// Category S1 'Steel bar' splits a rough size such as "45#-20x30" into Spec1 "45#", Spec2 "20"
		// and Size1 "30".
		const string Materials = @"
			INSERT INTO MatSort (SortID, SortName, SortSign, RoughIndex, RationIndex, AreaIndex) VALUES ('S1', 'Steel bar', 'SB', 1, 1, 1);
			INSERT INTO FldMap (DescName, TabName, FldName, MapName, Type, OrderNo) VALUES
				('S1', 'Material', 'Spec1', 'Grade', 0, 1), ('S1', 'Material', 'Spec2', 'Width', 0, 2), ('S1', 'Material', 'Size1', 'Length', 0, 3);
			INSERT INTO FldSplit (SortID, FldId, OrderNo, Sep, SepIndex) VALUES
				('S1', 'Spec1', 1, '-', 1), ('S1', 'Spec2', 1, '-', 2), ('S1', 'Spec2', 2, 'x', 1), ('S1', 'Size1', 1, '-', 2), ('S1', 'Size1', 2, 'x', 2);
			INSERT INTO Material (MatID, SortID, MatName, MatCode, Spec1, Spec2) VALUES ('M1', 'S1', 'Round bar', 'RB-45', '45#', '20');";

		static CDMatSortManager Manager(string rows)
		{
			CDMatSortManager manager = new CDMatSortManager();
			manager.Cn = TestDb.Connect(TestDb.Create(Materials + rows)).Cn;
			return manager;
		}

		[Fact]
		public void GetMaterailFindsSplitsAndFillsTheSpecTemplate()
		{
			CDMatSort sort = Manager("").GetMatSort("Steel bar", "", "", "");
			string size1, size2, size3;

			CDMat mat = sort.GetMaterail(sort.SortID, "", "", "45#-20x30", "Spec1 Spec2", out size1, out size2, out size3);
			Assert.Equal("M1", mat.MatID);
			Assert.Equal("45# 20", mat.MatSpec);
			Assert.Equal("30", size1);
			Assert.Equal("20", mat.mAttribList["Spec2"]);
		}

		[Fact]
		public void GetMaterailFindsTheSameMaterialAgainWhenNameIsNotACategoryField()
		{
			CDMatSort sort = Manager("").GetMatSort("Steel bar", "", "", "");
			string size1, size2, size3;

			CDMat first = sort.GetMaterail(sort.SortID, "Round bar", "", "45#-20x30", "", out size1, out size2, out size3);
			CDMat second = sort.GetMaterail(sort.SortID, "Round bar", "", "45#-20x30", "", out size1, out size2, out size3);
			Assert.Equal("M1", first.MatID);
			Assert.Equal("M1", second.MatID);
		}
	}
}
