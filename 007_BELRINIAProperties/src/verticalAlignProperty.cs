/*
 * Reuses the alignment base with vertical choices bottom, middle and top, set by the override that
 * the base constructor calls.
 */
namespace BELRINIA.Properties
{
	/// <summary>
	/// Сводка выравнивания по вертикали
	/// </summary>
	public class verticalAlignProperty : textAlignProperty
	{
		public verticalAlignProperty()
		{
		}

		protected override void PrepeaProperty()
		{
			name = ProprertyName.verticalAlign.ToString();
			displays = new string[]{"по низу","по центру","по верху"};
			values = new string[]{"bottom","middle","top"};
		}
	}
}
