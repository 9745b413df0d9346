namespace Mivotix.Properties
{
	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Mivotix.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static System.Drawing.Bitmap cur_scroll
		{
			get
			{
				object obj = ResourceManager.GetObject("cur_scroll", resourceCulture);
				return (System.Drawing.Bitmap)obj;
			}
		}

		internal static System.Drawing.Bitmap cur_sync
		{
			get
			{
				object obj = ResourceManager.GetObject("cur_sync", resourceCulture);
				return (System.Drawing.Bitmap)obj;
			}
		}

		internal static System.Drawing.Bitmap cur_windowing
		{
			get
			{
				object obj = ResourceManager.GetObject("cur_windowing", resourceCulture);
				return (System.Drawing.Bitmap)obj;
			}
		}

		internal static System.Drawing.Bitmap cur_zoom
		{
			get
			{
				object obj = ResourceManager.GetObject("cur_zoom", resourceCulture);
				return (System.Drawing.Bitmap)obj;
			}
		}

		internal static System.Drawing.Bitmap hand
		{
			get
			{
				object obj = ResourceManager.GetObject("hand", resourceCulture);
				return (System.Drawing.Bitmap)obj;
			}
		}
	}
}
