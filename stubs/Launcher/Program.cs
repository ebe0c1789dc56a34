// Stand-in for Android starting the app: like the system reading the manifest, it finds the
// activity marked MainLauncher, and on the device's main thread creates it and runs its OnCreate.
// Then, there too, it prints what the main screen shows (its title, and the texts of its buttons
// and toolbar items) and exits.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms;

MainLooper.Context.Send(_ =>
{
    var activityType = typeof(VisionInventory.Droid.MainActivity).Assembly.GetTypes()
        .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
    var activity = (Activity)Activator.CreateInstance(activityType);
    activity.PerformCreate(new Android.OS.Bundle());

    var mainPage = Xamarin.Forms.Application.Current.MainPage;
    var screen = mainPage is NavigationPage navigation ? navigation.CurrentPage : mainPage;
    var title = NavigationPage.GetTitleView(screen) is Label titleLabel ? titleLabel.Text : screen.Title;
    Console.WriteLine($"Title: {title}");
    foreach (var item in screen.ToolbarItems)
        Console.WriteLine($"Toolbar: {(string.IsNullOrEmpty(item.Text) ? "(icon)" : item.Text)}");
    foreach (var button in Descendants(screen).OfType<Button>())
        Console.WriteLine($"Button: {button.Text}");
}, null);
return 0;

static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
    new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
