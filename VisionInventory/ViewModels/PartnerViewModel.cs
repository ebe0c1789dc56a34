/*
 * A view model for a partner list that holds partners of one type, supplier "S" or customer "C",
 * loads them from the local database, filters them by name, and moves them to and from Excel
 * workbooks. Search loads the full list for SelectedType into _partnerInnerList and copies it into
 * the bound Partners collection; typing in the search bar filters from that inner list without
 * querying again. Import reads the first sheet and keeps the rows of the current type. It then
 * inserts or updates each one by matching its name against _partnerInnerList, so that list must
 * already hold the current type's partners. Most commands turn IsControlEnable off while they run
 * and raise CanExecute again when they finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using ExcelDataReader;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.Interfaces;
using VisionInventory.Data;
using VisionInventory.Views;
using VisionInventory.Resx;

namespace VisionInventory.ViewModels
{
    public class PartnerViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing list for the bound Partners collection: either the full inner list, a
        /// name-filtered subset of it, or either of these with newly added partners inserted at the
        /// top.
        /// </summary>
        ObservableRangeCollection<PartnerDto> _partners = new ObservableRangeCollection<PartnerDto>();
        /// <summary>
        /// Assigned from outside; NewCompleted scrolls it, so it must be set before a new-partner
        /// page reports completion or ScrollTo throws NullReferenceException.
        /// </summary>
        public CollectionView _collectionView;
        
        PartnerDto _selectedPartner;
        /// <summary>
        /// Unfiltered result of the last Search for SelectedType; it is the source for text
        /// filtering and for the insert-or-update decision in ImportBarcodeSave.
        /// </summary>
        List<PartnerDto> _partnerInnerList = new List<PartnerDto>();
        /// <summary>
        /// Search text bound to the search bar; Search resets it to empty on each reload.
        /// </summary>
        string _partnerNameSarg;                   

        /// <summary>
        /// Labels and values for the two type radio buttons; SelectedType takes one of the value
        /// objects and is compared through ToString().
        /// </summary>
        object _radioName1;
        object _radioName2;
        object _radioValue1;
        object _radioValue2;
        object _selectedType;

        /// <summary>
        /// Reads the current MainPage on every access, so pages are pushed onto whichever
        /// navigation stack is current at call time.
        /// </summary>
        INavigation Navigation => Xamarin.Forms.Application.Current.MainPage.Navigation;
        public ICommand ImportToExcelCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand AddNewCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand ViewCommand { get; private set; }
        public ICommand SearchBarTextChangedCommand { get; private set; }

        public PartnerViewModel()
        {
            // Every can-execute check reads IsControlEnable, which is why each handler calls
            // ChangeCanExecute after changing that flag; otherwise bound buttons would keep their
            // old enabled state.
            AddNewCommand = new Command(async () => await AddNewTask(), () => IsControlEnable);
            SearchCommand = new Command(async () => await Search(), () => IsControlEnable);
            ViewCommand = new Command<PartnerDto>(async (obj) => await View(obj), (obj) => IsControlEnable);
            // No can-execute guard here, so filtering still works while other commands are
            // disabled.
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            ImportToExcelCommand = new Command(async () => await ImportToExcel(),()=> IsControlEnable);
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => IsControlEnable);

            // Radio labels come from translated resources, while the values "S" and "C" are the
            // codes compared against sheet column 0 and stored as PartnerType.
            RadioName1 =new TranslateExtension { Text = AppResources.Supplier }.Text;
            RadioValue1 = "S";

            RadioName2 = new TranslateExtension { Text = AppResources.Customer }.Text;
            RadioValue2 = "C";
        }

        /// <summary>
        /// Must run before any command, because every handler calls SelectedType.ToString() and the
        /// field starts null.
        /// </summary>
        public void Init()
        {                          
           SelectedType = "S";
        }


        /// <summary>
        /// Exports the currently displayed Partners, so an active name filter limits what is
        /// exported. The type code goes to ExportToShare, and the resulting file is offered through
        /// the system share sheet.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            ((Command)ExportToExcelCommand).ChangeCanExecute();

            // With nothing displayed, the flags are restored and no file is created.
            if (Partners.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                ((Command)ExportToExcelCommand).ChangeCanExecute();
                return;
            }

            string fileName = await ExportToShare.Instance.ToExcel(Partners, SelectedType.ToString());

            // A null or empty name, or a path that does not exist, skips sharing without any
            // message.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Partner List",
                        File = new ShareFile(fileName),

                    });
                }
                catch (Exception e)
                {
                    // Share failures are only shown; the flag reset below still runs.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", e.Message, "OK");
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            ((Command)ExportToExcelCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Checks storage permission, lets the user pick a workbook, parses its first sheet into
        /// PartnerModel rows for SelectedType, and passes them to ImportBarcodeSave.
        /// </summary>
        private async Task ImportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            ((Command)ImportToExcelCommand).ChangeCanExecute();

            #region permission check
            // The permission is requested only when it is not already granted. On denial the
            // controls are re-enabled before the alert, so the screen stays usable.
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
            {
                try
                {
                    if ((await Permissions.RequestAsync<Permissions.StorageRead>()) != PermissionStatus.Granted)
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        ((Command)ImportToExcelCommand).ChangeCanExecute();

                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                        // Runs after the awaited alert is dismissed, then sends the user to the
                        // app settings to grant storage access manually.
                        DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                        return;
                    }
                }
                catch (Exception ex) 
                {
                    System.Console.WriteLine(ex.Message);
                    
                    IsControlEnable = true;
                    IsBusy = false;
                    ((Command)ImportToExcelCommand).ChangeCanExecute();

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");                

                    return; 
                }
            }
            #endregion

            // iOS filters by uniform type identifiers and Android by MIME types, covering both
            // .xls and .xlsx; no other platform has an entry.
            var customFileType =
              new FilePickerFileType(
                  new Dictionary<DevicePlatform, IEnumerable<string>>
                  {
                      { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                  { DevicePlatform.Android, new[] {
                          "application/excel", // .xls
                          "application/vnd.ms-excel", // .xls
                          "application/x-excel", // .xls
                          "application/x-msexcel", // .xls
                          "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" // .xlsx
                      } }

                  });
         
            var pickOptions = new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType
            };

            // A null result means the picker was cancelled, which falls straight through to the
            // final flag reset.
            FileResult result = await FilePicker.PickAsync(pickOptions);
            if (result != null)
            {
                try
                {
                    // ExcelDataReader uses the fallback encoding only when a legacy workbook does
                    // not declare its own.
                    var config = new ExcelReaderConfiguration
                    {
                        FallbackEncoding = Encoding.Unicode
                    };

                    // The reader detects the workbook format from the stream, and the using
                    // declaration disposes it when the try block ends.
                    using var reader = ExcelReaderFactory.CreateReader(await result.OpenReadAsync(), config);
                    // With UseHeaderRow set, the first sheet row becomes the column names and is
                    // not imported as a partner.
                    var openConfig = new ExcelDataSetConfiguration
                    {
                        ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration
                        {
                            UseHeaderRow = true
                        }
                    };
                    DataSet ds = reader.AsDataSet(openConfig);
                    
                    //default
                    if (ds.Tables.Count == 0)
                    {
                        return;
                    }
                    System.Console.WriteLine(ds.Tables[0].Columns.Count);

             
                    List<PartnerModel> lstItem = new List<PartnerModel>();

                    var columns = ds.Tables[0].Columns.Count;
                    // A sheet with fewer than two columns cannot supply both type and name, so it
                    // shows a file error instead.
                    if (columns >= 2)  //default sheet
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {

                            // A row is kept only when its trimmed column 0 equals the current type
                            // code; for example, a "C" row is ignored while SelectedType is "S",
                            // and so is a row with an empty type.
                            if (!string.IsNullOrEmpty(row[0].ToString()) && SelectedType.ToString() == row[0].ToString().Trim())
                            {
                                // Rows with an empty name are skipped. So are repeats of a trimmed
                                // name already taken from this file, so the first occurrence wins:
                                // two rows named "X" give one entry.
                                if (row[1] == null || string.IsNullOrEmpty(row[1].ToString()) || lstItem.Exists(x => x.PartnerName == row[1].ToString().Trim()))
                                {
                                    continue;
                                }
                                // Columns 2 to 5 are read by position after the column-count
                                // check, which only guarantees two columns; a column the sheet
                                // lacks reads as empty, and its in-use flag as "Y".
                                lstItem.Add(
                                  new PartnerModel()
                                  {
                                      PartnerType = row[0].ToString().Trim(),
                                      PartnerName = row[1].ToString().Trim(),
                                      Phone = columns > 2 ? row[2].ToString() : "",
                                      Email = columns > 3 ? row[3].ToString() : "",
                                      IsUsed = columns > 4 ? row[4].ToString() : "Y",
                                      Comment = columns > 5 ? row[5].ToString() : ""

                                  });
                            }
                        }
                        // Saving starts only after every row has been parsed, so a parse exception
                        // leaves the database untouched.
                        await ImportBarcodeSave(lstItem);

                    }
                    else
                    {                       
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");                      
                    }
                }
                catch (Exception ex) 
                {
                    // After this reset, execution continues to the reset at the end of the method,
                    // which repeats the same state.
                    IsControlEnable = true;
                    IsBusy = false;
                    ((Command)ImportToExcelCommand).ChangeCanExecute();

                    System.Console.WriteLine(ex.Message);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");

                }
            }

            IsControlEnable = true;
            IsBusy = false;
            ((Command)ImportToExcelCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Writes each parsed row and counts inserts and updates. A row whose trimmed name and
        /// current type match an entry in _partnerInnerList becomes an update of that entry's ID;
        /// any other row becomes an insert.
        /// </summary>
        private async Task ImportBarcodeSave(List<PartnerModel> lstClient)
        {
            int update = 0;
            int insert = 0;

            try
            {
                var db = await VisionInventory.Data.InventoryDB.Instance;

                foreach (var item in lstClient)
                {
                    // The match uses the in-memory list from the last Search rather than querying
                    // the database, so partners added since then are not seen.
                    var flg = _partnerInnerList.Where(i => i.PartnerName == item.PartnerName.Trim() && i.PartnerType== SelectedType.ToString()).FirstOrDefault();


                    // New rows get the same local timestamp string, formatted "yyyy-MM-dd
                    // HH:mm:ss", for both created and modified dates.
                    if (flg == null)
                    {
                        //Insert

                        await db.InsertAsync(new PartnerModel()
                        {
                            PartnerType = item.PartnerType,
                            PartnerName = item.PartnerName.Trim(),
                            Phone = string.IsNullOrEmpty(item.Phone)? "":item.Phone.ToString(),
                            Email = string.IsNullOrEmpty(item.Email)?"":item.Email.ToString(),
                            IsUsed = item.IsUsed,
                            Comment=string.IsNullOrEmpty( item.Comment)?"": item.Comment.ToString(),
                            CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            ModifiedDate= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        insert++;
                    }

                    else
                    {
                        // The update object is built from scratch, so every column is rewritten
                        // from the sheet. Only ID and CreatedDate are carried from the matched
                        // entry, and ModifiedDate is set to now.
                        await db.UpdateAsync(new PartnerModel()
                        {
                            ID=flg.ID,
                            PartnerType = item.PartnerType,
                            PartnerName = item.PartnerName.Trim(),
                            Phone = string.IsNullOrEmpty(item.Phone) ? "" : item.Phone.ToString(),
                            Email = string.IsNullOrEmpty(item.Email) ? "" : item.Email.ToString(),
                            IsUsed = item.IsUsed,
                            Comment = string.IsNullOrEmpty(item.Comment) ? "" : item.Comment.ToString(),
                            CreatedDate = flg.CreatedDate,
                            ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        update++;
                    }
                }

                // Reloads the list so the display and _partnerInnerList include the newly inserted
                // rows and their IDs.
                await Search();

                System.Console.WriteLine("ok");
                // An exception partway through stops the remaining rows, and rows already written
                // are not undone here; the alert then shows only the error.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import Partner", string.Format("Insert Count : {0}\nUpdate Count : {1}", insert, update), "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Filters the full inner list with case-sensitive Contains. Empty text matches every name,
        /// so clearing the box restores the whole list and clears the selection.
        /// </summary>
        void SearchBarTextChanged(TextChangedEventArgs e)
        {
            var filter = _partnerInnerList.Where(f => f.PartnerName.Contains(e.NewTextValue)).ToList();

            Partners.Clear();
            //readds the filtered collection
            Partners.AddRange(filter);

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                SelectedPartner = null;
            }
        }

        #region  view
        /// <summary>
        /// Opens the detail page read-only, with Mode "VIEW" and IsEdit false; no completion
        /// handler is attached, so the list is not refreshed afterwards.
        /// </summary>
        async Task View(PartnerDto obj)
        {
            IsControlEnable = false;
            ((Command)ViewCommand).ChangeCanExecute();

            SelectedPartner = obj;

            string TitleTxt = string.Empty;

            // Any type other than "S" gets the customer title.
            if (SelectedType.ToString() == "S")
            {
                TitleTxt = new TranslateExtension { Text = AppResources.SupplierDetail }.Text;
            }
            else
            {
                TitleTxt = new TranslateExtension { Text = AppResources.CustomerDetail }.Text;
            }
            #region PartnerNewViewModel

            object supplier = new TranslateExtension { Text = AppResources.Supplier }.Text;
            object customer = new TranslateExtension { Text = AppResources.Customer }.Text;

            var viewModel = new PartnerNewViewModel()
            {
                RadioName1 = supplier,
                RadioValue1 = "S",

                RadioName2 = customer,
                RadioValue2 = "C",

                SelectedPartner = obj,
                Title = TitleTxt,
                Mode="VIEW",
                IsEdit = false
            };



            // The page receives the type code as well as a view model carrying the same radio
            // labels and values as this one.
            var page = new VisionInventory.Views.PartnerNewPage(SelectedType.ToString())
            {
                BindingContext = viewModel,
            };

            await Navigation.PushAsync(page);
            #endregion
            IsControlEnable = true;
            ((Command)ViewCommand).ChangeCanExecute();
        }
        #endregion

        #region  Search
        /// <summary>
        /// Reloads the partners of the current type from the database, replaces both the inner list
        /// and the displayed list, and clears the search text.
        /// </summary>
        async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            ((Command)SearchCommand).ChangeCanExecute();

            PartnerNameSarg = string.Empty;
          
           _partnerInnerList=await (await InventoryDB.Instance).GetPartnersAsync(SelectedType.ToString());

            Partners.Clear();
            //readds the filtered collection
            Partners.AddRange(_partnerInnerList);

            IsBusy = false;
            IsControlEnable = true;
            ((Command)SearchCommand).ChangeCanExecute();
        }
        #endregion

        #region  NEW
        /// <summary>
        /// Opens the detail page in "NEW" mode with editing on, and subscribes NewCompleted so the
        /// created partner appears in this list.
        /// </summary>
        async Task AddNewTask()
        {
            IsControlEnable = false;
            IsBusy = true;
            ((Command)AddNewCommand).ChangeCanExecute();

            string TitleNewTxt = string.Empty;

            TranslateExtension supplierNew = new TranslateExtension { Text = AppResources.SupplierNew };
            TranslateExtension customerNew = new TranslateExtension { Text = AppResources.CustomerNew };

                if (SelectedType.ToString() == "S")
                {
                    TitleNewTxt = supplierNew.Text;
                }
                else
                {
                    TitleNewTxt = customerNew.Text;
                }

            #region PartnerNewViewModel

            object supplier = new TranslateExtension { Text = AppResources.Supplier }.Text;
            object customer = new TranslateExtension { Text = AppResources.Customer }.Text;

            var viewModel = new PartnerNewViewModel()
            {
                RadioName1 = supplier,
                RadioValue1 = "S",

                RadioName2 = customer,
                RadioValue2 = "C",

                Title = TitleNewTxt
            };          

            // A new partner starts as in use, "Y", the same default import applies when a sheet
            // has no in-use column.
            viewModel.SelectedPartner.IsUsed = "Y";
            viewModel.Mode = "NEW";
            viewModel.IsEdit = true;

            var page = new VisionInventory.Views.PartnerNewPage(SelectedType.ToString())
            {
                BindingContext = viewModel,
            };

            // The page reports the new partner's ID through Completed, which NewCompleted handles.
            page.Completed += NewCompleted;
            await Navigation.PushAsync(page);
            #endregion
            // The controls are re-enabled once the page has been pushed, not when it closes.
            IsBusy = false;
            IsControlEnable = true;

            ((Command)AddNewCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Fetches the created partner by ID, puts it at the top of the displayed list, scrolls to
        /// it and selects it, and adds it to the inner list if that list does not already contain
        /// it, so later filtering and import can find it.
        /// </summary>
        public async void NewCompleted(int partnerID)
        {
            // A zero or negative ID, such as from a cancelled entry, changes nothing.
            if (partnerID > 0)
            {
                var lstPartner = await (await InventoryDB.Instance).GetPartnerAsync(partnerID);
                if (lstPartner != null && lstPartner.Count() > 0)
                {
                    // The partner is inserted at index 0 whatever the current filter text is, so
                    // it shows even when its name does not match the filter.
                    Partners.Insert(0, lstPartner[0]);
                    _collectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
                    SelectedPartner = lstPartner[0];
                    if(!_partnerInnerList.Contains(lstPartner[0]))
                    {
                        _partnerInnerList.Add(lstPartner[0]);
                    }

                }
            }
        }
        #endregion NEW

        #region Porperties
        /// <summary>
        /// SetProperty raises change notification for the bound views; replacing the collection
        /// also swaps the bound list.
        /// </summary>
        public ObservableRangeCollection<PartnerDto> Partners
        {
            get { return _partners; }
            set { SetProperty(ref _partners, value); }
        }

        public PartnerDto SelectedPartner
        {
            get { return _selectedPartner; }
            set { SetProperty(ref _selectedPartner, value); }
        }

        /// <summary>
        /// Held as object so the radio value objects can bind to it directly; every comparison
        /// converts it with ToString() first.
        /// </summary>
        public object SelectedType
        {
            get { return _selectedType; }
            set { SetProperty(ref _selectedType, value); }
        }

        public object RadioName1
        {
            get { return _radioName1; }
            set { SetProperty(ref _radioName1, value); }
        }

        public object RadioName2
        {
            get { return _radioName2; }
            set { SetProperty(ref _radioName2, value); }
        }

        public object RadioValue1
        {
            get { return _radioValue1; }
            set { SetProperty(ref _radioValue1, value); }
        }

        public object RadioValue2
        {
            get { return _radioValue2; }
            set { SetProperty(ref _radioValue2, value); }
        }

        public string PartnerNameSarg
        {
            get { return _partnerNameSarg; }
            set { SetProperty(ref _partnerNameSarg, value); }
        }

        #endregion Porperties
    }


}
