/*
 * Renders the department tree as HTML list items. OnGet starts at SysPara.RootDeptId, and
 * ChildDepartment recurses through CalendarFunc.ChildDepartment rows, appending to the shared
 * sbDept builder. Each item carries the department id, its HTML-decoded name and the text from
 * CalendarFunc.GetUserNames, and a non-leaf item encloses its children's items before it closes.
 * OnGet must create sbDept before the first recursive call.
 */
using System;
using System.Data;
using System.Text;
using FenraNia.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using System.Transactions;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.office.calendar.managed;

[Authorize]
public class indexModel : PageModel
{
	private readonly IStringLocalizer<indexModel> _stringLocalizer;
	
	public indexModel(IStringLocalizer<indexModel> stringLocalizer)
	{
		_stringLocalizer = stringLocalizer;
	}

	/// <summary>
	/// Filled by ChildDepartment across every recursion level; read by the view once OnGet
	/// finishes.
	/// </summary>
	public StringBuilder sbDept;
		public string strTemp;
		private string strClassName;
		public string strUserText;
		public string strMessage;
		public string strTest;
	
		public void OnGet()
		{
			sbDept = new StringBuilder();

			string strOwnerId = User.Identity.Name;

			strTemp = "";

			// strTemp is passed by value, so the depth labels appended inside the recursion never
			// reach the strTemp field, which stays empty.
			ChildDepartment(SysPara.RootDeptId, strTemp);
		    strClassName = SysPara.GetOfficeConfigParaElement("CalendarManagedClassLevel"); 
		    strMessage = strClassName;
	    }
	
		private void ChildDepartment(int deptId, string strTemp)
		{
		    using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
		    {
		    	DataTable dtb = CalendarFunc.ChildDepartment(deptId);
	
				foreach (DataRow dr in dtb.Rows)
				{
					int treeDeptId = (int)dr["intDeptId"];
					
					strTemp += dr["intDeptDepth"] + "级";
			
					Boolean ifLeaf = Convert.ToBoolean(dr["intIfLeaf"]);

		            sbDept.Append("<li id='" + treeDeptId + "'");
					string strDepartmentName = System.Web.HttpUtility.HtmlDecode((string)dr["strDeptName"]);
		
		            if (ifLeaf == true)
					{
						sbDept.Append(">" + strDepartmentName + GetUserNames(treeDeptId) +"</li>");
					}
					else
					{
		                // The children's li elements are appended right after the name, inside
		                // this still-open item, and only then is the item closed. No enclosing
		                // list element is written here.
		                sbDept.Append(">" + strDepartmentName + GetUserNames(treeDeptId));
						ChildDepartment(treeDeptId, strTemp);
		                sbDept.Append("</li>");
					}
				}
			}
		}
		
		private string GetUserNames(int deptId)
		{
			return CalendarFunc.GetUserNames(deptId);
		}
	}
