-- Tables of the task update, for the PostgreSQL behind the SQL Server stand-in (stubs/).
-- The database is named after the O_TableDB setting in lower case; dbo.UserAccount lives there too.

CREATE TABLE STPLHDR (
	TPL_CODE varchar(6) PRIMARY KEY,
	TPL_DESC varchar(35)
);

CREATE TABLE STPLITEM (
	TPL_CODE varchar(6) REFERENCES STPLHDR,
	Doc_ID varchar(6),
	Act_Option varchar(1),
	Act_Priority varchar(3),
	PRIMARY KEY (TPL_CODE, Doc_ID)
);

CREATE TABLE TASK (
	Doc_ID varchar(6) PRIMARY KEY,
	Act_Code varchar(6),
	Desc1 varchar(35),
	Doc_Desc varchar(35),
	PurchaseCode varchar(6),
	Charge_Type varchar(1)
);

CREATE TABLE SCHDTL (
	JOB_NO varchar(15),
	SUB_JOB varchar(2),
	BRANCH varchar(3),
	SCH_DATE timestamp,
	ACT_CODE varchar(6),
	DESC1 varchar(35),
	ACT_OPTION varchar(1),
	ACT_PRIORITY varchar(3),
	DOC_ID varchar(6),
	DOC_DESC varchar(35),
	ASSIGN_TOC varchar(10),
	ASSIGN_TO varchar(35),
	STATUS boolean,
	COMPLETE_DATE timestamp,
	COMPLETED_BYC varchar(10),
	COMPLETED_BY varchar(35),
	BY_USER varchar(10),
	ChargeToBill varchar(1),
	Remark varchar(70),
	UpdateDate timestamp,
	Currency varchar(3),
	Rate double precision,
	Amount numeric(19, 4),
	PurchaseCode varchar(6),
	Charge_Type varchar(1),
	OC_REF_NO varchar(10),
	REFNO varchar(15),
	REFCOMNO varchar(10),
	STATUSDOC varchar(2),
	SUBKEY varchar(12),
	HDR_REF_NO varchar(10),
	MainTask varchar(6),
	Retain_Charges double precision,
	PRIMARY KEY (JOB_NO, SUB_JOB, DOC_ID, BRANCH)
);

CREATE TABLE MainTask (
	CodeTemplate varchar(6),
	Description varchar(35),
	JobNo varchar(15),
	SubJob varchar(2),
	Dateline timestamp,
	PRIMARY KEY (JobNo, SubJob, CodeTemplate)
);

CREATE SCHEMA dbo;

CREATE TABLE dbo.UserAccount (
	LoginID varchar(10) PRIMARY KEY,
	NAME varchar(35)
);
