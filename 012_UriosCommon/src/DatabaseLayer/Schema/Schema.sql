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

-- relations and cases: relations (clients), contact persons, contact information, addresses
CREATE TABLE IF NOT EXISTS Clients (
    ClientsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ClientsLastModifiedTime DATETIME NULL,
    ClientsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ClientsNumber VARCHAR(50) NULL,
    ClientsType INT NOT NULL DEFAULT 0,
    ClientsRelationType INT NOT NULL DEFAULT 0,
    ClientsCompanyName VARCHAR(255) NULL,
    ClientsCompanyNamePrefix VARCHAR(100) NULL,
    ClientsInitials VARCHAR(50) NULL,
    ClientsFirstName VARCHAR(150) NULL,
    ClientsCallName VARCHAR(100) NULL,
    ClientsLastnamePrefix VARCHAR(50) NULL,
    ClientsLastname VARCHAR(150) NULL,
    ClientsSex INT NOT NULL DEFAULT 0,
    ClientsBirthDate DATE NULL,
    ClientsSocialSecurityNumber VARCHAR(50) NULL,
    ClientsAlienNumber VARCHAR(50) NULL,
    ClientsAddressHead VARCHAR(500) NULL,
    ClientsAddress VARCHAR(255) NULL,
    ClientsHouseNumber VARCHAR(50) NULL,
    ClientsPostalCode VARCHAR(20) NULL,
    ClientsCity VARCHAR(150) NULL,
    ClientsState VARCHAR(150) NULL,
    ClientsCountry VARCHAR(100) NULL,
    ClientsTradeRegisterNumber VARCHAR(50) NULL,
    ClientsVatNumber VARCHAR(50) NULL,
    ClientsOinGovernmentNumber VARCHAR(50) NULL,
    ClientsCategaryGUID CHAR(36) NULL,
    ClientsMemo LONGTEXT NULL,
    ClientsLanguage INT NOT NULL DEFAULT 0,
    ClientsNoVat TINYINT(1) NOT NULL DEFAULT 0,
    ClientsOutsideEU TINYINT(1) NOT NULL DEFAULT 0,
    ClientsSendPdfInvoice TINYINT(1) NOT NULL DEFAULT 0,
    ClientsUseEconnect TINYINT(1) NOT NULL DEFAULT 0,
    ClientsUseLedes TINYINT(1) NOT NULL DEFAULT 0,
    ClientsBillingEmailAddress VARCHAR(255) NULL,
    ClientsBillingCCEmailAddress VARCHAR(255) NULL,
    ClientsBillingBCCEmailAddress VARCHAR(255) NULL,
    ClientsEconnectRecipient VARCHAR(255) NULL,
    KEY IX_ClientsNumber (ClientsNumber)
);

CREATE TABLE IF NOT EXISTS ContactPersons (
    ContactPersonsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ContactPersonsLastModifiedTime DATETIME NULL,
    ContactPersonsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ContactPersonsClientGUID CHAR(36) NULL,
    ContactPersonsBusinessUnit VARCHAR(255) NULL,
    ContactPersonsInitials VARCHAR(50) NULL,
    ContactPersonsFirstName VARCHAR(150) NULL,
    ContactPersonsCallName VARCHAR(100) NULL,
    ContactPersonsLastnamePrefix VARCHAR(50) NULL,
    ContactPersonsLastname VARCHAR(150) NULL,
    ContactPersonsSex INT NOT NULL DEFAULT 0,
    KEY IX_ContactPersonsClient (ContactPersonsClientGUID)
);

CREATE TABLE IF NOT EXISTS ContactInformation (
    ContactInformationGUID CHAR(36) NOT NULL PRIMARY KEY,
    ContactInformationLastModifiedTime DATETIME NULL,
    ContactInformationIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ContactInformationClientGUID CHAR(36) NULL,
    ContactInformationContactPersonGUID CHAR(36) NULL,
    ContactInformationType TINYINT NOT NULL DEFAULT 0,
    ContactInformationData VARCHAR(255) NULL,
    KEY IX_ContactInformationClient (ContactInformationClientGUID),
    KEY IX_ContactInformationContactPerson (ContactInformationContactPersonGUID)
);

CREATE TABLE IF NOT EXISTS ExtraAddresses (
    ExtraAddressesGUID CHAR(36) NOT NULL PRIMARY KEY,
    ExtraAddressesLastModifiedTime DATETIME NULL,
    ExtraAddressesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ExtraAddressesClientGUID CHAR(36) NULL,
    ExtraAddressesAddressHead VARCHAR(500) NULL,
    ExtraAddressesAddress VARCHAR(255) NULL,
    ExtraAddressesHouseNumber VARCHAR(50) NULL,
    ExtraAddressesPostalCode VARCHAR(20) NULL,
    ExtraAddressesCity VARCHAR(150) NULL,
    ExtraAddressesState VARCHAR(150) NULL,
    ExtraAddressesCountry VARCHAR(100) NULL,
    ExtraAddressesIsMailingAddress TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_ExtraAddressesClient (ExtraAddressesClientGUID)
);

CREATE TABLE IF NOT EXISTS WwftDocuments (
    WwftDocumentsGUID CHAR(36) NOT NULL PRIMARY KEY,
    WwftDocumentsLastModifiedTime DATETIME NULL,
    WwftDocumentsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    WwftDocumentsClientGUID CHAR(36) NULL,
    WwftDocumentsType TINYINT NOT NULL DEFAULT 0,
    WwftDocumentsDate DATE NULL,
    WwftDocumentsFileName VARCHAR(500) NULL,
    KEY IX_WwftDocumentsClient (WwftDocumentsClientGUID)
);

CREATE TABLE IF NOT EXISTS ClientIdentifications (
    ClientIdentificationsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ClientIdentificationsLastModifiedTime DATETIME NULL,
    ClientIdentificationsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ClientIdentificationsClientGUID CHAR(36) NULL,
    ClientIdentificationsType INT NOT NULL DEFAULT 0,
    ClientIdentificationsDate DATE NULL,
    ClientIdentificationsFields LONGTEXT NULL,
    KEY IX_ClientIdentificationsClient (ClientIdentificationsClientGUID)
);

CREATE TABLE IF NOT EXISTS ClientCategaries (
    ClientCategariesGUID CHAR(36) NOT NULL PRIMARY KEY,
    ClientCategariesLastModifiedTime DATETIME NULL,
    ClientCategariesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ClientCategariesName VARCHAR(100) NULL
);

