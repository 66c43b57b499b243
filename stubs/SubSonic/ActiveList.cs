// Stand-in for SubSonic (NuGet serves none): base class of the generated DAL collections (Where then Load).
using System.Collections.Generic;
using System.Data;

namespace SubSonic
{
    public class ActiveList<T, TList> : List<T> where T : ActiveRecord<T>, new() where TList : ActiveList<T, TList>, new()
    {
        readonly List<(string Column, Comparison Comparison, object Value)> wheres = new List<(string, Comparison, object)>();

        public TList Where(string columnName, object value) => Where(columnName, Comparison.Equals, value);

        public TList Where(string columnName, Comparison comparison, object value)
        {
            wheres.Add((columnName, comparison, value));
            return (TList)this;
        }

        public TList Load()
        {
            var schema = new T().GetSchema();
            var query = new Select(schema.Provider).From(schema);
            foreach (var w in wheres) query.AddCondition("AND", w.Column, null, w.Comparison, w.Value);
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
