namespace BELRINIA.Properties
{
	/// <summary>
	/// Сводка перенесения текста полностью.
	/// </summary>
	public class WrapTextProperty : BooleanProperty
	{
		public WrapTextProperty()
		{
		}

		/// <summary>
		/// The name alone sets this apart from the other yes/no property.
		/// </summary>
		protected override string GetName()
		{
			return ProprertyName.wrapText.ToString();
		}
	}
}
