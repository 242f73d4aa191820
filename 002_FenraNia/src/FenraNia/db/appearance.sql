-- The settings: LibCommon.SystemConfig writes them, ReturnCloudConfig reads them.
CREATE TABLE system_config (
    var_name VARCHAR(100) NOT NULL PRIMARY KEY,
    var_value TEXT NOT NULL
);

-- flow/list reads the settings under this name.
CREATE VIEW t_parameter AS SELECT var_name AS PARA_NAME, var_value AS PARA_VALUE FROM system_config;

-- A stored file: RootPath/sources/1/{module_id}/{file_path}/{file_name}.
CREATE TABLE document_file_parameter (
    document_file_id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    module_id VARCHAR(20) NOT NULL,
    file_path VARCHAR(500) NOT NULL,
    file_name VARCHAR(200) NOT NULL DEFAULT '',
    storage_provider VARCHAR(20) NOT NULL DEFAULT 'local'
);

CREATE VIEW document_file_attachment AS
    SELECT document_file_id AS document_file_attachment_id, module_id, storage_provider,
        CONCAT('sources/1/', module_id, '/', file_path, '/', file_name) AS filestorage_path
    FROM document_file_parameter;

-- A link to sign a run by hand (open/e): spent once its signature is kept.
CREATE TABLE esign_token (
    token VARCHAR(64) NOT NULL PRIMARY KEY,
    run_id BIGINT NOT NULL,
    expire_time DATETIME NOT NULL,
    signature LONGTEXT NULL
);
