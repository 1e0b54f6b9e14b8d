namespace BELRINIA.Properties
{
	/// <summary>
	/// Описывает свойства
	/// </summary>
	public interface IProperty
	{		
		/// <summary>
		/// Имя свойствам в формате ProprertyName.name.ToString()
		/// </summary>
		string Name
		{
			// AllProperties uses this as its lookup key, so it must be unique among the registered
			// properties.
			get;
		}		
		
		/// <summary>
		/// Набор возвращаемых значений
		/// </summary>
		string[] Values
		{
			// Values and Display are read as parallel arrays, so the two must have the same length
			// and order.
			get;
		}

		/// <summary>
		/// Набор отображаемых значений.
		/// </summary>
		string[] Display
		{
			get;
		}
	}
}
