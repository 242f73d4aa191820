using System.Data;
using System.Globalization;

namespace FenraNia.Code
{
    /// <summary>
    /// One condition of a list's filter as a DataView row filter: the column (strControlLabel), the operator
    /// (strOperator, from SelectOperatorCode) and its value (data, the values vData for "IN", data to condValue2
    /// for "BETWEEN").
    /// </summary>
    public class SqlWhereService
    {
        static readonly Dictionary<string, string> Operators = new(StringComparer.OrdinalIgnoreCase)
        {
            ["="] = "=", ["equal"] = "=", ["<>"] = "<>", ["notEqual"] = "<>", [">"] = ">", ["<"] = "<", [">="] = ">=", ["<="] = "<=",
            ["like"] = "LIKE", ["contains"] = "LIKE", ["between"] = "BETWEEN", ["in"] = "IN"
        };

        readonly Dictionary<string, object> _variables = new();

        /// <summary>The operator that a filter's operator text names, "" for an unknown one.</summary>
        public static string SelectOperatorCode(string strText)
        {
            return Operators.GetValueOrDefault(strText?.Trim() ?? "", "");
        }

        public void PutVariable(string strName, object value)
        {
            _variables[strName] = value;
        }

        /// <summary>The condition on dt's column, or "" when the column or operator is unknown or the column's index is in omit.</summary>
        public string SqlWhere(DataTable dt, int[] omit)
        {
            string strColumn = _variables.GetValueOrDefault("strControlLabel") as string ?? "";
            string strOperator = _variables.GetValueOrDefault("strOperator") as string ?? "";
            DataColumn column = dt.Columns[strColumn];
            if (column == null || strOperator == "" || omit.Contains(column.Ordinal))
                return "";
            string strField = "[" + column.ColumnName + "]";
            string data = _variables.GetValueOrDefault("data") as string ?? "";
            switch (strOperator)
            {
                case "LIKE":
                    return strField + " LIKE '%" + data.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]") + "%'";
                case "BETWEEN":
                    return strField + " >= " + Literal(column, data) + " AND " + strField + " <= " + Literal(column, _variables.GetValueOrDefault("condValue2") as string ?? "");
                case "IN":
                    string[] vData = _variables.GetValueOrDefault("vData") as string[] ?? [];
                    return vData.Length == 0 ? "" : strField + " IN (" + string.Join(",", vData.Select(x => Literal(column, x))) + ")";
                default:
                    return strField + " " + strOperator + " " + Literal(column, data);
            }
        }

        static string Literal(DataColumn column, string value)
        {
            if (column.DataType == typeof(DateTime))
                return "#" + DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            if (column.DataType != typeof(string) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
