/*
 * Describes text colour like the background colour: values and labels are both KnownColor member
 * names, so matching indexes pair up.
 */
using System;

namespace BELRINIA.Properties
{
	/// <summary>
	/// описывает цвет текста
	/// </summary>
	public class TextColorProperty : IProperty
	{
		private string[] display =  Enum.GetNames(typeof(System.Drawing.KnownColor));
		private string[] values =  Enum.GetNames(typeof(System.Drawing.KnownColor));

		private string name = ProprertyName.textColor.ToString();
		public string Name
		{
			get{return name;}
		}
		public string[] Values
		{
			get{return values;}
		}
		public string[] Display
		{
			get{return display;}
		}
		
		public TextColorProperty()
		{
			
		}

	}
}
