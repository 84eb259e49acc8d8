-- Stand-in for SAP Business One's company database (used by the DI API stand-in, stubs/SAPbobsCOM).
-- Run once on an empty PostgreSQL database, e.g.
--   createdb -h localhost -U callaza company && psql -h localhost -U callaza -d company -f company.sql
-- It holds only the SAP tables and columns the project touches, sample company data, SAP's
-- metadata tables (kept by UserTablesMD, UserFieldsMD, UserObjectsMD) and stand-ins for the SQL
-- Server catalogue the project queries.
--
-- Where objects live: everything of the company (SAP tables, user tables "@X", the add-on's
-- functions, procedures, views and indexes) is in schema public. Schema dbo holds only the
-- catalogue stand-ins; the database's search_path is "public, dbo", so they are found unqualified
-- too. The Recordset stand-in drops "[dbo]." from T-SQL, so "[dbo].[x]" is "x" in public.
--
-- Catalogue rules (dbo.sysobjects, OBJECT_ID, OBJECTPROPERTY): over the objects of schema public;
-- type 'U' table, 'V' view (also materialized), 'P' procedure = a PostgreSQL PROCEDURE or a FUNCTION
-- returning a set (RETURNS TABLE / SETOF) or void, 'FN' = any other function (scalar function).
-- Names are matched exactly first, else ignoring case (as SQL Server does).

SET client_min_messages = warning;

CREATE SCHEMA IF NOT EXISTS dbo;
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET search_path = public, dbo', current_database()); END $$;
SET search_path = public, dbo;

------------------------------------------------------------------------------------------------
-- Company data
------------------------------------------------------------------------------------------------

-- Administration: one row; columns named as the AdminInfo properties.
CREATE TABLE "OADM" (
    "CompanyName"               varchar(100) NOT NULL,
    "Address"                   varchar(254) NOT NULL DEFAULT '',   -- lines separated by CHR(13)
    "Country"                   varchar(3)   NOT NULL DEFAULT '',   -- "OCRY"."Code"
    "AdditionalIdNumber"        varchar(32)  NOT NULL DEFAULT '',
    "PhoneNumber1"              varchar(20)  NOT NULL DEFAULT '',
    "PrintingHeader"            varchar(100) NOT NULL DEFAULT '',
    "AccountSegmentsSeparator"  varchar(1)   NOT NULL DEFAULT '-',
    "DisplayCurrencyontheRight" char(1)      NOT NULL DEFAULT 'N' CHECK ("DisplayCurrencyontheRight" IN ('Y', 'N')),
    "MainCurncy"                varchar(3)   NOT NULL DEFAULT '',   -- local currency ("OCRN"."CurrCode")
    "UseMltDims"                char(1)      NOT NULL DEFAULT 'N',  -- several cost accounting dimensions
    "MDStyle"                   char(1)      NOT NULL DEFAULT ''
);
INSERT INTO "OADM" VALUES (
    'Callaza Demo s.r.o.',
    'Hlavna 12' || CHR(13) || '811 01 Bratislava' || CHR(13) || 'Slovakia',
    'SK', '12345678', '+421 2 1234 5678', 'Callaza Demo s.r.o., Hlavna 12, 811 01 Bratislava', '-', 'N',
    'EUR', 'Y', 'D');

-- Countries.
CREATE TABLE "OCRY" (
    "Code" varchar(3)   PRIMARY KEY,
    "Name" varchar(100) NOT NULL
);
INSERT INTO "OCRY" VALUES
    ('SK', 'Slovakia'), ('CZ', 'Czech Republic'), ('DE', 'Germany'), ('AT', 'Austria'), ('HU', 'Hungary');

-- Users; the DI company signs in as USERID 1 (Company.UserSignature).
CREATE TABLE "OUSR" (
    "USERID" int PRIMARY KEY
);
INSERT INTO "OUSR" VALUES (1);

-- Document series ("ObjectCode" = document type: '46' outgoing payments, '13' A/R invoices).
CREATE TABLE "NNM1" (
    "ObjectCode" varchar(20) NOT NULL,
    "Series"     int PRIMARY KEY,
    "SeriesName" varchar(8)  NOT NULL,
    "DocSubType" varchar(2)  NOT NULL DEFAULT '--'
);
INSERT INTO "NNM1" ("ObjectCode", "Series", "SeriesName") VALUES
    ('46', 15, 'Primary'),
    ('46', 71, 'PAY2026'),
    ('13', 4,  'Primary'),
    ('13', 72, 'INV2026');

