-- The CMS post store of every CMS folder; CmsChannelId tells the folders apart (events: 1).
CREATE TABLE cmsPost (
    CmsPostId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CmsChannelId INT NOT NULL,
    CategoryId INT NOT NULL,
    DepartmentId VARCHAR(20),
    PostToId VARCHAR(20),
    PostToType CHAR(1),
    Subject NVARCHAR(200),
    Content LONGTEXT,
    ContentFormat VARCHAR(20),
    isPublished TINYINT(1) NOT NULL,
    AllowComment TINYINT(1) NOT NULL,
    BeginTime DATETIME NULL,
    EndTime DATETIME NULL,
    CreateTime DATETIME NULL,
    CreateDepartmentId VARCHAR(20),
    CreateUserId VARCHAR(20),
    CreateUserRoleId VARCHAR(20),
    IsNewest TINYINT(1) NULL,
    CmsGuid CHAR(36) NULL,
    ViewCount BIGINT NULL
);

-- The post's file names, comma-separated; the files are in the post's folder.
CREATE TABLE cmsAttachment (
    CmsAttachmentId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CmsPostId BIGINT NOT NULL,
    Attachments TEXT NOT NULL,
    Totalsize BIGINT NOT NULL DEFAULT 0,
    CreateUserId VARCHAR(20),
    CreateDepartmentId VARCHAR(20)
);

CREATE TABLE cmsComment (
    CmsCommentId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CmsPostId BIGINT NOT NULL,
    UserId VARCHAR(20),
    DepartmentId VARCHAR(20),
    RoleId VARCHAR(20),
    ReplyContent TEXT,
    ContentFormat VARCHAR(20),
    ReplyTime DATETIME NULL,
    AnswerUserId VARCHAR(20),
    AnswerTime DATETIME NULL
);

CREATE TABLE cmsReply (
    CmsReplyId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CmsCommentId BIGINT NOT NULL
);

CREATE TABLE cmsViewRecord (
    CmsViewRecordId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CmsPostId BIGINT NOT NULL,
    UserId VARCHAR(20),
    DepartmentId VARCHAR(20),
    ViewTime DATETIME NULL
);

-- The employee register (uxregisters, db/ancmt.sql) as events/query reads it: an employee is addressed by his user id.
CREATE VIEW uxregister AS SELECT UserId AS toId, UserId AS userId FROM uxregisters;
