/*
 * Builds textual equality filters for a query, inserting each value as its ToString text without
 * quoting.
 */
using System.Text;

namespace MivoTro.Utility
{
    public class FreedomQueryBuilder
    {
        /// <summary>
        /// Example: "id", [3,7], true gives "(id=3 or id=7)"; an empty array gives "" even when
        /// brackets are requested.
        /// </summary>
        public static string BuildWhereInClause(string fieldName, int[] values, bool useBrackets)
        {
            var buffer = new StringBuilder();
            if (values.Length == 0) return buffer.ToString();

            for (int i = 0; i < values.Length; i++)
            {
                buffer.Append(fieldName + "=" + values[i]);
                if (i < values.Length - 1) buffer.Append(" or ");
            }

            if (useBrackets)
                return "(" + buffer.ToString() + ")";
            else
                return buffer.ToString();
        }

        public static string BuildWhereClause<T>(string fieldName, T value, bool useBrackets)
        {
            // A null reference value throws NullReferenceException here.
            var buffer = fieldName + "=" + value.ToString();

            if(useBrackets)
            {
                return "(" + buffer + ")";
            }
            return buffer;
        }

    }
}
