// Stand-in for Nancy 1.x (NuGet serves none): this.Bind<T>() / this.Bind(): a model from the JSON body, else
// from form fields, route captures and query values (matched to properties and fields by name, any case).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using Nancy.Json;
using Newtonsoft.Json;

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        public static T Bind<T>(this INancyModule module) => (T)ModelBinder.Bind(module.Context, typeof(T));

        // Binds when converted to the target type: `Model m = this.Bind();`
        public static dynamic Bind(this INancyModule module) => new BindingTarget(module.Context);

        private class BindingTarget : DynamicObject
        {
            private readonly NancyContext context;
            public BindingTarget(NancyContext context) { this.context = context; }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = ModelBinder.Bind(context, binder.Type);
                return true;
            }
        }
    }

    internal static class ModelBinder
    {
        public static object Bind(NancyContext context, Type type)
        {
            var request = context.Request;
            var body = Encoding.UTF8.GetString(request.BodyBytes).Trim();
            var contentType = request.Headers.ContentType;
            // With no content type, a body starting with "{" or "[" is still read as JSON, and any
            // content type containing "json" counts; Nancy's JSON binding needs a JSON content
            // type and skips an empty one.
            var isJson = contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0
                || (contentType.Length == 0 && (body.StartsWith("{") || body.StartsWith("[")));
            if (isJson && body.Length > 0)
                return JsonConvert.DeserializeObject(body, type, JsonSettings.Serializer) ?? Create(type);

            var model = Create(type);
            if (model == null || model is IEnumerable) return model;
            var sources = new[] { request.FormValues, (object)context.Parameters as DynamicDictionary ?? new DynamicDictionary(), request.QueryValues };
            foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                var property = member as PropertyInfo;
                var field = member as FieldInfo;
                if ((property == null || !property.CanWrite || property.GetIndexParameters().Length > 0) && (field == null || field.IsInitOnly)) continue;
                foreach (var source in sources)
                {
                    if (!source.TryGetRaw(member.Name, out var raw)) continue;
                    var value = ValueConverter.To(raw, property?.PropertyType ?? field.FieldType);
                    if (property != null) property.SetValue(model, value); else field.SetValue(model, value);
                    break;
                }
            }
            return model;
        }

        private static object Create(Type type)
        {
            if (type == typeof(string)) return null;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsInterface && type.IsGenericType) return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]));
            return Activator.CreateInstance(type);
        }
    }
}
