-- Forms (the form table of flow.sql): FORM_SORT is the category (T_FLOW_TYPE), then the settings that
-- WebPaFormInfo holds (FORM_ATTRIBUTES: the custom margins as JSON) and the form's HTML.
ALTER TABLE form
    ADD FORM_SORT INT NOT NULL DEFAULT 0,
    ADD FORM_CULTURE VARCHAR(20) NOT NULL DEFAULT 'en_US',
    ADD FORM_REMARK NVARCHAR(1000) NOT NULL DEFAULT '',
    ADD LANDSCAPE_PRINT INT NOT NULL DEFAULT 0,
    ADD TABLE_BORDER_COLOR VARCHAR(20) NOT NULL DEFAULT '',
    ADD TABLE_BORDER_LISTVIEW_COLOR VARCHAR(20) NOT NULL DEFAULT '',
    ADD DOCX_PAGE_SIZE VARCHAR(20) NOT NULL DEFAULT 'A4',
    ADD DOCX_PAGE_BREAK INT NOT NULL DEFAULT 1,
    ADD PDF_MARGINS VARCHAR(20) NOT NULL DEFAULT '',
    ADD PDF_PAGE_SIZE VARCHAR(20) NOT NULL DEFAULT 'A4',
    ADD PDF_PAGE_NUMBER_TEMPLATE NVARCHAR(200) NOT NULL DEFAULT '',
    ADD PDF_PAGE_NUMBER_POSITION VARCHAR(20) NOT NULL DEFAULT '',
    ADD PDF_DOCUMENT_PROPERTY NVARCHAR(1000) NOT NULL DEFAULT '',
    ADD FORM_ATTRIBUTES TEXT,
    ADD FORM_HTML LONGTEXT;

-- Files of a form's controls, kept in the storage as form_id/flow_id/process_id/id.file_extension.
CREATE TABLE form_attachment (
    id VARCHAR(100) NOT NULL PRIMARY KEY,
    form_id INT NOT NULL,
    flow_id INT NOT NULL,
    process_id INT NOT NULL,
    file_extension VARCHAR(20) NOT NULL
);

-- Seals set on forms (FlowAPI.SealOnForm).
CREATE TABLE form_seal (
    seal_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    form_id INT NOT NULL,
    sort_id VARCHAR(20) NOT NULL DEFAULT '',
    user_id INT NOT NULL,
    seal_time DATETIME NOT NULL,
    seal_type VARCHAR(20) NOT NULL,
    seal_name NVARCHAR(200) NOT NULL DEFAULT '',
    seal_remark NVARCHAR(1000) NOT NULL DEFAULT ''
);

UPDATE form SET FORM_SORT = 1, FORM_HTML = N'<table><tr><td>Name</td><td><input name="DATA_1" /></td></tr><tr><td>Days</td><td><input name="DATA_2" /></td></tr></table>'
    WHERE FORM_ID = 1;
