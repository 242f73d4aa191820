using System.ComponentModel;
using System.Reflection;
using Microsoft.Extensions.Localization;

namespace CoreNet.Service
{
    public static class LibEnumHelper
    {
        /// <summary>The settings that ReturnCloudConfig reads, each by its description (its name when it has none).</summary>
        public enum CloudConfig { OSSSLEEPY, INSTANTMESSAGING }

        public static string GetEnumDescription(Enum value)
        {
            return value.GetType().GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>The text of key, as a plain string.</summary>
        public static string GetEnString(this IStringLocalizer localizer, string key)
        {
            return localizer[key].Value;
        }
    }
}
