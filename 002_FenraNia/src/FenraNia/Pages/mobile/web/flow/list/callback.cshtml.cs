/*
 * Mobile entry for the flow list callback action. OnPost sets the flow menu, then hands this page
 * to MyBase.Desktop with a callback that runs the desktop callback page model's OnPost. strMessage
 * keeps its value inside a marker-tagged string, and its getter recovers the text written just
 * before the marker.
 */
using FenraNia.Base;
using FenraNia.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.mobile.web.flow.list
{
    [Authorize]
    public class callbackModel : PageModel
    {
        private readonly IStringLocalizer<callbackModel> _stringLocalizer;
        private long longUserId;

        public callbackModel(IStringLocalizer<callbackModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strMenu;
        /// <summary>
        /// Holds the "{strMessage:}" marker; while null, strMessage reads as "".
        /// </summary>
        private string xmlOutFix;

        /// <summary>
        /// A write keeps the value on its own line before the marker, which a read returns.
        /// </summary>
        public string strMessage
        {
            set
            {
                // The leading "\n" ensures a line break always precedes the value, and the
                // getter's backward scan stops on it. For example, "Saved" is stored as
                // "\nSaved{strMessage:}".
                xmlOutFix = "\n" + value + "{strMessage:}";
            }
            get
            {
                if (xmlOutFix == null)
                {
                    return "";
                }
                else
                {
                    int intIdxBegin = xmlOutFix.IndexOf("{strMessage:}");
                    if (intIdxBegin == -1)
                    {
                        return "";
                    }
                    else
                    {
                        // Scans back from the character before the marker to the nearest '\n'. In
                        // "\nSaved{strMessage:}" the marker sits at 6 and the scan stops at 0. A
                        // value "a\nb" reads back as only "b".
                        int intIdxEnd = intIdxBegin;
                        intIdxBegin = intIdxEnd - 1;
                        while (xmlOutFix[intIdxBegin] != '\n')
                        {
                            intIdxBegin--;
                        }
                        // The substring keeps its leading '\n' ("\nSaved"), which is why the
                        // result goes through MyBase.Trim.
                        return MyBase.Trim(xmlOutFix.Substring(intIdxBegin, intIdxEnd - intIdxBegin));
                    }
                }
            }
        }

        public void OnPost()
        {
            strMenu = MyBase.FlowMenu;
            // strMenu is set first. The action itself runs in the desktop page model's OnPost
            // through the callback given to MyBase.Desktop.
            MyBase.Desktop<FenraNia.Pages.flow.list.callbackModel>(this, desktop => desktop.OnPost());
        }
    }
}
