/*
 * Lets the user tick which barcode formats are supported and stores that choice. On construction,
 * Search starts on a background task. It reads the JSON list of formats stored under
 * "SupportBarcodeFormat" in Application.Current.Properties and builds one row for every
 * BarcodeFormat enum value, with IsSupport set when that value is in the stored list. Save walks
 * the same SearchResult rows and writes the ticked formats back under that key as JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VisionInventory.Helpers;
using VisionInventory.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VisionInventory.ViewModels
{
    public class BarcodeTypeSelectViewModel : BaseViewModel
    {
        public System.Windows.Input.ICommand SearchCommand { get; }
        public System.Windows.Input.ICommand SaveCommand { get; }

        ObservableCollection<BarcodeTypesModel> _searchResult = new ObservableCollection<BarcodeTypesModel>();
        public BarcodeTypeSelectViewModel()
        {
            // The lambda ignores the command parameter, so a refresh always rebuilds every row
            // from the stored list. Unsaved ticks are discarded.
            SearchCommand = new Command(async () => await Search());
            SaveCommand = new Command(() => Save());

            Task.Factory.StartNew(async () => await Search());
        }

        public void Save()
        {
            try
            {
                // Only ticked rows are kept. With nothing ticked, an empty JSON array is stored.
                var s = new List<BarcodeFormat>();
                foreach(var f in SearchResult)
                {
                    if (f.IsSupport)
                        s.Add(f.BarcodeType);
                }

                Application.Current.Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(s);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects "SupportBarcodeFormat" to already hold a JSON array of BarcodeFormat values. The
        /// rows follow the enum's declaration order, not the stored order.
        /// </summary>
        private async Task Search()
        {
            var list = new List<BarcodeTypesModel>();
            var supportBarcodeFormat = JsonConvert.DeserializeObject<List<BarcodeFormat>>(Application.Current.Properties["SupportBarcodeFormat"].ToString());
            foreach (var f in Enum.GetValues(typeof(BarcodeFormat)).OfType<BarcodeFormat>().ToList())
            {
                list.Add(new BarcodeTypesModel
                {
                    BarcodeType = f,
                    IsSupport = supportBarcodeFormat.Contains(f)
                });
            }
            // Assigning a new collection lets SetProperty raise a single change notification, so a
            // bound list swaps its whole content at once.
            SearchResult = new ObservableCollection<BarcodeTypesModel>(list);
        }

        public ObservableCollection<BarcodeTypesModel> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }
    }
}
