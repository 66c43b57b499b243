// Stand-in for SubSonic (NuGet serves none): value conversion, SQL literals and row-to-object mapping shared by the other classes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SubSonic
{
    internal interface IActiveRecord
    {
        void Load(DataRow row);
        void Load(IDataReader reader);
    }

    internal static class Values
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static T To<T>(object value)
        {
            var converted = To(value, typeof(T));
            return converted == null ? default(T) : (T)converted;
        }

        // Null/DBNull -> null (callers turn it into default); otherwise value converted to target (or its Nullable<> underlying type).
        public static object To(object value, Type target)
        {
            if (value == null || value is DBNull) return null;
            var type = Nullable.GetUnderlyingType(target) ?? target;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(object)) return value;
            if (type == typeof(string))
                return value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", inv) : Convert.ToString(value, inv);
            if (type.IsEnum)
                return value is string es ? Enum.Parse(type, es, true) : Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), inv));
            if (type == typeof(Guid))
                return value is byte[] gb ? new Guid(gb) : Guid.Parse(Convert.ToString(value, inv));
            if (type == typeof(bool) && value is string bs)
            {
                bs = bs.Trim();
                return bs == "1" || (bs != "0" && bool.Parse(bs));
            }
            if (type == typeof(DateTime))
            {
                if (value is DateTimeOffset dto) return dto.DateTime;
                if (value is TimeSpan ts) return DateTime.MinValue.Add(ts);
                if (value is string ds) return DateTime.Parse(ds, inv);
            }
            if (type == typeof(TimeSpan))
            {
                if (value is DateTime dt) return dt.TimeOfDay;
                if (value is string tss) return TimeSpan.Parse(tss, inv);
            }
            if (type == typeof(char) && value is string cs) return cs.Length > 0 ? cs[0] : '\0';
            if (type == typeof(byte[]) && value is string bys) return Encoding.UTF8.GetBytes(bys);
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), inv);
            return Convert.ChangeType(value, type, inv);
        }

        public static Type ClrType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.UInt16: return typeof(short);
                case DbType.Int32: case DbType.UInt32: return typeof(int);
                case DbType.Int64: case DbType.UInt64: return typeof(long);
                case DbType.Decimal: case DbType.Currency: case DbType.VarNumeric: return typeof(decimal);
                case DbType.Double: return typeof(double);
                case DbType.Single: return typeof(float);
                case DbType.Boolean: return typeof(bool);
                case DbType.String: case DbType.AnsiString: case DbType.StringFixedLength: case DbType.AnsiStringFixedLength: case DbType.Xml: return typeof(string);
                case DbType.Date: case DbType.DateTime: case DbType.DateTime2: return typeof(DateTime);
                case DbType.Time: return typeof(TimeSpan);
                case DbType.Guid: return typeof(Guid);
                case DbType.Binary: return typeof(byte[]);
                default: return null;
            }
        }

        // Value as sent to the database: enums as numbers, and converted to the column's type when the column is known.
        public static object ForDb(object value, TableSchema.TableColumn column)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), inv);
            var target = column == null ? null : ClrType(column.DataType);
            if (target == null || target.IsInstanceOfType(value)) return value;
            try { return To(value, target); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return value; }
        }

        // SQL literal for BuildSqlStatement text.
        public static string Literal(object value)
        {
            value = ForDb(value, null);
            switch (value)
            {
                case DBNull _: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return Quote(s);
                case char c: return Quote(c.ToString());
                case DateTime d: return Quote(d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", inv));
                case DateTimeOffset o: return Quote(o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", inv));
                case TimeSpan t: return Quote(t.ToString("c", inv));
                case Guid g: return Quote(g.ToString());
                case byte[] bytes: return "'\\x" + string.Concat(bytes.Select(x => x.ToString("x2"))) + "'::bytea";
                case IFormattable f: return f.ToString(null, inv);
                default: return Quote(value.ToString());
            }
        }

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        public static bool IsScalarType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset) || type == typeof(byte[]);
        }

        // Builds an object from the reader's current row: ActiveRecords load themselves, scalars take the first column, other types get properties/fields by name.
        public static object FromRecord(Type type, IDataRecord record)
        {
            if (IsScalarType(type)) return To(record.GetValue(0), type);
            var item = Activator.CreateInstance(type);
            if (item is IActiveRecord ar && record is IDataReader reader) { ar.Load(reader); return item; }
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < record.FieldCount; i++)
            {
                var name = record.GetName(i);
                if (seen.Add(name)) SetMember(item, name, record.GetValue(i));
            }
            return item;
        }

        const BindingFlags memberFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        static void SetMember(object item, string name, object value)
        {
            var type = item.GetType();
            var property = type.GetProperty(name, memberFlags);
            if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(item, ConvertForMember(value, property.PropertyType, name));
                return;
            }
            var field = type.GetField(name, memberFlags);
            if (field != null && !field.IsInitOnly) field.SetValue(item, ConvertForMember(value, field.FieldType, name));
        }

        static object ConvertForMember(object value, Type type, string name)
        {
            try
            {
                var converted = To(value, type);
                return converted ?? (type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new InvalidCastException($"SubSonic: column '{name}' value '{value}' ({value.GetType().Name}) does not convert to {type.Name}.", e);
            }
        }
    }
}
