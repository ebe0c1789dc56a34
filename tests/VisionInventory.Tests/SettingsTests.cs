/*
 * Drives the settings page and checks that each choice is stored and reaches the rest of the app:
 * language, scanner options, supported barcode formats, store review and database backup. Open
 * starts the app and pushes the settings page from the main page's SettingCommand. Tests that
 * change a setting restore it in a finally block, either through the same controls or through the
 * stored values.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.StoreReview;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class SettingsTests
    {
        static SettingPage Open()
        {
            AppHost.Start();
            ((MainAppViewModel)AppHost.TopPage.BindingContext).SettingCommand.Run();
            AppHost.Until(() => AppHost.TopPage is SettingPage, "the settings page");
            return (SettingPage)AppHost.TopPage;
        }

        [Fact]
        public void ChosenLanguageSwitchesTheOpenPagesAndIsKept()
        {
            var page = Open();
            // The main page stays at the bottom of the navigation stack, so its button text shows
            // whether the language change reaches pages that are already open.
            var main = (MainApp)AppHost.Navigation.NavigationStack[0];
            try
            {
                page.FindByName<Picker>("LanguageSelect").SelectedIndex = 1;

                // Index 1 selects language "ko", and the title and the button switch to that
                // language without reopening either page.
                Assert.Equal("설정", ((Label)NavigationPage.GetTitleView(page)).Text);
                Assert.Equal("입고", main.Find<Button>().Text);
                Assert.Equal("ko", Settings.Instance.Language);
                // Setting the UI culture to en-US and restarting shows that the saved language
                // wins over the device culture.
                System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                AppHost.Start();
                Assert.Equal("입고", AppHost.TopPage.Find<Button>().Text);
            }
            finally
            {
                // The language is reset and the app restarted so later tests get English texts.
                Settings.Instance.Language = "en";
                AppHost.Start();
            }
        }

        [Fact]
        public async Task ScannerSettingsAreKeptAndShownAgain()
        {
            var page = Open();
            try
            {
                page.FindByName<Switch>("ContinuousScanSwitch").IsToggled = false;
                // The slider is set to 3.4 but reads 3.0 after reopening, so only whole values are
                // kept.
                page.FindByName<Slider>("ScannerCoutinueTimeSlider").Value = 3.4;
                page.FindByName<Slider>("FpsSlider").Value = 20;
                page.FindByName<Picker>("ScanResolution").SelectedIndex = 2;
                page.FindByName<Slider>("ScanViewHeightSlider").Value = 300;
                page.FindByName<Switch>("ScanBeep").IsToggled = false;
                page.FindByName<Switch>("ScanVibrate").IsToggled = false;
                page.FindByName<Switch>("ScanDuplicate").IsToggled = true;
                // Turning ScanDuplicate on switches ScanDuplicateCount off and disables it.
                Assert.Equal((false, false), (page.FindByName<Switch>("ScanDuplicateCount").IsToggled, page.FindByName<Switch>("ScanDuplicateCount").IsEnabled));

                page = Open();
                Assert.Equal((false, 3.0, 20.0, 2, 300.0), (page.FindByName<Switch>("ContinuousScanSwitch").IsToggled, page.FindByName<Slider>("ScannerCoutinueTimeSlider").Value,
                    page.FindByName<Slider>("FpsSlider").Value, page.FindByName<Picker>("ScanResolution").SelectedIndex, page.FindByName<Slider>("ScanViewHeightSlider").Value));
                Assert.Equal((false, false, true, false), (page.FindByName<Switch>("ScanBeep").IsToggled, page.FindByName<Switch>("ScanVibrate").IsToggled,
                    page.FindByName<Switch>("ScanDuplicate").IsToggled, page.FindByName<Switch>("ScanDuplicateCount").IsEnabled));

                // Cleared so scans on the order line page don't hold, leaving only the saved view
                // height to check.
                Settings.Instance.ScannerCoutinueTime = 0;
                var (_, vm, _) = await OrderLineTests.OpenAsync("IB");
                // The saved view height of 300 becomes the camera row height on the order line
                // page.
                Assert.Equal(300, vm.MainGridRowHeightForCamera);
            }
            finally
            {
                // The reset goes through a fresh page so each control writes its default back;
                // ScanDuplicate goes off before the count switch is turned on, since the count
                // switch is disabled while ScanDuplicate is on.
                page = Open();
                page.FindByName<Switch>("ContinuousScanSwitch").IsToggled = true;
                page.FindByName<Slider>("FpsSlider").Value = 30;
                page.FindByName<Picker>("ScanResolution").SelectedIndex = 0;
                page.FindByName<Slider>("ScanViewHeightSlider").Value = 200;
                page.FindByName<Switch>("ScanBeep").IsToggled = true;
                page.FindByName<Switch>("ScanVibrate").IsToggled = true;
                page.FindByName<Switch>("ScanDuplicate").IsToggled = false;
                page.FindByName<Switch>("ScanDuplicateCount").IsToggled = true;
                Settings.Instance.ScannerCoutinueTime = 0;
            }
        }

        [Fact]
        public async Task BarcodeTypesListsEachFormatOnceAndSavesTheTickedOnes()
        {
            var page = Open();
            page.FindByName<Button>("BarcodeTypeSelect").SendClicked();
            AppHost.Until(() => AppHost.TopPage is BarcodeTypeSelectPage, "the barcode types page");
            var vm = (BarcodeTypeSelectViewModel)AppHost.TopPage.BindingContext;
            AppHost.Until(() => vm.SearchResult.Count > 0, "the formats");
            try
            {
                // Each format appears once; Ean13 starts ticked and AllFormats unticked.
                Assert.Equal(vm.SearchResult.Count, vm.SearchResult.Select(f => f.BarcodeType).Distinct().Count());
                Assert.Contains(vm.SearchResult, f => f.BarcodeType == BarcodeFormat.Ean13 && f.IsSupport);
                Assert.Contains(vm.SearchResult, f => f.BarcodeType == BarcodeFormat.AllFormats && !f.IsSupport);

                foreach (var format in vm.SearchResult)
                    format.IsSupport = format.BarcodeType == BarcodeFormat.QrCode;
                // Leaving the page is what writes the ticked formats, here QrCode alone.
                await AppHost.Navigation.PopAsync();

                Assert.Equal(new[] { BarcodeFormat.QrCode }, JsonConvert.DeserializeObject<BarcodeFormat[]>((string)Application.Current.Properties["SupportBarcodeFormat"]));
            }
            finally
            {
                // The stored list is removed so scanning goes back to its default formats.
                Application.Current.Properties.Remove("SupportBarcodeFormat");
                await Application.Current.SavePropertiesAsync();
            }
        }

        [Fact]
        public void RequestOpensTheStoreReviewForTheApp()
        {
            Open().FindByName<Button>("Request").SendClicked();

            Assert.Equal("com.lanredor.visioninventory", CrossStoreReview.Current.LastRequestedAppId);
        }

        [Fact]
        public async Task DatabaseBackupIsSharedOnlyWithStorageAccess()
        {
            AppHost.Start();
            var product = await AppHost.NewProductAsync();
            // With storage read denied, DBToExport shares nothing, and LastRequest stays the same
            // object.
            Permissions.Answer<Permissions.StorageRead>(PermissionStatus.Denied);
            var before = Share.LastRequest;
            try
            {
                await ExportToShare.Instance.DBToExport();
                Assert.Same(before, Share.LastRequest);
            }
            finally
            {
                Permissions.Answer<Permissions.StorageRead>(PermissionStatus.Granted);
            }

            await ExportToShare.Instance.DBToExport();

            // With access granted, the backup is written into the cache directory and shared;
            // opening it as a SQLite database shows the product created before the export.
            Assert.Equal(Path.Combine(FileSystem.CacheDirectory, "visioninventory.db3.bak"), Share.LastRequest.File.FullPath);
            using var backup = new SQLite.SQLiteConnection(Share.LastRequest.File.FullPath);
            Assert.Equal(1, backup.ExecuteScalar<int>("SELECT COUNT(*) FROM Product WHERE Barcode = ?", product.Barcode));
        }
    }
}
