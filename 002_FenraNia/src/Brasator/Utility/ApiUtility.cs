using System.Data;
using Brasator.Code;

namespace Brasator.Utility
{
    /// <summary>A serverless function as the remote platform knows it.</summary>
    public class FunctionModel
    {
        public string strDocumentKeySubstr;
        public string strFunctionName;
        public string strFunctionVersion;
        public string strPath;
    }

    /// <summary>A row of the serverless functions list.</summary>
    public class FlowFunctionModel
    {
        public string functionName, functionType, documentKeySubstr, path, groupId, createdTime, updatedTime, description, functionVersion,
            lastDeployed, functionStatus, flowId, prcsId;
        public int instancesInService;
    }

    /// <summary>The serverless functions: their definitions in sys_function and the remote platform that runs them.</summary>
    public class ApiUtility
    {
        private readonly ClassMng clsMng;

        public ApiUtility(ClassMng cls)
        {
            clsMng = cls;
        }

        /// <summary>Fills the model from the function with that key (the model stays as it is when there is none).</summary>
        public void GetLocalFunctionDefineData(string strKey, FunctionModel fm)
        {
            DataTable dtb = SqlDb.Query("SELECT * FROM sys_function WHERE document_key_substr = @0", strKey ?? "");
            if (dtb.Rows.Count == 0)
                return;
            fm.strDocumentKeySubstr = strKey;
            fm.strFunctionName = dtb.Rows[0]["function_name"].ToString();
            fm.strFunctionVersion = dtb.Rows[0]["function_version"].ToString();
            fm.strPath = dtb.Rows[0]["path"].ToString();
        }

        public bool DeleteRemoteFunction(FunctionModel fm) => fm.strDocumentKeySubstr == null || Serverless.Platform.Delete(fm.strDocumentKeySubstr, fm.strFunctionVersion);
    }
}
