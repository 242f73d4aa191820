using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Primitives;

namespace FenraNia
{
    /// <summary>Value helpers of the CMS pages, and their edit ids: a temp id is Getws_prefix + a save id + Getws_suffix, 32 characters.</summary>
    public static class ComFunc
    {
        public static string Getws_prefix => "";
        public static string Getws_suffix => "";

        /// <summary>The text as an int, 0 when it is none.</summary>
        public static int so_int(string strValue)
        {
            return int.TryParse(strValue, out int intValue) ? intValue : 0;
        }

        public static int so_int(StringValues strValue)
        {
            return so_int(strValue.ToString());
        }

        /// <summary>The value as text, "" for null and DBNull; with a second value, that one when the first is "".</summary>
        public static string nvl(object objValue)
        {
            return objValue == null || objValue == DBNull.Value ? "" : objValue.ToString();
        }

        public static string nvl(object objValue, object objDefault)
        {
            return nvl(objValue) == "" ? nvl(objDefault) : nvl(objValue);
        }

        public static bool IsInt(string strValue)
        {
            return int.TryParse(strValue, out _);
        }

        public static bool IsNull(string strValue)
        {
            return string.IsNullOrEmpty(strValue);
        }

        /// <summary>Posted content as it is shown: HTML entities decoded.</summary>
        public static string DecodeContent(string strContent)
        {
            return WebUtility.HtmlDecode(strContent);
        }

        /// <summary>A stored flag (1, True or Y) as 1, else 0.</summary>
        public static int ToFlag(string strValue)
        {
            return strValue == "1" || strValue.Equals("true", StringComparison.OrdinalIgnoreCase) || strValue == "Y" ? 1 : 0;
        }

        /// <summary>The save id inside a temp id.</summary>
        public static string GetTempGuid(string strTempGuid)
        {
            return strTempGuid.Substring(Getws_prefix.Length, strTempGuid.Length - Getws_prefix.Length - Getws_suffix.Length);
        }

        /// <summary>A form that failed keeps its temp id: the save id stays the one inside it.</summary>
        public static string SetSaveGuid(string strTempGuid)
        {
            return GetTempGuid(strTempGuid);
        }

        /// <summary>{name1: value1, name2: value2}, whose ToString() is the JSON.</summary>
        public static object ResultJson(string strName1, string strValue1, string strName2, string strValue2)
        {
            return JsonSerializer.Serialize(new Dictionary<string, string> { [strName1] = strValue1, [strName2] = strValue2 });
        }

        /// <summary>A folder number of ten hex digits as text, or the JSON message (starting with "{") when it is not positive.</summary>
        public static string CheckHex10(Int128 intHex10)
        {
            return intHex10 > 0 ? intHex10.ToString() : MessageJson("hex10").ToString();
        }

        /// <summary>{"message": text}, whose ToString() is the JSON.</summary>
        public static object MessageJson(string strMessage)
        {
            return JsonSerializer.Serialize(new { message = strMessage });
        }
    }
}
