/*
 * Tests the material-category classes against a temporary database that holds the shared Materials
 * rows plus each test's own rows. Manager takes only the Cn of a CSumJet that TestDb has
 * connected. The tests find a category with GetMatSort, then ask that category for a material with
 * GetMaterail, which splits a rough size by the FldSplit rules. The last two tests need no
 * database: they check one CDFldSplit rule on a CDItem, and CDHash's value store.
 */
using System.Linq;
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

		/// <summary>
		/// Each call creates a new database file, so tests share no rows or cached categories.
		/// </summary>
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

			// Worked split of "45#-20x30": Spec1 takes part 1 at '-' to give "45#". Spec2 takes
			// part 2 at '-' ("20x30"), then part 1 at 'x', to give "20". Size1 takes part 2, then
			// part 2, to give "30". The template "Spec1 Spec2" then becomes MatSpec "45# 20".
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

			// MatName 'Round bar' is not one of S1's FldMap fields, yet the same call made twice
			// must still return M1.
			CDMat first = sort.GetMaterail(sort.SortID, "Round bar", "", "45#-20x30", "", out size1, out size2, out size3);
			CDMat second = sort.GetMaterail(sort.SortID, "Round bar", "", "45#-20x30", "", out size1, out size2, out size3);
			Assert.Equal("M1", first.MatID);
			Assert.Equal("M1", second.MatID);
		}

		[Fact]
		public void GetMatSortFindsOneCategoryByNameSignOrMaterialWithItsFieldsAndRules()
		{
			CDMatSortManager manager = Manager("INSERT INTO MatSort (SortID, SortName, SortSign, RoughIndex, RationIndex, AreaIndex) VALUES ('S2', 'Tube', 'TB', 2, 1, 1), ('S3', 'Tube', 'TC', 1, 1, 1);");

			CDMatSort sort = manager.GetMatSort("Steel bar", "", "", "");
			// Fields come in FldMap OrderNo order, each with its count of FldSplit rules: one for
			// Spec1 and two each for Spec2 and Size1.
			Assert.Equal(new[] { "Spec1:1", "Spec2:2", "Size1:2" }, sort.mMatSortAttribs.Cast<CDItem>().Select(f => f.FldName + ":" + f.GetSplitItemCount()));
			// A repeat lookup, whether by name or by sign SB, returns the same instance.
			Assert.Same(sort, manager.GetMatSort("Steel bar", "", "", ""));
			Assert.Same(sort, manager.GetMatSort("", "SB", "", ""));
			// A MatCode resolves through the Material row to its category S1.
			Assert.Equal("S1", manager.GetMatSort("", "", "", "RB-45").SortID);
			// Two categories are named Tube, so the name alone gives null, while sign TB picks S2
			// alone. With every criterion empty the result is also null.
			Assert.Null(manager.GetMatSort("Tube", "", "", ""));
			Assert.Equal("Tube", manager.GetMatSort("", "TB", "", "").SortName);
			Assert.Null(manager.GetMatSort("", "", "", ""));
		}

		[Fact]
		public void GetMatCalExpressReadsTheMatRow()
		{
			// GetMatCalExpress returns 1 and copies the four expressions from the MatSort row with
			// SortID 'MAT'. The empty RationExpress3 comes back as "".
			CDMatSortManager manager = Manager("INSERT INTO MatSort (SortID, RationExpress1, RationExpress2, RationExpress3, MatPExpress) VALUES ('MAT', 'W/R', 'W/R*1.1', '', 'Spec1');");

			Assert.Equal(1, manager.GetMatCalExpress());
			Assert.Equal(new[] { "W/R", "W/R*1.1", "", "Spec1" }, new[] { manager.RationExpress1, manager.RationExpress2, manager.RationExpress3, manager.MatPExpress });
		}

		[Fact]
		public void GetMaterailGivesNullWithoutCriteriaForTwoRowsAndForASizeItCannotSplit()
		{
			CDMatSort sort = Manager("INSERT INTO Material (MatID, SortID, MatName, Spec1, Spec2) VALUES ('M2', 'S1', 'Flat bar', '45#', '20');").GetMatSort("Steel bar", "", "", "");
			string size1, size2, size3;

			// A new CDMatSort with no fields or rules finds nothing.
			Assert.Null(new CDMatSort().GetMaterail("S1", "", "", "45#-20x30", "", out size1, out size2, out size3));
			// With no name, M1 and M2 both match specs "45#" and "20", so the result is null.
			Assert.Null(sort.GetMaterail(sort.SortID, "", "", "45#-20x30", "", out size1, out size2, out size3));
			// "45#" has no '-' to give a second part, so Spec2 cannot be split and no material is
			// returned.
			Assert.Null(sort.GetMaterail(sort.SortID, "Round bar", "", "45#", "", out size1, out size2, out size3));
		}

		/// <summary>
		/// Sep and SepIndex take the 1-based part after splitting. WithHead and WithTail keep that
		/// many leading or trailing characters, and MoveHead and MoveTail drop that many. Ret is 1
		/// when the rule changed the value and 0 when it came back whole: part 3 of two parts, 7 of
		/// 6 characters, dropping all 6, no rule set, or an empty value.
		/// </summary>
		[Theory]
		[InlineData("-", 2, 0, 0, 0, 0, "45#-20x30", "20x30", 1)]
		[InlineData("-", 3, 0, 0, 0, 0, "45#-20x30", "45#-20x30", 0)]
		[InlineData("", 0, 3, 0, 0, 0, "ABC123", "ABC", 1)]
		[InlineData("", 0, 7, 0, 0, 0, "ABC123", "ABC123", 0)]
		[InlineData("", 0, 0, 3, 0, 0, "ABC123", "123", 1)]
		[InlineData("", 0, 0, 0, 2, 0, "ABC123", "C123", 1)]
		[InlineData("", 0, 0, 0, 6, 0, "ABC123", "ABC123", 0)]
		[InlineData("", 0, 0, 0, 0, 2, "ABC123", "ABC1", 1)]
		[InlineData("", 0, 0, 0, 0, 0, "ABC123", "ABC123", 0)]
		[InlineData("-", 1, 0, 0, 0, 0, "", "", 0)]
		public void GetSplitValueAppliesTheRule(string sep, int sepIndex, int withHead, int withTail, int moveHead, int moveTail, string value, string expected, int expectedRet)
		{
			CDItem item = new CDItem();
			CDFldSplit rule = new CDFldSplit();
			rule.Sep = sep;
			rule.SepIndex = sepIndex;
			rule.WithHead = withHead;
			rule.WithTail = withTail;
			rule.MoveHead = moveHead;
			rule.MoveTail = moveTail;
			item.mFldSplits.Add(rule);
			int ret;

			Assert.Equal(expected, item.GetSplitValue(value, out ret));
			Assert.Equal(expectedRet, ret);
		}

		[Fact]
		public void CDHashSetsAppendsSumsClearsAndLooksUp()
		{
			CDHash hash = new CDHash();
			// Two fields, keyed F1 and F2, are reached by their column names Code and Qnty.
			hash.Add("F1", "ItemDetl.Code", "Code", 1, 0, 1, 0, 1, 0, 0, "", "", 0, "");
			hash.Add("F2", "CadBom.TolQnty", "Qnty", 1, 0, 1, 2, 2, 0, 0, "", "", 0, "");

			// SetValue returns 1 for a known column and 0 for an unknown one. For Code it doubles
			// single quotes, and SetMValue appends the same way ("O''Neil" + "''s"). Qnty keeps
			// "2'" unchanged.
			Assert.Equal(1, hash.SetValue("Code", "O'Neil"));
			Assert.Equal("O''Neil", hash.GetValue("Code"));
			Assert.Equal(0, hash.SetValue("Name", "x"));
			Assert.Equal(1, hash.SetMValue("Code", "'s"));
			Assert.Equal("O''Neil''s", hash.GetValue("Code"));
			hash.SetValue("Qnty", "2'");
			Assert.Equal("2'", hash.GetValue("Qnty"));

			// SetSGValue returns 1 for both fields, but only Qnty accumulates: 1.5 + 2 = 3.5,
			// while F1 stays at 0.
			Assert.Equal(1, hash.SetSGValue("Qnty", "1.5"));
			Assert.Equal(1, hash.SetSGValue("Qnty", "2"));
			Assert.Equal(1, hash.SetSGValue("Code", "3"));
			Assert.Equal(new[] { 0, 3.5 }, new[] { hash.GetFldItem("F1").SGValue, hash.GetFldItem("F2").SGValue });

			// Init empties the values but keeps each flag and the accumulated 3.5.
			hash.Init();
			Assert.Equal("", hash.GetValue("Code"));
			Assert.Equal(1, hash.GetFldItem("F1").flag);
			Assert.Equal(3.5, hash.GetFldItem("F2").SGValue);

			// GetColName maps a field expression to its column name, and gives "" when the
			// expression is unknown.
			Assert.Equal("Qnty", hash.GetColName("CadBom.TolQnty"));
			Assert.Equal("", hash.GetColName("ItemDetl.Name"));
		}
	}
}
