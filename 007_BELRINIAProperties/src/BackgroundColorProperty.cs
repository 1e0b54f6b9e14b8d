/*
 * Describes the background colour choice: values and labels are both the member names of
 * KnownColor, so index i means the same colour in each array.
 */
using System;


namespace BELRINIA.Properties
{
	/// <summary>
	/// Цвет фона.
	/// </summary>
	public class BackgroundColorProperty : IProperty
	{
		private string[] display =  Enum.GetNames(typeof(System.Drawing.KnownColor));
		private string[] values =  Enum.GetNames(typeof(System.Drawing.KnownColor));
	

		private string name = ProprertyName.backgroundColor.ToString();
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
		public BackgroundColorProperty()
		{
			
		}               
	}
}
