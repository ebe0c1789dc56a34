/*
 * Drives the main menu: each of nine commands opens one screen by pushing a new page onto the
 * navigation stack of the application's main page. Every navigation method follows the same order.
 * It clears IsControlEnable, sets IsBusy and calls ViewLock so all nine commands report they
 * cannot run. For every screen except the partner screen it then asks for camera permission and
 * either pushes the page or opens the app settings. Finally it records an analytics event,
 * restores both flags and calls ViewLock again. Because all commands share the one IsControlEnable
 * flag, starting any navigation disables the whole menu until that navigation finishes.
 */
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using System.Windows.Input;
using VisionInventory.Data;
using VisionInventory.Helpers;
using VisionInventory.Interfaces;
using VisionInventory.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace VisionInventory.ViewModels
{
    public class MainAppViewModel : BaseViewModel
    {
        /// <summary>
        /// Looked up on every access rather than stored, so pushes always go to whatever page is
        /// the application's MainPage at that moment.
        /// </summary>
        INavigation Navigation
        {
            get
            {
                return Application.Current.MainPage.Navigation;
            }
        }

        #region Command
        public ICommand InboundCommand { get; private set; }
        public ICommand OutboundCommand { get; private set; }
        public ICommand StockAdjustCommand { get; private set; }
        public ICommand InventoryRealTimeCommand { get; private set; }
        public ICommand ProductCommand { get; private set; }
        public ICommand PartnerCommand { get; private set; }
        public ICommand InventoryDailyCommand { get; private set; }
        public ICommand InventoryBookCommand { get; private set; }
        public ICommand SettingCommand { get; private set; }

        #endregion

        /// <summary>
        /// Builds all nine commands. Each one executes one navigation method, and its canExecute
        /// returns the shared IsControlEnable, so enabling is controlled only through that flag
        /// together with ViewLock.
        /// </summary>
        public MainAppViewModel()
        {
            #region Command Setting

            InboundCommand = new Command(
                execute: async () =>
                {
                    await InboundNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            OutboundCommand = new Command(
                execute: async () =>
                {
                    await OutboundNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            StockAdjustCommand = new Command(
                execute: async () =>
                {
                    await StockAdjustNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            
            PartnerCommand = new Command(
                execute: async () =>
                {
                    await PartnerNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });
            ProductCommand = new Command(
                execute: async () =>
                {
                    await ProductNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            InventoryRealTimeCommand = new Command(
                execute: async () =>
                {
                    await InventoryRealTimeNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            InventoryDailyCommand = new Command(
                execute: async () =>
                {
                    await InventoryDailyNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            InventoryBookCommand = new Command(
                execute: async () =>
                {
                    await InventoryBookNavigate();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });

            
            SettingCommand = new Command(
                execute: async () =>
                {
                    await Setting();
                },
                canExecute: () =>
                {
                    return IsControlEnable;
                });



            #endregion
        }

        /// <summary>
        /// Makes every command raise CanExecuteChanged so bound controls re-query canExecute and
        /// pick up the current IsControlEnable. It must run after the flag changes, otherwise
        /// buttons keep their old enabled state. A command added in the constructor needs a
        /// matching line here as well.
        /// </summary>
        void ViewLock()
        {
            (InboundCommand as Command).ChangeCanExecute();
            (OutboundCommand as Command).ChangeCanExecute();
            (StockAdjustCommand as Command).ChangeCanExecute();
            (PartnerCommand as Command).ChangeCanExecute();
            (ProductCommand as Command).ChangeCanExecute();
            (InventoryRealTimeCommand as Command).ChangeCanExecute();
            (InventoryDailyCommand as Command).ChangeCanExecute();
            (InventoryBookCommand as Command).ChangeCanExecute();
            (SettingCommand as Command).ChangeCanExecute();

        }

        /// <summary>
        /// Opens settings without any camera permission check, and records the analytics event
        /// after the push has completed.
        /// </summary>
        async Task Setting()
        {
            // The flag is cleared before ViewLock so the re-query sees false, and a second tap
            // cannot push a duplicate page while this one is still being pushed.
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            SettingPage settingPage = new SettingPage();

            await Navigation.PushAsync(settingPage);

            Analytics.TrackEvent("Setting");

            // Restored only after PushAsync returns, so the menu is usable again once the user
            // comes back to it.
            IsBusy = false;
            IsControlEnable = true;
            ViewLock();

        }

        async Task InventoryBookNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            // Awaits the permission prompt while the menu is locked. The result decides between
            // opening the screen and sending the user to the app settings.
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                var inventoryBookPage = new InventoryBookPage();

                await Navigation.PushAsync(inventoryBookPage);
            }
            else
            {
                // Resolved from the DependencyService on each call, which expects a platform
                // implementation of IPermissionSettingsService to be registered.
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            // Recorded on both branches, so the event counts taps rather than successful openings
            // of the screen.
            Analytics.TrackEvent("InventoryBook");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }
        async Task InventoryDailyNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                var inventoryDailyPage = new InventoryDailyPage();

                await Navigation.PushAsync(inventoryDailyPage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("InventoryDaily");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }

        async Task InboundNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                // Inbound, outbound and stock adjustment share OrderPage, and the string passed
                // here is the only thing telling the page which kind of order it handles.
                var orderPage = new OrderPage("INBOUND");

                await Navigation.PushAsync(orderPage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("Inbound");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }

        async Task OutboundNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                // Same page as inbound, switched to outbound orders by this string.
                var orderPage = new OrderPage("OUTBOUND");

                await Navigation.PushAsync(orderPage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("Outbound");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }
        async Task StockAdjustNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                // Same page again, switched to stock adjustments by this string.
                var orderPage = new OrderPage("STOCKADJUST");

                await Navigation.PushAsync(orderPage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("StockAdjust");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }
        /// <summary>
        /// Unlike the other screens, the partner screen opens without asking for camera permission,
        /// so this method has no settings fallback.
        /// </summary>
        async Task PartnerNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();

            var partnerPage = new PartnerPage();

            await Navigation.PushAsync(partnerPage);
            Analytics.TrackEvent("Partner");

            IsBusy = false;
            IsControlEnable = true;

            ViewLock();
        }

        async Task ProductNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();

            // Same permission-gated pattern as the other scanning screens; on refusal the settings
            // are opened and the menu is still re-enabled below.
            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                var productPage = new ProductPage();

                await Navigation.PushAsync(productPage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("Product");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }

        async Task InventoryRealTimeNavigate()
        {
            IsControlEnable = false;
            IsBusy = true;
            ViewLock();

            var hasPermission = await PermissionMethods.AskForRequiredCameraPermission();

            if (hasPermission)
            {

                var inventoryRealTimePage = new InventoryRealTimePage();

                await Navigation.PushAsync(inventoryRealTimePage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            Analytics.TrackEvent("InventoryRealTime");

            IsBusy = false;
            IsControlEnable = true;
            ViewLock();
        }
    }
}