-- Default series per document type.
CREATE TABLE "ONNM" (
    "ObjectCode" varchar(20) NOT NULL,
    "DocSubType" varchar(2)  NOT NULL DEFAULT '--',
    "DfltSeries" int         NOT NULL REFERENCES "NNM1" ("Series"),
    PRIMARY KEY ("ObjectCode", "DocSubType")
);
INSERT INTO "ONNM" VALUES ('46', '--', 15), ('13', '--', 4);

-- A user's own default series per document type.
CREATE TABLE "NNM2" (
    "ObjectCode" varchar(20) NOT NULL,
    "DocSubType" varchar(2)  NOT NULL DEFAULT '--',
    "UserSign"   int         NOT NULL REFERENCES "OUSR" ("USERID"),
    "Series"     int         NOT NULL REFERENCES "NNM1" ("Series"),
    PRIMARY KEY ("ObjectCode", "DocSubType", "UserSign")
);

-- Payment methods (the house bank, its account "prefix-number", IBAN and SWIFT).
CREATE TABLE "OPYM" (
    "PayMethCod" varchar(15)  PRIMARY KEY,
    "BnkDflt"    varchar(30)  NOT NULL DEFAULT '',
    "DflAccount" varchar(50)  NOT NULL DEFAULT '',
    "DflIBAN"    varchar(50)  NOT NULL DEFAULT '',
    "DflSwift"   varchar(50)  NOT NULL DEFAULT ''
);

-- Banks.
CREATE TABLE "ODSC" (
    "BankCode"   varchar(30)  NOT NULL,
    "BankName"   varchar(250) NOT NULL DEFAULT '',
    "SwiftNum"   varchar(50)  NOT NULL DEFAULT '',
    "CountryCod" varchar(3)   NOT NULL DEFAULT '',
    PRIMARY KEY ("BankCode", "CountryCod")
);

