/*
 * Lists the supported languages for a picker and preselects the language saved in settings.
 * ChangeLanguageCommand applies the picked culture to the localization manager and saves its short
 * name.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace VisionInventory.ViewModels
{
    public class SettingViewModel : BaseViewModel
    {
        public ICommand ChangeLanguageCommand { get; }
        ObservableCollection<Models.LanguageModel> _languageSearchResult = new ObservableCollection<Models.LanguageModel>();
        Models.LanguageModel _languageSelectedItem = new Models.LanguageModel();
        public Models.LanguageModel LanguageSelectedItem { get => _languageSelectedItem; set => SetProperty(ref _languageSelectedItem, value); }
        public ObservableCollection<Models.LanguageModel> LanguageSearchResult
        { get => _languageSearchResult; set => SetProperty(ref _languageSearchResult, value); }

        public SettingViewModel()
        {
            LanguageSearchResult = new ObservableCollection<Models.LanguageModel>(Helpers.LanguageSupport.Instance.LanguageList);
            ChangeLanguageCommand = new Command(ChangeLanguage);

            // The selection stays a blank LanguageModel when no language is saved or none matches.
            // Equals here is an ordinal, case-sensitive compare of ShortName.
            if (!string.IsNullOrEmpty(Helpers.Settings.Instance.Language))
            {
                foreach(var i in Helpers.LanguageSupport.Instance.LanguageList)
                {
                    if (i.ShortName.Equals(Helpers.Settings.Instance.Language))
                    {
                        LanguageSelectedItem = i;
                        return;
                    }
                }
            }
        }

        private void ChangeLanguage(object obj)
        {
            // The command parameter must be the Picker itself, and its SelectedIndex must fall
            // within LanguageSearchResult, which keeps the order of LanguageList.
            var picker = (Xamarin.Forms.Picker)obj;

            var lm = LanguageSearchResult[picker.SelectedIndex];
            System.Console.WriteLine(LanguageSelectedItem);
            try
            {
                // The culture is applied before the setting is saved, so a ShortName that
                // GetCultureInfo rejects throws before the save and the exception is ignored.
                LocalizationResourceManager.Current.CurrentCulture = CultureInfo.GetCultureInfo(lm.ShortName);
                Helpers.Settings.Instance.Language = lm.ShortName;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
