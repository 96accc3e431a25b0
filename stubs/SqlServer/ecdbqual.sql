-- Legacy tables of the ecdbqual database that the Companies Extract queries read,
-- for the SQL Server stand-in (SQLite).
CREATE TABLE tblcrmentreg (
    gidEntRegGUID TEXT NOT NULL,
    strEntName TEXT,
    strEntNIF TEXT,
    bytState INTEGER NOT NULL,
    tmsCreated TEXT,
    tmsChanged TEXT,
    gidEntidadeRegistadoraId TEXT,
    uniCRMAccountId TEXT
);

CREATE TABLE tblinfentities (
    lngEntityId INTEGER NOT NULL PRIMARY KEY,
    gidEntRegGUID TEXT NOT NULL,
    strEntDUNS TEXT,
    strCountryCode TEXT,
    strEntEmail TEXT,
    strEntPhone TEXT,
    strEntFax TEXT,
    strEntMobile TEXT,
    strAdrStreet TEXT,
    strAdrPostalCode TEXT,
    strAdrRegion TEXT,
    strAdrDistrict TEXT,
    strAdrPostalLocal TEXT,
    strEntURL TEXT
);

CREATE TABLE tblinfentCategLNK (
    lngEntityId INTEGER NOT NULL,
    strCategoryId TEXT NOT NULL,
    stampmodif TEXT
);

CREATE TABLE tblinfentProducts (
    lngEntityId INTEGER NOT NULL,
    strProdDesc TEXT
);

CREATE TABLE tblinfentUsualSuppliers (
    lngEntityId INTEGER NOT NULL,
    lngSupplierEntityId INTEGER NOT NULL
);

CREATE TABLE tblinfentACE (
    lngEntityId INTEGER NOT NULL,
    gidEntAderenteId TEXT NOT NULL,
    floWeight REAL NOT NULL
);

CREATE TABLE tblinfentInterests (
    lngEntityId INTEGER NOT NULL,
    strIdentifierKey TEXT NOT NULL,
    strIdentifier TEXT,
    bytIsRegion INTEGER NOT NULL
);
