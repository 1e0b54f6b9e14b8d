/*
 * Describes the column total choice: Sum, Equidistributed or none, each paired by index with its
 * label.
 */
namespace BELRINIA.Properties
{
	/// <summary>
	/// Отуществляет расчет колонки с результатом
	/// </summary>
	public class TotalProperty:IProperty
	{
		private string name = ProprertyName.total.ToString();
		public string Name
		{
			get{return name;}
		}

		/// <summary>
		/// This array and the display array must keep the same length and order.
		/// </summary>
		private string[] values = new string[]{"Sum","Equidistributed","none"};

		public string[] Values
		{
			get{return values;}
		}

		private string[] display = new string[]{"Сумма","Средне-арифметическое","Нет"};

		public string[] Display
		{
			get{return display;}
		}
	}
}
