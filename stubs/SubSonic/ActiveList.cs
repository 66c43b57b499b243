// Stand-in for SubSonic (NuGet serves none): base class of the generated DAL collections (Where/OrderBy then Load).
using System.Collections.Generic;
using System.Data;

namespace SubSonic
{
    public class ActiveList<T, TList> : List<T> where T : ActiveRecord<T>, new() where TList : ActiveList<T, TList>, new()
    {
        readonly List<(string Column, Comparison Comparison, object Value)> wheres = new List<(string, Comparison, object)>();
        readonly List<(string Column, bool Ascending)> orders = new List<(string, bool)>();

        public TList Where(string columnName, object value) => Where(columnName, Comparison.Equals, value);

        public TList Where(string columnName, Comparison comparison, object value)
        {
            wheres.Add((columnName, comparison, value));
            return (TList)this;
        }

        public TList OrderByAsc(string columnName)
        {
            orders.Add((columnName, true));
            return (TList)this;
        }

        public TList OrderByDesc(string columnName)
        {
            orders.Add((columnName, false));
            return (TList)this;
        }

        public TList Load()
        {
            var schema = new T().GetSchema();
            var query = new Select(schema.Provider).From(schema);
            foreach (var w in wheres) query.AddCondition("AND", w.Column, null, w.Comparison, w.Value);
            foreach (var o in orders) if (o.Ascending) query.OrderAsc(o.Column); else query.OrderDesc(o.Column);
            Clear();
            LoadAndCloseReader(query.ExecuteReader());
            return (TList)this;
        }

        public void LoadAndCloseReader(IDataReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    var item = new T();
                    item.Load(reader);
                    Add(item);
                }
            }
            finally { reader.Close(); }
        }

        public List<T> GetList() => this;
    }
}
