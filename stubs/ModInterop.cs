// Replacement for MonoMod.ModInterop, which no registry serves: Type.ModInterop() registers an
// exporting type's public static methods under its [ModExportName], and fills an importing type's
// static delegate fields from the methods of the same name under its [ModImportName] (null if none).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.ModInterop
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModExportNameAttribute : Attribute
    {
        public string Name;

        public ModExportNameAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModImportNameAttribute : Attribute
    {
        public string Name;

        public ModImportNameAttribute(string name)
        {
            Name = name;
        }
    }

    public static class ModInteropManager
    {
        private static readonly Dictionary<string, Dictionary<string, MethodInfo>> exports = new();

        public static void ModInterop(this Type type)
        {
            if (type.GetCustomAttribute<ModExportNameAttribute>() is { } export)
            {
                if (!exports.TryGetValue(export.Name, out Dictionary<string, MethodInfo> methods))
                    exports[export.Name] = methods = new();
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    methods[method.Name] = method;
            }
            if (type.GetCustomAttribute<ModImportNameAttribute>() is not { } import)
                return;
            exports.TryGetValue(import.Name, out Dictionary<string, MethodInfo> found);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(null, found != null && found.TryGetValue(field.Name, out MethodInfo method)
                        ? method.CreateDelegate(field.FieldType) : null);
        }
    }
}
