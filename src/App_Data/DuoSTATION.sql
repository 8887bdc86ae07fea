CREATE TABLE Cases (
    CaseID int PRIMARY KEY,
    CaseStatus int,
    CasePriority smallint,
    CaseCustomerID int,
    CaseReportedBy nvarchar(50),
    CaseType tinyint,
    CaseServiceID int,
    CaseLevel int,
    CaseGroupID int,
    CaseAssignedTo nvarchar(50),
    CaseUniqueID uniqueidentifier
);
CREATE TABLE Users (
    UserID int PRIMARY KEY,
    UserLoginName nvarchar(50),
    UserFullName nvarchar(100),
    UserGroupName nvarchar(50),
    UserHandler bit,
    UserDecisionmaker bit,
    UserAdministrator bit,
    UserAuthType nvarchar(20),
    UserCustomerID int
);
CREATE TABLE ChangeLog (
    ChangeLogDate smalldatetime,
    ChangeLogAction int,
    ChangeLogObjectType varchar(10),
    ChangeLogObjectName varchar(50),
    ChangeLogObjectID uniqueidentifier,
    ChangeLogObjectProperty varchar(50),
    ChangeLogObjectOldValue nvarchar(4000),
    ChangeLogObjectNewValue nvarchar(4000)
);
