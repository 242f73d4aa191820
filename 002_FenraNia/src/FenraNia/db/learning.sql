-- CMS learning: learning posts are posts of category 10 in the column 16392580 of the CMS post store (cms.sql,
-- cmsposts.sql); comments are category 11 (cmsComment), files category 7.
INSERT INTO CmsType (TypeId, TypeName, CategoryId, ToPublish, ListType, ListNumber) VALUES (16392580, N'学习天地', 10, 'AllUsers', 'cms0', 0);

-- The shifts on duty; the learning list opens only while one spans now.
CREATE TABLE tbAdmShiftRecord (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    begin_time_unix DATETIME NOT NULL,
    end_time_unix DATETIME NOT NULL
);
INSERT INTO tbAdmShiftRecord (begin_time_unix, end_time_unix) VALUES ('2020-01-01 00:00:00', '2099-12-31 23:59:59');
