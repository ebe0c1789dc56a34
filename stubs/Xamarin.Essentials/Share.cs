// Device stand-in for Xamarin.Essentials Share: the share sheet prints what it was handed and
// keeps the last request.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static ShareFileRequest LastRequest { get; private set; }

        public static Task RequestAsync(ShareFileRequest request)
        {
            LastRequest = request;
            Console.WriteLine($"[share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
