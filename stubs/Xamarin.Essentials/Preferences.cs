// Device stand-in for Xamarin.Essentials Preferences: values are kept in a file in the app data
// folder, one "key<TAB>value" line each, so they outlive the app.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.txt");

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var tab = line.IndexOf('\t');
                    if (tab > 0)
                        values[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
            return values;
        }

        static void Store(Dictionary<string, string> values) =>
            File.WriteAllLines(FilePath, values.Select(v => $"{v.Key}\t{v.Value}"));

        static string Read(string key)
        {
            lock (locker)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        static void Write(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                values[key] = value;
                Store(values);
            }
        }

        public static bool ContainsKey(string key) => Read(key) != null;

        public static void Remove(string key)
        {
            lock (locker)
            {
                var values = Load();
                if (values.Remove(key))
                    Store(values);
            }
        }

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        /// <summary>
        /// Every value is kept as text here, unlike the Android implementation of
        /// Xamarin.Essentials, which keeps typed values in SharedPreferences. The typed Get methods
        /// therefore parse the stored text, and they give the default when that text does not
        /// parse.
        /// </summary>
        public static bool Get(string key, bool defaultValue) => bool.TryParse(Read(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                Write(key, value);
        }

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