-- relations and cases: cases, parties (CaseForClient) and roles, case categories, companies
CREATE TABLE IF NOT EXISTS Cases (
    CasesGUID CHAR(36) NOT NULL PRIMARY KEY,
    CasesLastModifiedTime DATETIME NULL,
    CasesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CasesNumber VARCHAR(50) NULL,
    CasesName VARCHAR(255) NULL,
    CasesType INT NOT NULL DEFAULT 0,
    CasesPhase INT NOT NULL DEFAULT 0,
    CasesCreationDate DATE NULL,
    CasesArchiveNumber VARCHAR(50) NULL,
    CasesProsecutionNumber VARCHAR(100) NULL,
    CasesProcedureNumber VARCHAR(100) NULL,
    CasesInsolvencyNumber VARCHAR(100) NULL,
    CasesMemo LONGTEXT NULL,
    CasesDefaultLawyerGUID CHAR(36) NULL,
    CasesCompanyGUID CHAR(36) NULL,
    CasesCategaryGUID CHAR(36) NULL,
    CasesFeePolicyGUID CHAR(36) NULL,
    CasesFixedfee DECIMAL(18,2) NOT NULL DEFAULT 0,
    CasesIsProDeo TINYINT NOT NULL DEFAULT 2,
    CasesBillSeparately TINYINT(1) NOT NULL DEFAULT 0,
    CasesShowForPeriodBilling TINYINT(1) NOT NULL DEFAULT 0,
    CasesWwft TINYINT(1) NOT NULL DEFAULT 0,
    CasesStartDateSubscription DATE NULL,
    CasesDocumentsFolder VARCHAR(500) NULL,
    CasesCourt VARCHAR(150) NULL,
    CasesRechterCommissaris VARCHAR(150) NULL,
    CasesVerdictDate DATE NULL,
    CasesBoedelActief DECIMAL(18,2) NOT NULL DEFAULT 0,
    CasesBeschikbaarBoedelactief DECIMAL(18,2) NOT NULL DEFAULT 0,
    CasesBoedelFactor DECIMAL(10,4) NOT NULL DEFAULT 1,
    KEY IX_CasesNumber (CasesNumber),
    KEY IX_CasesArchiveNumber (CasesArchiveNumber)
);

CREATE TABLE IF NOT EXISTS CaseForClient (
    CaseForClientGUID CHAR(36) NOT NULL PRIMARY KEY,
    CaseForClientLastModifiedTime DATETIME NULL,
    CaseForClientIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CaseForClientCaseGUID CHAR(36) NOT NULL,
    CaseForClientClientGUID CHAR(36) NULL,
    CaseForClientContactPersonGUID CHAR(36) NULL,
    CaseForClientRole INT NOT NULL DEFAULT 0,
    CaseForClientPercentage DECIMAL(12,6) NOT NULL DEFAULT 0,
    CaseForClientProDeo TINYINT NOT NULL DEFAULT 2,
    CaseForClientYourReference VARCHAR(200) NULL,
    KEY IX_CaseForClientCase (CaseForClientCaseGUID),
    KEY IX_CaseForClientClient (CaseForClientClientGUID)
);

CREATE TABLE IF NOT EXISTS Roles (
    RolesGUID CHAR(36) NOT NULL PRIMARY KEY,
    RolesLastModifiedTime DATETIME NULL,
    RolesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    RolesNumber INT NOT NULL DEFAULT 0,
    RolesName VARCHAR(100) NULL,
    RolesCode VARCHAR(20) NULL,
    KEY IX_RolesNumber (RolesNumber)
);

CREATE TABLE IF NOT EXISTS Categaries (
    CategariesGUID CHAR(36) NOT NULL PRIMARY KEY,
    CategariesLastModifiedTime DATETIME NULL,
    CategariesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CategariesName VARCHAR(100) NULL
);

CREATE TABLE IF NOT EXISTS Companies (
    CompaniesGUID CHAR(36) NOT NULL PRIMARY KEY,
    CompaniesLastModifiedTime DATETIME NULL,
    CompaniesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CompaniesCompanyCode VARCHAR(50) NULL,
    CompaniesCompanyName VARCHAR(255) NULL,
    CompaniesVatNumber VARCHAR(50) NULL,
    CompaniesBankAccount1 VARCHAR(50) NULL,
    CompaniesBankAccount2 VARCHAR(50) NULL
);

CREATE TABLE IF NOT EXISTS LegalAid (
    LegalAidGUID CHAR(36) NOT NULL PRIMARY KEY,
    LegalAidLastModifiedTime DATETIME NULL,
    LegalAidIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    LegalAidCaseGUID CHAR(36) NULL,
    LegalAidNumber VARCHAR(50) NULL,
    LegalAidApplicationDate DATE NULL,
    LegalAidDecisionsDate DATE NULL,
    LegalAidDecision INT NOT NULL DEFAULT 0,
    LegalAidLawArea INT NOT NULL DEFAULT 0,
    LegalAidStatus INT NOT NULL DEFAULT 0,
    LegalAidDescription VARCHAR(500) NULL,
    LegalAidClientsContribution DECIMAL(18,2) NOT NULL DEFAULT 0,
    LegalAidTotalFee DECIMAL(18,2) NOT NULL DEFAULT 0,
    LegalAidInvoiceDate DATE NULL,
    KEY IX_LegalAidCase (LegalAidCaseGUID)
);

CREATE TABLE IF NOT EXISTS IncassoClaims (
    IncassoClaimsGUID CHAR(36) NOT NULL PRIMARY KEY,
    IncassoClaimsLastModifiedTime DATETIME NULL,
    IncassoClaimsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    IncassoClaimsCaseGUID CHAR(36) NULL,
    IncassoClaimsClientGUID CHAR(36) NULL,
    IncassoClaimsDate DATE NULL,
    IncassoClaimsInvoiceNumber VARCHAR(100) NULL,
    IncassoClaimsDescription VARCHAR(500) NULL,
    IncassoClaimsAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    IncassoClaimsIsPaid TINYINT NOT NULL DEFAULT 0,
    KEY IX_IncassoClaimsCase (IncassoClaimsCaseGUID)
);

CREATE TABLE IF NOT EXISTS Files (
    FilesGUID CHAR(36) NOT NULL PRIMARY KEY,
    FilesLastModifiedTime DATETIME NULL,
    FilesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    FilesKey VARCHAR(255) NULL,
    FilesContent LONGBLOB NULL,
    KEY IX_FilesKey (FilesKey)
);

