/*
 * Sets up the app at launch: picks the UI language from saved settings or the device culture,
 * applies it to the localized resources, shows the main page inside a navigation page, and saves a
 * default list of barcode formats on first run. On start it launches App Center analytics and
 * crash reporting.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using VisionInventory.Helpers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory
{
    public partial class App : Application
    {
        public App()
        {

            // Get last setting UI language
            if (string.IsNullOrEmpty(Settings.Instance.Language))
            {
                // Matching is by prefix, so a device culture of "th-TH" selects "th" if that code
                // is in the list.
                foreach (var lang in LanguageSupport.Instance.LanguageListShort)
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name.StartsWith(lang))
                    {
                        Settings.Instance.Language = lang;
                        break;
                    }
                    // Runs for each entry that fails to match, so "en" stays only when no entry
                    // matches; with list ["en","th"] and culture "th-TH", "en" is set first, then
                    // "th" replaces it and the loop breaks.
                    Settings.Instance.Language = "en"; // Default language, if no language support on device.
                }
            }

            CultureInfo CultureSelect = new CultureInfo(Helpers.Settings.Instance.Language);

            // Subscribed before the culture is assigned below, so AppResources.Culture follows
            // each change of CurrentCulture, the first one included.
            LocalizationResourceManager.Current.PropertyChanged += (_, __) =>
                                                                        Resx.AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
            LocalizationResourceManager.Current.Init(Resx.AppResources.ResourceManager);
            LocalizationResourceManager.Current.CurrentCulture = CultureSelect;

            InitializeComponent();            
            MainPage = new NavigationPage(new Views.MainApp());

            // Set barcode was support.
            if (!Application.Current.Properties.ContainsKey("SupportBarcodeFormat"))
            {
                // The key check above keeps a list saved on an earlier launch instead of resetting
                // it.
                List<BarcodeFormat> _format = new List<BarcodeFormat>
                {
                    BarcodeFormat.Code128,
                    BarcodeFormat.Code39,
                    BarcodeFormat.Code93,
                    BarcodeFormat.Codabar,
                    BarcodeFormat.DataMatrix,
                    BarcodeFormat.Ean13,
                    BarcodeFormat.Ean8,
                    BarcodeFormat.Itf,
                    BarcodeFormat.QrCode,
                    BarcodeFormat.UpcA,
                    BarcodeFormat.UpcE,
                    BarcodeFormat.Pdf417,
                    BarcodeFormat.AztecCode,
                    BarcodeFormat.Itf14
                };

                // Stored as a JSON string in the persisted Properties dictionary; the save below
                // is not awaited.
                Application.Current.Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(_format);
                Application.Current.SavePropertiesAsync();
            }            
        }

        protected override void OnStart()
        {
            // Registers Analytics and Crashes with App Center using per-platform app keys.
            AppCenter.Start("android={Your Android App secret here};uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here}",
                  typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
