using System.Data;
using Microsoft.Data.SqlClient;
using MySqlConnector;

namespace CoreNet.Service
{
    /// <summary>
    /// Per-request helper of the pages: the settings (system_config), the file records (document_file_parameter)
    /// and their files on the local disk under PathShareUtility. The SQL goes through FenraNia.Code.SqlDb.
    /// </summary>
    public class LibCommon
    {
        private readonly HttpContext _httpContext;

        public LibCommon(HttpContext httpContext)
        {
            _httpContext = httpContext;
        }

        /// <summary>The setting stored under key, or "" when it is unset.</summary>
        public string ReturnCloudConfig(string key, IConfiguration configuration)
        {
            return SqlDb.Scalar("SELECT var_value FROM system_config WHERE var_name = @0", key)?.ToString() ?? "";
        }

        /// <summary>Stores each var_value under its var_name.</summary>
        public void SystemConfig(List<LibSystemConfigModel> configs)
        {
            foreach (LibSystemConfigModel config in configs)
                SqlDb.Execute("REPLACE INTO system_config (var_name, var_value) VALUES (@0, @1)", config.var_name, config.var_value ?? "");
        }

        /// <summary>The first value that sql selects from the file record id of module moduleId, or "" when there is none.</summary>
        public string LoadDataDynamicIntoJson(string moduleId, string id, string sql)
        {
            return SqlDb.Scalar(sql + " WHERE document_file_id = @0 AND module_id = @1", id, moduleId)?.ToString() ?? "";
        }

        /// <summary>The text of the file fileName in the folder of file record id, or "" when there is none.</summary>
        public string LoadFileText(string moduleId, string id, string fileName)
        {
            string strPath = LoadDataDynamicIntoJson(moduleId, id, "select file_path from document_file_parameter");
            string strFile = PathShareUtility.Map("sources/1/" + moduleId + "/" + strPath.TrimEnd('/') + "/" + Path.GetFileName(fileName));
            return strPath != "" && File.Exists(strFile) ? File.ReadAllText(strFile) : "";
        }

        public object LoadScalarDynamic(string moduleId, string sql)
        {
            return SqlDb.Scalar(sql);
        }

        /// <summary>Where the file of record id is kept.</summary>
        public LibStorageModel LoadStorageInformation(string moduleId, string id, HttpMethod method)
        {
            DataTable dtbFile = SqlDb.Query("SELECT storage_provider, filestorage_path FROM document_file_attachment WHERE document_file_attachment_id = @0 AND module_id = @1", id, moduleId);
            if (dtbFile.Rows.Count == 0)
                return new LibStorageModel();
            return new LibStorageModel { storage_provider = dtbFile.Rows[0]["storage_provider"].ToString(), file_path = dtbFile.Rows[0]["filestorage_path"].ToString() };
        }

        /// <summary>The bytes of the first count files of the list that are kept on the local disk, or null when none is.</summary>
        public byte[] createDownloadRequest(int count, List<LibDownloadModel> files, string zip, string fileName)
        {
            byte[] fileBytes = null;
            foreach (LibDownloadModel file in files.Take(count).Where(file => file.storage_provider == LibStorageModel.Local && File.Exists(PathShareUtility.Map(file.storage_path))))
                fileBytes = (fileBytes ?? Array.Empty<byte>()).Concat(File.ReadAllBytes(PathShareUtility.Map(file.storage_path))).ToArray();
            return fileBytes;
        }

        /// <summary>A stored path in the form that PathShareUtility.Map takes (mode "2": relative, with forward slashes).</summary>
        public string ConvertTransferPath(HttpContext httpContext, string mode, string path)
        {
            return (path ?? "").Replace('\\', '/').TrimStart('/');
        }

        public void DelFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public DataTable SqlQuery(string sql, ref List<SqlParameter> parameters)
        {
            return SqlDb.Query(sql, parameters.ToArray());
        }

        public T SqlScalar<T>(string sql, ref List<SqlParameter> parameters)
        {
            return (T)Convert.ChangeType(SqlDb.Scalar(sql, parameters.ToArray()), typeof(T));
        }

        public void ExecuteSqlNoReturn(string sql, ref List<SqlParameter> parameters)
        {
            SqlDb.Execute(sql, parameters.ToArray());
        }

        /// <summary>The ORDER BY clause of column in direction ("asc"/"desc").</summary>
        public string OrderbyString(string type, string column, string direction, string column2, string direction2, string column3)
        {
            return "order by " + column + " " + direction;
        }

        public string CurrentDBName()
        {
            return new MySqlConnectionStringBuilder(SqlDb.ConnectionString).Database;
        }

        public string GetWebRootPath()
        {
            return Global.RootPath;
        }

        /// <summary>As LoadDataDynamicIntoJson, in the database named.</summary>
        public string LoadStringDynamic(string database, string moduleId, string id, string sql)
        {
            return LoadDataDynamicIntoJson(moduleId, id, sql);
        }

        /// <summary>The setting stored under key.</summary>
        public string CheckString(string key)
        {
            return ReturnCloudConfig(key, null);
        }

        /// <summary>length random characters: letters for "L", else letters and digits.</summary>
        public string GetRandom(int length, string kind)
        {
            string chars = kind == "L" ? "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ" : "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        }
    }
}
