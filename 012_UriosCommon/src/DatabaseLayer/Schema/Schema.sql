-- ZenvaVex database schema (MariaDB). Applied statement by statement on an empty or existing
-- database; every statement can run again. Columns are named table + field, every table has
-- TableGUID (CHAR(36) primary key) and TableLastModifiedTime (DATETIME).

-- core: settings
CREATE TABLE IF NOT EXISTS OfficeConfiguration (
    OfficeConfigurationGUID CHAR(36) NOT NULL PRIMARY KEY,
    OfficeConfigurationLastModifiedTime DATETIME NULL,
    OfficeConfigurationKey VARCHAR(150) NOT NULL,
    OfficeConfigurationValue LONGTEXT NULL,
    UNIQUE KEY IX_OfficeConfigurationKey (OfficeConfigurationKey)
);

CREATE TABLE IF NOT EXISTS LocalConfiguration (
    LocalConfigurationGUID CHAR(36) NOT NULL PRIMARY KEY,
    LocalConfigurationLastModifiedTime DATETIME NULL,
    LocalConfigurationKey VARCHAR(150) NOT NULL,
    LocalConfigurationUserName VARCHAR(100) NOT NULL,
    LocalConfigurationMachineName VARCHAR(100) NOT NULL,
    LocalConfigurationValue LONGTEXT NULL,
    UNIQUE KEY IX_LocalConfigurationKey (LocalConfigurationUserName, LocalConfigurationMachineName, LocalConfigurationKey)
);

-- core: employees
CREATE TABLE IF NOT EXISTS Lawyers (
    LawyersGUID CHAR(36) NOT NULL PRIMARY KEY,
    LawyersLastModifiedTime DATETIME NULL,
    LawyersName VARCHAR(200) NULL,
    LawyersCode VARCHAR(20) NULL,
    LawyersInitials VARCHAR(50) NULL,
    LawyersFirstName VARCHAR(100) NULL,
    LawyersLastName VARCHAR(100) NULL,
    LawyersEmail VARCHAR(200) NULL,
    LawyersPhoneNumber VARCHAR(50) NULL,
    LawyersDateFirstOath DATE NULL,
    LawyersKCode VARCHAR(20) NULL,
    LawyersACode VARCHAR(20) NULL,
    LawyersIsFaillissementsmedewerker TINYINT(1) NOT NULL DEFAULT 0,
    LawyersUserRights INT NOT NULL DEFAULT 0,
    LawyersRoleGUID CHAR(36) NULL,
    LawyersPasswordHash VARCHAR(200) NULL,
    LawyersPasswordSalt VARCHAR(100) NULL,
    LawyersIsActive TINYINT(1) NOT NULL DEFAULT 1,
    LawyersIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_LawyersCode (LawyersCode)
);

-- core: licences (signed licence files, shared by every workstation)
CREATE TABLE IF NOT EXISTS Licenses (
    LicensesGUID CHAR(36) NOT NULL PRIMARY KEY,
    LicensesLastModifiedTime DATETIME NULL,
    LicensesXml LONGTEXT NOT NULL
);

-- core: employees' Recofa experience factors
CREATE TABLE IF NOT EXISTS RecofaFactors (
    RecofaFactorsGUID CHAR(36) NOT NULL PRIMARY KEY,
    RecofaFactorsLastModifiedTime DATETIME NULL,
    RecofaFactorsLawyerGUID CHAR(36) NOT NULL,
    RecofaFactorsStartDate DATE NOT NULL,
    RecofaFactorsFactor DECIMAL(6,2) NOT NULL DEFAULT 1,
    RecofaFactorsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_RecofaFactorsLawyer (RecofaFactorsLawyerGUID)
);

-- core: VAT codes of the accounting package, per legal entity (office, lawyer or company) and rate
CREATE TABLE IF NOT EXISTS VatCodes (
    VatCodesGUID CHAR(36) NOT NULL PRIMARY KEY,
    VatCodesLastModifiedTime DATETIME NULL,
    VatCodesLegalEntityGUID CHAR(36) NOT NULL,
    VatCodesPercentage DECIMAL(6,4) NOT NULL,
    VatCodesCode VARCHAR(20) NULL,
    KEY IX_VatCodesLegalEntity (VatCodesLegalEntityGUID)
);
