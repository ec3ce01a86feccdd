using System;

namespace WeltaTo.ImageConnect.ViewModel
{
	public class AboutViewModel
	{
		public string AddInVersion
		{
			get { return ThisAddIn.Version; }
		}

		public string ImageConnectDllVersion
		{
			get
			{
				return this.GetType().Assembly.GetName().Version.ToString();
			}
		}

		private string copyright = null;

		public string Copyright
		{
			get
			{
				// A bit tricky, we need to get this type that defines this copyright attribute...
				// not the entire calling assembly's copyright attribute value.
				// 
				// We do this by getting this type's Runtime type handle and all the custom assembly
				// attributes.
				if (copyright == null)
				{
					var attributes = this.GetType().Assembly.GetCustomAttributes(
						typeof(System.Reflection.AssemblyCopyrightAttribute), false);
					if (attributes.Length > 0 && attributes[0] is System.Reflection.AssemblyCopyrightAttribute)
					{
						var CopyRightAttr = attributes[0] as System.Reflection.AssemblyCopyrightAttribute;
						copyright = CopyRightAttr.Copyright;
					}
				}
				return copyright;
			}
		}
	}
}
