/*
 * Public, rate-limited signing page reached by a one-time token. GET and POST both validate the
 * token through LoadToken, which fills in the run name, the remaining seconds and the pen settings
 * for the page. POST then stores the hand-drawn signature on the token row. LoadToken only accepts
 * rows whose signature is still null, so a stored signature makes the token unusable for any later
 * request.
 */
using CoreNet.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;


namespace FenraNia.Pages.open
{
    using Microsoft.AspNetCore.RateLimiting;
    [EnableRateLimiting("openEndpoints")]
    [ValidateAntiForgeryToken]
    public class eModel : PageModel
    {
        private readonly IStringLocalizer<eModel> _stringLocalizer;
        public eModel(IStringLocalizer<eModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "token", SupportsGet = true)]
        public string strRandom { get; set; }
        [BindProperty(Name = "orientation", SupportsGet = true)]
        public string strOrientation { get; set; }
        /// <summary>
        /// Posted signature data only; unlike the token, it is not bound from the query string.
        /// </summary>
        [BindProperty]
        public string strHandSignData { get; set; }
        public long longRunId;
        public string strRunName;
        public string strMobileWebURL;
        public string EsignColor;
        public string eSignRealColor;
        public string EsignTipSize;
        public string eSignHeight;
        /// <summary>
        /// Seconds left before the token expires, as computed by the database at lookup time.
        /// </summary>
        public int totalSeconds;
        public string strMessage;
        public void OnGetAsync()
        {
            LoadToken();
        }
        public void OnPostAsync()
        {
            if (LoadToken())
            {
                // A missing signature is saved as an empty string rather than null, so even an
                // empty post spends the token.
                SqlDb.Execute("UPDATE esign_token SET signature = @0 WHERE token = @1", strHandSignData ?? "", strRandom);
                strMessage = _stringLocalizer["The signature is kept."];
            }
        }
        /// <summary>Fills the run and the pen settings from a token that is neither spent nor expired; else the message.</summary>
        private bool LoadToken()
        {
            System.Data.DataTable dtbToken = SqlDb.Query("SELECT t.run_id, r.RUN_NAME, TIMESTAMPDIFF(SECOND, NOW(), t.expire_time) AS seconds FROM esign_token t LEFT JOIN flow_run r ON r.RUN_ID = t.run_id WHERE t.token = @0 AND t.signature IS NULL AND t.expire_time > NOW()", strRandom ?? "");
            if (dtbToken.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["This signing link is unknown, used or expired."];
                return false;
            }
            longRunId = Convert.ToInt64(dtbToken.Rows[0]["run_id"]);
            strRunName = dtbToken.Rows[0]["RUN_NAME"].ToString();
            strMobileWebURL = "/mobile/web/flow/list/get?id=" + longRunId;
            // Always positive here, because the query only returns tokens whose expiry lies after
            // the current time.
            totalSeconds = Convert.ToInt32(dtbToken.Rows[0]["seconds"]);
            LibCommon pubCls = new LibCommon(HttpContext);
            // Reads one cloud setting and replaces an empty value with the given default. Unset
            // pen settings therefore fall back to black, tip size 2 and height 200.
            string Config(LibEnumHelper.CloudConfig key, string strDefault)
            {
                string strValue = pubCls.ReturnCloudConfig(LibEnumHelper.GetEnumDescription(key), null);
                return strValue == "" ? strDefault : strValue;
            }
            EsignColor = Config(LibEnumHelper.CloudConfig.ESIGNCOLOR, "#000000");
            eSignRealColor = Config(LibEnumHelper.CloudConfig.ESIGNREALCOLOR, "#000000");
            EsignTipSize = Config(LibEnumHelper.CloudConfig.ESIGNTIPSIZE, "2");
            eSignHeight = Config(LibEnumHelper.CloudConfig.ESIGNHEIGHT, "200");
            return true;
        }
    }
}
