-- The Android client's database (GalroNix/Data.db on the device), as 001 reads and writes it, with two goods.
create table Units(IDNOM bigint, UnitBarcode nvarchar(256), Coef int);
create table Nomenclature(ID integer primary key, Barcode nvarchar(256), Name nvarchar(200), Price numeric, NomenclatureCode nvarchar(20), IsMarked bit null, NameUpper nvarchar(200), NomenclatureCodeUpper nvarchar(20));
create table Documents(ID integer primary key, IDNOM bigint, Total numeric, DocNum nvarchar(200), CreatedOnTSD bit, AllowSurplus bit null, RowNumber nvarchar(200) null, Price numeric null);
create table Events(ID integer primary key, IDDOC bigint, IDNOM bigint, IdDocSerial bigint null, TimeStamp datetime, IDCELL bigint null, Quantity numeric, Serial nvarchar(256) null, Price numeric null);
create table WeightcodeMasks(Mask nvarchar(256));
create table Cells(ID integer primary key, Name nvarchar(20), CellBarcode nvarchar(200));
create table DocumentHeads(DocNum nvarchar(200) primary key, AllowNewRows bit not null, AllowSurplus bit null);
create table Photos(ID integer primary key, Comments nvarchar(256), ItemBarcode nvarchar(256), ItemCode nvarchar(20));
create table PhotoChunks(PhotoID bigint, Number int, Data blob);
create table DocumentSerials(Id integer primary key, IdDoc int, Serial nvarchar(256));
insert into Nomenclature(Barcode, Name, Price, NomenclatureCode) values('4600000000017', 'Молоко', 50, 'M1');
insert into Nomenclature(Barcode, Name, Price, NomenclatureCode) values('4600000000031', 'Кефир', 45, 'K1');
