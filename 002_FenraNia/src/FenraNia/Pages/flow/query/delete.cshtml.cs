/*
 * Runs a permanent delete of workflow run data from a POST. It reads the run_id query value and
 * checks the caller's delete right against the user who began that run, then sends ExecuteSql
 * statements through a ClassMng set up for this request. With run id 0 and a non-empty batch_del
 * form value it sweeps the whole flow_run, flow_run_process and flow_process tables; otherwise it
 * works on the one run. Each statement removes rows that depend on the ones deleted before it, so
 * the statements must run in the order written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brasator.Base;
using Brasator.Code;
using Brasator.Dao;
using Brasator.Data;
using Brasator.Entities;
using Brasator.Flow;
using Brasator.FlowRun;
using Brasator.Model;
using Brasator.Utility;
using Brasator.Cache;
using Brasator.SSO;
using FenraNia;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.query
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        private long _longRunId;
        public string strMessage;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id",SupportsGet = true)]public long longRunId
        {
            get {return this._longRunId;}
            set {this._longRunId=value;}
        }
        /// <summary>
        /// Any message for the view goes into strMessage; the handler returns nothing and sets no
        /// redirect.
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
            // This overwrites the bound property with the query value, so both read the same
            // run_id key.
            this.longRunId=this._httpContext.GetRequestQueryLong("run_id");
            // The begin_user lookup is parameterised through SqlDb.Scalar. In batch mode the id is
            // 0, and if no row matches, Convert.ToString of the null result is an empty string.
            // The check runs before either branch, so a refused request deletes nothing in both
            // modes.
            if(!clsMng.CheckFlowDeleteAuth(Convert.ToString(SqlDb.Scalar("select begin_user from flow_run where run_id=@0",longRunId))))
            {
                strMessage=_stringLocalizer["you_do_not_have_permission_to_delete_flows"];
                return ;
            }
            string strSql="";
            // Batch mode needs both a zero run id and a non-empty batch_del; a zero id without
            // batch_del goes to the single-run branch.
            if(longRunId == 0 && isBatchDel != "")
            {
                // Runs still referenced by attendance_manage are kept. The later sweeps key off
                // flow_run, so this statement has to run first.
                strSql="delete from flow_run where run_id not in (select distinct run_id from attendance_manage)";
                clsMng.ExecuteSql(strSql);
                // Removes process rows whose run is now gone, including runs that were already
                // orphaned before this request.
                strSql="delete from flow_run_process where run_id not in (select distinct run_id from flow_run)";
                clsMng.ExecuteSql(strSql);
                strSql="delete from flow_process where (run_id not in (select run_id from flow_run) or run_id not in (select run_id from flow_run_log))";
                clsMng.ExecuteSql(strSql);
            }
            else
            {
                // The run is kept while attendance_manage references it.
                strSql="delete from flow_run where run_id='"+longRunId+"' and run_id not in (select distinct run_id from attendance_manage)";
                clsMng.ExecuteSql(strSql);
                // This matches only when the flow_run row for the run is gone. A run kept for
                // attendance therefore keeps its process rows.
                strSql="delete from flow_run_process where run_id='"+longRunId+"' and run_id not in (select distinct run_id from flow_run)";
                clsMng.ExecuteSql(strSql);
                // The middle disjunct has no run_id filter, so the statement also removes every
                // flow_process row whose run is missing from flow_run, across all runs.
                strSql="delete from flow_process where (run_id='"+longRunId+"' and  run_id not in (select distinct run_id from flow_run)) or ((run_id not in (select distinct run_id from flow_run)) or ( run_id='"+longRunId+"'  and run_id not in  (select distinct run_id from flow_run_log)))";
                clsMng.ExecuteSql(strSql);
            }
            return ;
        }
    }
}
