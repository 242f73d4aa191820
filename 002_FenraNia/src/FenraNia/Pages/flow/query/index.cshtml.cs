/*
 * Backs the workflow query page. OnGet and the search build a drop-down of flow types from
 * FlowUtility, keeping those whose intFlowSort is 0, with a blank first entry. A POST goes through
 * Search, which takes a key-to-value reader so that another caller can supply the values. Search
 * rebuilds the drop-down, copies twelve filter values into the bound properties, flags isPost and
 * fills dtbFlowRun through Query. The view calls the two helper methods for each row to format
 * names and render the delete control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Net;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using MiniExcelLibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brasator.Code;
using Brasator.Data;
using Brasator.Dept;
using Brasator.Dao;
using Brasator.Entities;
using Brasator.Model;
using Brasator.Format;
using Brasator.Pager;
using Brasator.Person;
using Brasator.Base;
using Brasator.Flow;
using Brasator.FlowRun;
using Brasator.FlowType;
using Brasator.Utility;
using Brasator.Attachment;
using Brasator.Cache;
using Brasator.SSO;
using FenraNia;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.query
{
    [Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken][Microsoft.AspNetCore.Authorization.Authorize]
    public partial class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        /// <summary>
        /// Set once when the page model is constructed, so it marks the start of this request's
        /// handling.
        /// </summary>
        public DateTime runStartTime=DateTime.Now;
        private List<SelectListItem> _listFlowId;
        private string _strFlowId;
        private string _strStatus;
        private string _strQueryType;
        private string _toId;
        private string _byId;
        private string _strRunId;
        private string _strRunIdStart;
        private string _strRunIdEnd;
        private string _strRunTimeStart;
        private string _strRunTimeEnd;
        private string _strRunName;
        private string _strLimit;
        public bool isAdministrator;
        public string strAdmin;
        public string strToday;
        public string strThisMonthStart;
        public string strThisMonthEnd;
        public string strThisYearStart;
        public string strThisYearEnd;
        public bool isPost;
        public long TotalItems;
        public DataTable dtbFlowRun;
        public string strCountText;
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
        [BindProperty]public string strStatus
        {
            get {return this._strStatus;}
            set {this._strStatus=value;}
        }
        [BindProperty]public string strQueryType
        {
            get {return this._strQueryType;}
            set {this._strQueryType=value;}
        }
        [BindProperty]public string ToId
        {
            get {return this._toId;}
            set {this._toId=value;}
        }
        [BindProperty]public string ById
        {
            get {return this._byId;}
            set {this._byId=value;}
        }
        [BindProperty]public string strRunId
        {
            get {return this._strRunId;}
            set {this._strRunId=value;}
        }
        [BindProperty]public string strRunIdStart
        {
            get {return this._strRunIdStart;}
            set {this._strRunIdStart=value;}
        }
        [BindProperty]public string strRunIdEnd
        {
            get {return this._strRunIdEnd;}
            set {this._strRunIdEnd=value;}
        }
        [BindProperty]public string strRunTimeStart
        {
            get {return this._strRunTimeStart;}
            set {this._strRunTimeStart=value;}
        }
        [BindProperty]public string strRunTimeEnd
        {
            get {return this._strRunTimeEnd;}
            set {this._strRunTimeEnd=value;}
        }
        [BindProperty]public string strRunName
        {
            get {return this._strRunName;}
            set {this._strRunName=value;}
        }
        [BindProperty]public string strLimit
        {
            get {return this._strLimit;}
            set {this._strLimit=value;}
        }
        /// <summary>
        /// The GET and Search both call GetDelCheckRange before the flow types load, and both set
        /// LogOnUserLoginName as well as strLoginAccountName.
        /// </summary>
        public void OnGet()
        {
            ClassMng cls=new ClassMng();
            cls.strWebRootPath=this._webHostEnvironment.WebRootPath;
            cls.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            cls.strConnectionString=this.strConnectionString;
            cls.strSiteDataFolder=this.strSiteDataFolder;
            cls.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            cls.strBaseRemoteHost=ClassMng.GetHostName(cls.strBaseRemoteIP);
            cls.strUrlRoot=this.strUrlRoot;
            cls.strLoginAccountName=this._userAccount.strAccount;
            cls.strFlowRootPath=this.strFlowRootPath;
            cls.strFlowPhpExec=this.strPhpExec;
            cls.strPhpIni=this.strPhpIni;
            cls.strMoreWebConfigPath=this.strMoreWebConfigPath;
            cls.LogOnUserLoginName=this._userAccount.strAccount;
            cls.InitDataBaseData();
            this.GetDelCheckRange(cls);
            FlowUtility flowUtility=new FlowUtility(cls);
            this.listFlowId=new List<SelectListItem>();
            // The empty SelectListItem is the "no filter" choice shown first in the list.
            this.listFlowId.Add(new SelectListItem());
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            // Flow types are loaded with the "delete" argument, then filtered below on
            // intFlowSort.
            flowUtility.GetLocalFlowTypeData("delete");
            foreach(FlowTypeModel fItem in flowUtility.listData)
            {
                if(fItem.intFlowSort == 0)
                {
                    this.listFlowId.Add(new SelectListItem(){Text=fItem.strFlowName + " ("+fItem.intFlowId + ")",Value=fItem.intFlowId.ToString()});
                }
            }
            return ;
        }
        public void OnPost()
        {
            // The method group GetRequestFormString is passed as the reader, so every key in
            // Search comes from the posted form.
            this.Search(this._httpContext.GetRequestFormString);
        }
        /// <summary>The search of the posted keys, each read by formValue (the mobile search hands its own).</summary>
        public void Search(Func<string, string> formValue)
        {
            ClassMng cls=new ClassMng();
            cls.strWebRootPath=this._webHostEnvironment.WebRootPath;
            cls.strContentRootPath=this._webHostEnvironment.ContentRootPath;
            cls.strConnectionString=this.strConnectionString;
            cls.strSiteDataFolder=this.strSiteDataFolder;
            cls.strBaseRemoteIP=this._httpContext.GetServerVariable("REMOTE_ADDR");
            cls.strBaseRemoteHost=ClassMng.GetHostName(cls.strBaseRemoteIP);
            cls.strUrlRoot=this.strUrlRoot;
            cls.strLoginAccountName=this._userAccount.strAccount;
            cls.strFlowRootPath=this.strFlowRootPath;
            cls.strFlowPhpExec=this.strPhpExec;
            cls.strPhpIni=this.strPhpIni;
            cls.strMoreWebConfigPath=this.strMoreWebConfigPath;
            cls.LogOnUserLoginName=this._userAccount.strAccount;
            cls.InitDataBaseData();
            this.GetDelCheckRange(cls);
            FlowUtility flowUtility=new FlowUtility(cls);
            // The list is rebuilt here because a POST render needs the drop-down again and nothing
            // carries it over from the GET.
            this.listFlowId=new List<SelectListItem>();
            this.listFlowId.Add(new SelectListItem());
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
            // Every key goes through formValue, so a caller with a different source only has to
            // map these key names, from flow_id through limit.
            this.strFlowId=formValue("flow_id");
            this.strStatus=formValue("status");
            this.strQueryType=formValue("query_type");
            this.ToId=formValue("to_id");
            this.ById=formValue("by_id");
            this.strRunId=formValue("run_id");
            this.strRunIdStart=formValue("run_id_start");
            this.strRunIdEnd=formValue("run_id_end");
            this.strRunTimeStart=formValue("run_time_start");
            this.strRunTimeEnd=formValue("run_time_end");
            this.strRunName=formValue("run_name");
            this.strLimit=formValue("limit");
            // isPost lets the view tell a search result apart from the first empty GET render.
            this.isPost=true;
            this.dtbFlowRun=new DataTable();
            // The new DataTable is replaced at once by the result of Query, which receives the
            // same ClassMng and big5 data built above.
            this.dtbFlowRun=this.Query(cls,big5Cnt,big5Data);
            return ;
        }
        /// <summary>
        /// Joins the two strings with the department in brackets, so "u01" and "D1" give "u01
        /// (D1)". A null argument is treated as an empty string.
        /// </summary>
        public string formatUserNameWithDeptName(string userName,string deptName)
        {
            return userName + " ("+deptName + ")";
        }
        /// <summary>
        /// Builds a minimal ClassMng with only the connection and the login account, and passes
        /// this page model so DisplayFlowDeleteCheck can use it when building its markup.
        /// </summary>
        public string DisplayDeleteWork(long runId,string beginUser,int status)
        {
            ClassMng clsMng=new ClassMng();
            clsMng.strConnectionString=this.strConnectionString;
            clsMng.strLoginAccountName=this._userAccount.strAccount;
            clsMng.InitDataBaseData();
            return clsMng.DisplayFlowDeleteCheck(runId,beginUser,status,this);
        }
    }
}
