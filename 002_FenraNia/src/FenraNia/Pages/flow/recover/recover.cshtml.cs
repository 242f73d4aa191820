/*
 * Restores soft-deleted workflow runs from a POST. It takes a comma-separated id_str from the
 * query and removes one trailing comma. For each non-blank id it sets del_flag to '0' on flow_run
 * and then on flow_run_process, passing each id through VarCheckStr before it goes into the SQL.
 */
using System;
using System.Net;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Brasator.Base;
using Brasator.Code;
using Brasator.Dao;
using Brasator.Data;
using Brasator.Entities;
using Brasator.Flow;
using Brasator.Model;
using Brasator.Utility;
using Brasator.FenraNia;
using Brasator.FlowRun;
using Brasator.Role;
using Brasator.Cache;
using Brasator.SSO;
using FenraNia;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.recover
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class recoverModel : PageModel
    {
        private readonly IStringLocalizer<recoverModel> _stringLocalizer;
        private string _strIds;
        public string strMessage;
        public recoverModel(IStringLocalizer<recoverModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "id_str",SupportsGet = true)]public string strIds
        {
            get {return this._strIds;}
            set {this._strIds=value;}
        }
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
            // This overwrites the bound property with the query value under the same id_str key.
            this.strIds=this._httpContext.GetRequestQueryString("id_str");
            clsMng.GetRoleDataListByRoleNo("93,94");
            // Both conditions check for null before EndsWith or Split is called, so a missing
            // id_str leaves the loop unrun.
            if(this.strIds != null && this.strIds != "" && this.strIds.EndsWith(","))
            {
                this.strIds=this.strIds.Substring(0,this.strIds.Length-1);
            }
            if(this.strIds != null && this.strIds != "")
            {
                string[] strIdList=strIds.Split(",");
                string strSql="";
                int u;
                for(u=0; u <= strIdList.Length-1;u += 1)
                {
                    // Blank entries from ",," are skipped; other entries go in untrimmed.
                    if(strIdList[u].Trim() != "")
                    {
                        strSql="update flow_run set del_flag='0' where run_id='"+big5Cnt.VarCheckStr(strIdList[u],"UTF-8")+"'";
                        clsMng.ExecuteSql(strSql);
                        // There is no condition on flow_run here, so process rows are restored
                        // whether or not the flow_run update matched a row.
                        strSql="update flow_run_process set del_flag='0' where run_id='"+big5Cnt.VarCheckStr(strIdList[u],"UTF-8")+"'";
                        clsMng.ExecuteSql(strSql);
                    }
                }
            }
            return ;
        }
    }
}
