/*
 * Describes the font choice from installed font families.
 */
using System.Collections;


namespace BELRINIA.Properties
{
	/// <summary>
	/// Им шрифта.
	/// </summary>
	public class FontNameProperty:IProperty
	{
		private string name = ProprertyName.fontName.ToString();
		public string Name
		{
			get{return name;}
		}

		public string[] Values
		{
			// Rebuilt on every read, so the list follows the current FontFamily.Families.
			get
			{
				ArrayList ret = new ArrayList();
				foreach(System.Drawing.FontFamily fam in System.Drawing.FontFamily.Families)
				{
					ret.Add(fam.Name);
				}
				return (string[])ret.ToArray(typeof(string));
			}
		}

		public string[] Display
		{
			// Calls Values again, giving a separate array with the same names.
			get{return Values;}
		}

		public FontNameProperty()
		{
			
		}               
	}
}
