namespace VisionInventory.Views
{
	using Xamarin.Forms;
	using VisionInventory.ViewModels;
	using VisionInventory.Resx;
	using VisionInventory.Data;
	using VisionInventory.Models;
	using Xamarin.CommunityToolkit.Extensions;
	using Xamarin.Essentials;
	using VisionInventory.Helpers;

	public partial class SettingPage : ContentPage
	{
		SettingViewModel settingViewModel;
		public SettingPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A new view model is built on every appearance, so state from an earlier visit is dropped
		/// each time the page returns to view.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			settingViewModel = new SettingViewModel();
			BindingContext = settingViewModel;
			settingViewModel.Init();
		}
	}
}
