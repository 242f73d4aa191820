using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using FenraNia.Code;

namespace FenraNia.Pages.flow.type;

public partial class type_set_title_fieldsModel
{
    /// <summary>What an update of art puts before its SET list (nothing on this database).</summary>
    private string strDbUpdateSetCharInit => "";

    private string GetLocalizer(string strKey, object arg) => _stringLocalizer[strKey, arg];

    private string GetShowMessageLocalize(string strMessage) => strMessage;

    private bool Validate(object model) => TryValidateModel(model);

    /// <summary>The form's items as a list, the title fields stored for the flow and this form chosen, and the form's name.</summary>
    private void GetTitleItemByFormId(string strType, string strMulti, string strFormId, ref List<SelectListItem> list, ref string strName)
    {
        int formId = int.TryParse(strFormId, out int id) ? id : 0;
        strName = new ClsFormPriv().GetFormName(formId);
        string strTitle = "";
        new Brasator.Code.ClassMng().GetFormTitleData(this.intFlowId, formId, ref strTitle);
        string[] chosen = strTitle.Split(',');
        foreach (KeyValuePair<string, string> item in ClsFormPriv.FormItems(formId))
            list.Add(new SelectListItem(item.Value, item.Key, chosen.Contains(item.Key)));
    }

    private ActionResult ExitMvc(string strUrl) => Redirect(strUrl);
}
