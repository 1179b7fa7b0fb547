-- The report database's fixed tables, in SQLite, with the columns that the library names.
-- Each report definition (RptDesc) names its own header table (DescTab: RptNo, NewFlag and a
-- column per head field) and detail table (DetlTab: RptNo, RowNo, SerialNo, SRowNo, PaperId,
-- TypeId, NewFlag and a column per content field); those are created with the definition.

CREATE TABLE ItemDetl (ItemId TEXT, ChildId TEXT, Code TEXT, Name TEXT, Spec TEXT, Qnty REAL, ItemType INTEGER, Weight REAL, TolWeight REAL, Nh INTEGER);
CREATE TABLE CadBom (BomId TEXT, ItemId TEXT, ChildId TEXT, TolQnty REAL, ParentCode TEXT, ParentName TEXT, Weight REAL, TolWeight REAL, SFlag INTEGER, ParentQnty REAL, nLevel INTEGER, TolPQnty REAL, JianHao TEXT, LayerQnty TEXT, SPath TEXT, ParentJianHao TEXT, ParentNh TEXT);
CREATE TABLE ItemRpt (RptNo TEXT, PaperId TEXT, ProdId TEXT, RptId TEXT);

CREATE TABLE RptSet (attName TEXT, attValue TEXT);
CREATE TABLE RptJianHao (Layer TEXT, Sign TEXT);
CREATE TABLE RptDesc (RptId TEXT, RptType INTEGER, DescTab TEXT, DetlTab TEXT, SerialType INTEGER, ISpaceRow INTEGER, TemplateManner INTEGER, FirstTemplate TEXT, SecondTemplate TEXT, CoverTemplate TEXT);
CREATE TABLE RptCondDesc (ItemId TEXT, Cond TEXT, UserCond TEXT);
CREATE TABLE RptSortDisp (RptId TEXT, SortDisp INTEGER, SortSerial INTEGER, SortCol TEXT, SubSortDisp INTEGER, SubSortCol TEXT);
CREATE TABLE RptFld (RptId TEXT, FldId TEXT, TFlag INTEGER, FieldName TEXT, FldName TEXT, Expression TEXT, QType INTEGER, PType INTEGER, OutCol INTEGER, Type INTEGER, Length INTEGER, DispName TEXT, OrderFld INTEGER, GroupFld INTEGER, SortOrder INTEGER, DisplayOrder INTEGER, DispWidth INTEGER);
CREATE TABLE RptFrom (RptId TEXT, ItemId TEXT, TFlag INTEGER, TabName TEXT);
CREATE TABLE RptTypeDesc (RptId TEXT, TypeId TEXT, TypeName TEXT);
CREATE TABLE RptTypeRela (TypeId TEXT, ChildId TEXT, DispOrder INTEGER);
CREATE TABLE TabShip (Tab1 TEXT, Tab2 TEXT, ConnectString TEXT);

CREATE TABLE MatSort (SortID TEXT, SortName TEXT, SortSign TEXT, RoughExpress1 TEXT, RoughExpress2 TEXT, RoughExpress3 TEXT, RationExpress1 TEXT, RationExpress2 TEXT, RationExpress3 TEXT, AreaExpress1 TEXT, AreaExpress2 TEXT, AreaExpress3 TEXT, MatPExpress TEXT, SpecExpress TEXT, RoughSize TEXT, RoughIndex INTEGER, RationIndex INTEGER, AreaIndex INTEGER);
CREATE TABLE FldMap (DescName TEXT, TabName TEXT, FldName TEXT, MapName TEXT, Type INTEGER, OrderNo INTEGER);
CREATE TABLE FldSplit (SortID TEXT, FldId TEXT, OrderNo INTEGER, Sep TEXT, SepIndex INTEGER, WithHead INTEGER, WithTail INTEGER, MoveHead INTEGER, MoveTail INTEGER, SplitLen INTEGER);
CREATE TABLE Material (MatID TEXT, SortID TEXT, MatName TEXT, MatCode TEXT, Spec1 TEXT, Spec2 TEXT, Spec3 TEXT, Spec4 TEXT, Spec5 TEXT, Spec6 TEXT, Size1 TEXT, Size2 TEXT, Size3 TEXT);

CREATE TABLE ItemDesc (PaperId TEXT, Code TEXT, Name TEXT);
CREATE TABLE ItemFile (ItemId TEXT);
CREATE TABLE Operation (PartID TEXT, GxName TEXT);
CREATE TABLE ProcessPlan (PartID TEXT);
CREATE TABLE PartPrice (ItemId TEXT, Code TEXT, Name TEXT, Spec TEXT);
CREATE TABLE MatDetl (PartID TEXT, MatID TEXT);
CREATE TABLE ItemRegu (ItemId TEXT, ReguNo TEXT, PartCode TEXT, PartName TEXT);
CREATE TABLE GxCost (GxName TEXT);
CREATE TABLE DevCost (DevCode TEXT, DevName TEXT, DevNo TEXT);
