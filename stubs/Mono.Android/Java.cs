// Stand-in for Mono.Android's Java.Lang, Java.Lang.Reflect and Java.IO: Java objects are plain .NET
// objects, and Java reflection reads the .NET fields, naming types by their [Register] name.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class Class : Object
    {
        readonly Type type;

        public Class(Type type) => this.type = type;

        /// <summary>
        /// The Java name, e.g. "android.hardware.Camera", from the type's [Register] attribute.
        /// </summary>
        public string CanonicalName =>
            type.GetCustomAttribute<RegisterAttribute>()?.Name.Replace('/', '.') ?? type.FullName;

        public Reflect.Field[] GetDeclaredFields() =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Select(f => new Reflect.Field(f)).ToArray();
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly FieldInfo info;

        public Field(FieldInfo info) => this.info = info;

        public Java.Lang.Class Type => new Java.Lang.Class(info.FieldType);

        public bool Accessible { get; set; }

        /// <summary>
        /// Java's Field.get throws IllegalAccessException for a field it may not reach and boxes
        /// primitive values; this stub throws InvalidOperationException instead and returns null
        /// for any value that is not a Java.Lang.Object, such as an int.
        /// </summary>
        public Java.Lang.Object Get(Java.Lang.Object obj)
        {
            if (!Accessible && !info.IsPublic)
                throw new InvalidOperationException($"Field {info.Name} is not accessible");
            return info.GetValue(obj) as Java.Lang.Object;
        }
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) => Path = path;

        public string Path { get; }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = path;

        public string AbsolutePath { get; }
    }

    public class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
