-- ZenvaVex database schema (MariaDB). Applied statement by statement on an empty or existing
-- database; every statement can run again. Columns are named table + field, every table has
-- TableGUID (CHAR(36) primary key) and TableLastModifiedTime (DATETIME).

-- core: settings
CREATE TABLE IF NOT EXISTS OfficeSettings (
    OfficeSettingsGUID CHAR(36) NOT NULL PRIMARY KEY,
    OfficeSettingsLastModifiedTime DATETIME NULL,
    OfficeSettingsName VARCHAR(100) NOT NULL,
    OfficeSettingsLegalEntityGUID CHAR(36) NULL,
    OfficeSettingsValue LONGTEXT NULL,
    KEY IX_OfficeSettingsName (OfficeSettingsName)
);

CREATE TABLE IF NOT EXISTS LocalSettings (
    LocalSettingsGUID CHAR(36) NOT NULL PRIMARY KEY,
    LocalSettingsLastModifiedTime DATETIME NULL,
    LocalSettingsName VARCHAR(100) NOT NULL,
    LocalSettingsUserName VARCHAR(100) NOT NULL,
    LocalSettingsMachineName VARCHAR(100) NOT NULL,
    LocalSettingsValue LONGTEXT NULL,
    KEY IX_LocalSettingsName (LocalSettingsName, LocalSettingsUserName)
);

CREATE TABLE IF NOT EXISTS EmployeeSettings (
    EmployeeSettingsGUID CHAR(36) NOT NULL PRIMARY KEY,
    EmployeeSettingsLastModifiedTime DATETIME NULL,
    EmployeeSettingsLawyerGUID CHAR(36) NOT NULL,
    EmployeeSettingsName VARCHAR(100) NOT NULL,
    EmployeeSettingsValue LONGTEXT NULL,
    KEY IX_EmployeeSettingsLawyer (EmployeeSettingsLawyerGUID, EmployeeSettingsName)
);

CREATE TABLE IF NOT EXISTS DatabaseVersion (
    DatabaseVersionGUID CHAR(36) NOT NULL PRIMARY KEY,
    DatabaseVersionLastModifiedTime DATETIME NULL,
    DatabaseVersionNumber INT NOT NULL DEFAULT 0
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
