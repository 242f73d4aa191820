/*
 * Lists soft-deleted workflow runs (del_flag '1') and restores selected ones by setting del_flag
 * back to '0'. OnGet and OnPostQuery fill the flow-type drop-down and copy the filter form values
 * into the bound properties. Both then call Query, which assembles a WHERE fragment from those
 * properties and returns the count and the first 50 rows. Restoring is done by OnPostRecove, which
 * OnGet also calls when the request is a POST.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Web;
using System.Net;
using Microsoft.Extensions.Localization;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using ExcelDataReader;
using MiniExcelLibs;
using CommandLine;
using QRCoder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brasator.Base;
using Brasator.CloudStorageBase;
using Brasator.Code;
using Brasator.Dao;
using Brasator.Data;
using Brasator.DataDictionary;
using Brasator.Dept;
using Brasator.Entities;
using Brasator.Flow;
using Brasator.FlowType;
using Brasator.FormView;
using Brasator.Model;
using Brasator.Format;
using Brasator.Pager;
using Brasator.Person;
using Brasator.Sequence;
using Brasator.Utility;
using Brasator.FenraNia;
using Brasator.FlowRun;
using Brasator.Attachment;
using Brasator.Asset;
using Brasator.Role;
using Brasator.Cache;
using Brasator.SSO;
using FenraNia;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.recover
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private List<SelectListItem> _listFlowId;
        private string _strFlowId;
        private string _toId;
        private string _strBeginDate;
        private string _strEndDate;
        private string _strRunId;
        private string _strRunName;
        /// <summary>
        /// This field is not set in the shown handlers.
        /// </summary>
        public bool isQuery;
        public bool isPost;
        public long TotalItems;
        public DataTable dtbFlowRun;
        public string strMessage;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty]public List<SelectListItem> listFlowId
        {
            get {return this._listFlowId;}
            set {this._listFlowId=value;}
        }
        [BindProperty]public string strFlowId
        {
            get {return this._strFlowId;}
            set {this._strFlowId=value;}
        }
        [BindProperty]public string ToId
        {
            get {return this._toId;}
            set {this._toId=value;}
        }
        [BindProperty]public string strBeginDate
        {
            get {return this._strBeginDate;}
            set {this._strBeginDate=value;}
        }
        [BindProperty]public string strEndDate
        {
            get {return this._strEndDate;}
            set {this._strEndDate=value;}
        }
        [BindProperty]public string strRunId
        {
            get {return this._strRunId;}
            set {this._strRunId=value;}
        }
        [BindProperty]public string strRunName
        {
            get {return this._strRunName;}
            set {this._strRunName=value;}
        }
        public void OnGet()
        {
            // Unlike the other handlers, this ClassMng gets no login account name.
            ClassMng cls=new ClassMng();
            cls.strWebRootPath=this._webHostEnvironment.WebRootPath;
            cls.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            cls.strConnectionString=this.strConnectionString;
            cls.strSiteDataFolder=this.strSiteDataFolder;
            cls.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            cls.strBaseRemoteHost=ClassMng.GetHostName(cls.strBaseRemoteIP);
            cls.strUrlRoot=this.strUrlRoot;
            cls.strFlowRootPath=this.strFlowRootPath;
            cls.strFlowPhpExec=this.strPhpExec;
            cls.strPhpIni=this.strPhpIni;
            cls.strMoreWebConfigPath=this.strMoreWebConfigPath;
            cls.InitDataBaseData();
            // GetDelCheckRange is called before the flow types are loaded, as it is on the query
            // page.
            this.GetDelCheckRange(cls);
            FlowUtility flowUtility=new FlowUtility(cls);
            // This drop-down has no blank first item, unlike the query page.
            this.listFlowId=new List<SelectListItem>();
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            flowUtility.GetLocalFlowTypeData("delete");
            foreach(FlowTypeModel fItem in flowUtility.listData)
            {
                if(fItem.intFlowSort == 0)
                {
                    this.listFlowId.Add(new SelectListItem(){Text=fItem.strFlowName + " ("+fItem.intFlowId + ")",Value=fItem.intFlowId.ToString()});
                }
            }
            this.strFlowId=this._httpContext.GetRequestFormString("flow_id");
            this.ToId=this._httpContext.GetRequestFormString("to_id");
            this.strBeginDate=this._httpContext.GetRequestFormString("begin_date");
            this.strEndDate=this._httpContext.GetRequestFormString("end_date");
            this.strRunId=this._httpContext.GetRequestFormString("run_id");
            this.strRunName=this._httpContext.GetRequestFormString("run_name");
            // An empty begin date defaults to the first day of the current month. The yyyy-M-d
            // format writes month and day without zero padding.
            if(this.strBeginDate == "")
            {
                this.strBeginDate=cls.GetMonthFirstDay(DateTime.Now).ToString("yyyy-M-d");
            }
            // An empty end date defaults to the last day of the current month, using the day count
            // from GetDays as the day number. The DateTime constructor throws if that count is
            // outside the month.
            if(this.strEndDate == "")
            {
                int year=DateTime.Now.Year;
                int month=DateTime.Now.Month;
                long days=cls.GetDays(year,month);
                this.strEndDate=new DateTime(year,month,(int)days).ToString("yyyy-M-d");
            }
            this.dtbFlowRun=new DataTable();
            // Query reads the filter properties just assigned, so those assignments must come
            // first.
            this.dtbFlowRun=this.Query();
            // The restore runs after the list was queried. The table rendered for that request
            // therefore still shows the runs it restores.
            if(this._httpContext.IsPost())
            {
                this.OnPostRecove();
            }
            return ;
        }
        /// <summary>
        /// Same set-up as OnGet, but empty dates stay empty here and no restore runs.
        /// </summary>
        public void OnPostQuery()
        {
            ClassMng cls=new ClassMng();
            cls.strWebRootPath=this._webHostEnvironment.WebRootPath;
            cls.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            cls.strConnectionString=this.strConnectionString;
            cls.strSiteDataFolder=this.strSiteDataFolder;
            cls.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            cls.strBaseRemoteHost=ClassMng.GetHostName(cls.strBaseRemoteIP);
            cls.strUrlRoot=this.strUrlRoot;
            cls.strFlowRootPath=this.strFlowRootPath;
            cls.strFlowPhpExec=this.strPhpExec;
            cls.strPhpIni=this.strPhpIni;
            cls.strMoreWebConfigPath=this.strMoreWebConfigPath;
            cls.InitDataBaseData();
            this.GetDelCheckRange(cls);
            FlowUtility flowUtility=new FlowUtility(cls);
            this.listFlowId=new List<SelectListItem>();
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            flowUtility.GetLocalFlowTypeData("delete");
            foreach(FlowTypeModel fItem in flowUtility.listData)
            {
                if(fItem.intFlowSort == 0)
                {
                    this.listFlowId.Add(new SelectListItem(){Text=fItem.strFlowName + " ("+fItem.intFlowId + ")",Value=fItem.intFlowId.ToString()});
                }
            }
            this.strFlowId=this._httpContext.GetRequestFormString("flow_id");
            this.ToId=this._httpContext.GetRequestFormString("to_id");
            this.strBeginDate=this._httpContext.GetRequestFormString("begin_date");
            this.strEndDate=this._httpContext.GetRequestFormString("end_date");
            this.strRunId=this._httpContext.GetRequestFormString("run_id");
            this.strRunName=this._httpContext.GetRequestFormString("run_name");
            this.dtbFlowRun=new DataTable();
            this.dtbFlowRun=this.Query();
            return ;
        }
        /// <summary>
        /// Restores each id in the posted id_str by clearing del_flag on both tables. Unlike the
        /// soft delete, the process update has no condition on flow_run and there is no
        /// attendance_manage check.
        /// </summary>
        public void OnPostRecove()
        {
            ClassMng clsMng=new ClassMng();
            clsMng.strWebRootPath=this._webHostEnvironment.WebRootPath;
            clsMng.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            clsMng.strConnectionString=this.strConnectionString;
            clsMng.strSiteDataFolder=this.strSiteDataFolder;
            clsMng.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            clsMng.strBaseRemoteHost=ClassMng.GetHostName(clsMng.strBaseRemoteIP);
            clsMng.strUrlRoot=this.strUrlRoot;
            clsMng.strLoginAccountName=this._userAccount.strAccount;
            clsMng.strFlowRootPath=this.strFlowRootPath;
            clsMng.strFlowPhpExec=this.strPhpExec;
            clsMng.strPhpIni=this.strPhpIni;
            clsMng.strMoreWebConfigPath=this.strMoreWebConfigPath;
            clsMng.InitDataBaseData();
            // fileUploadParam is built but not passed anywhere in this handler.
            ClsFileUploadParam fileUploadParam=new ClsFileUploadParam();
            fileUploadParam.RelativeFolderPath="";
            fileUploadParam.isCanCreateFolder=true;
            fileUploadParam.DeleteThumbnail=true;
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            clsMng.GetRoleDataListByRoleNo("93,94");
            string strSql="";
            string strIds=this._httpContext.GetRequestFormString("id_str");
            // A missing id_str becomes "", which splits into one empty entry that the loop skips.
            string[] strIdList=(strIds ?? "").Split(",");
            int u;
            for(u=0; u <= strIdList.Length-1;u += 1)
            {
                if(strIdList[u].Trim() != "")
                {
                    strSql="update flow_run set del_flag='0' where run_id='"+big5Cnt.VarCheckStr(strIdList[u],"UTF-8")+"'";
                    clsMng.ExecuteSql(strSql);
                    strSql="update flow_run_process set del_flag='0' where run_id='"+big5Cnt.VarCheckStr(strIdList[u],"UTF-8")+"'";
                    clsMng.ExecuteSql(strSql);
                }
            }
            return ;
        }
        /// <summary>
        /// Builds the WHERE fragment by appending " AND ..." clauses to the locale expression for
        /// flow_id. It counts the rows in TotalItems and returns the first page of 50, newest
        /// run_id first.
        /// </summary>
        private DataTable Query()
        {
            ClassMng clsMng=new ClassMng();
            clsMng.strWebRootPath=this._webHostEnvironment.WebRootPath;
            clsMng.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            clsMng.strConnectionString=this.strConnectionString;
            clsMng.strSiteDataFolder=this.strSiteDataFolder;
            clsMng.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            clsMng.strBaseRemoteHost=ClassMng.GetHostName(clsMng.strBaseRemoteIP);
            clsMng.strUrlRoot=this.strUrlRoot;
            clsMng.strFlowRootPath=this.strFlowRootPath;
            clsMng.strFlowPhpExec=this.strPhpExec;
            clsMng.strPhpIni=this.strPhpIni;
            clsMng.strMoreWebConfigPath=this.strMoreWebConfigPath;
            clsMng.InitDataBaseData();
            big5Count big5Cnt=new big5Count();
            string query="";
            query=query + clsMng.GetWhereLocaleSqlExpress("flow_id");
            // Whenever strBeginDate is not null, one of these two branches appends the run_id
            // locale expression.
            if(this.strBeginDate != null && this.strBeginDate.Trim() == "")
            {
                query=query + clsMng.GetWhereLocaleSqlExpress("run_id");
            }
            if(this.strBeginDate != null && this.strBeginDate.Trim() != "")
            {
                query=query + clsMng.GetWhereLocaleSqlExpress("run_id");
            }
            if(this.strFlowId != null && this.strFlowId.Trim() != "")
            {
                query=query + " AND flow_id='"+big5Cnt.VarCheckStr(strFlowId,"UTF-8")+"'";
            }
            // to_id holds a comma list of ids, so each posted id is OR-ed into one bracketed
            // group.
            if(this.ToId != null && this.ToId.Trim() != "")
            {
                string[] strToIdStr=this.ToId.Split(",");
                query=query + " AND (";
                int i;
                for(i=0; i <= strToIdStr.Length-1;i += 1)
                {
                    if(strToIdStr[i] == "")
                    {
                        continue ;
                    }
                    if(i > 0)
                    {
                        query=query + " OR ";
                    }
                    // Wrapping to_id in commas makes the match exact per id: ",7," matches "3,7"
                    // but not "17".
                    query=query + " ','||to_id||',' LIKE '%,"+big5Cnt.VarCheckStr(strToIdStr[i],"UTF-8")+",%'";
                }
                query=query + " )";
            }
            // The begin and end dates get 00:00:00 and 23:59:59 appended, so both end days are
            // fully included.
            if(this.strBeginDate != null && this.strBeginDate.Trim() != "")
            {
                query=query + " AND create_time>='"+big5Cnt.VarCheckStr(strBeginDate,"UTF-8")+" 00:00:00'";
            }
            if(this.strEndDate != null && this.strEndDate.Trim() != "")
            {
                query=query + " AND create_time<='"+big5Cnt.VarCheckStr(strEndDate,"UTF-8")+" 23:59:59'";
            }
            // Each comma-separated run id becomes a LIKE '%id%' test through
            // strCheckEmptyLikeContent, so "12" also matches 112 and 120.
            if(this.strRunId != null && this.strRunId.Trim() != "")
            {
                string[] strRunIdStr=this.strRunId.Split(",");
                query=query + " AND (";
                int i;
                for(i=0; i <= strRunIdStr.Length-1;i += 1)
                {
                    if(strRunIdStr[i] == "")
                    {
                        continue ;
                    }
                    if(i > 0)
                    {
                        query=query + " OR ";
                    }
                    query=query + " "+clsMng.strCheckEmptyLikeContent("run_id"," '%"+big5Cnt.VarCheckStr(strRunIdStr[i],"UTF-8")+"%'");
                }
                query=query + " )";
            }
            // Run names work the same way: each comma-separated part is a partial match, and the
            // parts are OR-ed.
            if(this.strRunName != null && this.strRunName.Trim() != "")
            {
                string[] strRunNameStr=this.strRunName.Split(",");
                query=query + " AND (";
                int i;
                for(i=0; i <= strRunNameStr.Length-1;i += 1)
                {
                    if(strRunNameStr[i] == "")
                    {
                        continue ;
                    }
                    if(i > 0)
                    {
                        query=query + " OR ";
                    }
                    query=query + " "+clsMng.strCheckEmptyLikeContent("run_name"," '%"+big5Cnt.VarCheckStr(strRunNameStr[i],"UTF-8")+"%'");
                }
                query=query + " )";
            }
            // This limits the list to soft-deleted runs, the ones the recover delete page flagged.
            query=query + " and del_flag='1' ";
            this.TotalItems=clsMng.GetTableRecordCount("flow_run",query);
            // The page number and size are fixed at "1" and "50", so at most 50 rows are returned
            // even when TotalItems is larger.
            return clsMng.GetTablePagerData("*","flow_run",query," order by run_id desc","1","50");
        }
    }
}