-- relations and cases: labels of relations and cases
CREATE TABLE IF NOT EXISTS Tags (
    TagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    TagsLastModifiedTime DATETIME NULL,
    TagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    TagsCode VARCHAR(50) NULL,
    TagsColor INT NOT NULL DEFAULT 0
);
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForRelations TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForCases TINYINT(1) NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS ClientTags (
    ClientTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ClientTagsLastModifiedTime DATETIME NULL,
    ClientTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ClientTagsClientGUID CHAR(36) NOT NULL,
    ClientTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_ClientTagsClient (ClientTagsClientGUID)
);

CREATE TABLE IF NOT EXISTS CaseTags (
    CaseTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    CaseTagsLastModifiedTime DATETIME NULL,
    CaseTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    CaseTagsCaseGUID CHAR(36) NOT NULL,
    CaseTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_CaseTagsCase (CaseTagsCaseGUID)
);

-- relations and cases: names and numbers of each client's invoiceable cases (new invoice wizard)
CREATE OR REPLACE VIEW ClientsWithCaseNamesAndNumbers AS
    SELECT CaseForClientClientGUID AS ClientGUID,
           GROUP_CONCAT(CasesName ORDER BY CasesNumber, CasesName SEPARATOR ', ') AS CaseNames,
           GROUP_CONCAT(IFNULL(CasesNumber, '') ORDER BY CasesNumber, CasesName SEPARATOR ', ') AS CaseNumbers
    FROM CaseForClient INNER JOIN Cases ON CaseForClientCaseGUID = CasesGUID
    WHERE CaseForClientIsDeleted = 0 AND CasesIsDeleted = 0 AND CasesPhase = 0 AND CasesBillSeparately = 0
    GROUP BY CaseForClientClientGUID;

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

-- invoicing: fee policies with their hour rates, and office-cost percentages (a row without fee policy is the default)
CREATE TABLE IF NOT EXISTS FeePolicies (
    FeePoliciesGUID CHAR(36) NOT NULL PRIMARY KEY,
    FeePoliciesLastModifiedTime DATETIME NULL,
    FeePoliciesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    FeePoliciesName VARCHAR(100) NULL,
    FeePoliciesType INT NOT NULL DEFAULT 0,
    FeePoliciesDefaultAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    FeePoliciesOfficeCosts TINYINT(1) NOT NULL DEFAULT 0,
    FeePoliciesReductionRate DECIMAL(12,6) NOT NULL DEFAULT 0,
    FeePoliciesBundleMinutes INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS HourRates (
    HourRatesGUID CHAR(36) NOT NULL PRIMARY KEY,
    HourRatesLastModifiedTime DATETIME NULL,
    HourRatesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    HourRatesFeePolicyGUID CHAR(36) NOT NULL,
    HourRatesEmployeeGUID CHAR(36) NULL,
    HourRatesStartDate DATE NOT NULL,
    HourRatesHourFee DECIMAL(18,2) NOT NULL DEFAULT 0,
    KEY IX_HourRatesFeePolicy (HourRatesFeePolicyGUID)
);

CREATE TABLE IF NOT EXISTS OfficeCosts (
    OfficeCostsGUID CHAR(36) NOT NULL PRIMARY KEY,
    OfficeCostsLastModifiedTime DATETIME NULL,
    OfficeCostsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    OfficeCostsFeePolicyGUID CHAR(36) NULL,
    OfficeCostsStartDate DATE NOT NULL,
    OfficeCostsPercentage DECIMAL(12,6) NOT NULL DEFAULT 0
);

-- invoicing: a database without fee policies gets an hour-fee policy, the office's standard fee policy for new cases
INSERT INTO FeePolicies (FeePoliciesGUID, FeePoliciesLastModifiedTime, FeePoliciesName, FeePoliciesType)
    SELECT '5e7a0000-0000-4000-8000-000000000001', NOW(), 'Standaard', 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM FeePolicies);
INSERT IGNORE INTO OfficeConfiguration (OfficeConfigurationGUID, OfficeConfigurationLastModifiedTime, OfficeConfigurationKey, OfficeConfigurationValue)
    SELECT '5e7a0000-0000-4000-8000-000000000002', NOW(), 'OfficeDefaultFeePolicy', FeePoliciesGUID FROM FeePolicies WHERE FeePoliciesGUID = '5e7a0000-0000-4000-8000-000000000001';

-- invoicing: invoices (concept and final), their lines, billed activities and disbursements, fixed amounts, concept selections
CREATE TABLE IF NOT EXISTS Invoices (
    InvoicesGUID CHAR(36) NOT NULL PRIMARY KEY,
    InvoicesLastModifiedTime DATETIME NULL,
    InvoicesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesIsConcept TINYINT(1) NOT NULL DEFAULT 1,
    InvoicesIsDebet TINYINT(1) NOT NULL DEFAULT 1,
    InvoicesDate DATETIME NULL,
    InvoicesNumber VARCHAR(50) NULL,
    InvoicesClientGUID CHAR(36) NULL,
    InvoicesCaseGUID CHAR(36) NULL,
    InvoicesCompanyGUID CHAR(36) NULL,
    InvoicesEmployeeGUID CHAR(36) NULL,
    InvoicesCreditedInvoiceGUID CHAR(36) NULL,
    InvoicesRecofaRetainerRequestGUID CHAR(36) NULL,
    InvoicesLanguage INT NOT NULL DEFAULT 1,
    InvoicesIsTaxable TINYINT(1) NOT NULL DEFAULT 1,
    InvoicesNoVatOutsideEU TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesAddress TEXT NULL,
    InvoicesCompanyName VARCHAR(255) NULL,
    InvoicesLastName VARCHAR(255) NULL,
    InvoicesConcerning VARCHAR(1000) NULL,
    InvoicesCaseNumbers VARCHAR(1000) NULL,
    InvoicesYourReference VARCHAR(500) NULL,
    InvoicesOurReference VARCHAR(500) NULL,
    InvoicesIntroducingSentence TEXT NULL,
    InvoicesClosingSentence TEXT NULL,
    InvoicesIsDefaultClosingSentence TINYINT(1) NOT NULL DEFAULT 1,
    InvoicesPayWithinDays INT NOT NULL DEFAULT 0,
    InvoicesTotalExclVat DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicesTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicesAmountPaid DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicesIsPaid TINYINT NOT NULL DEFAULT 0,
    InvoicesIsCredited TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesIsUncollectable TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesDoNotRemind TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesLastPaymentDate DATETIME NULL,
    InvoicesLastReminderDate DATETIME NULL,
    InvoicesLastReminderType INT NOT NULL DEFAULT 0,
    InvoicesLastYukiErrorMessage TEXT NULL,
    InvoicesMemo TEXT NULL,
    InvoicesSendingMethod INT NOT NULL DEFAULT 0,
    InvoicesRetainerSettlement INT NOT NULL DEFAULT 0,
    InvoicesShowRetainerSettlement TINYINT(1) NOT NULL DEFAULT 0,
    InvoicesEConnectExternalId VARCHAR(100) NULL,
    InvoicesEConnectConsignmentId VARCHAR(100) NULL,
    KEY IX_InvoicesClient (InvoicesClientGUID),
    KEY IX_InvoicesNumber (InvoicesNumber),
    KEY IX_InvoicesDate (InvoicesDate)
);

