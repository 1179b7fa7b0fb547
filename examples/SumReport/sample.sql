-- A small product P1 of three levels: P1 holds 2 A1 and 4 B1; each A1 holds 1 C1 and 3 B1, so B1,
-- used in two assemblies, totals 10. Report R1 lists code, name and total quantity of every item,
-- with the product code in its header.
INSERT INTO ItemDetl (ItemId, ChildId, Code, Name, Qnty, ItemType, Weight, Nh) VALUES
	('0', 'P1', 'P-001', 'Gear pump', 1, 1, 0, 1),
	('P1', 'A1', 'A-01', 'Housing asm', 2, 2, 5, 1),
	('P1', 'B1', 'B-01', 'Bolt M8', 4, 3, 0.1, 2),
	('A1', 'C1', 'C-01', 'Cover', 1, 3, 2, 1),
	('A1', 'B1', 'B-01', 'Bolt M8', 3, 3, 0.1, 2);

INSERT INTO RptDesc (RptId, RptType, DescTab, DetlTab, SerialType, ISpaceRow, TemplateManner, FirstTemplate, SecondTemplate, CoverTemplate)
	VALUES ('R1', 1, 'R1Head', 'R1Detl', 1, 0, 1, 'Parts.rpt', '', '');
INSERT INTO RptFld (RptId, FldId, TFlag, FldName, Expression, QType, PType, OutCol, Type, Length, DispName, OrderFld, GroupFld, SortOrder, DisplayOrder, DispWidth) VALUES
	('R1', 'F1', 1, 'PartCode', 'ItemDetl.Code', 1, 0, 1, 0, 20, '', 1, 0, 0, 1, 20),
	('R1', 'F2', 1, 'PartName', 'ItemDetl.Name', 1, 0, 1, 0, 40, '', 2, 0, 0, 2, 40),
	('R1', 'F3', 1, 'Qnty', 'CadBom.TolQnty', 1, 0, 1, 2, 10, '', 3, 0, 0, 3, 10),
	('R1', 'F4', 0, 'ProdCode', 'ItemDetl.Code', 1, 0, 1, 0, 20, '', 1, 0, 0, 1, 20);
INSERT INTO RptFrom (RptId, ItemId, TFlag, TabName) VALUES
	('R1', 'F1', 1, 'ItemDetl'),
	('R1', 'F3', 1, 'CadBom'),
	('R1', 'F4', 0, 'ItemDetl');
CREATE TABLE R1Head (RptNo TEXT, NewFlag INTEGER, ProdCode TEXT);
CREATE TABLE R1Detl (RptNo TEXT, RowNo INTEGER, SerialNo TEXT, SRowNo INTEGER, PaperId TEXT, TypeId TEXT, NewFlag INTEGER, PartCode TEXT, PartName TEXT, Qnty REAL);
