/*
 * Member names, taken with ToString(), are the keys each property class reports as Name.
 */
namespace BELRINIA.Properties
{
	/// <summary>
	/// Название доступных свойств.
	/// </summary>
	public enum ProprertyName
	{
		backgroundColor,
		columnWidth,
		fontName,
		fontSize,
		textColor,
		textOrientation,
		wrapText,
		total,
		OnFormul,
		textAlign,
		verticalAlign,
		NameFieldBD,
		TypeFieldDB
	}
}
