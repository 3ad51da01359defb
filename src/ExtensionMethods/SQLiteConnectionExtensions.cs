/*
 * Reads SQLite schema details for the table mapped from a type: the name comes from its Table
 * attribute when present and otherwise from the type name, and GetTableInfo lists that table's
 * columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sqlite = SQLite;

namespace MivoTro.ExtensionMethods
{
    public static class SQLiteConnectionExtensions
    {
        public static HashSet<string> GetTableColumnNames<T>(this sqlite.SQLiteConnection conn)
        {
            string tableName = GetTableName<T>();

            return new HashSet<string>(
                from columnInfo in conn.GetTableInfo(tableName)
                select columnInfo.Name);
        }

        public static bool IsTableExist<T>(this sqlite.SQLiteConnection conn)
        {
            string tableName = GetTableName<T>();
            // A missing table returns no column info, so an empty result means the table does not
            // exist.
            return conn.GetTableInfo(tableName).Any();
        }

        private static string GetTableName<T>()
        {
            var dataType = typeof(T);
            var tableAttr = dataType.GetTypeInfo().GetCustomAttributes<sqlite.TableAttribute>(false)
                .FirstOrDefault();
            
            return tableAttr?.Name ?? dataType.Name;
        }
    }
}
