/*
 * A DataGridView that builds its real columns from the column nodes of a GridStructure tree, can
 * stretch the visible columns to fill a given width, draws its own header after the base paint,
 * and paints runs of equal neighbouring cells as one merged cell. BeginSuspend and EndSuspend keep
 * a nesting counter: only the outermost EndSuspend rebuilds the columns and then arranges their
 * widths. While the counter is non-zero, the header drawers fill the background but draw no text.
 * Width changes, row height changes and scrolling invalidate the whole control, so the custom
 * header and the merged blocks are repainted in full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed partial class ProportionalColumnGrid : DataGridView
{
	#region [Private attributes]

	/// <summary>
	/// Nesting depth of BeginSuspend calls. EndSuspend rebuilds at zero, and the header drawers
	/// read it to skip text.
	/// </summary>
	private int suspendCount;
	/// <summary>
	/// Multiplied by headerScale to give ColumnHeadersHeight.
	/// </summary>
	private int headerUnitHeight;
	private int headerScale;
	/// <summary>
	/// ArrangeColumns checks only whether this is positive; the amount itself is not used in the
	/// width calculation.
	/// </summary>
	private int columnPadding;
	private GridStructure structure;
	/// <summary>
	/// Optional extra test in CanMergeCells. When it is null, equal values alone are enough to
	/// merge.
	/// </summary>
	private Comparison<DataGridViewCell> cellComparer;

	#endregion

	public ProportionalColumnGrid()
	{
		this.SetStructure(new GridStructure(this));
		// This sets the field, not the property, so the header height is not recomputed here.
		this.headerScale = 21;
		this.DoubleBuffered = true;
		this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
	}

	/// <summary>Многоуровневая шапка таблицы.</summary>
	public GridStructure GetStructure()
	{
		return this.structure;
	}

	private void SetStructure(GridStructure value)
	{
		this.structure = value;
	}

	#region [Public attributes] 

	/// <summary>Высота строки шапки в "пунктах"(величина 1/96 дюйма).</summary>
	[DefaultValue(21)]
	public int HeaderScale
	{
		get
		{
			return this.headerScale;
		}
		set
		{
			if (value == this.headerScale)
			{
				return;
			}
			this.headerScale = value;
			// The height never drops below 4 px. For example, scale 21 with unit height 2 gives
			// 42, and unit height 0 gives 4.
			this.ColumnHeadersHeight = Math.Max(4, HeaderScale * this.GetHeaderUnitHeight());
		}
	}

	/// <summary>Количество объединённых общих столбцов.</summary>
	public int GetHeaderUnitHeight()
	{
		return this.headerUnitHeight;
	}

	private void SetHeaderUnitHeight(int value)
	{
		if (value == this.headerUnitHeight)
		{
			return;
		}
		this.headerUnitHeight = value;
		this.ColumnHeadersHeight = Math.Max(4, HeaderScale * this.GetHeaderUnitHeight());
	}

	[DefaultValue(0)]
	public int ColumnPadding
	{
		get
		{
			return this.columnPadding;
		}
		set
		{
			if (value == this.columnPadding)
			{
				return;
			}
			// The equality check runs first, so assigning the current value never throws.
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			this.columnPadding = value;
			// The current control width is the target, so a change to a positive padding
			// re-stretches the columns at once.
			this.ArrangeColumns(this.Width);
		}
	}

	/// <summary>Функция сравнения 2 ячеек для объединения их визуально.</summary>
	public Comparison<DataGridViewCell> GetCellComparer()
	{
		return this.cellComparer;
	}

	#endregion

	#region [Methods private]

	/// <summary>Установить функцию сравнения 2 ячеек для объединения их визуально.</summary>
	public void SetCellComparer(Comparison<DataGridViewCell> value)
	{
		cellComparer = value;
	}

	/// <summary>
	/// Sizes the grid columns of the visible column nodes. It scales them up to fill width minus
	/// one pixel, or widens the control when their natural widths do not fit. A padding of zero or
	/// less leaves the widths untouched.
	/// </summary>
	private void ArrangeColumns(int width)
	{
		if (this.ColumnPadding <= 0)
		{
			return;
		}
		List<ColumnNode> columns = new List<ColumnNode>();
		// The grid column of each visible node: the header makes a grid column of every column
		// node in this order, invisible ones too.
		List<int> indexes = new List<int>();
		int columnIndex = 0;
		this.GetStructure()
		.ForEachNode(delegate (GridNode x, int depth)
		{
			ColumnNode column = x as ColumnNode;
			if (column != null && column.Visible)
			{
				columns.Add(column);
				indexes.Add(columnIndex);
			}
			// Counted apart from visibility, so the indexes follow the insertion order used in
			// UpdateHeaderColumnsAndGroups.
			if (x is DataGridViewColumn)
			{
				columnIndex++;
			}
			return false;
		});

		// The content width ignores the header text, and the cell style's horizontal padding is
		// added on top.
		Func<ColumnNode, int> preferredWidth = new Func<ColumnNode, int>(delegate (ColumnNode x)
		{
			Size size = x.InheritedStyle.Padding.Size;
			return x.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, true) + size.Width;
		});
		int total = 0;
		int[] widths = new int[columns.Count];
		for (int i = 0; i < widths.Length; i++)
		{
			int columnWidth = 0;
			ColumnNode columnNode = columns[i];
			// Walks the NextColumn chain from this node. At each step the width is raised to at
			// least that node's preferred width, then ExtraWidth is added.
			do
			{
				int preferred = preferredWidth(columnNode);
				if (columnWidth < preferred)
				{
					columnWidth = preferred;
				}
				columnWidth += columnNode.ExtraWidth.GetValueOrDefault();
				columnNode = ((GridNode)columnNode).NextColumn() as ColumnNode;
			}
			while (columnNode != null);
			widths[i] = columnWidth;
			total += columnWidth;
		}
		int available = width - 1; // резервированный + 1 пиксел справа для линии.
		// Widths are scaled by available/total and truncated. For example, 10 and 20 with 100
		// available give 33 and 66, and the last column takes the lost pixel to become 67.
		if (total <= available)
		{
			int assigned = 0;
			for (int j = 0; j < widths.Length; j++)
			{
				base.Columns[indexes[j]].Width = (int)(widths[j] * ((float)available / ((float)total)));
				assigned += base.Columns[indexes[j]].Width;
				if (j >= widths.Length - 1)
				{
					base.Columns[indexes[j]].Width += available - assigned;
				}
			}
			base.Width = width;
			return;
		}
		// When the natural widths do not fit, the control grows to hold them plus the line pixel,
		// and the columns keep their natural widths.
		base.Width = total + 1;
		for (int k = 0; k < widths.Length; k++)
		{
			base.Columns[indexes[k]].Width = widths[k];
		}
	}

	private void UpdateHeaderColumnsAndGroups()
	{
		// Resets the header height to its 4 px floor before the columns are rebuilt.
		SetHeaderUnitHeight(0);
		int columnInsertIndex = 0;
		base.Columns.Clear();
		this.GetStructure().ForEachNode(delegate (GridNode x, int depth)
		{
			DataGridViewColumn column = x as DataGridViewColumn;
			if (column != null)
			{
				// Each grid column is a new column that copies the node's template, flags, texts,
				// tags and default style, inserted in tree order.
				DataGridViewColumn dataGridViewColumn = new DataGridViewColumn();
				dataGridViewColumn.CellTemplate = column.CellTemplate;
				dataGridViewColumn.ReadOnly = column.ReadOnly;
				dataGridViewColumn.Visible = column.Visible;
				dataGridViewColumn.HeaderText = column.HeaderText;
				dataGridViewColumn.Tag = column.Tag;
				dataGridViewColumn.HeaderCell.Tag = column.HeaderCell.Tag;
				dataGridViewColumn.DefaultCellStyle = column.DefaultCellStyle;
				base.Columns.Insert(columnInsertIndex++, dataGridViewColumn);
			}
			return false;
		});
		ArrangeColumns(this.Width);
	}

	/// <summary>Сравнивает 2 ячейки, должны ли они объединятся визуально.</summary>
	private bool CanMergeCells(DataGridViewCell x, DataGridViewCell y)
	{
		// Null values or different value types never merge, whatever the comparer says.
		if (x.Value == null || y.Value == null || x.ValueType != y.ValueType)
		{
			return false;
		}
		return x.GetMergeMode() == y.GetMergeMode() && x.Value.Equals(y.Value) && (this.GetCellComparer() == null || this.GetCellComparer().Invoke(x, y) == 0);
	}

	#endregion

	#region [Public methods]

	/// <summary>Приостановить перестроение заголовка.</summary>
	public void BeginSuspend()
	{
		suspendCount++;
	}

	/// <summary>Парный метод к `BeginSuspend`, перестраивает заголовок.</summary>
	public void EndSuspend()
	{
		// Only the call that brings the count back to zero rebuilds the header. An unmatched call
		// restores zero and then throws.
		int count = --suspendCount;
		if (count != -1)
		{
			if (count == 0)
			{
				this.UpdateHeaderColumnsAndGroups();
			}
		}
		else
		{
			suspendCount = 0;
			throw new InvalidOperationException();
		}
	}

	public void ApplyWidth(int width)
	{
		ArrangeColumns(width);
	}

	#endregion

	#region [Protected methods]

	/// <summary>При изменении ширины колонки вызвать перерисовку.</summary>
	protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs args)
	{
		base.OnColumnWidthChanged(args);
		// Repaints the whole control, because the header drawn in OnPaint and merged cells reach
		// beyond the single column or row that changed.
		base.Invalidate();
	}

	protected override void OnRowHeightChanged(DataGridViewRowEventArgs args)
	{
		base.OnRowHeightChanged(args);
		base.Invalidate();
	}

	protected override void OnScroll(ScrollEventArgs args)
	{
		base.OnScroll(args);
		base.Invalidate();
	}

	protected override void OnPaint(PaintEventArgs args)
	{
		base.OnPaint(args);

		StringFormat format = new StringFormat()
		{
			Alignment = StringAlignment.Center,
			LineAlignment = StringAlignment.Center,
			Trimming = StringTrimming.EllipsisCharacter
		};
		// The header is shifted by one pixel when the control has no border of its own.
		int border = base.BorderStyle != BorderStyle.None ? 0 : 1;
		SolidBrush brushFore = new SolidBrush(ColumnHeadersDefaultCellStyle.ForeColor);
		SolidBrush brushBack = new SolidBrush(ColumnHeadersDefaultCellStyle.BackColor);
		// IsMerge picks one of two drawers. Each returns a CellSpanInfo, but OnPaint discards it.
		var drawHeader = GetStructure().IsMerge ? (Func<GridNode, int, int, CellSpanInfo>)delegate (GridNode column, int left, int width)
		{
			if (column.IsSeparator)
			{
				return new CellSpanInfo { firstIndex = left + 1, lastIndex = 2, extent = 2 };
			}
			if (column is DataGridViewColumn) return new CellSpanInfo { firstIndex = left, extent = 0 };
			if (suspendCount != 0)
			{
				// While suspended, only the background is filled, one pixel shorter, and no text
				// is drawn.
				args.Graphics.FillRectangle(brushBack, left + 1, 2, width, GroupLevel(column) * HeaderScale - 1);
				return new CellSpanInfo { firstIndex = left + 1, lastIndex = 2, extent = 2 };
			}
			args.Graphics.FillRectangle(brushBack, left + 1, 2, width, GroupLevel(column) * HeaderScale);

			args.Graphics.DrawString(column.HeaderText, Font, brushFore, new Rectangle(left + 1, 2, width, GroupLevel(column) * HeaderScale), format);
			// Extent carries the last row's height only for group level 1, when not suspended and
			// when rows exist.
			return new CellSpanInfo { firstIndex = left + width, lastIndex = border, extent = GroupLevel(column) == 1 && suspendCount == 0 && RowCount > 0 ? Rows[RowCount - 1].Height : 0 };
		}
		: (Func<GridNode, int, int, CellSpanInfo>)delegate (GridNode column, int left, int width)
		{
			if (column.IsSeparator)
			{
				return new CellSpanInfo { firstIndex = left + 1, lastIndex = 2, extent = 2 };
			}
			if (column is DataGridViewColumn) return new CellSpanInfo { firstIndex = left + 1, lastIndex = 0, extent = 0 };

			// Выход за границу
			int right = left + width;
			// Clamps the right edge to the client width minus the borders. With no border, hidden
			// row headers, Width 100, left 50 and width 80, right 130 becomes 100.
			if ((right - (RowHeadersVisible ? RowHeadersWidth : 0)) >= (Width - 0 - (2 * border) + 1 - 1))
				right -= ((right - (RowHeadersVisible ? RowHeadersWidth : 0)) - (Width - 0 - (2 * border) + 1 - 1)) - border * 2;
			if (suspendCount != 0)
			{
				args.Graphics.FillRectangle(brushBack, left + 1, 2, width - 1, ColumnHeadersHeight - 3);
				// The extent is the clipped amount: 80 - (100 - 50) = 30 in the example above.
				return new CellSpanInfo { firstIndex = left, lastIndex = 2, extent = width - (right - left) };
			}
			args.Graphics.FillRectangle(brushBack, left + 1, 2, width - 1, ColumnHeadersHeight);

			// The text is inset 4 px on each side and trimmed with an ellipsis.
			args.Graphics.DrawString(column.HeaderText, Font, brushFore, new Rectangle(4 + left, 0, width - 8, ColumnHeadersHeight), format);
			return new CellSpanInfo { firstIndex = left + width, lastIndex = border, extent = 0 };
		};
		// The drawer is called once, for the root node, starting at the row header edge.
		drawHeader((GridNode)GetStructure(), 0, (RowHeadersVisible ? RowHeadersWidth : 0) + 1 - border);
		format.Dispose();
		brushFore.Dispose();
		brushBack.Dispose();
	}

	protected override void OnCellPainting(DataGridViewCellPaintingEventArgs args)
	{
		base.OnCellPainting(args);
		if (args.ColumnIndex < 0 || args.ColumnIndex >= base.ColumnCount)
		{
			return;
		}
		// Header cells are marked handled so the base control does not paint them over the custom
		// header.
		if (args.RowIndex < 0)
		{
			args.Handled = true;
			return;
		}
		if (args.RowIndex >= base.RowCount)
		{
			return;
		}
		DataGridViewCell dataGridViewCell = base[args.ColumnIndex, args.RowIndex];
		// A mode of None leaves the cell to the default painting.
		Obbelix.Lite.Controls.ExtDataGridViewCellMergeMode columnRowMergeMode = dataGridViewCell.GetMergeMode();
		if (columnRowMergeMode == Obbelix.Lite.Controls.ExtDataGridViewCellMergeMode.None)
		{
			return;
		}
		Point point = new Point(0, 1);
		Func<int, bool> canMerge = new Func<int, bool>(delegate (int dir)
		{
			int columnIndex = args.ColumnIndex;
			int rowIndex = args.RowIndex;
			if (columnRowMergeMode == Obbelix.Lite.Controls.ExtDataGridViewCellMergeMode.Horizontal)
			{
				columnIndex += dir;
			}
			else
			{
				rowIndex += dir;
			}
			return columnIndex >= 0 && columnIndex < ColumnCount && rowIndex >= 0 && rowIndex < RowCount &&
				this.CanMergeCells(dataGridViewCell, this[columnIndex, rowIndex]); // проверить можно ли ячейки объединять по строкам/столбцам
		});
		// X counts matching cells on the lower-index side and Y counts the whole span, including
		// this cell. Each side stops at its first cell that does not match, so with matches only
		// at -1 and +1, Y is 3 and X is 1.
		int offset = 1;
		bool lower = true, upper = true;
		while(lower || upper)
		{
			// Assigning inside the condition latches each side off after its first mismatch. The
			// loop ends when both sides have stopped.
			if (lower = lower && canMerge(-offset)) {
				point.Y++;
				point.X++;
			}
			if (upper = upper && canMerge(offset)) point.Y++;
			++offset;
		}
		
		Rectangle cellBounds = args.CellBounds;
		switch (columnRowMergeMode)
		{
			case Obbelix.Lite.Controls.ExtDataGridViewCellMergeMode.Horizontal:
				// The bounds grow by every other cell in the span and move left (or up) by the
				// cells before this one. For X = 1, Y = 3 and 40 px columns, the width goes from
				// 40 to 120 and the left edge moves 40 px left.
				for (int j = 0; j < point.Y; j++)
				{
					int width = base.Columns[args.ColumnIndex - point.X + j].Width;
					if (j != point.X) cellBounds.Width += width;
					if (j < point.X) cellBounds.X -= width;
				}
				break;
			case Obbelix.Lite.Controls.ExtDataGridViewCellMergeMode.Vertical:
				int height;
				for (int k = 0; k < point.Y; k++)
				{
					height = Rows[args.RowIndex - point.X + k].Height;
					if (k != point.X) cellBounds.Height += height;
					if (k < point.X) cellBounds.Y -= height;
				}
				break;
		}
		// The merged rectangle is written into the args' private field, so CellBounds reports it
		// to the paint calls below.
		args.GetType().GetField("cellBounds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(args, cellBounds);
		// The Selected flag is cleared through the private "cellState" field, so the merged block
		// is always painted unselected.
		DataGridViewElementStates state = args.State & ~DataGridViewElementStates.Selected;
		args.GetType().GetField("cellState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(args, state);
		// Every cell of a run repaints the same merged block. Handled then stops the default
		// painting of this cell.
		args.PaintBackground(cellBounds, false);
		args.PaintContent(cellBounds);
		args.Handled = true;
	}

	#endregion

	#region [Declarations]

	/// <summary>
	/// Result of a header drawer: two positions and an extent, set differently in each drawer
	/// branch.
	/// </summary>
	private struct CellSpanInfo
	{
		public int firstIndex;

		public int lastIndex;

		public int extent;
	}

	#endregion
}
