// Device stand-in for Xamarin.Essentials FilePicker: the user picks the file named by
// NextFile, or by the ESSENTIALS_PICK_FILE setting; with neither, the user cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => FileTypes = fileTypes;

        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /// <summary>
        /// The file the user picks next; null leaves the choice to ESSENTIALS_PICK_FILE.
        /// </summary>
        public static string NextFile { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = NextFile ?? Environment.GetEnvironmentVariable("ESSENTIALS_PICK_FILE");
            Console.WriteLine($"[file picker] {options?.PickerTitle}: {path ?? "cancelled"}");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }
}
