/*
 * Describes column width, a free number rather than a list of choices; both Values and Display
 * throw, and their message asks for the number as text.
 */
using System;


namespace BELRINIA.Properties
{
	/// <summary>
	/// Ширина колонки
	/// </summary>
	public class ColumnWidthProperty : IProperty
	{

		private string name = ProprertyName.columnWidth.ToString(); 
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

		public ColumnWidthProperty()
		{
			
		}               
	}
}
