// Stand-in for Xamarin.CommunityToolkit's snack bar: the options the app builds, and
// DisplaySnackBarAsync, which shows the message on this headless device by printing it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
        public Color Foreground { get; set; }
        public Font Font { get; set; }
        public Thickness Padding { get; set; }
    }

    public class SnackBarActionOptions
    {
        public string Text { get; set; }
        public Func<Task> Action { get; set; }
        public Color ForegroundColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Font Font { get; set; }
        public Thickness Padding { get; set; }
    }

    public class SnackBarOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public Color BackgroundColor { get; set; }
        public Thickness CornerRadius { get; set; }
        public bool IsRtl { get; set; }
        public IEnumerable<SnackBarActionOptions> Actions { get; set; } = Enumerable.Empty<SnackBarActionOptions>();
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public static class SnackBar
    {
        /// <summary>
        /// Shows the bar; it closes by itself, as when its duration runs out with no action
        /// tapped, so the result is false.
        /// </summary>
        public static Task<bool> Show(VisualElement sender, SnackBarOptions options)
        {
            var actions = string.Join(", ", options.Actions.Select(a => a.Text));
            Console.WriteLine($"[snackbar] {options.MessageOptions.Message} [{actions}]");
            return Task.FromResult(false);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        public static Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions) =>
            SnackBar.Show(visualElement, snackBarOptions);
    }
}
