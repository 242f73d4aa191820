/*
 * Edits the home layout, top bar and size settings in the shared cloud configuration. OnGet reads
 * each value and derives the checked state of the two layout radio buttons. OnPost saves all bound
 * fields, then reruns OnGet so the form reflects what was stored.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace FenraNia.Pages.system.appearance
{
    [Authorize]
    public class otherModel : PageModel
    {
        private readonly IStringLocalizer<otherModel> _stringLocalizer;
        public otherModel(IStringLocalizer<otherModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty]
        public string strHomeLayout { get; set; }
        /// <summary>
        /// Starts true; OnGet replaces it with the stored value.
        /// </summary>
        [BindProperty]
        public bool isTopbarAbout { get; set; } = true;
        [BindProperty]
        public string strMenuWidth { get; set; }
        [BindProperty]
        public string strOnlineNumber { get; set; }
        [BindProperty]
        public string strDeptListWidth { get; set; }
        [BindProperty]
        public string strHeight { get; set; }
        [BindProperty]
        public string strWidth { get; set; }
        public string strLitHomeLeft;
        public string strLitHomeRight;
        public string strMessage;
        public void OnGet()
        {
            LibCommon pubCls = new LibCommon(HttpContext);
            IConfiguration configuration = HttpContext.RequestServices.GetRequiredService<IConfiguration>();
            string Config(LibEnumHelper.CloudConfig key) => pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(key), configuration);
            strHomeLayout = Config(LibEnumHelper.CloudConfig.HOMELAYOUT);
            // Stored as bool.ToString(), so only the exact text False turns the option off. An
            // unset or any other value reads as on.
            isTopbarAbout = Config(LibEnumHelper.CloudConfig.TOPBARABOUT) != false.ToString();
            strMenuWidth = Config(LibEnumHelper.CloudConfig.MENUWIDTH);
            strOnlineNumber = Config(LibEnumHelper.CloudConfig.ONLINENUMBER);
            strDeptListWidth = Config(LibEnumHelper.CloudConfig.DEPTLISTWIDTH);
            strHeight = Config(LibEnumHelper.CloudConfig.HEIGHT);
            strWidth = Config(LibEnumHelper.CloudConfig.WIDTH);
            // The home page's layout: its main column on the left (the default) or on the right.
            strLitHomeLeft = strHomeLayout == "right" ? "" : "checked";
            // Exactly one of the two fields is checked. The comparison is case-sensitive, so a
            // stored Right selects the left option.
            strLitHomeRight = strHomeLayout == "right" ? "checked" : "";
        }
        public void OnPost()
        {
            // TOPBARABOUT is saved as True or False, the text OnGet compares against. A blank
            // string field is posted on as null.
            Dictionary<LibEnumHelper.CloudConfig, string> values = new Dictionary<LibEnumHelper.CloudConfig, string>
            {
                [LibEnumHelper.CloudConfig.HOMELAYOUT] = strHomeLayout,
                [LibEnumHelper.CloudConfig.TOPBARABOUT] = isTopbarAbout.ToString(),
                [LibEnumHelper.CloudConfig.MENUWIDTH] = strMenuWidth,
                [LibEnumHelper.CloudConfig.ONLINENUMBER] = strOnlineNumber,
                [LibEnumHelper.CloudConfig.DEPTLISTWIDTH] = strDeptListWidth,
                [LibEnumHelper.CloudConfig.HEIGHT] = strHeight,
                [LibEnumHelper.CloudConfig.WIDTH] = strWidth
            };
            // Each enum's description is the setting name that gets written.
            new LibCommon(HttpContext).SystemConfig(values.Select(item => new LibSystemConfigModel { var_name = LibEnumHelper.GetEnumDescription(item.Key), var_value = item.Value }).ToList());
            // Reloading after the save also recomputes strLitHomeLeft and strLitHomeRight from the
            // stored layout.
            OnGet();
            strMessage = _stringLocalizer["The settings are saved."];
        }
    }
}
