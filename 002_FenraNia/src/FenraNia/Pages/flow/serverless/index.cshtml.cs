/*
 * Shows a paged list of the functions stored in sys_function, enriched with each one's details and
 * the flow step that uses it. It can also delete a function both remotely and locally. OnGet reads
 * every function_id and walks only the current page's slice of that table. For each function it
 * builds a FlowFunctionModel from GetFunctionInfoById and a flow_process lookup. Three helpers map
 * stored codes to display labels for the view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiniExcelLibs;
using Brasator.Base;
using Brasator.Code;
using Brasator.Dao;
using Brasator.Data;
using Brasator.FormView;
using Brasator.Pager;
using Brasator.SSO;
using Brasator.Person;
using Brasator.FenraNia;
using Brasator.FlowType;
using Brasator.FlowRun;
using Brasator.Flow;
using Brasator.Entities;
using Brasator.Dept;
using Brasator.Model;
using Brasator.Format;
using Brasator.Sequence;
using Brasator.Utility;
using Brasator.Attachment;
using Brasator.YmUpload;
using Brasator.Cache;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.serverless
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long _currentPage;
        public long TotalItems;
        /// <summary>
        /// OnGet fixes this at 10.
        /// </summary>
        public int PageSize;
        public string strPager;
        public List<FlowFunctionModel> functionList;
        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name= "pager",SupportsGet = true)]
        public long CurrentPage
        {
            get{ return _currentPage;}
            set{_currentPage=value;}
        }
        /// <summary>
        /// Derived on every read from TotalItems and PageSize, so it is correct only after OnGet
        /// has set both.
        /// </summary>
        public long TotalPages => GetTotalPages(TotalItems, PageSize);
        public void OnGet()
        {
            ClassMng clsMng=new ClassMng();
            clsMng.strWebRootPath=_webHostEnvironment.WebRootPath;
            clsMng.strContentRootPath=_webHostEnvironment.ContentRootPath;
            clsMng.strConnectionString=strConnectionString;
            clsMng.strSiteDataFolder=this.strSiteDataFolder;
            clsMng.strBaseRemoteIP=_httpContext.GetServerVariable("REMOTE_ADDR");
            clsMng.strBaseRemoteHost=ClassMng.GetHostName(clsMng.strBaseRemoteIP);
            clsMng.strUrlRoot=this.strUrlRoot;
            clsMng.strLoginAccountName=_userAccount.strAccount;
            clsMng.strFlowRootPath=this.strFlowRootPath;
            clsMng.strFlowPhpExec=this.strPhpExec;
            clsMng.strPhpIni=this.strPhpIni;
            clsMng.strMoreWebConfigPath=this.strMoreWebConfigPath;
            clsMng.InitDataBaseData();
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            // An empty action falls back to "type_set_auth", the same right that the delete
            // handler checks.
            string strAction= _httpContext.GetRequestString("action");
            if(strAction.Length == 0)
            {
                strAction="type_set_auth";
            }
            // A failed check only sets the message; the list below is still built for the view.
            if (!clsMng.CheckLogOnUserAuth(_userAccount.strAuthIdList,strAction,1))
            {
                strIsAccessPageRight=GetLocalizer("notAuthorizedAccessPageTip");
            }
            PageSize=10;
            string strSql="select function_id from sys_function";
            DataTable dtb=clsMng.GetDataTable(strSql);
            functionList=new List<FlowFunctionModel>();
            int j=0;
            // This local copy shadows the bound property, so clamping it below does not change
            // CurrentPage.
            long CurrentPage=this.CurrentPage;
            while(j <= dtb.Rows.Count - 1 && j < this.PageSize)
            {
                // Page 0 or a negative page is treated as page 1. The clamp happens inside the
                // loop, so with no rows the raw value reaches ShowPager.
                if(CurrentPage <= 0)
                {
                    CurrentPage=1;
                }
                // The absolute row index: with PageSize 10 and page 3, j from 0 to 9 gives rows 20
                // to 29. With 25 rows, the loop breaks after row 24.
                long i=PageSize * ((int) CurrentPage - 1) + j;
                if(i > dtb.Rows.Count - 1)
                {
                    break ;
                }
                long functionId=dtb.Rows[(int)i]["function_id"].ToLong();
                int intIndex=0;
                long intEnd=dtb.Rows.Count - 1;
                string functionName=null;
                string functionType=null;
                string documentKeySubstr=null;
                string path=null;
                string groupId=null;
                string createdTime=null;
                string updatedTime=null;
                string description=null;
                string functionVersion=null;
                long instancesInService=0;
                string lastDeployed=null;
                string functionStatus=null;
                // The loop runs only when there is at least one row, so intEnd is at least 0 and
                // this test holds on every pass.
                if(intIndex <= intEnd)
                {
                    this.GetFunctionInfoById(clsMng,functionId,ref functionName,ref functionType,ref documentKeySubstr,ref path,ref groupId,ref createdTime,ref updatedTime,ref description,ref functionVersion,ref instancesInService,ref lastDeployed,ref functionStatus);
                }
                FlowFunctionModel functionModel=new FlowFunctionModel();
                functionModel.functionName=functionName;
                functionModel.functionType=functionType;
                functionModel.documentKeySubstr=documentKeySubstr;
                functionModel.path=path;
                functionModel.groupId=groupId;
                functionModel.createdTime=createdTime;
                functionModel.updatedTime=updatedTime;
                functionModel.description=description;
                functionModel.functionVersion=functionVersion;
                functionModel.instancesInService=(int) instancesInService;
                functionModel.lastDeployed=lastDeployed;
                functionModel.functionStatus=functionStatus;
                // flow_run_func links process steps to the function. The value '0' is excluded,
                // and the query gives the lowest and highest run ids that use the function.
                strSql="select min(run_id) as min_run_id,  max(run_id) as max_run_id, prcs_id from flow_process where flow_run_func='"+functionId+"' and flow_run_func!='0' group by  function_id  order by function_id asc ";
                DataTable dtbFlowId=clsMng.GetDataTable(strSql);
                if(dtbFlowId.Rows.Count > 0)
                {
                    long minRunId=dtbFlowId.Rows[0]["min_run_id"].ToLong();
                    long maxRunId=dtbFlowId.Rows[0]["max_run_id"].ToLong();
                    // Reads the steps inside that run range and takes the flow and step ids from
                    // the first row. When nothing matches, flowId and prcsId are left unset.
                    strSql="select distinct flow_id,prcs_id from flow_process where run_id between '"+minRunId+"' and '"+maxRunId+"' and flow_run_func='"+functionId+"' ";
                    DataTable dtbFlow=clsMng.GetDataTable(strSql);
                    if(dtbFlow.Rows.Count > 0)
                    {
                        string flowId=dtbFlow.Rows[0]["flow_id"].ToString();
                        string prcsId=dtbFlow.Rows[0]["prcs_id"].ToString();
                        functionModel.flowId=flowId;
                        functionModel.prcsId=prcsId;
                    }
                }
                this.functionList.Add(functionModel);
                j=j + 1;
            }
            // The total counts every sys_function row, not just the rows on this page.
            this.TotalItems=dtb.Rows.Count;
            this.strPager=clsMng.ShowPager(CurrentPage,TotalItems,PageSize);
            return ;
        }
        /// <summary>
        /// Unlike OnGet, a failed right check returns here before anything is deleted.
        /// </summary>
        public void OnPostDelFunction()
        {
            ClassMng clsMng=new ClassMng();
            clsMng.strWebRootPath=this._webHostEnvironment.WebRootPath;
            clsMng.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            clsMng.strConnectionString=strConnectionString;
            clsMng.strSiteDataFolder=strSiteDataFolder;
            clsMng.strBaseRemoteWan=strBaseRemoteWan;
            clsMng.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            clsMng.strBaseRemoteHost=ClassMng.GetHostName(clsMng.strBaseRemoteIP);
            clsMng.strUrlRoot=this.strUrlRoot;
            clsMng.strSystemId=_userAccount.strDeptId;
            clsMng.strSystemName=_userAccount.strDeptName;
            clsMng.strLoginAccountName=_userAccount.strAccount;
            clsMng.strFlowRootPath=this.strFlowRootPath;
            clsMng.strFlowPhpExec=this.strPhpExec;
            clsMng.strPhpIni=this.strPhpIni;
            clsMng.strMoreWebConfigPath=this.strMoreWebConfigPath;
            clsMng.InitDataBaseData();
            if (!clsMng.CheckLogOnUserAuth(_userAccount.strAuthIdList,"type_set_auth",1))
            {
                strIsAccessPageRight=GetLocalizer("notAuthorizedAccessPageTip");
                return ;
            }
            ApiUtility apiUtility=new ApiUtility(clsMng);
            FunctionModel fm=new FunctionModel();
            // The version is preset before the definition is loaded, so it stays "1.0" unless the
            // loader overwrites it.
            fm.strFunctionVersion="1.0";
            string documentKeySubstr=this._httpContext.GetRequestQueryString("document_key_substr");
            // The definition is read from the local record, so this must run before the
            // sys_function row is deleted below.
            apiUtility.GetLocalFunctionDefineData(documentKeySubstr,fm);
            apiUtility.DeleteRemoteFunction(fm);
            // Doubling single quotes keeps the key inside the SQL string literal. A null key goes
            // into the SQL as an empty literal.
            string strSql="delete from sys_function where document_key_substr='"+documentKeySubstr?.Replace("'","''")+"'";
            clsMng.ExecuteSql(strSql);
            return ;
        }
        /// <summary>
        /// Maps the five known action types to localized labels. Any other value, including null,
        /// gives an empty string.
        /// </summary>
        public string GetFlowActionName(string flowActionType)
        {
            string strFlowActionName="";
            switch(flowActionType)
            {
                case "manual":{
                    strFlowActionName=GetLocalizer("strAccessSteps");
                    break ;
                }
                case "auto":{
                    strFlowActionName=GetLocalizer("strCentralCallingProcessSteps");
                    break ;
                }
                case "timer":{
                    strFlowActionName=GetLocalizer("strTimerTriggerSteps");
                    break ;
                }
                case "trigger":{
                    strFlowActionName=GetLocalizer("strTriggerProcess");
                    break ;
                }
                case "crontab":{
                    strFlowActionName=GetLocalizer("strCrontabTriggerProcess");
                    break ;
                }
            }
            return strFlowActionName;
        }
        /// <summary>
        /// Step "a" is labelled as the pre-processing step and "b" as the post-processing step. Any
        /// other id gives a label of the form "第{prcsId}步：{prcsName}", so "3" with "Review" becomes
        /// 第3步：Review.
        /// </summary>
        public string GetStepName(string prcsId,string prcsName)
        {
            string strStepName="";
            if(prcsId == "a")
            {
                strStepName="前置处理步骤";
            }
            else
            {
                if(prcsId == "b")
                {
                    strStepName="后置处理步骤";
                }
                else
                {
                    strStepName="第"+prcsId+"步："+prcsName;
                }
            }
            return strStepName;
        }
        /// <summary>
        /// Service type "1" means creating a flow (创建流程) and "2" means operating a flow (操作流程).
        /// Anything else returns an empty string.
        /// </summary>
        public string GetFunctionType(string serviceType)
        {
            string strFunctionType="";
            if(serviceType == "1")
            {
                strFunctionType="创建流程";
            }
            else
            {
                if(serviceType == "2")
                {
                    strFunctionType="操作流程";
                }
            }
            return strFunctionType;
        }
    }
}
