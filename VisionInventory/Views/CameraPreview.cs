using System;
using System.Windows.Input;
using VisionInventory.Models;
using Xamarin.Forms;

namespace VisionInventory.Views
{
    /// <summary>
    /// The camera scanner view. The platform renderer reports barcodes and scanner status through
    /// it, and the page's view model gets them through the bound commands.
    /// </summary>
    public class CameraPreview : View
    {
        public static readonly BindableProperty BarcodeDetectedCommandProperty =
            BindableProperty.Create(nameof(BarcodeDetectedCommand), typeof(ICommand), typeof(CameraPreview));

        public static readonly BindableProperty ScannerStatusChangedCommandProperty =
            BindableProperty.Create(nameof(ScannerStatusChangedCommand), typeof(ICommand), typeof(CameraPreview));

        public ICommand BarcodeDetectedCommand
        {
            get { return (ICommand)GetValue(BarcodeDetectedCommandProperty); }
            set { SetValue(BarcodeDetectedCommandProperty, value); }
        }

        public ICommand ScannerStatusChangedCommand
        {
            get { return (ICommand)GetValue(ScannerStatusChangedCommandProperty); }
            set { SetValue(ScannerStatusChangedCommandProperty, value); }
        }

        /// <summary>
        /// False closes the scanner after each barcode.
        /// </summary>
        public bool IsContinuousScanning { get; set; } = true;

        /// <summary>
        /// True starts scanning as soon as the page shows.
        /// </summary>
        public bool IsScanRightAway { get; set; } = true;

        public event EventHandler OnToggleScanning;

        public void ToggleScanning()
        {
            OnToggleScanning?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called from the detector's thread; the command runs on the main thread.
        /// </summary>
        public void OnBarcodeDetected(ScannedResult result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (BarcodeDetectedCommand?.CanExecute(result) ?? false)
                    BarcodeDetectedCommand.Execute(result);
            });
        }

        public void OnScannerStatusChanged(ScannerStatusModel status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ScannerStatusChangedCommand?.CanExecute(status) ?? false)
                    ScannerStatusChangedCommand.Execute(status);
            });
        }
    }
}