CREATE TABLE IF NOT EXISTS InvoiceLines (
    InvoiceLinesGUID CHAR(36) NOT NULL PRIMARY KEY,
    InvoiceLinesLastModifiedTime DATETIME NULL,
    InvoiceLinesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    InvoiceLinesInvoiceGUID CHAR(36) NOT NULL,
    InvoiceLinesOrderNumber INT NOT NULL DEFAULT 0,
    InvoiceLinesType INT NOT NULL DEFAULT 0,
    InvoiceLinesDescription TEXT NULL,
    InvoiceLinesAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoiceLinesVatPercentage DECIMAL(12,8) NOT NULL DEFAULT 0,
    InvoiceLinesRemindInvoiceGUID CHAR(36) NULL,
    InvoiceLinesRetainerGUID CHAR(36) NULL,
    KEY IX_InvoiceLinesInvoice (InvoiceLinesInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS InvoicedActivities (
    InvoicedActivitiesGUID CHAR(36) NOT NULL PRIMARY KEY,
    InvoicedActivitiesLastModifiedTime DATETIME NULL,
    InvoicedActivitiesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    InvoicedActivitiesIsCredited TINYINT(1) NOT NULL DEFAULT 0,
    InvoicedActivitiesInvoiceGUID CHAR(36) NOT NULL,
    InvoicedActivitiesActivityGUID CHAR(36) NULL,
    InvoicedActivitiesCreditedGUID CHAR(36) NULL,
    InvoicedActivitiesCaseGUID CHAR(36) NULL,
    InvoicedActivitiesEmployeeGUID CHAR(36) NULL,
    InvoicedActivitiesDate DATETIME NULL,
    InvoicedActivitiesDescription TEXT NULL,
    InvoicedActivitiesDuration INT NOT NULL DEFAULT 0,
    InvoicedActivitiesHourlyRate DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicedActivitiesRateFactor DECIMAL(12,6) NOT NULL DEFAULT 1,
    InvoicedActivitiesClientFactor DECIMAL(12,6) NOT NULL DEFAULT 1,
    InvoicedActivitiesAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicedActivitiesVatPercentage DECIMAL(12,8) NOT NULL DEFAULT 0,
    InvoicedActivitiesOfficeCostsPercentage DECIMAL(12,6) NOT NULL DEFAULT 0,
    InvoicedActivitiesDayOrder INT NOT NULL DEFAULT 0,
    InvoicedActivitiesDistance INT NOT NULL DEFAULT 0,
    InvoicedActivitiesTravelingCostPerKm DECIMAL(10,4) NOT NULL DEFAULT 0,
    KEY IX_InvoicedActivitiesInvoice (InvoicedActivitiesInvoiceGUID),
    KEY IX_InvoicedActivitiesActivity (InvoicedActivitiesActivityGUID)
);

CREATE TABLE IF NOT EXISTS InvoicedDisbursements (
    InvoicedDisbursementsGUID CHAR(36) NOT NULL PRIMARY KEY,
    InvoicedDisbursementsLastModifiedTime DATETIME NULL,
    InvoicedDisbursementsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    InvoicedDisbursementsIsCredited TINYINT(1) NOT NULL DEFAULT 0,
    InvoicedDisbursementsInvoiceGUID CHAR(36) NOT NULL,
    InvoicedDisbursementsDisbursementGUID CHAR(36) NULL,
    InvoicedDisbursementsCreditedGUID CHAR(36) NULL,
    InvoicedDisbursementsDebetInvoiceGUID CHAR(36) NULL,
    InvoicedDisbursementsCaseGUID CHAR(36) NULL,
    InvoicedDisbursementsDate DATETIME NULL,
    InvoicedDisbursementsDescription TEXT NULL,
    InvoicedDisbursementsAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicedDisbursementsClientFactor DECIMAL(12,6) NOT NULL DEFAULT 1,
    InvoicedDisbursementsInvoicedAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    InvoicedDisbursementsVatPercentage DECIMAL(12,8) NOT NULL DEFAULT 0,
    KEY IX_InvoicedDisbursementsInvoice (InvoicedDisbursementsInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS FixedTurnover (
    FixedTurnoverGUID CHAR(36) NOT NULL PRIMARY KEY,
    FixedTurnoverLastModifiedTime DATETIME NULL,
    FixedTurnoverIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    FixedTurnoverIsCredited TINYINT(1) NOT NULL DEFAULT 0,
    FixedTurnoverInvoiceGUID CHAR(36) NOT NULL,
    FixedTurnoverCaseGUID CHAR(36) NULL,
    FixedTurnoverDebetInvoiceGUID CHAR(36) NULL,
    FixedTurnoverOrderNumber INT NOT NULL DEFAULT 0,
    FixedTurnoverType INT NOT NULL DEFAULT 0,
    FixedTurnoverDescription TEXT NULL,
    FixedTurnoverAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    FixedTurnoverVatPercentage DECIMAL(12,8) NOT NULL DEFAULT 0,
    FixedTurnoverOfficeCostsPercentage DECIMAL(12,6) NOT NULL DEFAULT 0,
    FixedTurnoverDistribution TEXT NULL,
    KEY IX_FixedTurnoverInvoice (FixedTurnoverInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS ConceptInvoiceItems (
    ConceptInvoiceItemsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ConceptInvoiceItemsLastModifiedTime DATETIME NULL,
    ConceptInvoiceItemsInvoiceGUID CHAR(36) NOT NULL,
    ConceptInvoiceItemsKind INT NOT NULL DEFAULT 0,
    ConceptInvoiceItemsItemGUID CHAR(36) NOT NULL,
    KEY IX_ConceptInvoiceItemsInvoice (ConceptInvoiceItemsInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS Emails (
    EmailsGUID CHAR(36) NOT NULL PRIMARY KEY,
    EmailsLastModifiedTime DATETIME NULL,
    EmailsInvoiceGUID CHAR(36) NULL,
    EmailsReminderGUID CHAR(36) NULL,
    EmailsTo VARCHAR(1000) NULL,
    EmailsCC VARCHAR(1000) NULL,
    EmailsBCC VARCHAR(1000) NULL,
    EmailsSubject VARCHAR(500) NULL,
    EmailsBody LONGTEXT NULL,
    EmailsIsBodyHtml TINYINT(1) NOT NULL DEFAULT 0,
    EmailsAttachmentOne VARCHAR(500) NULL,
    EmailsAttachmentTwo VARCHAR(500) NULL,
    EmailsAttachmentThree VARCHAR(500) NULL
);

CREATE TABLE IF NOT EXISTS InvoiceTags (
    InvoiceTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    InvoiceTagsLastModifiedTime DATETIME NULL,
    InvoiceTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    InvoiceTagsInvoiceGUID CHAR(36) NOT NULL,
    InvoiceTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_InvoiceTagsInvoice (InvoiceTagsInvoiceGUID)
);
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForInvoices TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForReminders TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsForEscrowAccount TINYINT(1) NOT NULL DEFAULT 0;

-- payments, reminders, retainers and the escrow account (third-party money)
CREATE TABLE IF NOT EXISTS Payments (
    PaymentsGUID CHAR(36) NOT NULL PRIMARY KEY,
    PaymentsLastModifiedTime DATETIME NULL,
    PaymentsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    PaymentsInvoiceGUID CHAR(36) NOT NULL,
    PaymentsDate DATETIME NULL,
    PaymentsAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    PaymentsType INT NOT NULL DEFAULT 0,
    PaymentsCreditInvoiceGUID CHAR(36) NULL,
    PaymentsCaseGUID CHAR(36) NULL,
    PaymentsMemo TEXT NULL,
    PaymentsIsVisibleOnInvoice TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_PaymentsInvoice (PaymentsInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS Reminders (
    RemindersGUID CHAR(36) NOT NULL PRIMARY KEY,
    RemindersLastModifiedTime DATETIME NULL,
    RemindersIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    RemindersIsConcept TINYINT(1) NOT NULL DEFAULT 1,
    RemindersClientGUID CHAR(36) NULL,
    RemindersDate DATETIME NULL,
    RemindersType INT NOT NULL DEFAULT 1,
    RemindersLanguage INT NOT NULL DEFAULT 1,
    RemindersAddress TEXT NULL,
    RemindersCompanyName VARCHAR(255) NULL,
    RemindersFirstName VARCHAR(100) NULL,
    RemindersInitials VARCHAR(50) NULL,
    RemindersLastNamePrefix VARCHAR(50) NULL,
    RemindersLastName VARCHAR(150) NULL,
    RemindersStreetName VARCHAR(200) NULL,
    RemindersStreetNumber VARCHAR(50) NULL,
    RemindersPostalCode VARCHAR(20) NULL,
    RemindersCity VARCHAR(100) NULL,
    RemindersCountry VARCHAR(100) NULL,
    RemindersConcerning VARCHAR(1000) NULL,
    RemindersOurReference VARCHAR(500) NULL,
    RemindersYourReference VARCHAR(500) NULL,
    RemindersIntroducingSentence TEXT NULL,
    RemindersClosingSentence TEXT NULL,
    RemindersIsDefaultClosingSentence TINYINT(1) NOT NULL DEFAULT 1,
    RemindersInvoicesSum DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersPaymentsSum DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersAdministrationCosts DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersCollectionCosts DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersInterestCosts DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersTotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    RemindersSendingMethod INT NOT NULL DEFAULT 0,
    KEY IX_RemindersClient (RemindersClientGUID)
);

CREATE TABLE IF NOT EXISTS ReminderInvoices (
    ReminderInvoicesGUID CHAR(36) NOT NULL PRIMARY KEY,
    ReminderInvoicesLastModifiedTime DATETIME NULL,
    ReminderInvoicesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ReminderInvoicesReminderGUID CHAR(36) NOT NULL,
    ReminderInvoicesInvoiceGUID CHAR(36) NOT NULL,
    KEY IX_ReminderInvoicesReminder (ReminderInvoicesReminderGUID),
    KEY IX_ReminderInvoicesInvoice (ReminderInvoicesInvoiceGUID)
);

CREATE TABLE IF NOT EXISTS ReminderTags (
    ReminderTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ReminderTagsLastModifiedTime DATETIME NULL,
    ReminderTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ReminderTagsReminderGUID CHAR(36) NOT NULL,
    ReminderTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_ReminderTagsReminder (ReminderTagsReminderGUID)
);

CREATE OR REPLACE VIEW PaidReminders AS
    SELECT ReminderInvoicesReminderGUID AS PaidRemindersRemindersGUID,
           CASE WHEN MIN(InvoicesIsPaid) = 1 THEN 1 WHEN MAX(InvoicesIsPaid) = 1 OR SUM(InvoicesAmountPaid) <> 0 THEN 2 ELSE 0 END AS ReminderIsPaid,
           0 AS PaidRemindersIsDeleted
    FROM ReminderInvoices INNER JOIN Invoices ON ReminderInvoicesInvoiceGUID = InvoicesGUID
    WHERE ReminderInvoicesIsDeleted = 0 AND InvoicesIsDeleted = 0
    GROUP BY ReminderInvoicesReminderGUID;

CREATE TABLE IF NOT EXISTS Retainers (
    RetainersGUID CHAR(36) NOT NULL PRIMARY KEY,
    RetainersLastModifiedTime DATETIME NULL,
    RetainersIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    RetainersIsSettled TINYINT(1) NOT NULL DEFAULT 0,
    RetainersClientGUID CHAR(36) NULL,
    RetainersCaseGUID CHAR(36) NULL,
    RetainersCompanyGUID CHAR(36) NULL,
    RetainersEmployeeGUID CHAR(36) NULL,
    RetainersInvoiceGUID CHAR(36) NULL,
    RetainersDate DATETIME NULL,
    RetainersAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    RetainersAmountLeft DECIMAL(18,2) NOT NULL DEFAULT 0,
    RetainersVat DECIMAL(12,8) NOT NULL DEFAULT 0,
    RetainersOfficeCosts DECIMAL(12,6) NOT NULL DEFAULT 0,
    KEY IX_RetainersClient (RetainersClientGUID)
);

CREATE TABLE IF NOT EXISTS EscrowAccount (
    EscrowAccountGUID CHAR(36) NOT NULL PRIMARY KEY,
    EscrowAccountLastModifiedTime DATETIME NULL,
    EscrowAccountIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    EscrowAccountCaseGUID CHAR(36) NULL,
    EscrowAccountDate DATETIME NULL,
    EscrowAccountDescription TEXT NULL,
    EscrowAccountAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    EscrowAccountPaymentGUID CHAR(36) NULL,
    KEY IX_EscrowAccountCase (EscrowAccountCaseGUID)
);

CREATE TABLE IF NOT EXISTS EscrowAccountTags (
    EscrowAccountTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    EscrowAccountTagsLastModifiedTime DATETIME NULL,
    EscrowAccountTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    EscrowAccountTagsPaymentGUID CHAR(36) NOT NULL,
    EscrowAccountTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_EscrowAccountTagsPayment (EscrowAccountTagsPaymentGUID)
);

-- invoicing: each invoice with the owners (default lawyers) of the cases it bills
CREATE OR REPLACE VIEW InvoicesWithCaseOwner AS
    SELECT InvoicesGUID AS InvoiceGUID, LawyersGUID, LawyersName
    FROM Invoices
    INNER JOIN Cases ON CasesGUID = InvoicesCaseGUID
        OR CasesGUID IN (SELECT InvoicedActivitiesCaseGUID FROM InvoicedActivities WHERE InvoicedActivitiesInvoiceGUID = InvoicesGUID AND InvoicedActivitiesIsDeleted = 0)
        OR CasesGUID IN (SELECT FixedTurnoverCaseGUID FROM FixedTurnover WHERE FixedTurnoverInvoiceGUID = InvoicesGUID AND FixedTurnoverIsDeleted = 0)
    INNER JOIN Lawyers ON LawyersGUID = CasesDefaultLawyerGUID
    WHERE CasesIsDeleted = 0;

-- office administration: labels for every kind of data, own case phases, category descriptions, standard roles 2 to 5 (0 and 1 below)
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsName VARCHAR(200) NULL;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForActivities TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForDisbursements TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE Tags ADD COLUMN IF NOT EXISTS TagsAvailableForDeadlines TINYINT(1) NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS Phases (
    PhasesGUID CHAR(36) NOT NULL PRIMARY KEY,
    PhasesLastModifiedTime DATETIME NULL,
    PhasesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    PhasesNumber INT NOT NULL DEFAULT 0,
    PhasesName VARCHAR(100) NULL,
    KEY IX_PhasesNumber (PhasesNumber)
);

ALTER TABLE ClientCategaries ADD COLUMN IF NOT EXISTS ClientCategariesDescription VARCHAR(200) NULL;
ALTER TABLE Categaries ADD COLUMN IF NOT EXISTS CategariesDescription VARCHAR(200) NULL;

INSERT IGNORE INTO Roles (RolesGUID, RolesNumber, RolesName, RolesCode) VALUES
    ('6f1c0000-0000-4000-8000-000000000002', 2, 'Advocaat wederpartij', 'advocaatwederpartij'),
    ('6f1c0000-0000-4000-8000-000000000003', 3, 'Debiteur', 'debiteur'),
    ('6f1c0000-0000-4000-8000-000000000004', 4, 'Deurwaarder', 'deurwaarder'),
    ('6f1c0000-0000-4000-8000-000000000005', 5, 'Rechtbank', 'rechtbank');

-- time writing, agenda and disbursements: activities with their client shares and labels, time-registration groups
CREATE TABLE IF NOT EXISTS Activities (
    ActivitiesGUID CHAR(36) NOT NULL PRIMARY KEY,
    ActivitiesLastModifiedTime DATETIME NULL,
    ActivitiesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ActivitiesCaseGUID CHAR(36) NULL,
    ActivitiesLawyerGUID CHAR(36) NULL,
    ActivitiesTijdschrijfgroepGUID CHAR(36) NULL,
    ActivitiesDate DATE NULL,
    ActivitiesDayOrder INT NOT NULL DEFAULT 0,
    ActivitiesDescription VARCHAR(1000) NULL,
    ActivitiesDuration INT NOT NULL DEFAULT 0,
    ActivitiesRateFactor DECIMAL(10,4) NOT NULL DEFAULT 1,
    ActivitiesIsCanceled TINYINT(1) NOT NULL DEFAULT 0,
    ActivitiesIsBilled DECIMAL(10,6) NOT NULL DEFAULT 0,
    ActivitiesInsolvencyStatus INT NOT NULL DEFAULT 0,
    ActivitiesDestination VARCHAR(255) NULL,
    ActivitiesDistance INT NOT NULL DEFAULT 0,
    ActivitiesMemo LONGTEXT NULL,
    KEY ActivitiesLawyerGUIDIndex (ActivitiesLawyerGUID),
    KEY IX_ActivitiesCase (ActivitiesCaseGUID),
    KEY IX_ActivitiesDate (ActivitiesDate)
);

CREATE TABLE IF NOT EXISTS ActivityForClient (
    ActivityForClientGUID CHAR(36) NOT NULL PRIMARY KEY,
    ActivityForClientLastModifiedTime DATETIME NULL,
    ActivityForClientIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ActivityForClientActivityGUID CHAR(36) NOT NULL,
    ActivityForClientClientGUID CHAR(36) NULL,
    ActivityForClientPercentage DECIMAL(12,6) NOT NULL DEFAULT 0,
    ActivityForClientIsBilled TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_ActivityForClientActivity (ActivityForClientActivityGUID)
);

CREATE TABLE IF NOT EXISTS ActivityTags (
    ActivityTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ActivityTagsLastModifiedTime DATETIME NULL,
    ActivityTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ActivityTagsActivityGUID CHAR(36) NOT NULL,
    ActivityTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_ActivityTagsActivity (ActivityTagsActivityGUID)
);

CREATE TABLE IF NOT EXISTS ActivityAbbreviations (
    ActivityAbbreviationsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ActivityAbbreviationsLastModifiedTime DATETIME NULL,
    ActivityAbbreviationsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ActivityAbbreviationsCode VARCHAR(50) NULL,
    ActivityAbbreviationsName VARCHAR(1000) NULL,
    ActivityAbbreviationsDefaultFactor DECIMAL(10,4) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS Tijdschrijfgroepen (
    TijdschrijfgroepenGUID CHAR(36) NOT NULL PRIMARY KEY,
    TijdschrijfgroepenLastModifiedTime DATETIME NULL,
    TijdschrijfgroepenIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    TijdschrijfgroepenAbbreviation VARCHAR(50) NULL,
    TijdschrijfgroepenName VARCHAR(255) NULL
);

-- time writing, agenda and disbursements: agenda items (appointments and deadlines) with their labels
CREATE TABLE IF NOT EXISTS Deadlines (
    DeadlinesGUID CHAR(36) NOT NULL PRIMARY KEY,
    DeadlinesLastModifiedTime DATETIME NULL,
    DeadlinesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DeadlinesDate DATE NULL,
    DeadlinesStartTime TIME NULL,
    DeadlinesExpectedDuration INT NOT NULL DEFAULT 0,
    DeadlinesType INT NOT NULL DEFAULT 0,
    DeadlinesEmployeeGUID CHAR(36) NULL,
    DeadlinesCaseGUID CHAR(36) NULL,
    DeadlinesDescription VARCHAR(1000) NULL,
    DeadlinesMemo LONGTEXT NULL,
    DeadlinesIsFinished TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_DeadlinesDate (DeadlinesDate),
    KEY IX_DeadlinesCase (DeadlinesCaseGUID)
);

CREATE TABLE IF NOT EXISTS DeadlineTags (
    DeadlineTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    DeadlineTagsLastModifiedTime DATETIME NULL,
    DeadlineTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DeadlineTagsDeadlineGUID CHAR(36) NOT NULL,
    DeadlineTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_DeadlineTagsDeadline (DeadlineTagsDeadlineGUID)
);

CREATE TABLE IF NOT EXISTS DeadlineAbbreviations (
    DeadlineAbbreviationsGUID CHAR(36) NOT NULL PRIMARY KEY,
    DeadlineAbbreviationsLastModifiedTime DATETIME NULL,
    DeadlineAbbreviationsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DeadlineAbbreviationsCode VARCHAR(50) NULL,
    DeadlineAbbreviationsName VARCHAR(1000) NULL,
    DeadlineAbbreviationsDefaultType INT NOT NULL DEFAULT 0
);

-- time writing, agenda and disbursements: disbursements with their client shares and labels
CREATE TABLE IF NOT EXISTS Disbursements (
    DisbursementsGUID CHAR(36) NOT NULL PRIMARY KEY,
    DisbursementsLastModifiedTime DATETIME NULL,
    DisbursementsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DisbursementsCaseGUID CHAR(36) NULL,
    DisbursementsDate DATE NULL,
    DisbursementsDescription VARCHAR(1000) NULL,
    DisbursementsAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    DisbursementsVatPercentage DECIMAL(8,6) NOT NULL DEFAULT 0,
    DisbursementsIsCanceled TINYINT(1) NOT NULL DEFAULT 0,
    DisbursementsIsBilled DECIMAL(10,6) NOT NULL DEFAULT 0,
    KEY IX_DisbursementsCase (DisbursementsCaseGUID),
    KEY IX_DisbursementsDate (DisbursementsDate)
);

CREATE TABLE IF NOT EXISTS DisbursementForClient (
    DisbursementForClientGUID CHAR(36) NOT NULL PRIMARY KEY,
    DisbursementForClientLastModifiedTime DATETIME NULL,
    DisbursementForClientIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DisbursementForClientDisbursementGUID CHAR(36) NOT NULL,
    DisbursementForClientClientGUID CHAR(36) NULL,
    DisbursementForClientPercentage DECIMAL(12,6) NOT NULL DEFAULT 0,
    DisbursementForClientIsBilled TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_DisbursementForClientDisbursement (DisbursementForClientDisbursementGUID)
);

CREATE TABLE IF NOT EXISTS DisbursementTags (
    DisbursementTagsGUID CHAR(36) NOT NULL PRIMARY KEY,
    DisbursementTagsLastModifiedTime DATETIME NULL,
    DisbursementTagsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DisbursementTagsDisbursementGUID CHAR(36) NOT NULL,
    DisbursementTagsTagGUID CHAR(36) NOT NULL,
    KEY IX_DisbursementTagsDisbursement (DisbursementTagsDisbursementGUID)
);

CREATE TABLE IF NOT EXISTS DisbursementAbbreviations (
    DisbursementAbbreviationsGUID CHAR(36) NOT NULL PRIMARY KEY,
    DisbursementAbbreviationsLastModifiedTime DATETIME NULL,
    DisbursementAbbreviationsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    DisbursementAbbreviationsCode VARCHAR(50) NULL,
    DisbursementAbbreviationsName VARCHAR(1000) NULL
);

-- office administration: extra fields of relations and cases with their values, mobile devices, the log
CREATE TABLE IF NOT EXISTS ExtraFields (
    ExtraFieldsGUID CHAR(36) NOT NULL PRIMARY KEY,
    ExtraFieldsLastModifiedTime DATETIME NULL,
    ExtraFieldsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ExtraFieldsName VARCHAR(200) NULL,
    ExtraFieldsCode VARCHAR(100) NULL,
    ExtraFieldsType INT NOT NULL DEFAULT 0,
    ExtraFieldsDefaultValue VARCHAR(1000) NULL,
    ExtraFieldsOptions TEXT NULL,
    ExtraFieldsAvailableFor VARCHAR(50) NULL,
    ExtraFieldsCategories TEXT NULL
);

CREATE TABLE IF NOT EXISTS ExtraFieldValues (
    ExtraFieldValuesGUID CHAR(36) NOT NULL PRIMARY KEY,
    ExtraFieldValuesLastModifiedTime DATETIME NULL,
    ExtraFieldValuesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    ExtraFieldValuesFieldGUID CHAR(36) NOT NULL,
    ExtraFieldValuesEntityGUID CHAR(36) NOT NULL,
    ExtraFieldValuesValue TEXT NULL,
    KEY IX_ExtraFieldValuesEntity (ExtraFieldValuesEntityGUID),
    KEY IX_ExtraFieldValuesField (ExtraFieldValuesFieldGUID)
);

CREATE TABLE IF NOT EXISTS MobileDevices (
    MobileDevicesGUID CHAR(36) NOT NULL PRIMARY KEY,
    MobileDevicesLastModifiedTime DATETIME NULL,
    MobileDevicesIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    MobileDevicesModel VARCHAR(200) NULL,
    MobileDevicesOS VARCHAR(100) NULL,
    MobileDevicesState INT NOT NULL DEFAULT 1,
    MobileDevicesLawyerGUID CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS Logs (
    LogsGUID CHAR(36) NOT NULL PRIMARY KEY,
    LogsLastModifiedTime DATETIME NULL,
    LogsTimestamp DATETIME NOT NULL,
    LogsType INT NOT NULL DEFAULT 0,
    LogsComponent VARCHAR(100) NULL,
    LogsDescription TEXT NULL,
    LogsUser VARCHAR(100) NULL,
    LogsUriosVersion VARCHAR(50) NULL,
    KEY IX_LogsTimestamp (LogsTimestamp)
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

-- relations and cases: companies as letter senders; standard roles 0 (client) and 1 (opposing party)
ALTER TABLE Companies ADD COLUMN IF NOT EXISTS CompaniesTradeRegisterNumber VARCHAR(50) NULL;
INSERT IGNORE INTO Roles (RolesGUID, RolesLastModifiedTime, RolesIsDeleted, RolesNumber, RolesName, RolesCode)
    VALUES ('8c0f6f3e-2a1d-4c55-9a0e-000000000000', NOW(), 0, 0, 'Cliënt', 'cl'),
           ('8c0f6f3e-2a1d-4c55-9a0e-000000000001', NOW(), 0, 1, 'Wederpartij', 'wp');

-- relations and cases: numbers in use per kind (archive numbers), one row per number
CREATE TABLE IF NOT EXISTS RegisteredNumbers (
    RegisteredNumbersGUID CHAR(36) NOT NULL PRIMARY KEY,
    RegisteredNumbersLastModifiedTime DATETIME NULL,
    RegisteredNumbersKind VARCHAR(20) NOT NULL,
    RegisteredNumbersNumber VARCHAR(50) NOT NULL,
    RegisteredNumbersEntityGUID CHAR(36) NOT NULL,
    UNIQUE KEY UX_RegisteredNumbersNumber (RegisteredNumbersKind, RegisteredNumbersNumber)
);

-- office administration screens: an employee as entrepreneur (own VAT and trade register number) and web app access
ALTER TABLE Lawyers ADD COLUMN IF NOT EXISTS LawyersVatNumber VARCHAR(50) NULL;
ALTER TABLE Lawyers ADD COLUMN IF NOT EXISTS LawyersTradeRegisterNumber VARCHAR(50) NULL;
ALTER TABLE Lawyers ADD COLUMN IF NOT EXISTS LawyersWebAppAccess TINYINT(1) NOT NULL DEFAULT 0;

-- time writing: numbered insolvency (Recofa) reports of a case over a period
CREATE TABLE IF NOT EXISTS RecofaReports (
    RecofaReportsGUID CHAR(36) NOT NULL PRIMARY KEY,
    RecofaReportsLastModifiedTime DATETIME NULL,
    RecofaReportsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    RecofaReportsCaseGUID CHAR(36) NOT NULL,
    RecofaReportsNumber INT NOT NULL DEFAULT 0,
    RecofaReportsBeginDate DATE NULL,
    RecofaReportsEndDate DATE NULL,
    KEY IX_RecofaReportsCase (RecofaReportsCaseGUID)
);

-- invoicing: requests for an advance on the curator's fee (billed to the estate by the new-invoice wizard)
CREATE TABLE IF NOT EXISTS RecofaRetainerRequests (
    RecofaRetainerRequestsGUID CHAR(36) NOT NULL PRIMARY KEY,
    RecofaRetainerRequestsLastModifiedTime DATETIME NULL,
    RecofaRetainerRequestsIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    RecofaRetainerRequestsCaseGUID CHAR(36) NOT NULL,
    RecofaRetainerRequestsDate DATE NULL,
    RecofaRetainerRequestsFirstReportNumber INT NOT NULL DEFAULT 0,
    RecofaRetainerRequestsLastReportNumber INT NOT NULL DEFAULT 0,
    RecofaRetainerRequestsBeginDate DATE NULL,
    RecofaRetainerRequestsEndDate DATE NULL,
    RecofaRetainerRequestsTotalSalary DECIMAL(18,2) NOT NULL DEFAULT 0,
    RecofaRetainerRequestsTotalDisbursements DECIMAL(18,2) NOT NULL DEFAULT 0,
    RecofaRetainerRequestsTotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    KEY IX_RecofaRetainerRequestsCase (RecofaRetainerRequestsCaseGUID)
);

-- management reports: hour and fee alarms of a case (report "Dossier: Uren- en bedragmelders")
CREATE TABLE IF NOT EXISTS TimeReminders (
    TimeRemindersGUID CHAR(36) NOT NULL PRIMARY KEY,
    TimeRemindersLastModifiedTime DATETIME NULL,
    TimeRemindersIsDeleted TINYINT(1) NOT NULL DEFAULT 0,
    TimeRemindersCaseGUID CHAR(36) NOT NULL,
    TimeRemindersMessage VARCHAR(500) NULL,
    TimeRemindersBeepHours DECIMAL(10,2) NOT NULL DEFAULT 0,
    TimeRemindersBeepSalary DECIMAL(18,2) NOT NULL DEFAULT 0,
    TimeRemindersStartDate DATE NULL,
    TimeRemindersIsShown TINYINT(1) NOT NULL DEFAULT 0,
    KEY IX_TimeRemindersCase (TimeRemindersCaseGUID)
);

-- management reports and pro deo invoicing: a legal aid belongs to a client of the case; whether its copy went to court; the amounts of the Raad voor Rechtsbijstand
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidClientGUID CHAR(36) NULL;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidCopyIsSentToCourt TINYINT(1) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidBasisBedrag DECIMAL(18,2) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidRvRReistijdvergoeding DECIMAL(18,2) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidRvRReiskostenvergoeding DECIMAL(18,2) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidRvRVasteKostenvergoeding DECIMAL(18,2) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidVergoedingKostenRechtsbijstandSubstractedByRvR DECIMAL(18,2) NOT NULL DEFAULT 0;
ALTER TABLE LegalAid ADD COLUMN IF NOT EXISTS LegalAidProceskostenveroordelingImposedByCourt DECIMAL(18,2) NOT NULL DEFAULT 0;

-- server settings: the key the database's encrypted values are kept with (Norlania.DataAccess DatabaseEncryption)
CREATE TABLE IF NOT EXISTS DatabaseEncryption (
    DatabaseEncryptionGUID CHAR(36) NOT NULL PRIMARY KEY,
    DatabaseEncryptionLastModifiedTime DATETIME NULL,
    DatabaseEncryptionKey VARCHAR(200) NOT NULL,
    DatabaseEncryptionIsDeleted TINYINT(1) NOT NULL DEFAULT 0
);
