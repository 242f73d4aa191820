CREATE TABLE announcements (
    AnnouncementId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ToId VARCHAR(1000) NOT NULL,
    ToTypeCode CHAR(1) NOT NULL,
    Important TINYINT(1) NOT NULL DEFAULT 0,
    Subject NVARCHAR(50) NOT NULL,
    BeginDate DATETIME NOT NULL,
    EndDate DATETIME NOT NULL,
    Richtext LONGTEXT NOT NULL,
    Content LONGTEXT NOT NULL,
    DepartmentId VARCHAR(20) NOT NULL,
    Readers VARCHAR(4000) NOT NULL DEFAULT '',
    Attachment VARCHAR(64) NOT NULL DEFAULT '',
    PublisherId VARCHAR(20) NOT NULL,
    CreateTime DATETIME NOT NULL,
    Views BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE announcement_comments (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    AnnouncementId BIGINT NOT NULL,
    UserId VARCHAR(20) NOT NULL,
    Content NVARCHAR(2000) NOT NULL,
    CreateTime DATETIME NOT NULL
);

-- Who may edit and delete announcements: the administrator only.
CREATE TABLE uxdepartmentroles (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserId VARCHAR(20) NOT NULL,
    RoleId INT NOT NULL
);

CREATE TABLE uxregisters (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserId VARCHAR(20) NOT NULL,
    DepartmentId VARCHAR(20) NOT NULL,
    EmployeeRoleId INT NOT NULL,
    EmployeeTypeCode VARCHAR(10) NOT NULL
);

INSERT INTO uxdepartmentroles (UserId, RoleId) VALUES ('1', 100534);
INSERT INTO uxregisters (UserId, DepartmentId, EmployeeRoleId, EmployeeTypeCode) VALUES ('1', '1', 100514, '0');
