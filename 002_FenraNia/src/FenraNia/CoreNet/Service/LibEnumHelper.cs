/*
 * Holds the configuration keys and an upload marker as enums. GetEnumDescription reads a value's
 * display text from its Description attribute, and GetEnString returns the plain text of a
 * localized entry.
 */
using System.ComponentModel;
using Microsoft.Extensions.Localization;

namespace CoreNet.Service
{
    public static class LibEnumHelper
    {
        /// <summary>The keys of the settings in system_config.</summary>
        public enum CloudConfig
        {
            COPYRIGHTBY, LOGINTITLE, LOGINTOP, LOGINHELLO, LOGINBOTTOM, WEBTITLE, BROWSERTITLE, LOGOIMG, PWASHORTNAME, ICPNUMBER, ICPPUBLICSECURITY, LOGINWALLPAPER,
            HOMELAYOUT, TOPBARABOUT, MENUWIDTH, ONLINENUMBER, DEPTLISTWIDTH, HEIGHT, WIDTH,
            ESIGNCOLOR, ESIGNREALCOLOR, ESIGNTIPSIZE, ESIGNHEIGHT, OSSSLEEPY, INSTANTMESSAGING
        }

        public enum JsonTransmit { UPLOAD }

        /// <summary>The [Description] of the value, else its name.</summary>
        public static string GetEnumDescription(Enum value)
        {
            // The field is found by the value's name; a number cast to the enum with no matching
            // member has no field to read.
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            return description?.Description ?? value.ToString();
        }
    }

    public static class LocalizerExtensions
    {
        public static string GetEnString(this IStringLocalizer localizer, string key)
        {
            // IStringLocalizer gives back the key itself when no text exists for it.
            return localizer[key].Value;
        }
    }
}
