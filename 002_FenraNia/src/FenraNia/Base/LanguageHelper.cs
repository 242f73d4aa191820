namespace FenraNia.Base
{
    public static class LanguageHelper
    {
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            ["男员工"] = "Male employee",
            ["女员工"] = "Female employee",
            ["男"] = "male",
            ["女"] = "female"
        };

        /// <summary>The English text of a Chinese key, or the key.</summary>
        public static string Translate(string strKey)
        {
            return texts.GetValueOrDefault(strKey, strKey);
        }
    }
}
