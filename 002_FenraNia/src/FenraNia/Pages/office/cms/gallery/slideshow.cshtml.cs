/*
 * Collects the image file names for one gallery post's slideshow, along with the post's title. For
 * members of the gallery or administrator groups, OnGet builds a dated folder path under the
 * attachment root and passes it to CmsFunction.DirectoryPath. It then queries sys_comm_file for
 * the post's images that share strFileGuid, and sys_cms_post for the title. Other users get only
 * the localized denied message, with no redirect.
 */
using System;
using System.Data;
using System.Collections.Generic;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.cms.gallery;

[Authorize]
public class slideshowModel : PageModel
{
	private readonly IStringLocalizer<slideshowModel> _stringLocalizer;
	
	public slideshowModel(IStringLocalizer<slideshowModel> stringLocalizer)
	{
		_stringLocalizer = stringLocalizer;
	}
	
	[BindProperty(Name = "id", SupportsGet = true)]
	public long intPostId { get; set; }
	
	[BindProperty(Name = "guid", SupportsGet = true)]
	public string strFileGuid { get; set; }
	
	public List<string> listImages = new List<string>();
	public string strPostTitle = "";
	
	public string strMessage = "";
	
	public void OnGet()
	{
		if (SysPara.ValidGroupMember("gallery_admin") || SysPara.ValidGroupMember("gallery_upload") || SysPara.ValidGroupMember("gallery_member") || SysPara.ValidGroupMember("administrator"))
		{
			DateTime dteNow = DateTime.Now;
			string month = dteNow.Month.ToString();
			string day = dteNow.Day.ToString();

			// Pads each part to two digits, e.g. month 3 becomes 03 and day 7 becomes 07, giving a
			// folder such as year/03/07/.
			if (month.Length == 1)
			{
				month = "0" + month;
			}

			if (day.Length == 1)
			{
				day = "0" + day;
			}

			const string attachmentFolder = "gallery";
			string strFileDirectory = dteNow.Year + "/" + month + "/" + day + "/";

			// Windows joins the parts with backslashes; every other platform uses forward slashes
			// and a leading slash. The dated part keeps its forward slashes either way.
			switch (Environment.OSVersion.Platform)
		    {
		        case PlatformID.Win32NT:
		            strFileDirectory = SysPara.FetchAttaElement("PhysicalApplicationPath") + attachmentFolder + @"\" + CmsFunction.GetVarPathString(intPostId) + @"\" + strFileDirectory;
		            break;
		        case PlatformID.Unix:
		        default:
		            strFileDirectory = @"/" + SysPara.FetchAttaElement("PhysicalApplicationPath") + attachmentFolder + @"/" + CmsFunction.GetVarPathString(intPostId) + @"/" + strFileDirectory;
		            break;
		    }

			CmsFunction.DirectoryPath(strFileDirectory);
					
			// A null guid becomes empty, and each single quote is doubled, as a quoted SQL literal
			// requires.
			string strSafeFileGuid = (strFileGuid ?? "").Replace("'", "''");
			string strSql = "SELECT strFileId, strFileAlias FROM sys_comm_file WHERE strParentType = '" + attachmentFolder + "' AND lngParentId = '" + intPostId + "' AND strFileGuid = '" + strSafeFileGuid + "' AND intIfImg = '1' AND intIfAttachment = '99' AND (intViewPrivilege = '2' OR intViewPrivilege = '3' OR intViewPrivilege = '4')";
			SqlAccess handleSql = new SqlAccess();
			DataTable dtb = handleSql.GetDataTable(strSql, "Linkage");

			foreach (DataRow dr in dtb.Rows)
			{
				string strFileId = dr["strFileId"].ToString();
				string strFileAlias = dr["strFileAlias"].ToString();
				// Each entry is the file id, then "_M.", then the extension FileFunction takes
				// from the alias; entries keep the order in which the rows come back.
				string strPath = strFileId + "_M." + FileFunction.FetchFileExtendedName(strFileAlias); ;
				
				listImages.Add(strPath);
			}

			strSql = "SELECT strPostTitle FROM sys_cms_post WHERE lngPostId = '" + intPostId + "' AND intDeletionStateCode = '0'";
			string strTitle = handleSql.GetScalar(strSql, "Linkage");
			
			// A missing or deleted post leaves the title empty.
			if (!string.IsNullOrEmpty(strTitle))
			{
				strPostTitle = strTitle;
			}
		}
		else
		{
			strMessage = _stringLocalizer["OperationDeniedMsg"];
		}
	}
}
