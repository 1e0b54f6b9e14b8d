/*
 * Describes font size, a free number rather than a list; Values and Display throw, so
 * AllProperties.GetContent fails for this property.
 */
using System;


namespace BELRINIA.Properties
{
	/// <summary>
	/// Размер шрифта
	/// </summary>
	public class FontSizeProperty : IProperty
	{
		private string name = ProprertyName.fontSize.ToString();
		public string Name
		{
			get{return name;}
		}
		public string[] Values
		{
			get{throw new System.Exception("Значения - числа представленные в текстовом виде. (ToString())");}
		}
		public string[] Display
		{
			get{throw new System.Exception("Значения - числа представленные в текстовом виде. (ToString())");}
		}

		public FontSizeProperty()
		{

		}               
	}
}
