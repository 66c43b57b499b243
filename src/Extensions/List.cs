/*
 * Converts a list into a DataTable. A list of value types or strings becomes a single "Value"
 * column with one row per item. Any other element type gets one column per public property, and
 * each row holds that item's property values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace ConsultaAlunos.Extensions
{
    public static class List
    {
        public static DataTable CreateDataTable<T>(this IList<T> data, string tableName = "")
        {
            DataTable table = new DataTable(tableName);
            if (typeof(T).IsValueType || typeof(T).Equals(typeof(string)))
            {
                // The column is created without a type, so DataColumn uses string. A List<int>
                // holding 1 and 2 gives two rows whose Value cells hold "1" and "2".
                DataColumn dc = new DataColumn("Value");
                table.Columns.Add(dc);
                foreach (T t in data)
                {
                    DataRow dr = table.NewRow();
                    dr[0] = t;
                    table.Rows.Add(dr);
                }
            }
            else
            {
                PropertyDescriptorCollection props =
                    TypeDescriptor.GetProperties(typeof(T));
                foreach (PropertyDescriptor prop in props)
                {
                    // Nullable<T> properties are unwrapped to T because DataColumn does not accept
                    // nullable types, and null values are stored as DBNull.
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
                foreach (T item in data)
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyDescriptor prop in props)
                    {
                        try
                        {
                            row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                        }
                        catch (Exception)
                        {
                            // A getter that throws leaves only that cell DBNull, so the rest of
                            // the table is still built.
                            row[prop.Name] = DBNull.Value;
                        }
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}
