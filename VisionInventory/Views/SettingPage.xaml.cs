/*
 * Shows the app's scanner settings and writes each change back to the shared Settings.Instance
 * object. The constructor copies each stored value into its control, and each control's handler
 * writes the new value back. The slider handlers round to a whole number and keep the label, the
 * slider and the setting the same. Turning on duplicate prevention turns off and locks the
 * duplicate-count switch. The page also opens the barcode type page and the app's store review
 * page.
 */
using System;
using System.Collections.Generic;
using Plugin.StoreReview;
using VisionInventory.ViewModels;
using VisionInventory.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            // This must run first: it creates the named controls from the XAML, and the lines
            // below fill them in.
            InitializeComponent();
            ScannerCoutinueTimeLabel.Text = $"{Settings.Instance.ScannerCoutinueTime} s";
            ScannerCoutinueTimeSlider.Value = Settings.Instance.ScannerCoutinueTime;
            ContinuousScanSwitch.IsToggled = Settings.Instance.IsContinuousScan;
            FpsLabel.Text = Settings.Instance.Fps.ToString();
            FpsSlider.Value = Settings.Instance.Fps;
            // The order of these items matters, because ScanningResolution stores the picker's
            // index and not the text: 0 is Default and 3 is FHD, so reordering would change what
            // saved values mean.
            var resolutionList = new List<string>();
            resolutionList.Add("Default");
            resolutionList.Add("SD(720X480)");
            resolutionList.Add("HD(1280x720)");
            resolutionList.Add("FHD(1920x1080)");
            ScanResolution.ItemsSource = resolutionList;
            ScanResolution.SelectedIndex = Settings.Instance.ScanningResolution;
            ScanViewHeightLabel.Text = Settings.Instance.ScanViewHeight.ToString();
            ScanViewHeightSlider.Value = Settings.Instance.ScanViewHeight;
            ScanDuplicate.IsToggled = Settings.Instance.IsScanDuplicate;
            ScanDuplicateCount.IsToggled = Settings.Instance.IsScanDuplicateCount;
            ScanBeep.IsToggled = Settings.Instance.IsScanBeep;
            ScanVibrate.IsToggled = Settings.Instance.IsScanVibrate;
        }
        private void ContinuousScanSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsContinuousScan = (sender as Xamarin.Forms.Switch).IsToggled;
        }
        private void ScannerCoutinueTimeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.6 becomes 4. Writing
            // the rounded value back snaps the slider to whole steps. This raises ValueChanged
            // once more with 4, which changes nothing further.
            ScannerCoutinueTimeLabel.Text = Convert.ToInt32(e.NewValue).ToString();
            ScannerCoutinueTimeSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.Instance.ScannerCoutinueTime = Convert.ToInt32(e.NewValue);
        }
        private void FpsSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Console.WriteLine(e.NewValue);
            FpsLabel.Text = Convert.ToInt32(e.NewValue).ToString();
            FpsSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.Instance.Fps = Convert.ToInt32(e.NewValue);
        }
        private void ScanResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings.Instance.ScanningResolution = (sender as Xamarin.Forms.Picker).SelectedIndex;
        }
        private void ScanViewHeightSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // This compares the stored height before it is updated further down, so the eight keys
            // are removed only when the rounded height really changes: moving from 300 to 300.4
            // keeps them.
            if (Settings.Instance.ScanViewHeight != Convert.ToInt32(e.NewValue))
            {
                Preferences.Remove("a_left");
                Preferences.Remove("a_top");
                Preferences.Remove("a_right");
                Preferences.Remove("a_bottom");
                Preferences.Remove("i_X");
                Preferences.Remove("i_Y");
                Preferences.Remove("i_Width");
                Preferences.Remove("i_Height");
            }


            ScanViewHeightLabel.Text = Convert.ToInt32(e.NewValue).ToString();
            ScanViewHeightSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.Instance.ScanViewHeight = Convert.ToInt32(e.NewValue);
        }
        private void ScanBeep_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsScanBeep = (sender as Xamarin.Forms.Switch).IsToggled;
        }
        private void ScanVibrate_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsScanVibrate = (sender as Xamarin.Forms.Switch).IsToggled;
        }
        private void ScanDuplicate_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsScanDuplicate = (sender as Xamarin.Forms.Switch).IsToggled;
            // Duplicate prevention and duplicate counting are never on together. The count setting
            // is cleared here as well as its switch, so it is off even if the switch's own handler
            // does not run.
            if (Settings.Instance.IsScanDuplicate)
            {
                // If the Prevent barcode duplication, cannot be accessed
                Settings.Instance.IsScanDuplicateCount = false;
                ScanDuplicateCount.IsToggled = false;
                ScanDuplicateCount.IsEnabled = false;
            }
            else
            {
                // Normally, Button Action available
                ScanDuplicateCount.IsEnabled = true;
            }
        }
        private void IsScanDuplicateCount_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsScanDuplicateCount = (sender as Xamarin.Forms.Switch).IsToggled;
        }
        private void ScanRightAway_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.Instance.IsScanRightAway = (sender as Xamarin.Forms.Switch).IsToggled;
        }
        async private void BarcodeTypeSelect_Clicked(object sender, System.EventArgs e)
        {
            // The default ToString of a page gives its type name, so this check stops a second
            // copy of the selection page from being pushed when the button is tapped more than
            // once.
            foreach (var page in Navigation.NavigationStack)
            {
                if (page.ToString().EndsWith("BarcodeTypeSelectPage"))
                {
                    return;
                }
            }
            await Navigation.PushAsync(new BarcodeTypeSelectPage());
        }
        private void Request_Clicked(object sender, System.EventArgs e)
        {
            // Uses Plugin.StoreReview to open the store listing for the app's package id, where
            // the user can leave a review.
            CrossStoreReview.Current.OpenStoreReviewPage("com.lanredor.visioninventory");
        }
    }
}
