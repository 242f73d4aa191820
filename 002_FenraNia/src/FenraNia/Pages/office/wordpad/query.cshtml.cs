/*
 * Searches wordpad documents by subject. GET shows only the form; OnPost runs a parameterised LIKE
 * query, stores the rows and count for the view and sets a message when nothing matched.
 */
using System.Data;
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.office.wordpad;

[Authorize]
[ValidateAntiForgeryToken]
public class queryModel : PageModel {
    private readonly IStringLocalizer<queryModel> _stringLocalizer;

    private string _sql;

    public long TotalItems;

    public System.Data.DataTable dtbWord;

    public bool isPost;

    public string strMessage;

    [BindProperty]
    public string strWordSubject { get; set; }

    public queryModel(IStringLocalizer<queryModel> stringLocalizer) { _stringLocalizer = stringLocalizer; }

    public void OnGet() { }

    public void OnPost() {
        this._sql = "SELECT OaId, OaSubject FROM OaWord WHERE OaSubject LIKE @0 ORDER BY OaSubject, OaId";
        // The input is wrapped in %, so it matches anywhere in the subject. A null or empty input
        // becomes "%%" and returns every document, and % or _ typed by the user still acts as a
        // wildcard.
        this.dtbWord = SqlDb.Query(this._sql, "%" + (this.strWordSubject ?? "") + "%");
        this.TotalItems = this.dtbWord.Rows.Count;
        this.isPost = true;
        // The message is set only when zero rows are found; otherwise it is left empty.
        this.strMessage = this.TotalItems == 0 ? _stringLocalizer["No document was found."] : "";
    }
}
