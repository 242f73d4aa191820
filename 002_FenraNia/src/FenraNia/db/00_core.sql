CREATE TABLE departments (
    DepartmentId VARCHAR(20) NOT NULL PRIMARY KEY,
    Name NVARCHAR(100) NOT NULL,
    ParentId VARCHAR(20) NOT NULL DEFAULT '0'
);

CREATE TABLE users (
    UserId VARCHAR(20) NOT NULL PRIMARY KEY,
    Account VARCHAR(50) NOT NULL UNIQUE,
    Password CHAR(64) NOT NULL,
    Name NVARCHAR(100) NOT NULL,
    DepartmentId VARCHAR(20) NOT NULL,
    RoleId VARCHAR(20) NOT NULL,
    IsAdmin TINYINT NOT NULL DEFAULT 0,
    DomainName VARCHAR(50) NOT NULL
);

INSERT INTO departments (DepartmentId, Name) VALUES ('1', N'Administration'), ('2', N'Sales');
UPDATE departments SET ParentId = '1' WHERE DepartmentId = '2';

INSERT INTO users (UserId, Account, Password, Name, DepartmentId, RoleId, IsAdmin, DomainName) VALUES
    ('1', 'admin', SHA2('admin123', 256), N'Administrator', '1', '1', 1, 'fenrania'),
    ('2', 'user', SHA2('user123', 256), N'Ordinary User', '2', '2', 0, 'fenrania');

-- T-SQL's GETDATE(), which the given SQL of several areas calls.
CREATE FUNCTION IF NOT EXISTS GETDATE() RETURNS DATETIME RETURN NOW();

-- Office settings by name (SysPara.GetOfficeConfigParaElement), such as MeetingLockTime.
CREATE TABLE office_config (
    name VARCHAR(100) NOT NULL PRIMARY KEY,
    value NVARCHAR(500) NOT NULL
);
