#pragma warning disable 1591

namespace Vallaza.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			public const int logo_icon = 0x7f020000;
			public const int logo_notification = 0x7f020001;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}
	}
}
