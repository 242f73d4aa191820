-- The CMS gallery: albums are posts of category 5 in the CMS post store (cms.sql). Files that clsAttachmentService
-- keeps are cmsAttachment rows of one file each, Attachments = "<storage category>/<file name>", stored as
-- upload/attachment/<storage category>/<id>_M.<ext>; they wait with head 0 until a saving procedure gives them to a post.

-- The album's cover: the id of one of its files.
ALTER TABLE cmsPost ADD HomePicture BIGINT NOT NULL DEFAULT 0;

-- The groups of SysPara.ValidGroupMember and their members.
CREATE TABLE sysGroupMember (
    GroupCode VARCHAR(50) NOT NULL,
    UserId VARCHAR(20) NOT NULL,
    PRIMARY KEY (GroupCode, UserId)
);
INSERT INTO sysGroupMember (GroupCode, UserId) VALUES ('administrator', '1'), ('gallery_admin', '1'), ('gallery_member', '2');

-- The material classes that pages are opened for (clsMaterialServices).
CREATE TABLE materialClass (
    MaterialCode VARCHAR(50) NOT NULL,
    MaterialClass VARCHAR(50) NOT NULL,
    Name NVARCHAR(100) NOT NULL,
    PRIMARY KEY (MaterialCode, MaterialClass)
);
INSERT INTO materialClass (MaterialCode, MaterialClass, Name) VALUES ('cms', 'gallery', N'Gallery');

-- The names under which the gallery's given SQL reads the post store.
CREATE VIEW sys_cms_post AS SELECT CmsPostId AS lngPostId, Subject AS strPostTitle, 0 AS intDeletionStateCode FROM cmsPost;

CREATE VIEW sys_comm_file AS SELECT a.CmsAttachmentId AS strFileId, SUBSTRING_INDEX(a.Attachments, '/', -1) AS strFileAlias,
    CASE WHEN p.CategoryId = 5 THEN 'gallery' ELSE 'cms' END AS strParentType, a.CmsPostId AS lngParentId,
    COALESCE(p.CmsGuid, '') AS strFileGuid,
    CASE WHEN LOWER(SUBSTRING_INDEX(a.Attachments, '.', -1)) IN ('jpg', 'jpeg', 'png', 'gif', 'bmp', 'webp') THEN 1 ELSE 0 END AS intIfImg,
    99 AS intIfAttachment, 2 AS intViewPrivilege
    FROM cmsAttachment a JOIN cmsPost p ON p.CmsPostId = a.CmsPostId WHERE a.Attachments LIKE '%/%';

-- The posts of a category, or (category 11) the comments of post p_intTeacherId, written in the days from
-- p_strBeginTime to p_strEndTime; page p_intPageIndex (from 0; -1: all) of p_intPageSize rows, each with the total.
CREATE PROCEDURE cmsPostListByPage1(p_intCategoryId INT, p_intTeacherId BIGINT, p_strStudentId VARCHAR(20), p_strPostTitle VARCHAR(500),
    p_strBeginTime VARCHAR(30), p_strEndTime VARCHAR(30), p_intEventId BIGINT, p_intPageIndex INT, p_intPageSize INT)
BEGIN
    IF p_intCategoryId = 11 THEN
        SELECT * FROM (SELECT c.CmsCommentId AS intId, c.UserId AS strUserId, u.Name AS strUserName, c.ReplyTime AS dtmPublishedTime,
            c.ReplyContent AS htmlContent, COUNT(*) OVER () AS intTotalItems, ROW_NUMBER() OVER (ORDER BY c.CmsCommentId) AS intRow
            FROM cmsComment c LEFT JOIN users u ON u.UserId = c.UserId
            WHERE c.CmsPostId = p_intTeacherId AND DATE(c.ReplyTime) BETWEEN DATE(p_strBeginTime) AND DATE(p_strEndTime)) t
        WHERE p_intPageIndex = -1 OR intRow > p_intPageIndex * p_intPageSize AND intRow <= (p_intPageIndex + 1) * p_intPageSize ORDER BY intRow;
    ELSE
        SELECT * FROM (SELECT p.CmsPostId AS intId, p.CategoryId AS intCategoryId, p.Subject AS strPostTitle, d.Name AS strDeptName,
            u.Name AS strUserName, p.CreateTime AS dtmPublishedTime, p.ViewCount AS intViewCount, IF(p.isPublished, 'Y', 'N') AS strPublished,
            p.HomePicture AS intHomePicture, COALESCE(p.CmsGuid, '') AS strExch1,
            COUNT(*) OVER () AS intTotalItems, ROW_NUMBER() OVER (ORDER BY p.CmsPostId DESC) AS intRow
            FROM cmsPost p LEFT JOIN users u ON u.UserId = p.CreateUserId LEFT JOIN departments d ON d.DepartmentId = p.CreateDepartmentId
            WHERE p.CategoryId = p_intCategoryId AND (p_strStudentId = '' OR p.PostToId = p_strStudentId)
            AND p.Subject LIKE CONCAT('%', p_strPostTitle, '%') AND DATE(p.CreateTime) BETWEEN DATE(p_strBeginTime) AND DATE(p_strEndTime)) t
        WHERE p_intPageIndex = -1 OR intRow > p_intPageIndex * p_intPageSize AND intRow <= (p_intPageIndex + 1) * p_intPageSize ORDER BY intRow;
    END IF;
