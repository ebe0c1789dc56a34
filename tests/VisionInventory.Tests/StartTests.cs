/*
 * Starts the app under a chosen UI culture and checks the main screen's title and button texts,
 * then checks that a denied camera permission sends the inbound command to the app-details
 * settings screen. StartIn clears the saved language before each start so the culture decides it.
 * The permission answer is shared state, restored in the finally block.
 */
using System.Globalization;
using System.Linq;
using Android.Content;
using VisionInventory.Helpers;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class StartTests
    {
        static MainApp StartIn(string culture)
        {
            // Without clearing, the "ko" saved by the first start would carry into the fr-FR start
            // and hide the fallback.
            Settings.Instance.Language = string.Empty;
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            AppHost.Start();
            // The cast expects MainPage to be a NavigationPage showing MainApp.
            return (MainApp)((NavigationPage)Application.Current.MainPage).CurrentPage;
        }

        /// <summary>
        /// Texts come back in tree order, so the equality checks below also check button order.
        /// </summary>
        static string[] Texts(MainApp main) => main.Descendants().OfType<Button>().Select(b => b.Text).ToArray();

        [Fact]
        public void MainScreenFollowsTheDeviceLanguageAndFallsBackToEnglish()
        {
            var main = StartIn("ko-KR");
            Assert.Equal("비전 인벤토리", ((Label)NavigationPage.GetTitleView(main)).Text);
            Assert.Equal(new[] { "입고", "출고", "재고조정", "실시간 재고", "일별 재고", "재고 수불부", "상품", "거래처" }, Texts(main));
            Assert.Equal("ko", Settings.Instance.Language);

            main = StartIn("fr-FR");
            Assert.Equal("Vision Inventory", ((Label)NavigationPage.GetTitleView(main)).Text);
            Assert.Equal(new[] { "Inbound", "Outbound", "Stock Adjust", "Inventory Real-time", "Inventory4Daily", "Inventory Register", "Product", "Partner" }, Texts(main));
            Assert.Single(main.ToolbarItems);
        }

        [Fact]
        public void RefusedCameraOpensTheAppSettingsInsteadOfInbound()
        {
            Permissions.Answer<Permissions.Camera>(PermissionStatus.Denied);
            try
            {
                AppHost.Start();
                // Recording the count first lets the wait detect only activities started by the
                // command.
                var started = Context.StartedActivities.Count;

                ((MainAppViewModel)AppHost.TopPage.BindingContext).InboundCommand.Run();

                AppHost.Until(() => Context.StartedActivities.Count > started, "the settings screen");
                var intent = Context.StartedActivities.Last();
                Assert.Equal(Android.Provider.Settings.ActionApplicationDetailsSettings, intent.Action);
                Assert.Equal("package:com.lanredor.visioninventory", intent.Data.ToString());
                // A stack of one page means no inbound page was pushed.
                Assert.Single(AppHost.Navigation.NavigationStack);
            }
            finally
            {
                // Restoring Granted keeps later tests from inheriting the denial.
                Permissions.Answer<Permissions.Camera>(PermissionStatus.Granted);
            }
        }
    }
}
