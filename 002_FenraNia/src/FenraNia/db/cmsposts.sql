-- The columns (CmsType) of office/mgmt/cms/post, their posts in the one post store, and the home categories.
-- ToPublish: AllUsers, D<department id> or a user id. CategoryId: the category under which the cls* pages keep the column's posts.
CREATE TABLE CmsType (
    TypeId INT NOT NULL PRIMARY KEY,
    TypeName NVARCHAR(100) NOT NULL,
    CategoryId INT NOT NULL DEFAULT 0,
    ToPublish VARCHAR(1000) NOT NULL,
    ToUser VARCHAR(1000) NOT NULL DEFAULT '',
    ListType VARCHAR(10) NOT NULL DEFAULT 'cms0',
    ListNumber INT NOT NULL DEFAULT 0
);

-- Who may manage a column's posts: AuthorizeType P (post), D (department) or U (user), AuthorizeId its id.
CREATE TABLE CmsAuth (
    TypeId INT NOT NULL,
    AuthType VARCHAR(20) NOT NULL,
    AuthorizeType CHAR(1) NOT NULL,
    AuthorizeId VARCHAR(20) NOT NULL
);

-- MaxUploadSize in MB.
CREATE TABLE CmsSetting (
    MaxUploadSize DOUBLE NOT NULL,
    MaxAttachment INT NOT NULL
);

INSERT INTO CmsType (TypeId, TypeName, ToPublish, ListType, ListNumber) VALUES (1, N'Notices', 'AllUsers', 'cms0', 1);
INSERT INTO CmsSetting (MaxUploadSize, MaxAttachment) VALUES (10, 10);

-- CmsPost is cmsPost (table names fold to lower case): a column's post carries its TypeId; its own names of
-- cmsPost's columns are generated from them. The flags are BIT.
ALTER TABLE cmsPost
    MODIFY isPublished BIT(1) NOT NULL,
    MODIFY AllowComment BIT(1) NOT NULL,
    ADD TypeId INT NULL,
    ADD PublishOrgId VARCHAR(20) NULL,
    ADD ToUser VARCHAR(1000) NULL,
    ADD Attachment TEXT NULL,
    ADD PostId BIGINT AS (CmsPostId) VIRTUAL,
    ADD PostTitle NVARCHAR(200) AS (Subject) VIRTUAL,
    ADD PostContent LONGTEXT AS (Content) VIRTUAL,
    ADD PostDate DATETIME AS (CreateTime) VIRTUAL,
    ADD DeptId VARCHAR(20) AS (CreateDepartmentId) VIRTUAL,
    ADD isAllowComment BIT(1) AS (AllowComment) VIRTUAL;

CREATE VIEW Org_Department AS SELECT CONCAT('D', DepartmentId) AS DeptId, Name AS DeptName FROM departments;

-- The home page's categories, one row a category and locale.
CREATE TABLE sysHomeControls (
    Code VARCHAR(50) NOT NULL,
    LocaleCode VARCHAR(20) NOT NULL,
    Name NVARCHAR(100),
    LocaleName NVARCHAR(100),
    StatusId INT NULL,
    StatusName NVARCHAR(50) NULL,
    TypeId INT NULL,
    PRIMARY KEY (Code, LocaleCode)
);

INSERT INTO sysHomeControls (Code, LocaleCode, Name, LocaleName, StatusId, StatusName, TypeId) VALUES
    ('news', 'en-US', N'News', N'English', 1, N'Shown', 1),
    ('events', 'en-US', N'Events', N'English', 1, N'Shown', 2),
    ('gallery', 'en-US', N'Galleries', N'English', 1, N'Shown', 3);
