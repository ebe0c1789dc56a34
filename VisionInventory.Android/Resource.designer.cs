#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("VisionInventory.Droid.Resource", IsApplication=true)]

namespace VisionInventory.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.1.0.11")]
	public partial class Resource
	{
		static Resource()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7F020000
			public const int buttonFlash = 2130837504;
			
			// aapt resource value: 0x7F020001
			public const int exitButton = 2130837505;
			
			// aapt resource value: 0x7F020002
			public const int fireFaceOverlay = 2130837506;
			
			// aapt resource value: 0x7F020003
			public const int firePreview = 2130837507;
			
			// aapt resource value: 0x7F020004
			public const int main = 2130837508;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7F030000
			public const int camera_preview = 2130903040;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