-- Business partners ("Address" is the street, "Country" an "OCRY"."Code", "LicTradNum" the partner's id).
CREATE TABLE "OCRD" (
    "CardCode"   varchar(15)  PRIMARY KEY,
    "CardName"   varchar(100) NOT NULL DEFAULT '',
    "Address"    varchar(100) NOT NULL DEFAULT '',
    "City"       varchar(100) NOT NULL DEFAULT '',
    "Country"    varchar(3)   NOT NULL DEFAULT '',
    "LicTradNum" varchar(32)  NOT NULL DEFAULT ''
);

-- Bank accounts of business partners ("Account" "prefix-number").
CREATE TABLE "OCRB" (
    "CardCode" varchar(15)  NOT NULL REFERENCES "OCRD" ("CardCode"),
    "BankCode" varchar(30)  NOT NULL DEFAULT '',
    "Country"  varchar(3)   NOT NULL DEFAULT '',
    "Account"  varchar(50)  NOT NULL DEFAULT '',
    "IBAN"     varchar(50)  NOT NULL DEFAULT '',
    "SwiftNum" varchar(50)  NOT NULL DEFAULT '',
    "Branch"   varchar(50)  NOT NULL DEFAULT '',
    "Street"   varchar(100) NOT NULL DEFAULT '',
    "City"     varchar(100) NOT NULL DEFAULT '',
    "AcctName" varchar(250) NOT NULL DEFAULT ''
);

-- Currencies ("DocCurrCod" the ISO code).
CREATE TABLE "OCRN" (
    "CurrCode"   varchar(3)  PRIMARY KEY,
    "DocCurrCod" varchar(3)  NOT NULL DEFAULT ''
);

-- Cost accounting dimensions.
CREATE TABLE "ODIM" (
    "DimCode"   int PRIMARY KEY,
    "DimDesc"   varchar(30) NOT NULL DEFAULT '',
    "DimActive" char(1)     NOT NULL DEFAULT 'N'
);

-- Documents the payment orders pay or settle (A/P invoices, down payments, credit notes and corrections,
-- drafts, A/R invoices, corrections and credit notes, incoming payments), installments, journal lines.
DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['OPCH', 'ODPO', 'ORPC', 'OCPI', 'ODRF', 'OINV', 'OCSI', 'ORIN', 'ORCT'] LOOP
        EXECUTE format('CREATE TABLE %I ("DocEntry" int PRIMARY KEY)', t);
    END LOOP;
    FOREACH t IN ARRAY ARRAY['PCH6', 'CPI6', 'DRF6'] LOOP
        EXECUTE format('CREATE TABLE %I ("DocEntry" int NOT NULL, "InstlmntID" int NOT NULL, PRIMARY KEY ("DocEntry", "InstlmntID"))', t);
    END LOOP;
END $$;
CREATE TABLE "JDT1" (
    "TransId" int NOT NULL,
    "Line_ID" int NOT NULL,
    PRIMARY KEY ("TransId", "Line_ID")
);

------------------------------------------------------------------------------------------------
-- Metadata of user tables, fields and objects
------------------------------------------------------------------------------------------------

-- User tables ("TableName" without '@'; "ObjectType" = BoUTBTableType number).
CREATE TABLE "OUTB" (
    "TableName"  varchar(50)  PRIMARY KEY,
    "Descr"      varchar(254) NOT NULL DEFAULT '',
    "ObjectType" int          NOT NULL DEFAULT 0
);

-- User fields ("TableID" '@X' or a system table; "AliasID" without 'U_'; "TypeID" = BoFieldTypes,
-- "EditType" = BoFldSubTypes, "LinkedSystemObject" = UDFLinkedSystemObjectTypesEnum, 0 = none).
CREATE TABLE "CUFD" (
    "TableID"            varchar(50)  NOT NULL,
    "FieldID"            int          NOT NULL,
    "AliasID"            varchar(50)  NOT NULL,
    "Descr"              varchar(254) NOT NULL DEFAULT '',
    "TypeID"             int          NOT NULL DEFAULT 0,
    "EditType"           int          NOT NULL DEFAULT 0,
    "EditSize"           int          NOT NULL DEFAULT 0,
    "Dflt"               varchar(254) NOT NULL DEFAULT '',
    "LinkedSystemObject" int          NOT NULL DEFAULT 0,
    PRIMARY KEY ("TableID", "FieldID"),
    UNIQUE ("TableID", "AliasID")
);

-- User-defined objects ("ObjectType" = BoUDOObjType number; flags 'Y'/'N').
CREATE TABLE "OUDO" (
    "Code"                 varchar(50)  PRIMARY KEY,
    "Name"                 varchar(100) NOT NULL DEFAULT '',
    "TableName"            varchar(50)  NOT NULL DEFAULT '',
    "LogTable"             varchar(50)  NOT NULL DEFAULT '',
    "ObjectType"           int          NOT NULL DEFAULT 0,
    "CanCancel"            char(1)      NOT NULL DEFAULT 'N',
    "CanClose"             char(1)      NOT NULL DEFAULT 'N',
    "CanCreateDefaultForm" char(1)      NOT NULL DEFAULT 'N',
    "CanDelete"            char(1)      NOT NULL DEFAULT 'N',
    "CanFind"              char(1)      NOT NULL DEFAULT 'N',
    "CanLog"               char(1)      NOT NULL DEFAULT 'N',
    "CanYearTransfer"      char(1)      NOT NULL DEFAULT 'N',
    "ManageSeries"         char(1)      NOT NULL DEFAULT 'N',
    "OverwriteDllfile"     char(1)      NOT NULL DEFAULT 'N',
    "CanArchive"           char(1)      NOT NULL DEFAULT 'N',
    "EnableEnhancedForm"   char(1)      NOT NULL DEFAULT 'N',
    "RebuildEnhancedForm"  char(1)      NOT NULL DEFAULT 'N',
    "UseUniqueFormType"    char(1)      NOT NULL DEFAULT 'N',
    "MenuItem"             char(1)      NOT NULL DEFAULT 'N',
    "ExtName"              varchar(254) NOT NULL DEFAULT '',
    "MenuUID"              varchar(50)  NOT NULL DEFAULT '',
    "MenuCapt"             varchar(254) NOT NULL DEFAULT '',
    "FatherMenu"           int          NOT NULL DEFAULT 0,
    "Position"             int          NOT NULL DEFAULT 0,
    "NewFormSrf"           text
);

-- Child tables of a UDO.
CREATE TABLE "UDO1" (
    "Code"      varchar(50) NOT NULL,
    "SonNum"    int         NOT NULL,
    "TableName" varchar(50) NOT NULL,
    "LogName"   varchar(50) NOT NULL DEFAULT '',
    PRIMARY KEY ("Code", "SonNum")
);

-- Find columns of a UDO.
CREATE TABLE "UDO2" (
    "Code"         varchar(50)  NOT NULL,
    "ColumnNumber" int          NOT NULL,
    "ColAlias"     varchar(50)  NOT NULL,
    "ColumnDesc"   varchar(254) NOT NULL DEFAULT '',
    PRIMARY KEY ("Code", "ColumnNumber")
);

-- Form columns of a UDO.
CREATE TABLE "UDO3" (
    "Code"         varchar(50)  NOT NULL,
    "ColumnNumber" int          NOT NULL,
    "SonNum"       int          NOT NULL DEFAULT 0,
    "ColAlias"     varchar(50)  NOT NULL,
    "ColumnDesc"   varchar(254) NOT NULL DEFAULT '',
    "Editable"     char(1)      NOT NULL DEFAULT 'N',
    PRIMARY KEY ("Code", "ColumnNumber")
);

-- Enhanced form columns of a UDO ("SonNum" = ChildNumber).
CREATE TABLE "UDO4" (
    "Code"         varchar(50)  NOT NULL,
    "ColumnNumber" int          NOT NULL,
    "SonNum"       int          NOT NULL DEFAULT 0,
    "ColAlias"     varchar(50)  NOT NULL,
    "ColumnDesc"   varchar(254) NOT NULL DEFAULT '',
    "ColIsUsed"    char(1)      NOT NULL DEFAULT 'N',
    "Editable"     char(1)      NOT NULL DEFAULT 'N',
    PRIMARY KEY ("Code", "SonNum", "ColumnNumber")
);

------------------------------------------------------------------------------------------------
-- SQL Server catalogue stand-ins (schema dbo)
------------------------------------------------------------------------------------------------

-- Objects of schema public: id (the object's oid as int), name, type ('U', 'V', 'P', 'FN').
CREATE VIEW dbo.sysobjects AS
    SELECT c.oid::int4 AS id, c.relname::varchar(128) AS name,
           (CASE WHEN c.relkind IN ('v', 'm') THEN 'V' ELSE 'U' END)::varchar(2) AS type
      FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
     WHERE n.nspname = 'public' AND c.relkind IN ('r', 'p', 'v', 'm')
    UNION ALL
    SELECT p.oid::int4, p.proname::varchar(128),
           (CASE WHEN p.prokind = 'p' OR p.proretset OR p.prorettype = 'void'::regtype THEN 'P' ELSE 'FN' END)::varchar(2)
      FROM pg_catalog.pg_proc p JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
     WHERE n.nspname = 'public' AND p.prokind IN ('f', 'p');

-- Indexes on tables of schema public: id (the table's oid as int), name (the index's name).
CREATE VIEW dbo.sysindexes AS
    SELECT i.indrelid::int4 AS id, c.relname::varchar(128) AS name
      FROM pg_catalog.pg_index i
      JOIN pg_catalog.pg_class c ON c.oid = i.indexrelid
      JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
     WHERE n.nspname = 'public';

-- OBJECT_ID('[dbo].[x]' | 'dbo.x' | 'x' | '"x"'): the id of object x of schema public, or NULL.
CREATE FUNCTION dbo.object_id(p_name text) RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE
    v_name text := btrim(p_name);
    v_id   int;
BEGIN
    v_name := regexp_replace(v_name, '^(\[(dbo|public)\]|"(dbo|public)"|dbo|public)\.', '', 'i');
    IF v_name ~ '^\[.*\]$' THEN
        v_name := substr(v_name, 2, length(v_name) - 2);
    ELSIF v_name ~ '^".*"$' THEN
        v_name := replace(substr(v_name, 2, length(v_name) - 2), '""', '"');
    END IF;
    SELECT o.id INTO v_id FROM dbo.sysobjects o WHERE o.name = v_name LIMIT 1;
    IF v_id IS NULL THEN
        SELECT o.id INTO v_id FROM dbo.sysobjects o WHERE lower(o.name) = lower(v_name) ORDER BY o.name LIMIT 1;
    END IF;
    RETURN v_id;
END $$;

-- OBJECTPROPERTY(id, 'IsProcedure' | 'IsScalarFunction' | 'IsView' | 'IsTable' | 'IsUserTable'):
-- 1 or 0; NULL for an unknown id or property.
CREATE FUNCTION dbo.objectproperty(p_id int, p_property text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE lower(p_property)
               WHEN 'isprocedure'      THEN (o.type = 'P')::int
               WHEN 'isscalarfunction' THEN (o.type = 'FN')::int
               WHEN 'isview'           THEN (o.type = 'V')::int
               WHEN 'istable'          THEN (o.type = 'U')::int
               WHEN 'isusertable'      THEN (o.type = 'U')::int
           END
      FROM dbo.sysobjects o WHERE o.id = p_id LIMIT 1
$$;
