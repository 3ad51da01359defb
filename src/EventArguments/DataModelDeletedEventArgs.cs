/*
 * Event data reporting a deleted data model by its primary key, which can be of any type.
 */
using System;

namespace MivoTro.EventArguments
{
    public class DataModelDeletedEventArgs<TPrimaryKey> : EventArgs
    {
        public TPrimaryKey PrimaryKey { get; private set; }

        public DataModelDeletedEventArgs(TPrimaryKey primaryKey)
        {
            PrimaryKey = primaryKey;
        }
    }
}
