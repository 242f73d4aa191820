/*
 * Sets which form fields appear as list titles for a flow type that can have up to three forms.
 * OnGet loads the flow type and fills one selectable field list per form. OnPostSave walks forms 1
 * to 3 and, for each, writes the chosen fields into the flow type's art row and upserts a
 * sys_flow_form_title row. It then normalizes the stored title lists, re-reads them and writes
 * them back into the art columns before redirecting to the type manage page. The later writes
 * overwrite the earlier ones, so the statement order decides what is finally stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web;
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
using CommandLine;
using QRCoder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brasator.CloudStorageBase;
using Brasator.Base;
using Brasator.Code;
using Brasator.Dao;
using Brasator.Data;
using Brasator.DataDictionary;
using Brasator.Dept;
using Brasator.Entities;
using Brasator.Flow;
using Brasator.FenraNia;
using Brasator.FlowRun;
using Brasator.FlowType;
using Brasator.FormView;
using Brasator.Pager;
using Brasator.Person;
using Brasator.Sequence;
using Brasator.Format;
using Brasator.Utility;
using Brasator.Attachment;
using Brasator.Role;
using Brasator.Cache;
using Brasator.SSO;
using FenraNia;
using FenraNia.Pages;

namespace FenraNia.Pages.flow.type
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class type_set_title_fieldsModel : PageModel
    {
        private readonly IStringLocalizer<type_set_title_fieldsModel> _stringLocalizer;
        private int _intFlowId;
        private string _strSortId;
        private List<SelectListItem> _listTitleItem;
        private List<SelectListItem> _listTitleItem2;
        private List<SelectListItem> _listTitleItem3;
        private List<string> _titleItem;
        private List<string> _titleItem2;
        private List<string> _titleItem3;
        public string strFlowName;
        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        public string strMessage;
        public type_set_title_fieldsModel(IStringLocalizer<type_set_title_fieldsModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "flow_id",SupportsGet = true)]public int intFlowId
        {
            get {return this._intFlowId;}
            set {this._intFlowId=value;}
        }
        /// <summary>
        /// Unlike the other properties this one has no BindProperty. Both handlers read sort_id
        /// from the request themselves.
        /// </summary>
        public string strSortId
        {
            get {return this._strSortId;}
            set {this._strSortId=value;}
        }
        [BindProperty]public List<SelectListItem> listTitleItem
        {
            get {return this._listTitleItem;}
            set {this._listTitleItem=value;}
        }
        [BindProperty]public List<SelectListItem> listTitleItem2
        {
            get {return this._listTitleItem2;}
            set {this._listTitleItem2=value;}
        }
        [BindProperty]public List<SelectListItem> listTitleItem3
        {
            get {return this._listTitleItem3;}
            set {this._listTitleItem3=value;}
        }
        [BindProperty]public List<string> TitleItem
        {
            get {return this._titleItem;}
            set {this._titleItem=value;}
        }
        [BindProperty]public List<string> TitleItem2
        {
            get {return this._titleItem2;}
            set {this._titleItem2=value;}
        }
        [BindProperty]public List<string> TitleItem3
        {
            get {return this._titleItem3;}
            set {this._titleItem3=value;}
        }
        public void OnGet()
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
            // This overwrites the bound flow_id with the query value read under the same key.
            this.intFlowId=this._httpContext.GetRequestQueryInt("flow_id");
            this.strSortId=this._httpContext.GetRequestQueryString("sort_id");
            FlowTypeUtility flowTypeUtility=new FlowTypeUtility(clsMng);
            FlowTypeModel tm=new FlowTypeModel();
            clsMng.GetWhereLocaleSqlExpress("art_charset","flow_type");
            tm=flowTypeUtility.GetFlowTypeDataById(this.intFlowId.ToString());
            // An unknown flow id stops here with a localized message, before any list is filled.
            if(tm== null)
            {
                this.strMessage=this.GetLocalizer("strFlowTypeIdNotExistTip",this.intFlowId);
                this.GetShowMessageLocalize(this.strMessage);
                return ;
            }
            string strFlowDeptData=tm.strFlowDeptData;
            this.strFlowName=tm.strFlowTypeName;
            FlowUtility flowUtility=new FlowUtility(clsMng);
            // GetFlowDeptEmpData is called for the flow id, and OnGet uses no value from it.
            flowUtility.GetFlowDeptEmpData(this.intFlowId);
            this.listTitleItem=new List<SelectListItem>();
            this.listTitleItem2=new List<SelectListItem>();
            this.listTitleItem3=new List<SelectListItem>();
            // The private fields are passed because C# cannot pass a property by ref.
            // GetTitleItemByFormId fills the list and the form name in place.
            this.GetTitleItemByFormId("selectField","1",tm.intFormId.ToString(),ref this._listTitleItem,ref this.strFormName);
            this.GetTitleItemByFormId("selectField","1",tm.intFormId2.ToString(),ref this._listTitleItem2,ref this.strFormName2);
            this.GetTitleItemByFormId("selectField","1",tm.intFormId3.ToString(),ref this._listTitleItem3,ref this.strFormName3);
            // When the request arrives as a POST, the page is validated after the lists are
            // filled.
            if(this._httpContext.IsPost())
            {
                this.Validate(this);
            }
            return ;
        }
        /// <summary>
        /// Both the art row and sys_flow_form_title are keyed by the posted flow_id. The three
        /// bound lists must be posted back with their selections, because GetSelectedItems reads
        /// them.
        /// </summary>
        public ActionResult OnPostSave()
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
            FlowTypeUtility flowTypeUtility=new FlowTypeUtility(clsMng);
            // When the flow type is not found, a blank model is used, and its form ids keep the
            // model's defaults.
            FlowTypeModel tm=flowTypeUtility.GetFlowTypeDataById(this._httpContext.PostString("flow_id")) ?? new FlowTypeModel();
            tm.intFlowId=this._httpContext.PostInt("flow_id");
            this.strSortId=this._httpContext.PostString("sort_id");
            // Only forms 2 and 3 need their names, since these become the art subview titles
            // below.
            this.strFormName2=new ClsFormPriv().GetFormName(tm.intFormId2);
            this.strFormName3=new ClsFormPriv().GetFormName(tm.intFormId3);
            string strSql="";
            int i;
            // Each pass handles form i: its selected field titles, joined field keys and form id.
            for(i=1; i <= 3;i++)
            {
                string strListTitleItem="";
                string strTitleItem="";
                if(i == 1)
                {
                    strListTitleItem=this.listTitleItem.GetSelectedItems();
                    strTitleItem=string.Join(",",this.TitleItem.ToArray());
                }
                else
                {
                    if(i == 2)
                    {
                        strListTitleItem=this.listTitleItem2.GetSelectedItems();
                        strTitleItem=string.Join(",",this.TitleItem2.ToArray());
                    }
                    else
                    {
                        if(i == 3)
                        {
                            strListTitleItem=this.listTitleItem3.GetSelectedItems();
                            strTitleItem=string.Join(",",this.TitleItem3.ToArray());
                        }
                    }
                }
                // Doubling single quotes keeps both values inside the SQL string literals used
                // below.
                strListTitleItem=strListTitleItem?.Replace("'","''");
                strTitleItem=strTitleItem.Replace("'","''");
                string strColumn="";
                string strValue="";
                // An empty sort id becomes "0"; nothing after this in the handler reads it.
                if(strSortId == "")
                {
                    strSortId="0";
                }
                // Forms 2 and 3 are skipped when nothing is selected, but form 1 is always
                // written, even with an empty selection.
                if(i == 2 || i == 3)
                {
                    if(strListTitleItem == "")
                    {
                        continue ;
                    }
                }
                if(i == 1)
                {
                    tm.strFormTitle1Content=strTitleItem;
                }
                else
                {
                    if(i == 2)
                    {
                        tm.strFormTitle2Content=strTitleItem;
                    }
                    else
                    {
                        if(i == 3)
                        {
                            tm.strFormTitle3Content=strTitleItem;
                        }
                    }
                }
                // Selects the form id that matches the pass: form 1, 2 or 3.
                int intFormId=i == 1 ? tm.intFormId : (i == 2 ? tm.intFormId2 : tm.intFormId3);
                // This field is reassigned on every pass, and the art update for form 1 reads it
                // after this line.
                tm.strFormTitle1Content=strTitleItem;
                // Every form is stored with a title width of 10.
                tm.tmFormTitle1Width=10;
                clsMng.strAddUpdateEditSql="";
                strSql="";
                if(i == 1)
                {
                    strColumn="art_rec_fields,art_view_field,art_sub_view_fields,art_search_form_list";
                    // An empty selection stores SQL nulls rather than empty strings in these
                    // columns.
                    if(strTitleItem != "")
                    {
                        strValue="'"+strTitleItem+"','"+strTitleItem+"','"+strTitleItem+"','"+strTitleItem+"'";
                    }
                    else
                    {
                        strValue="null,null,null,null";
                    }
                    // The art columns are updated only when a row exists for this flow; no art row
                    // is inserted.
                    DataTable dtb=clsMng.GetFlowTypeDataTableByFlowId(tm.intFlowId);
                    if(dtb.Rows.Count > 0)
                    {
                        strSql="update art set "+strDbUpdateSetCharInit+clsMng.GetColumnValueString(strColumn,strValue)+",art_rec_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle1Content)+"',art_sub_view_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle1Content)+"',art_search_form_list_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle1Content)+"' where art_id='"+intFlowId+"'";
                        clsMng.ExecuteSql(strSql);
                    }
                    // A row count decides between update and insert, so each flow and form pair
                    // keeps one title row.
                    strSql="select field_title,field_content,title_width from sys_flow_form_title where flow_id='"+intFlowId+"' and form_id='"+intFormId+"'";
                    long lngRecordCount=clsMng.GetRecordCount(strSql);
                    if(lngRecordCount > 0)
                    {
                        strSql="update sys_flow_form_title set field_title='"+strListTitleItem+"',field_content='"+strTitleItem+"',title_width='"+tm.tmFormTitle1Width+"' where flow_id='"+tm.intFlowId+"' and form_id='"+intFormId+"'";
                    }
                    else
                    {
                        // The key column and key value strings from ClassMng are placed ahead of
                        // the listed columns, so they line up.
                        strSql="insert into sys_flow_form_title("+clsMng.strOpenGaussInsertKeyColumn+"flow_id,form_id,field_title,field_content,title_width"+") values("+clsMng.strOpenGaussInsertKeyValue+"'"+tm.intFlowId+"','"+intFormId+"','"+strListTitleItem+"','"+strTitleItem+"','"+tm.tmFormTitle1Width+"')";
                    }
                    clsMng.ExecuteSql(strSql);
                }
                else
                {
                    if(i == 2)
                    {
                        strColumn="art_other_subview1_fields,art_other_subview2_fields";
                        if(strTitleItem != "")
                        {
                            strValue="'"+strTitleItem+"','"+strTitleItem+"'";
                        }
                        else
                        {
                            strValue="null,null";
                        }
                        DataTable dtb=clsMng.GetFlowTypeDataTableByFlowId(tm.intFlowId);
                        if(dtb.Rows.Count > 0)
                        {
                            // Form 2 fills both the subview1 and subview2 columns and gives both
                            // the form 2 name as their title.
                            strSql="update art set "+strDbUpdateSetCharInit+clsMng.GetColumnValueString(strColumn,strValue)+",art_other_subview1_title='"+strFormName2?.Replace("'","''")+"',art_other_subview1_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle2Content)+"',art_other_subview2_title='"+strFormName2?.Replace("'","''")+"',art_other_subview2_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle2Content)+"' where art_id='"+intFlowId+"'";
                            clsMng.ExecuteSql(strSql);
                        }
                        strSql="select field_title,field_content,title_width from sys_flow_form_title where flow_id='"+intFlowId+"' and form_id='"+intFormId+"'";
                        long lngRecordCount=clsMng.GetRecordCount(strSql);
                        if(lngRecordCount > 0)
                        {
                            strSql="update sys_flow_form_title set field_title='"+strListTitleItem+"',field_content='"+strTitleItem+"',title_width='"+tm.tmFormTitle1Width+"' where flow_id='"+tm.intFlowId+"' and form_id='"+intFormId+"'";
                        }
                        else
                        {
                            strSql="insert into sys_flow_form_title("+clsMng.strOpenGaussInsertKeyColumn+"flow_id,form_id,field_title,field_content,title_width"+") values("+clsMng.strOpenGaussInsertKeyValue+"'"+tm.intFlowId+"','"+intFormId+"','"+strListTitleItem+"','"+strTitleItem+"','"+tm.tmFormTitle1Width+"')";
                        }
                        clsMng.ExecuteSql(strSql);
                    }
                    else
                    {
                        if(i == 3)
                        {
                            // Form 3 rewrites subview2, so when forms 2 and 3 are both set, form
                            // 3's values win there.
                            strColumn="art_other_subview2_fields,art_other_subview3_fields";
                            if(strTitleItem != "")
                            {
                                strValue="'"+strTitleItem+"','"+strTitleItem+"'";
                            }
                            else
                            {
                                strValue="null,null";
                            }
                            DataTable dtb=clsMng.GetFlowTypeDataTableByFlowId(tm.intFlowId);
                            if(dtb.Rows.Count > 0)
                            {
                                strSql="update art set "+strDbUpdateSetCharInit+clsMng.GetColumnValueString(strColumn,strValue)+",art_other_subview2_title='"+strFormName3?.Replace("'","''")+"',art_other_subview2_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle3Content)+"',art_other_subview3_title='"+strFormName3?.Replace("'","''")+"',art_other_subview3_fields_url='"+flowTypeUtility.FlowTitleFieldToUrl(tm.strFormTitle3Content)+"' where art_id='"+intFlowId+"'";
                                clsMng.ExecuteSql(strSql);
                            }
                            strSql="select field_title,field_content,title_width from sys_flow_form_title where flow_id='"+intFlowId+"' and form_id='"+intFormId+"'";
                            long lngRecordCount=clsMng.GetRecordCount(strSql);
                            if(lngRecordCount > 0)
                            {
                                strSql="update sys_flow_form_title set field_title='"+strListTitleItem+"',field_content='"+strTitleItem+"',title_width='"+tm.tmFormTitle1Width+"' where flow_id='"+tm.intFlowId+"' and form_id='"+intFormId+"'";
                            }
                            else
                            {
                                strSql="insert into sys_flow_form_title("+clsMng.strOpenGaussInsertKeyColumn+"flow_id,form_id,field_title,field_content,title_width"+") values("+clsMng.strOpenGaussInsertKeyValue+"'"+tm.intFlowId+"','"+intFormId+"','"+strListTitleItem+"','"+strTitleItem+"','"+tm.tmFormTitle1Width+"')";
                            }
                            clsMng.ExecuteSql(strSql);
                        }
                    }
                }
            }
            // Collapses doubled commas, drops the first character and adds a trailing comma. For
            // example ",a,,b" becomes ",a,b", then "a,b,". This runs for every form row of the
            // flow, not only those written above.
            strSql="update sys_flow_form_title set field_title=SUBSTRING(replace(field_title,',,',','), 2,LEN(replace(field_title,',,',',')))+',' where flow_id='"+tm.intFlowId+"';";
            clsMng.ExecuteSql(strSql);
            // Drops that last character again, so the example ends as "a,b".
            strSql="update sys_flow_form_title set field_title=SUBSTRING(field_title, 1,LEN(field_title)-1) where flow_id='"+tm.intFlowId+"';";
            clsMng.ExecuteSql(strSql);
            string strTitle="";
            // The art columns are rebuilt from the normalized stored titles, which replaces the
            // values written inside the loop.
            if(clsMng.GetFormTitleData(tm.intFlowId,tm.intFormId,ref strTitle))
            {
                string strTitleText=strTitle?.Replace("'","''");
                string strTitleUrl=flowTypeUtility.FlowTitleFieldToUrl(strTitle)?.Replace("'","''");
                strSql="update art set art_rec_fields='"+strTitleText+"',art_view_field='"+strTitleText+"',art_sub_view_fields='"+strTitleText+"',art_search_form_list='"+strTitleText+"',art_rec_fields_url='"+strTitleUrl+"',art_sub_view_fields_url='"+strTitleUrl+"',art_search_form_list_url='"+strTitleUrl+"' where art_id='"+tm.intFlowId+"'";
                clsMng.ExecuteSql(strSql);
            }
            // Form 2's stored titles go into subview1 and subview2, mirroring the loop.
            if(clsMng.GetFormTitleData(tm.intFlowId,tm.intFormId2,ref strTitle))
            {
                string strTitleText=strTitle?.Replace("'","''");
                string strTitleUrl=flowTypeUtility.FlowTitleFieldToUrl(strTitle)?.Replace("'","''");
                strSql="update art set art_other_subview1_fields='"+strTitleText+"',art_other_subview1_fields_url='"+strTitleUrl+"',art_other_subview2_fields='"+strTitleText+"',art_other_subview2_fields_url='"+strTitleUrl+"'  where art_id='"+tm.intFlowId+"'";
                clsMng.ExecuteSql(strSql);
            }
            // Form 3 runs last, so its subview2 values replace form 2's whenever both have stored
            // titles.
            if(clsMng.GetFormTitleData(tm.intFlowId,tm.intFormId3,ref strTitle))
            {
                string strTitleText=strTitle?.Replace("'","''");
                string strTitleUrl=flowTypeUtility.FlowTitleFieldToUrl(strTitle)?.Replace("'","''");
                strSql="update art set art_other_subview2_fields='"+strTitleText+"',art_other_subview2_fields_url='"+strTitleUrl+"',art_other_subview3_fields='"+strTitleText+"',art_other_subview3_fields_url='"+strTitleUrl+"' where art_id='"+tm.intFlowId+"'";
                clsMng.ExecuteSql(strSql);
            }
            // Always redirects to the type manage page for the saved flow id, even when the flow
            // type was not found and the blank model was used.
            return ExitMvc($"../workflow/type.manage.cshtml?flow_id={tm.intFlowId}");
        }
    }
}
