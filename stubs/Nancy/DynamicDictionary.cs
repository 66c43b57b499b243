// Stand-in for Nancy 1.x (NuGet serves none): DynamicDictionary (route captures, query, form) and its values,
// which convert to int, long, bool, string, Guid, DateTime, enums, nullables...
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;

namespace Nancy
{
    public class DynamicDictionary : DynamicObject, IEnumerable<string>
    {
        /// <summary>
        /// Keys are matched ignoring case but are kept exactly as given, hyphens included, whereas
        /// Nancy's dictionary drops hyphens from names, so a key like "x-id" is reached here only
        /// as "x-id" and not as "xid".
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            get { return new DynamicDictionaryValue(values.TryGetValue(name, out var v) ? v : null); }
            set { values[name] = value is DynamicDictionaryValue d ? d.Value : (object)value; }
        }

        public IEnumerable<string> Keys => values.Keys;
        public int Count => values.Count;
        public bool ContainsKey(string name) => values.ContainsKey(name);
        internal bool TryGetRaw(string name, out object value) => values.TryGetValue(name, out value);

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => values.Keys;
        public IEnumerator<string> GetEnumerator() => values.Keys.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static DynamicDictionary FromQueryString(string query)
        {
            var dict = new DynamicDictionary();
            var nvc = System.Web.HttpUtility.ParseQueryString(query ?? "");
            foreach (string key in nvc.AllKeys)
                if (key != null) dict[key] = nvc[key];
            return dict;
        }
    }

    public class DynamicDictionaryValue : DynamicObject
    {
        public DynamicDictionaryValue(object value) { Value = value; }

        public object Value { get; }
        public bool HasValue => Value != null;

        public override string ToString() => Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture);

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = ValueConverter.To(Value, binder.Type);
            return true;
        }

        private T To<T>() => (T)ValueConverter.To(Value, typeof(T));

        public static implicit operator string(DynamicDictionaryValue v) => v?.ToString();
        public static implicit operator int(DynamicDictionaryValue v) => v.To<int>();
        public static implicit operator int?(DynamicDictionaryValue v) => v.To<int?>();
        public static implicit operator long(DynamicDictionaryValue v) => v.To<long>();
        public static implicit operator long?(DynamicDictionaryValue v) => v.To<long?>();
        public static implicit operator bool(DynamicDictionaryValue v) => v.To<bool>();
        public static implicit operator bool?(DynamicDictionaryValue v) => v.To<bool?>();
        public static implicit operator double(DynamicDictionaryValue v) => v.To<double>();
        public static implicit operator decimal(DynamicDictionaryValue v) => v.To<decimal>();
        public static implicit operator Guid(DynamicDictionaryValue v) => v.To<Guid>();
        public static implicit operator Guid?(DynamicDictionaryValue v) => v.To<Guid?>();
        public static implicit operator DateTime(DynamicDictionaryValue v) => v.To<DateTime>();
        public static implicit operator DateTime?(DynamicDictionaryValue v) => v.To<DateTime?>();
    }

    // Text-to-type conversion shared by the dictionary values, route constraints and model binding.
    internal static class ValueConverter
    {
        public static object To(object value, Type type)
        {
            if (type == typeof(object)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            var target = underlying ?? type;
            if (value == null || (value is string e && e.Length == 0 && target != typeof(string)))
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;

            var s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (target == typeof(string)) return s;
            if (target.IsEnum)
                return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? Enum.ToObject(target, n) : Enum.Parse(target, s, true);
            if (target == typeof(Guid)) return Guid.Parse(s);
            if (target == typeof(bool)) return ParseBool(s) ?? throw new FormatException($"'{s}' is not a boolean.");
            if (target == typeof(DateTime)) return ParseDate(s) ?? throw new FormatException($"'{s}' is not a date.");
            if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            return Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
        }

        public static bool? ParseBool(string s)
        {
            if (bool.TryParse(s, out var b)) return b;
            if (s == "1" || s.Equals("on", StringComparison.OrdinalIgnoreCase)) return true;
            if (s == "0" || s.Equals("off", StringComparison.OrdinalIgnoreCase)) return false;
            return null;
        }

        public static DateTime? ParseDate(string s)
        {
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d)) return d;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }
    }
}
