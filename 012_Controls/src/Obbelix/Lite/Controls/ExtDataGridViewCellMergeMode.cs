using System.Windows.Forms;

namespace Obbelix.Lite.Controls
{
	/// <summary>
	/// Специальные правила просмотра ячеек таблицы
	/// </summary>
	public enum ExtDataGridViewCellMergeMode
	{
		/// <summary>
		/// Без объединения
		/// </summary>
		None,
		/// <summary>
		/// Доп. ячейка по горизонтали
		/// </summary>
		Horizontal,
		/// <summary>
		/// Доп. ячейка по вертикали
		/// </summary>
		Vertical
	}
}
