/*
 * Describes text orientation: values are the InternalOrientation names, Horizontal then Vertical,
 * and the labels follow that order, so adding an enum member needs a matching label.
 */
using System;

namespace BELRINIA.Properties
{
	/// <summary>
	/// Ориентация текста
	/// </summary>
	public class TextOrientationProperty : IProperty
	{
		private string[] values = Enum.GetNames(typeof(InternalOrientation));
		private string name = ProprertyName.textOrientation.ToString();
		private string[] displays = new string[]{"Горизонтально","Вертикально"};
		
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
			get{return displays;}
		}
		
		

		public TextOrientationProperty()
		{
			
		}               
	}
}
