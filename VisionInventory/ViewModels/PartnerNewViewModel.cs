/*
 * Runs a form that creates or updates one partner record. The page is passed in as the command
 * parameter, so the view model can switch its toolbar items by name and show messages on it. Init
 * stores the partner type, and Save copies it into the record. Save checks the name, trims the
 * text fields, then inserts or updates, and closes the page only when the write returns more than
 * zero. Mode sets the starting toolbar state through ToolbarControl, and Edit then turns Save on
 * and off as IsEdit flips.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views.Options;

using VisionInventory.Data;
using VisionInventory.Models;
using VisionInventory.Helpers;
using System.Globalization;

namespace VisionInventory.ViewModels
{
    /// <summary>
    /// Backs the partner form. An ID of 0 means a new record to insert; any other ID updates that
    /// record.
    /// </summary>
    public class PartnerNewViewModel : BaseViewModel
    {
        /// <summary>
        /// Read again on each use from the current main page, so pushes and pops go to whichever
        /// stack is main at the time of the call.
        /// </summary>
        INavigation Navigation => Application.Current.MainPage.Navigation;

        public ICommand SaveCommand { get; }
        public ICommand EditCommand { get; }

        private object _radioName1;
        public object RadioName1
        {
            get => _radioName1;
            set => SetProperty(ref _radioName1, value);
        }
        private object _radioName2;
        public object RadioName2
        {
            get => _radioName2;
            set => SetProperty(ref _radioName2, value);
        }
        private object _radioValue1;
        public object RadioValue1
        {
            get => _radioValue1;
            set => SetProperty(ref _radioValue1, value);
        }

        private object _radioValue2;
        public object RadioValue2
        {
            get => _radioValue2;
            set => SetProperty(ref _radioValue2, value);
        }

        private object _selectedType;
        public object SelectedType
        {
            get => _selectedType;
            set => SetProperty(ref _selectedType, value);
        }

        /// <summary>
        /// Starts as an empty PartnerDto whose ID is 0, so a form that is never given an existing
        /// record inserts a new one on save.
        /// </summary>
        private PartnerDto _selectedPartner = new PartnerDto();
        public PartnerDto SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public PartnerNewViewModel()
        {
            // Both commands expect the page itself as their parameter. Their can-execute follows
            // IsControlEnable, but the button refreshes only when ChangeCanExecute is called.
            SaveCommand = new Command<object>(async (obj) => await Save(obj), (obj) => IsControlEnable);
            EditCommand = new Command<object>((obj) => Edit(obj), (obj) => IsControlEnable);
            var edit = new TranslateExtension() { Text = VisionInventory.Resx.AppResources.Edit };
            // The label starts as Edit to match IsEdit being false; Edit switches it to Cancel and
            // back.
            EditButtonName = edit.Text;
        }
        public void Init(string partnerType)
        {
            // The value is kept as given and later written unchanged into PartnerType, so it must
            // already be the stored type code.
            SelectedType = partnerType;
        }
        /// <summary>
        /// Set from outside this class; ToolbarControl acts only on the exact, case-sensitive
        /// values VIEW and NEW.
        /// </summary>
        private string _mode;
        public string Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }
        /// <summary>
        /// Starts false, and only Edit changes it here.
        /// </summary>
        private bool _isEdit;
        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        private string _editButtonName;
        public string EditButtonName
        {
            get => _editButtonName;
            set => SetProperty(ref _editButtonName, value);
        }
        /// <summary>
        /// Mode VIEW enables only Edit and Mode NEW enables only Save; any other mode leaves both
        /// toolbar items as they are.
        /// </summary>
        public void ToolbarControl(object obj)
        {
            // FindByName returns null when no element has that name, and setting IsEnabled on it
            // then throws. obj must also be a ContentPage, or the cast throws.
            if (Mode == "VIEW")
            {
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimaryEdit"))).IsEnabled = true;
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimarySave"))).IsEnabled = false;
            }
            else if (Mode == "NEW")
            {
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimaryEdit"))).IsEnabled = false;
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimarySave"))).IsEnabled = true;
            }
        }

        public int _partnerID;
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Toggles edit mode. The button text switches between Edit and Cancel, and Save is enabled
        /// only while editing.
        /// </summary>
        private void Edit(object obj)
        {
            var translate = new TranslateExtension();
            // Traced from the start: the first tap sets the label to Cancel, enables Save and sets
            // IsEdit true. A second tap restores Edit, disables Save and sets IsEdit back to
            // false.
            if (IsEdit)
            {
                translate.Text = VisionInventory.Resx.AppResources.Edit;
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimarySave"))).IsEnabled = false;
                EditButtonName = translate.Text;
                IsEdit = false;
            }
            else
            {
                translate.Text = VisionInventory.Resx.AppResources.Cancel;
                EditButtonName = translate.Text;
                ((ToolbarItem)((ContentPage)obj).FindByName(("ToolbarItemPrimarySave"))).IsEnabled = true;
                IsEdit = true;
            }
        }
        private async Task Save(object obj)
        {
            // The commands are disabled before any await so a second tap cannot start a parallel
            // save. Both exit paths below turn the flags back on and call ChangeCanExecute.
            IsControlEnable = false;
            IsBusy = true;
            (SaveCommand as Command).ChangeCanExecute();

            var translate = new TranslateExtension();
            // The name is the only required field; a name of only spaces is refused too, as it
            // would be stored empty after Trim.
            if (string.IsNullOrWhiteSpace(SelectedPartner.PartnerName))
            {
                // The message is shown on the page passed in as obj, and the record is left
                // unwritten.
                translate.Text = VisionInventory.Resx.AppResources.PleaseInputname;
                await DisplaySnackBarAdvanced(obj, translate.Text);
                IsBusy = false;
                IsControlEnable = true;
                (SaveCommand as Command).ChangeCanExecute();
                // The early return skips every database call, so the page stays open with what the
                // user typed.
                return;
            }
            #region === db insert ===
            // SelectedType must have been set through Init before saving, or ToString throws here.
            SelectedPartner.PartnerType = SelectedType.ToString();

            // The database instance is awaited only after the name check passes.
            var db = await InventoryDB.Instance;
            var result = -1;
            if (SelectedPartner.ID == 0)
            {                
                // New record: the same current local timestamp, formatted as year-month-day
                // hours:minutes:seconds text, fills both CreatedDate and ModifiedDate. Empty or
                // null optional fields are stored as "" rather than null.
                var sitem = new PartnerModel()
                {
                    PartnerType = SelectedPartner.PartnerType,
                    PartnerName = SelectedPartner.PartnerName.Trim(),
                    Phone = (string.IsNullOrEmpty(SelectedPartner.Phone) ? "" : SelectedPartner.Phone.Trim()),
                    Email = (string.IsNullOrEmpty(SelectedPartner.Email) ? "" : SelectedPartner.Email.Trim()),
                    IsUsed = SelectedPartner.IsUsed,
                    Comment = (string.IsNullOrEmpty(SelectedPartner.Comment) ? "" : SelectedPartner.Comment.Trim()),
                    CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };
                result = await db.InsertAsync(sitem);
            }
            else
            {
                // Update: the ID and the CreatedDate loaded with the record are kept, and only
                // ModifiedDate is refreshed. Every column takes the form's values, so a field
                // cleared in the form is stored as "".
                var sitem = new PartnerModel()
                {
                    ID = SelectedPartner.ID,
                    PartnerType = SelectedPartner.PartnerType,
                    PartnerName = SelectedPartner.PartnerName.Trim(),
                    Phone = (string.IsNullOrEmpty(SelectedPartner.Phone) ? "" : SelectedPartner.Phone.Trim()),
                    Email = (string.IsNullOrEmpty(SelectedPartner.Email) ? "" : SelectedPartner.Email.Trim()),
                    IsUsed = SelectedPartner.IsUsed,
                    Comment = (string.IsNullOrEmpty(SelectedPartner.Comment) ? "" : SelectedPartner.Comment.Trim()),
                    CreatedDate = SelectedPartner.CreatedDate,
                    ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };
                result = await db.UpdateAsync<PartnerModel>(sitem);
            }
            
            #endregion

            // A result of 0 or less means nothing was written, so the page stays open for another
            // try.
            if (result > 0)
            {
                // This holds the result of the insert or update call, which is not necessarily the
                // record ID.
                _partnerID = result;
                // The page closes only after a write that returned more than zero; the controls
                // are still re-enabled below.
                await Navigation.PopAsync();
            }

            // Reached on both the success and the failure path, after PopAsync when the save
            // worked.
            IsBusy = false;
            IsControlEnable = true;
            (SaveCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// obj must be the ContentPage that shows the message, which stays for 3 seconds unless OK
        /// is tapped.
        /// </summary>
        private async Task DisplaySnackBarAdvanced(object obj, string msg)
        {
            // The call waits until the snackbar closes, either when its time runs out or when OK
            // is tapped; the returned result is not used.
            var result = await ((ContentPage)obj).DisplaySnackBarAsync(new SnackBarOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = Color.White,
                    Font = Font.OfSize("FARegular", 40),
                    Padding = new Thickness(10, 10, 10, 10),
                    Message = msg,
                },
                CornerRadius = new Thickness(10, 10, 10, 10),
                Duration = TimeSpan.FromMilliseconds(3000),
                BackgroundColor = Color.Coral,
                IsRtl = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft,
                Actions = new List<SnackBarActionOptions>
        {
            new SnackBarActionOptions
            {
                ForegroundColor = Color.Blue,
                BackgroundColor = Color.White,
                Font = Font.OfSize("Times New Roman", 15),
                Padding = new Thickness(10, 10, 10, 10),
                Text = "OK",
                Action = () =>
                {
                    // The OK action only closes the snackbar and does no other work.
                    return Task.CompletedTask;
                }
            }
        }
            });
        }

    }
}