END;

-- A post of a category (in the column of the category, if any), or (category 11) a comment on post p_intParentId; the user's files of head 0 become the post's.
CREATE PROCEDURE cmsPostNew(p_intCategoryId INT, p_intParentId BIGINT, p_intTeacherId BIGINT, p_strUserId VARCHAR(20), p_strDeptId VARCHAR(20),
    p_strStudentId VARCHAR(20), p_strStudentName VARCHAR(100), p_strPostTitle VARCHAR(500), p_strArticleUrl VARCHAR(500), p_htmlContent LONGTEXT,
    p_strSticky CHAR(1), p_strPublished CHAR(1), p_strAllowComment CHAR(1), p_strPostContent LONGTEXT, p_intModifyId BIGINT,
    p_strModifyUserId VARCHAR(20), p_strModifyUserDeptId VARCHAR(20))
BEGIN
    IF p_intCategoryId = 11 THEN
        INSERT INTO cmsComment (CmsPostId, UserId, DepartmentId, RoleId, ReplyContent, ContentFormat, ReplyTime, AnswerUserId, AnswerTime)
            SELECT p_intParentId, UserId, p_strDeptId, RoleId, p_htmlContent, 'text', NOW(), UserId, NOW() FROM users WHERE UserId = p_strUserId;
    ELSE
        INSERT INTO cmsPost (CmsChannelId, CategoryId, TypeId, DepartmentId, PostToId, ToUser, PostToType, Subject, Content, ContentFormat, isPublished, AllowComment,
            CreateTime, CreateDepartmentId, CreateUserId, CreateUserRoleId, CmsGuid, ViewCount)
            SELECT p_intCategoryId, p_intCategoryId, (SELECT MIN(TypeId) FROM CmsType WHERE CategoryId = p_intCategoryId), p_strDeptId, p_strStudentId, p_strStudentName, 'U', p_strPostTitle, COALESCE(NULLIF(p_htmlContent, ''), p_strPostContent),
                'html', p_strPublished = 'Y', p_strAllowComment = 'Y', NOW(), p_strDeptId, UserId, RoleId, UUID(), 0 FROM users WHERE UserId = p_strUserId;
        UPDATE cmsAttachment SET CmsPostId = LAST_INSERT_ID() WHERE CmsPostId = 0 AND CreateUserId = p_strUserId;
    END IF;
    SELECT LAST_INSERT_ID() AS intId;
END;

-- Saves post p_intId; the user's files of head 0 become its files.
CREATE PROCEDURE cmsPostEdit(p_intId BIGINT, p_intCategoryId INT, p_intParentId BIGINT, p_strUserId VARCHAR(20), p_strDeptId VARCHAR(20),
    p_strPostTitle VARCHAR(500), p_strStudentName VARCHAR(100), p_strArticleUrl VARCHAR(500), p_htmlContent LONGTEXT, p_strSticky CHAR(1),
    p_strPublished CHAR(1), p_strAllowComment CHAR(1), p_strPostContent LONGTEXT, p_intModifyId BIGINT, p_strModifyUserId VARCHAR(20),
    p_strModifyUserDeptId VARCHAR(20))
BEGIN
    UPDATE cmsPost SET Subject = p_strPostTitle, Content = COALESCE(NULLIF(p_htmlContent, ''), p_strPostContent), isPublished = p_strPublished = 'Y',
        AllowComment = p_strAllowComment = 'Y' WHERE CmsPostId = p_intId AND CategoryId = p_intCategoryId;
    UPDATE cmsAttachment SET CmsPostId = p_intId WHERE CmsPostId = 0 AND CreateUserId = p_strUserId;
END;

-- The files of post p_intHeadId (only file p_intId unless it is 0), each with the post's content.
CREATE PROCEDURE cmsGroupAttachmentListByPage1(p_intId BIGINT, p_intParentId BIGINT, p_intType INT, p_intHeadId BIGINT, p_intHomePage INT,
    p_intPageIndex INT, p_intPageSize INT)
BEGIN
    SELECT * FROM (SELECT a.CmsAttachmentId AS intId, SUBSTRING_INDEX(a.Attachments, '/', -1) AS strFileName, p.Content AS htmlContent,
        COUNT(*) OVER () AS intTotalItems, ROW_NUMBER() OVER (ORDER BY a.CmsAttachmentId) AS intRow
        FROM cmsAttachment a JOIN cmsPost p ON p.CmsPostId = a.CmsPostId
        WHERE a.CmsPostId = p_intHeadId AND a.Attachments LIKE '%/%' AND (p_intId = 0 OR a.CmsAttachmentId = p_intId)) t
    WHERE p_intPageIndex = -1 OR intRow > p_intPageIndex * p_intPageSize AND intRow <= (p_intPageIndex + 1) * p_intPageSize ORDER BY intRow;
END;

-- Makes file p_intHomePicture the cover of album p_intGroupId.
CREATE PROCEDURE cmsGroupAttachmentEditTopPictureByPage1(p_intHomePicture BIGINT, p_intCategoryId INT, p_intGroupId BIGINT)
BEGIN
    UPDATE cmsPost SET HomePicture = p_intHomePicture WHERE CmsPostId = p_intGroupId AND CategoryId = p_intCategoryId;
END;
