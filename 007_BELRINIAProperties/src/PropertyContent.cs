namespace BELRINIA.Properties
{
	/// <summary>
	/// Сводка по значениям представления значений свойст.
	/// Value - значаение, необходимое к установлению свойству.
	/// Display - значения для отображения.
	/// 
	/// </summary>
	public class PropertyContent
	{
		private string[] values;

		public string[] Values
		{
			get{return values;}
		}

		private string[] display;
		public string[] Display
		{
			get{return display;}
		}

		/// <summary>
		/// The arrays are stored without a check, and Values[i] is expected to pair with
		/// Display[i].
		/// </summary>
		public PropertyContent(string[] values, string[] display)
		{
			this.values = values;
			this.display = display;
		}
	}
}
