// Stand-in for Mono.Android's Android.Runtime: Java casts, [Register] names, and the resource
// table built from the app's Resource class (what aapt's R holds on a device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// This is a plain .NET cast only: Mono.Android's JavaCast can also hand back a new managed
        /// peer of TResult for the same Java object, while here an instance that is not already a
        /// TResult throws InvalidCastException.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
            instance as TResult ?? throw new InvalidCastException($"Unable to convert instance of type '{instance?.GetType()}' to type '{typeof(TResult)}'.");
    }

    public static class ResourceIdManager
    {
        static readonly Dictionary<int, (string Type, string Name)> table = new Dictionary<int, (string, string)>();

        /// <summary>
        /// Reads the application's Resource class, named by its [ResourceDesigner] attribute, into
        /// the id table.
        /// </summary>
        public static void UpdateIdValues()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                var resource = designer == null ? null : assembly.GetType(designer.FullName);
                if (resource == null)
                    continue;
                foreach (var kind in resource.GetNestedTypes())
                {
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        table[(int)field.GetValue(null)] = (kind.Name.ToLowerInvariant(), field.Name);
                }
            }
        }

        // The app's ids are constants, so its Resource class may never have run UpdateIdValues.
        static Dictionary<int, (string Type, string Name)> Table
        {
            get
            {
                if (table.Count == 0)
                    UpdateIdValues();
                return table;
            }
        }

        public static (string Type, string Name) Lookup(int id) =>
            Table.TryGetValue(id, out var entry) ? entry : throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");

        public static int Identifier(string type, string name) =>
            Table.FirstOrDefault(e => e.Value.Type == type && e.Value.Name == name).Key;
    }
}
