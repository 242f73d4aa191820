/*
 * Soft-deletes workflow runs from a POST by setting del_flag to '1'. The ids arrive as a
 * comma-separated id_str query value. One trailing comma is removed, and each non-blank id is
 * passed through VarCheckStr before it is placed in the SQL. flow_run is updated first, and the
 * flow_run_process update depends on that result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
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
    public partial class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        private string _strIds;
        public string strMessage;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id_str",SupportsGet = true)]public string strIds
        {
            get {return this._strIds;}
            set {this._strIds=value;}
        }
        /// <summary>
        /// Nothing is returned and strMessage is not set, so the caller gets the plain page.
        /// </summary>
        public void OnPost()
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
            big5Count big5Cnt=new big5Count();
            List<big5> big5Data=big5Cnt.LoadData(this.strOA_big5_json_file);
            string isBatchDel=this._httpContext.GetRequestFormString("batch_del");
            // This overwrites the bound property with the query value, read under the same id_str
            // key.
            this.strIds=this._httpContext.GetRequestQueryString("id_str");
            clsMng.GetRoleDataListByRoleNo("93,94");
            // Only one trailing comma is dropped: "12,15," becomes "12,15".
            if(this.strIds != "" && this.strIds.EndsWith(","))
            {
                this.strIds=this.strIds.Substring(0,this.strIds.Length-1);
            }
            big5Count big=new big5Count();
            // An empty list skips the loop, so no SQL runs at all.
            if(this.strIds != "")
            {
                string strNewId="";
                string[] strIdList=strIds.Split(",");
                string strSql="";
                int u;
                for(u=0; u <= strIdList.Length-1;u += 1)
                {
                    // Blank entries such as the middle of "12,,15" are skipped, but an entry is
                    // not trimmed before it is used in the SQL.
                    if(strIdList[u].Trim() != "")
                    {
                        // A run referenced by attendance_manage is left unflagged.
                        strSql="update flow_run set del_flag='1' where run_id='"+big.VarCheckStr(strIdList[u],"UTF-8")+"' and run_id not in (select distinct run_id from attendance_manage)";
                        clsMng.ExecuteSql(strSql);
                        // Process rows are flagged only when their flow_run row now has del_flag
                        // '1'. A run kept for attendance therefore keeps its process rows
                        // unflagged. This relies on the flow_run update running first.
                        strSql="update flow_run_process set del_flag='1' where run_id='"+big.VarCheckStr(strIdList[u],"UTF-8")+"' and run_id in (select distinct run_id from flow_run where del_flag='1')";
                        clsMng.ExecuteSql(strSql);
                    }
                }
            }
            return ;
        }
    }
}
