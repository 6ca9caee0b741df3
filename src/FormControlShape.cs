/*
 * Hosts real Windows Forms controls for spreadsheet form-control shapes. Create picks a subclass
 * from the shape's FormControlType, and CreateCustom wraps a control supplied by the view state
 * instead. Bind puts each hosted control inside an OverlayControl, adds that overlay to the
 * WorkbookView at the front and hooks mouse events on both. SetBounds2 then runs LayoutControls,
 * which clips the overlay to the container's visible bounds. ApplyFlags copies model state (text,
 * font, list, value) into the control, and control events copy user changes back through SetValue
 * or SetListIndex and raise shape actions, with a per-class flag that stops model-driven updates
 * from being written back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

internal abstract class FormControlShape : FormControlBase
{
	/// <summary>
	/// Clipping container for the hosted control; Release sets it to null, so a second Release
	/// skips the detach and dispose block.
	/// </summary>
	private OverlayControl overlayControl;

	/// <summary>
	/// Returns the hosted control. DropDownPanelShape and DropDownListShape create theirs in Bind,
	/// so for them this is null until Bind has run.
	/// </summary>
	internal abstract Control GetControl();

	internal FormControlShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
		: base(editor, container, zOrder)
	{
		overlayControl = new OverlayControl();
	}

	/// <summary>
	/// Returns an ExternalControlShape only when the editor is non-null, the shape is not locked,
	/// the UI manager is a UIManager and the view state yields a non-null control for the shape;
	/// otherwise null.
	/// </summary>
	internal static FormControlShape CreateCustom(ShapeEditorBase editor, ShapeBase.ShapeContainer container, IShape shape, int zOrder)
	{
		if (editor != null && !ShapeHelpers2.IsLockedByObj(shape) && editor.ViewState().GetUIManager() is UIManager)
		{
			// The cast throws InvalidCastException if the view state returns an object that is not
			// a Control.
			Control control = (Control)editor.ViewState().GetCustomControl(shape);
			if (control != null)
				return new ExternalControlShape(editor, container, control, zOrder);
		}
		return null;
	}

	/// <summary>
	/// Maps the shape's form-control type to a subclass, returning null for any type not listed;
	/// shape must be non-null because its FormControlType is read first.
	/// </summary>
	internal static FormControlShape Create(ShapeEditorBase editor, ShapeBase.ShapeContainer container, IShape shape, int zOrder)
	{
		switch (shape.FormControlType)
		{
			case FormControlType.ButtonControl:
				return new ButtonShape(editor, container, zOrder);

			case FormControlType.CheckBox:
				return new CheckBoxShape(editor, container, zOrder);

			case FormControlType.DropDown:
				// Only a locked drop-down of kind ValidationList or AutoFilter gets a cell-sized
				// shape; an unlocked drop-down or any other kind falls through to a ComboBoxShape.
				if (ShapeHelpers2.IsLockedByObj(shape))
				{
					switch (ShapeHelpers2.GetShapeKind(shape))
					{
						case ControlEnums.DropDownStyleKind.ValidationList:
							return new DropDownListShape(editor, container, zOrder);

						case ControlEnums.DropDownStyleKind.AutoFilter:
							return new DropDownPanelShape(editor, container, zOrder);
					}
				}
				return new ComboBoxShape(editor, container, zOrder);

			case FormControlType.GroupBox:
				return new GroupBoxShape(editor, container, zOrder);

			case FormControlType.Label:
				return new LabelShape(editor, container, zOrder);

			case FormControlType.ListBox:
				return new ListBoxShape(editor, container, zOrder);

			case FormControlType.OptionButton:
				return new OptionButtonShape(editor, container, zOrder);

			case FormControlType.ScrollBar:
				return new ScrollBarShape(editor, container, zOrder);

			case FormControlType.Spinner:
				return new SpinnerShape(editor, container, zOrder);

			default:
				return null;
		}
	}

	/// <summary>
	/// The control whose Font ApplyTextFormat sets; DropDownListShape returns its list box here,
	/// while text and colour still go to GetControl().
	/// </summary>
	internal virtual Control GetTextControl()
	{
		return GetControl();
	}

	/// <summary>
	/// -1 means no preference, and LayoutControls then uses the shape height plus one.
	/// </summary>
	internal virtual int GetPreferredHeight()
	{
		return -1;
	}

	internal virtual int GetPreferredWidth()
	{
		return -1;
	}

	/// <summary>
	/// Both the hosted control and the overlay get the cursor for the mode, and each property is
	/// assigned only when it differs.
	/// </summary>
	internal override void ApplyMode(CursorKind mode)
	{
		Cursor cursor = ControlHelper.GetCursor(mode);
		if (GetControl().Cursor != cursor)
			GetControl().Cursor = cursor;
		if (GetOverlayControl().Cursor != cursor)
			GetOverlayControl().Cursor = cursor;
	}

	/// <summary>
	/// Control_MouseWheel forwards the wheel to the sheet view only when this is false;
	/// ComboBoxShape returns its DroppedDown state and ListBoxShape always returns true.
	/// </summary>
	internal virtual bool IsOpen()
	{
		return false;
	}

	/// <summary>
	/// Detaches the control and overlay from the view under the same HasControlLink condition Bind
	/// used to attach them, then disposes both the hosted control and the overlay.
	/// </summary>
	internal override void Release()
	{
		if (GetOverlayControl() != null)
		{
			if (HasControlLink())
			{
				GetOverlayControl().Controls.Remove(GetControl());
				GetWorkbookView().Controls.Remove(GetOverlayControl());
			}
			GetControl().Dispose();
			GetOverlayControl().Dispose();
			overlayControl = null;
		}
		base.Release();
	}

	/// <summary>
	/// Does nothing once disposed or without a control link; the lock is released in the finally
	/// block even if a FireShapeAction handler throws.
	/// </summary>
	internal virtual void RaiseShapeAction(ShapeActionType actionType)
	{
		if (!IsDisposed() && HasControlLink())
		{
			AcquireLock();
			try
			{
				GetWorkbookView().FireShapeAction(GetShape(), actionType, GetControl());
			}
			finally
			{
				ReleaseLock3();
			}
		}
	}

	/// <summary>
	/// Subclasses that create their control in Bind must do so before calling this, since
	/// GetControl() is added to the overlay here.
	/// </summary>
	internal override void Bind(IShape shape)
	{
		base.Bind(shape);

		if (HasControlLink())
		{
			GetOverlayControl().Controls.Add(GetControl());
			GetWorkbookView().Controls.Add(GetOverlayControl());
			// Child index 0 is the front of the Windows Forms z-order, so the overlay is drawn
			// above the view's other child controls.
			GetWorkbookView().Controls.SetChildIndex(GetOverlayControl(), 0);

			GetControl().MouseDown += new MouseEventHandler(Control_MouseDown);
			GetControl().MouseMove += new MouseEventHandler(Control_MouseMove);
			GetControl().MouseUp += new MouseEventHandler(Control_MouseUp);
			GetControl().MouseWheel += new MouseEventHandler(Control_MouseWheel);

			// The overlay gets the same handlers, so presses on overlay area not covered by the
			// control are handled too.
			GetOverlayControl().MouseDown += new MouseEventHandler(Control_MouseDown);
			GetOverlayControl().MouseMove += new MouseEventHandler(Control_MouseMove);
			GetOverlayControl().MouseUp += new MouseEventHandler(Control_MouseUp);
			GetOverlayControl().MouseWheel += new MouseEventHandler(Control_MouseWheel);
		}
	}

	internal override void ApplyFlags(RenderContext context, ViewFlags flags)
	{
		base.ApplyFlags(context, flags);
	}

	/// <summary>
	/// Left empty, and Paint below as well: nothing is drawn through the RenderContext, because the
	/// hosted control paints itself.
	/// </summary>
	internal override void Render(RenderContext context)
	{
	}

	internal override void Paint(RenderContext context)
	{
	}

	/// <summary>
	/// base.SetBounds2 runs first so LayoutControls reads the updated left, top, width and height.
	/// </summary>
	internal override void SetBounds2(IntRectangle bounds)
	{
		base.SetBounds2(bounds);
		LayoutControls();
	}

	/// <summary>
	/// Example: visible bounds x 100..400, y 50..300, shape at (80, 60) sized 50x20 with no
	/// preferred size give a 51x21 control; the overlay is (100, 60) to (131, 81), 31x21, and the
	/// control sits at (-20, 0) inside it, so its left 20 pixels are clipped.
	/// </summary>
	internal virtual void LayoutControls()
	{
		IntRectangle visible = GetContainer().GetNextBounds();
		int visibleLeft = visible.GetX();
		int visibleTop = visible.GetY();
		int visibleRight = visible.GetRight();
		int visibleBottom = visible.GetBottom();

		int left = Math.Max(visibleLeft, GetLeft());
		int top = Math.Max(visibleTop, GetTop());

		int preferredWidth = GetPreferredWidth();
		// A preferred width replaces GetWidth()+1, but a shape width of 0 or less always yields 0.
		int width = GetWidth() > 0 ? (preferredWidth == -1 ? GetWidth() + 1 : preferredWidth) : 0;
		int right = Math.Min(visibleRight, GetLeft() + width);

		int preferredHeight = GetPreferredHeight();
		int height = GetHeight() > 0 ? (preferredHeight == -1 ? GetHeight() + 1 : preferredHeight) : 0;
		int bottom = Math.Min(visibleBottom, GetTop() + height);

		int overlayWidth = right - left;
		int overlayHeight = bottom - top;

		// Negative only when the shape starts left of or above the visible area; the control then
		// shifts so its visible part lines up with the overlay.
		int controlX = Math.Min(0, GetLeft() - visibleLeft);
		int controlY = Math.Min(0, GetTop() - visibleTop);

		GetControl().SetBounds(controlX, controlY, width, height);
		GetOverlayControl().SetBounds(left, top, overlayWidth, overlayHeight);
	}

	/// <summary>
	/// Each flag selects one part to copy from the shape's text frame: the text, the font of its
	/// first character format, or the font colour.
	/// </summary>
	protected void ApplyTextFormat(bool updateText, bool updateFont, bool updateColor)
	{
		ICharacters characters = GetShape().TextFrame.Characters;

		if (updateText)
			GetControl().Text = characters.Text;

		if (updateFont)
		{
			CellFormat format = ((CharacterRange)characters).FirstFormat();
			IShapeSelector host = GetContainer().GetHost();
			// The cast throws InvalidCastException if the host returns a renderer that is not a
			// GdiRenderer; EndGraphics runs in the finally block either way.
			GdiRenderer renderer = (GdiRenderer)host.BeginGraphics();
			try
			{
				// Clone gives the text control its own Font object rather than the renderer's
				// instance.
				Font font = (Font)renderer.GetFont(format).Clone();
				GetTextControl().Font = font;
			}
			finally
			{
				host.EndGraphics();
			}
		}

		if (updateColor)
		{
			IFont font = characters.Font;
			GetControl().ForeColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.GetFontColor(font));
		}
	}

	private void Control_MouseDown(object sender, MouseEventArgs e)
	{
		// A false result from RecalculateSafely ends handling of the press.
		if (!RecalculateSafely())
			return;

		// A locked shape never forwards presses; its control handles them alone.
		if (!IsLocked())
		{
			// Only a read-only (design-mode) control or a right click is handed to the sheet
			// view. The view then captures the mouse, and coordinates are shifted from control
			// space to view space first.
			if (IsReadOnly() || e.Button == MouseButtons.Right)
			{
				e = ToViewCoordinates(e);
				GetWorkbookView().Capture = true;
				GetWorkbookView().HandleMouseDown(e);
				GetWorkbookView().Focus();
			}
		}
	}

	private void Control_MouseMove(object sender, MouseEventArgs e)
	{
		// Every move over the control or overlay refreshes the mode.
		RefreshMode();
	}

	private void Control_MouseUp(object sender, MouseEventArgs e)
	{
	}

	private void Control_MouseWheel(object sender, MouseEventArgs e)
	{
		// An open list or drop-down keeps the wheel for itself; otherwise the sheet view scrolls.
		if (!IsOpen())
			GetWorkbookView().HandleMouseWheel(e);
	}

	/// <summary>
	/// Adds the shape's left and top to the event position; a press at (5, 3) on a shape at (80,
	/// 60) becomes (85, 63).
	/// </summary>
	private MouseEventArgs ToViewCoordinates(MouseEventArgs e)
	{
		int x = e.X + GetLeft();
		int y = e.Y + GetTop();
		return new MouseEventArgs(e.Button, e.Clicks, x, y, e.Delta);
	}

	private Control GetOverlayControl()
	{
		return overlayControl;
	}

	private WorkbookView GetWorkbookView()
	{
		// The cast throws InvalidCastException if the control source is not a WorkbookView.
		return (WorkbookView)GetControlSource();
	}

	/// <summary>
	/// Moves focus back to the sheet view only when the hosted control has it, so a click or close
	/// on an unfocused control leaves focus where it is.
	/// </summary>
	private void RefocusEditorIfNecessary()
	{
		if (!IsDisposed() && HasControlLink() && GetControl().Focused)
			GetWorkbookView().Focus();
	}

	internal class OverlayControl : Control
	{
	}

	/// <summary>
	/// Shows an AutoFilterButton as a square of cellSize pixels at the bottom-right corner of its
	/// cell.
	/// </summary>
	internal class DropDownPanelShape : FormControlShape
	{
		private AutoFilterButton dropDownPanel;
		/// <summary>
		/// Side length reported by LocateCell; both preferred sizes return it, so LayoutControls
		/// uses it instead of the shape size plus one.
		/// </summary>
		private int cellSize;

		internal DropDownPanelShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
		}

		internal AutoFilterButton GetDropDownPanel()
		{
			return dropDownPanel;
		}

		internal AutoFilterMenu GetDropDownContent()
		{
			return GetDropDownPanel().GetModel();
		}

		internal override Control GetControl()
		{
			return dropDownPanel;
		}

		internal override int GetPreferredHeight()
		{
			return cellSize;
		}

		internal override int GetPreferredWidth()
		{
			return cellSize;
		}

		internal override bool IsModeEnabled()
		{
			return false;
		}

		internal override void Bind(IShape shape)
		{
			// Created before base.Bind, which adds GetControl() to the overlay.
			dropDownPanel = new AutoFilterButton(shape);
			dropDownPanel.GetDropDown().Closed += new ToolStripDropDownClosedEventHandler(DropDown_Closed);
			base.Bind(shape);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			// The Grid flag resets the filter range of the menu model and the Ruler flag repaints
			// the button.
			if ((flags & ViewFlags.Grid) != 0)
				RefreshFilter();

			if ((flags & ViewFlags.Ruler) != 0)
				dropDownPanel.Invalidate();
		}

		private void RefreshFilter()
		{
			// Guards calls made before Bind has created the button.
			if (dropDownPanel != null)
				GetDropDownContent().ResetFilterRange();
		}

		internal override void SetBounds2(IntRectangle bounds)
		{
			// The incoming bounds are ignored and the square is placed from the located cell; cell
			// x 100..164, y 40..60 with cellSize 18 gives x = max(100, 145) = 145 and y = max(40,
			// 41) = 41, and a cell narrower than the square pins it to the cell's left edge.
			IntRectangle cell = LocateCell(out cellSize);
			int width = cellSize;
			int height = cellSize;
			int x = Math.Max(cell.GetX(), cell.GetRight() - width - 1);
			int y = Math.Max(cell.GetY(), cell.GetBottom() - height - 1);
			base.SetBounds2(new IntRectangle(x, y, width, height));
		}

		private void DropDown_Closed(object sender, EventArgs e)
		{
			RefocusEditorIfNecessary();
		}
	}

	internal class ButtonShape : FormControlShape
	{
		Button button;

		internal ButtonShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			// Starts with system control colours; ApplyTextFormat later overwrites ForeColor with
			// the shape's font colour.
			button = new Button();
			button.AutoSize = false;
			button.BackColor = System.Drawing.SystemColors.Control;
			button.ForeColor = System.Drawing.SystemColors.ControlText;
			button.Click += new EventHandler(button_Click);
		}

		internal override Control GetControl()
		{
			return button;
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			// The Ruler flag refreshes text, font, colour and alignment together.
			if ((flags & ViewFlags.Ruler) != 0)
			{
				ApplyTextFormat(true, true, true);

				button.TextAlign = GetContentAlignment(GetTextFrame());
			}
		}

		/// <summary>
		/// Bottom and Top vertical alignment pick the Bottom or Top row, and any other vertical
		/// value the Middle row; within a row Right and Left pick those columns and any other
		/// horizontal value picks Center.
		/// </summary>
		private ContentAlignment GetContentAlignment(ITextFrame tf)
		{
			HAlign hAlign = tf.HorizontalAlignment;

			switch (tf.VerticalAlignment)
			{
				case VAlign.Bottom:
					switch (hAlign)
					{
						case HAlign.Right:
							return ContentAlignment.BottomRight;

						case HAlign.Left:
							return ContentAlignment.BottomLeft;

						default:
							return ContentAlignment.BottomCenter;
					}

				case VAlign.Top:
					switch (hAlign)
					{
						case HAlign.Right:
							return ContentAlignment.TopRight;

						case HAlign.Left:
							return ContentAlignment.TopLeft;

						default:
							return ContentAlignment.TopCenter;
					}


				default:
					switch (hAlign)
					{
						case HAlign.Right:
							return ContentAlignment.MiddleRight;

						case HAlign.Left:
							return ContentAlignment.MiddleLeft;

						default:
							return ContentAlignment.MiddleCenter;
					}
			}
		}

		private void button_Click(object sender, EventArgs e)
		{
			// The action is raised before focus returns to the sheet view.
			RaiseShapeAction(ShapeActionType.Click);

			RefocusEditorIfNecessary();
		}
	}

	internal class CheckBoxShape : FormControlShape
	{
		CheckBox checkBox;
		/// <summary>
		/// Last value reported through a CheckStateChanged action, starting from the model value
		/// read in Bind.
		/// </summary>
		int checkStateValue;

		internal CheckBoxShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			checkBox = new CheckBox();
			checkBox.AutoSize = false;
			// A left padding of 5 pixels is set on the check box.
			checkBox.Padding = new Padding(5, 0, 0, 0);
		}

		internal override Control GetControl()
		{
			return checkBox;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			checkStateValue = (int)GetValue();
			checkBox.CheckStateChanged += new EventHandler(checkBox_CheckStateChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			// The back colour is refreshed from the shape fill on every call, whatever flags are
			// passed.
			GetControl().BackColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.GetFillColor(GetShape().Fill));

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(true, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateCheckState();
		}

		private void UpdateCheckState()
		{
			bool isChecked;
			bool isDeterminate;

			// The value is truncated to int first, so 1 means checked, 2 means mixed, and 0 or any
			// other number shows as unchecked.
			switch ((int)GetValue())
			{
				case 1: // checked
					isChecked = true;
					isDeterminate = true;
					break;
				case 2: // mixed
					isChecked = false;
					isDeterminate = false;
					break;
				default: // unchecked
					isChecked = false;
					isDeterminate = true;
					break;
			}

			ControlHelper.SetCheckBox(checkBox, isChecked, isDeterminate, true);
		}

		private void checkBox_CheckStateChanged(object sender, EventArgs e)
		{
			int value;

			// Reverse of UpdateCheckState: Checked maps to 1, Indeterminate to 2 and anything else
			// to 0.
			switch (checkBox.CheckState)
			{
				case CheckState.Checked:
					value = 1;
					break;

				case CheckState.Indeterminate:
					value = 2;
					break;

				case CheckState.Unchecked:
				default:
					value = 0;
					break;
			}

			// The model is written on every state change, but the action and refocus happen only
			// when the value differs from the last one reported.
			SetValue(value);

			if (checkStateValue != value)
			{
				checkStateValue = value;
				RaiseShapeAction(ShapeActionType.CheckStateChanged);

				RefocusEditorIfNecessary();
			}
		}
	}

	/// <summary>
	/// Wraps a control supplied by the host application for the shape.
	/// </summary>
	internal class ExternalControlShape : FormControlShape
	{
		Control control;

		internal ExternalControlShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, Control control, int zOrder)
			: base(editor, container, zOrder)
		{
			// Held as given; Release disposes it along with the overlay.
			this.control = control;
		}

		internal override Control GetControl()
		{
			return control;
		}

		internal override bool IsModeEnabled()
		{
			return false;
		}
	}

	internal class DropDownListShape : FormControlShape
	{
		private ListDropDownControl dropDownList;
		private int cellSize;
		/// <summary>
		/// Zero-based selection: Bind stores the model's ListIndex minus one, so ListIndex 3
		/// becomes 2 and ListIndex 0 becomes -1.
		/// </summary>
		private int listIndex;
		private bool isIndexSyncNeeded;

		internal DropDownListShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			isIndexSyncNeeded = true; // indicated control should sync to model's ListIndex
		}

		internal override Control GetControl()
		{
			return dropDownList;
		}

		internal override Control GetTextControl()
		{
			return GetListControl();
		}

		internal override int GetPreferredHeight()
		{
			return cellSize;
		}

		internal override int GetPreferredWidth()
		{
			return cellSize;
		}

		internal DropDownButtonBase.DropDownHost.DropDownListBox GetListControl()
		{
			return dropDownList.GetListBox();
		}

		internal override bool IsModeEnabled()
		{
			return false;
		}

		internal override void Bind(IShape shape)
		{
			listIndex = ((DrawingTypes.ShapeImpl)shape).InternalControlFormat.ListIndex - 1;
			dropDownList = new ListDropDownControl(shape);
			// Control and handlers are set up before base.Bind adds the control to the overlay.
			dropDownList.GetDropDown().Closed += new ToolStripDropDownClosedEventHandler(DropDown_Closed);
			dropDownList.GetListBox().SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
			base.Bind(shape);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(false, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateList();
		}

		private void UpdateList()
		{
			// Cleared so that setting SelectedIndex from the model does not call SetListIndex
			// back; the finally block restores it even if an update throws.
			isIndexSyncNeeded = false;
			try
			{
				DropDownButtonBase.DropDownHost.DropDownListBox listBox = GetListControl();
				listBox.SetItems(GetControlFormat().List);

				int dropDownLines = GetControlFormat().DropDownLines;
				// Keeps the visible line count between 1 and 100, so 0 shows one line and 250
				// shows 100.
				dropDownLines = CommonHelpers.ClampToRange(1, dropDownLines, 100);
				if (listBox.GetMaxVisibleItems() != dropDownLines)
					listBox.SetMaxVisibleItems(dropDownLines);

				int toIndex = GetListIndex();
				if (listBox.SelectedIndex != toIndex)
					listBox.SelectedIndex = toIndex;
			}
			finally
			{
				isIndexSyncNeeded = true;
			}
		}

		internal override void SetBounds2(IntRectangle bounds)
		{
			IntRectangle cell = LocateCell(out cellSize);
			int width = cellSize;
			int height = cellSize;
			// The button sits just right of the cell; cell x 100..164 with cellSize 18 gives a
			// button at x 165 ending at 183, so the list is at least 83 pixels wide and spans the
			// cell plus the button.
			int x = cell.GetRight() + 1;
			int y = Math.Max(cell.GetY(), cell.GetBottom() - height - 1);
			IntRectangle buttonBounds = new IntRectangle(x, y, width, height);
			int minimumWidth = Math.Max(buttonBounds.GetRight() - cell.GetX(), 0);
			GetListControl().SetMinimumWidth(minimumWidth);
			base.SetBounds2(buttonBounds);
		}

		/// <summary>
		/// Opens the drop-down list and always reports a pending change.
		/// </summary>
		internal override bool HasPendingChange()
		{
			dropDownList.SetOpen(true);
			return true;
		}

		private void DropDown_Closed(object sender, EventArgs e)
		{
			RefocusEditorIfNecessary();
		}

		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int toIndex = GetListControl().SelectedIndex;

			// Only user selections reach the model; listIndex is tracked either way and no shape
			// action is raised.
			if (isIndexSyncNeeded)
				SetListIndex(toIndex);

			if (listIndex != toIndex)
				listIndex = toIndex;
		}
	}

	internal class ComboBoxShape : FormControlShape
	{
		protected ComboBox comboBox;
		bool itemsChanged;
		bool isIndexSyncNeeded;
		int ccvIndex;	// index of COMBOBOX list currently displayed.

		internal ComboBoxShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			comboBox = new System.Windows.Forms.ComboBox();
			comboBox.AutoSize = false;
			// DropDownList style lets the user pick an item but not type text.
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// With IntegralHeight off, the height is not rounded to whole items.
			comboBox.IntegralHeight = false;
			itemsChanged = true; // indicates control's list has changed
			isIndexSyncNeeded = true; // indicated control should sync to model's ListIndex
		}

		internal override Control GetControl()
		{
			return comboBox;
		}

		internal override int GetPreferredHeight()
		{
			// Height follows the combo box's own preferred height, while width stays the shape
			// width plus one.
			return comboBox.PreferredHeight;
		}

		internal override bool IsOpen()
		{
			return comboBox.DroppedDown;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			// Starts from the model index, so the first change to a different index raises an
			// action.
			ccvIndex = GetListIndex();

			comboBox.DropDown += new System.EventHandler(comboBox_DropDown);
			comboBox.DropDownClosed += new System.EventHandler(comboBox_DropDownClosed);
			comboBox.SelectedIndexChanged += new System.EventHandler(comboBox_SelectedIndexChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(false, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateList();
		}

		internal override void LayoutControls()
		{
			// Any open list is closed before the control is moved.
			comboBox.DroppedDown = false;
			base.LayoutControls();
		}

		private void UpdateList()
		{
			isIndexSyncNeeded = false;
			try
			{
				string[] newList = GetControlFormat().List;
				// Items are replaced only when the model list differs, and itemsChanged then makes
				// the next drop-down recompute its width; BeginUpdate and EndUpdate hold
				// repainting until the new items are in.
				if (!CommonHelpers.AreStringListsEqual(newList, comboBox.Items))
				{
					itemsChanged = true;
					comboBox.BeginUpdate();
					comboBox.Items.Clear();
					comboBox.Items.AddRange(newList);
					comboBox.EndUpdate();
				}

				int dropDownLines = GetControlFormat().DropDownLines;
				dropDownLines = CommonHelpers.ClampToRange(1, dropDownLines, 100);
				if (comboBox.MaxDropDownItems != dropDownLines)
					comboBox.MaxDropDownItems = dropDownLines;

				int toIndex = GetListIndex();
				if (comboBox.SelectedIndex != toIndex)
					comboBox.SelectedIndex = toIndex;
			}
			finally
			{
				isIndexSyncNeeded = true;
			}
		}

		// sets the drop down width to first fit the contents of the list.
		private void comboBox_DropDown(object sender, EventArgs e)
		{
			// The width is recomputed at most once per change of items.
			if (itemsChanged)
			{
				ControlHelper.AdjustDropDownWidth(sender as System.Windows.Forms.ComboBox, null, 320);
				itemsChanged = false;
			}
		}

		private void comboBox_DropDownClosed(object sender, EventArgs e)
		{
			RefocusEditorIfNecessary();
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int toIndex = comboBox.SelectedIndex;

			// Unlike the model write, the SelectedIndexChanged action is raised whether the new
			// index came from the user or from UpdateList.
			if (isIndexSyncNeeded)
				SetListIndex(toIndex);

			if (ccvIndex != toIndex)
			{
				ccvIndex = toIndex;
				RaiseShapeAction(ShapeActionType.SelectedIndexChanged);
			}
		}
	}

	internal class GroupBoxShape : FormControlShape
	{
		DoubleBufferedGroupBox groupBox;

		internal GroupBoxShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			groupBox = new DoubleBufferedGroupBox();
			groupBox.AutoSize = false;
		}

		internal override Control GetControl()
		{
			return groupBox;
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);
			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(true, true, false);
		}

		private class DoubleBufferedGroupBox : GroupBox
		{
			internal DoubleBufferedGroupBox()
			{
				// Double buffering reduces flicker when the group box repaints.
				DoubleBuffered = true;
			}
		}
	}

	internal class LabelShape : FormControlShape
	{
		System.Windows.Forms.Label label;

		internal LabelShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			label = new System.Windows.Forms.Label();
			label.AutoSize = false;
			// A click raises a Click action without moving focus.
			label.Click += new EventHandler(Label_Click);
		}

		internal override Control GetControl()
		{
			return label;
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(true, true, false);
		}

		private void Label_Click(object sender, EventArgs e)
		{
			RaiseShapeAction(ShapeActionType.Click);
		}
	}

	internal class ListBoxShape : FormControlShape
	{
		System.Windows.Forms.ListBox listBox;
		bool isIndexSyncNeeded;
		int listIndex;

		internal ListBoxShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			listBox = new System.Windows.Forms.ListBox();
			listBox.AutoSize = false;

			listBox.IntegralHeight = false;
			// The vertical scroll bar stays shown even when every item fits.
			listBox.ScrollAlwaysVisible = true;
			isIndexSyncNeeded = true; // indicated control should sync to model's ListIndex
		}

		internal override Control GetControl()
		{
			return listBox;
		}

		internal override bool IsOpen()
		{
			// Always open, so the mouse wheel scrolls this list and never the sheet view.
			return true;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			listIndex = GetListIndex();
			listBox.SelectedIndexChanged += new System.EventHandler(listBox_SelectedIndexChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(false, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateList();
		}

		/// <summary>
		/// Same sync pattern as ComboBoxShape.UpdateList, without a drop-down line count.
		/// </summary>
		private void UpdateList()
		{
			isIndexSyncNeeded = false;
			try
			{
				string[] list = GetControlFormat().List;
				if (!CommonHelpers.AreStringListsEqual(list, listBox.Items))
				{
					listBox.BeginUpdate();
					listBox.Items.Clear();
					listBox.Items.AddRange(list);
					listBox.EndUpdate();
				}

				int toIndex = GetListIndex();
				if (listBox.SelectedIndex != toIndex)
					listBox.SelectedIndex = toIndex;
			}
			finally
			{
				isIndexSyncNeeded = true;
			}
		}

		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int toIndex = listBox.SelectedIndex;

			// The model is written only for user selections; the action is raised for any change
			// of index, including one made by UpdateList.
			if (isIndexSyncNeeded)
				SetListIndex(toIndex);

			if (listIndex != toIndex)
			{
				listIndex = toIndex;
				RaiseShapeAction(ShapeActionType.SelectedIndexChanged);
			}
		}
	}

	internal class OptionButtonShape : FormControlShape
	{
		System.Windows.Forms.RadioButton radioButton;

		internal OptionButtonShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			radioButton = new System.Windows.Forms.RadioButton();
			radioButton.AutoSize = false;
		}

		internal override Control GetControl()
		{
			return radioButton;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			radioButton.CheckedChanged += new EventHandler(radioButton_CheckedChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(true, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateCheckState();
		}

		private void UpdateCheckState()
		{
		}

		private void radioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Raised for every CheckedChanged, so both checking and unchecking report a
			// CheckStateChanged action.
			RaiseShapeAction(ShapeActionType.CheckStateChanged);

			RefocusEditorIfNecessary();
		}
	}

	internal class ScrollBarShape : FormControlShape
	{
		System.Windows.Forms.ScrollBar scrollBar;
		bool valueChanged;
		double scrollBarValue;
		/// <summary>
		/// Error posted through HandleError, held until the next EndScroll reports it.
		/// </summary>
		Exception endScrollException;

		internal ScrollBarShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			// Always a vertical scroll bar, whatever the shape's proportions.
			scrollBar = new System.Windows.Forms.VScrollBar();
			// True whenever UpdateValue is not running, so user changes are written to the model.
			valueChanged = true;
		}

		internal override Control GetControl()
		{
			return scrollBar;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			scrollBarValue = GetValue();
			scrollBar.Scroll += new ScrollEventHandler(scrollBar_Scroll);
			scrollBar.ValueChanged += new EventHandler(scrollBar_ValueChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateValue();
		}

		private void UpdateValue()
		{
			valueChanged = false;
			try
			{
				// Each model value is truncated to int.
				int max = (int)GetMax();
				int min = (int)GetMin();
				int smallChange = (int)GetSmallChange();
				int largeChange = (int)GetLargeChange();

				// in Excel, though the docs say the range is MIN-MAX, 
				// the actual range set is MIN-(MAX+PAGE-1), or in this 
				// case matching the VB way: Max = MAX - 1 + Page.
				max += largeChange - 1;

				// Example: min 0, max 100, page 10 gives Maximum 109; a Windows Forms scroll bar
				// tops out at Maximum - LargeChange + 1, which is 100 again.
				if (scrollBar.Maximum != max)
					scrollBar.Maximum = max;

				if (scrollBar.Minimum != min)
					scrollBar.Minimum = min;

				if (scrollBar.SmallChange != smallChange)
					scrollBar.SmallChange = smallChange;

				if (scrollBar.LargeChange != largeChange)
					scrollBar.LargeChange = largeChange;

				int toValue = (int)GetValue();
				// The ScrollBar setter throws ArgumentOutOfRangeException if the model value lies
				// outside Minimum..Maximum; the finally block still restores valueChanged.
				if (scrollBar.Value != toValue)
					scrollBar.Value = toValue;
			}
			finally
			{
				valueChanged = true;
			}
		}

		internal override void HandleError(Exception postedException)
		{
			endScrollException = postedException;
		}

		private void scrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			ScrollEventType sce = e.Type;

			// Only the end of a scroll triggers recalculation, and a stored error is reported once
			// and then cleared.
			if (sce == ScrollEventType.EndScroll)
			{
				RecalculateSafely();

				if (endScrollException != null)
				{
					ReportError(endScrollException);
					endScrollException = null;
				}
			}
		}

		private void scrollBar_ValueChanged(object sender, EventArgs e)
		{
			double toValue = scrollBar.Value;

			// User changes are written to the model; the ValueChanged action fires for any new
			// value, including one set by UpdateValue.
			if (valueChanged)
				SetValue(toValue);

			if (scrollBarValue != toValue)
			{
				scrollBarValue = toValue;
				RaiseShapeAction(ShapeActionType.ValueChanged);
			}
		}
	}

	internal class SpinnerShape : FormControlShape
	{
		System.Windows.Forms.NumericUpDown num;
		/// <summary>
		/// Defaults to false and is first set true at the end of UpdateValue, so changes before the
		/// first Grid update are neither written nor reported.
		/// </summary>
		bool valueChanged;
		double spinnerValue;

		internal SpinnerShape(ShapeEditorBase editor, ShapeBase.ShapeContainer container, int zOrder)
			: base(editor, container, zOrder)
		{
			num = new System.Windows.Forms.NumericUpDown();
			num.AutoSize = false;
		}

		internal override Control GetControl()
		{
			return num;
		}

		internal override int GetPreferredHeight()
		{
			return num.PreferredHeight;
		}

		internal override void Bind(IShape shape)
		{
			base.Bind(shape);

			spinnerValue = GetValue();
			num.ValueChanged += new EventHandler(num_ValueChanged);
		}

		internal override void ApplyFlags(RenderContext context, ViewFlags flags)
		{
			base.ApplyFlags(context, flags);

			if ((flags & ViewFlags.Ruler) != 0)
				ApplyTextFormat(false, true, false);

			if ((flags & ViewFlags.Grid) != 0)
				UpdateValue();
		}

		private void UpdateValue()
		{
			valueChanged = false;
			try
			{
				// Model doubles are converted to decimal; Maximum is updated before Minimum.
				decimal max = (decimal)GetMax();
				if (num.Maximum != max)
					num.Maximum = max;

				decimal min = (decimal)GetMin();
				if (num.Minimum != min)
					num.Minimum = min;

				decimal increment = (decimal)GetSmallChange();
				if (num.Increment != increment)
					num.Increment = increment;

				decimal value = (decimal)GetValue();
				// NumericUpDown throws ArgumentOutOfRangeException for a value outside
				// Minimum..Maximum; the finally block still restores valueChanged.
				if (num.Value != value)
					num.Value = value;
			}
			finally
			{
				valueChanged = true;
			}
		}

		private void num_ValueChanged(object sender, EventArgs e)
		{
			// Unlike the other value controls, the whole handler is skipped during UpdateValue, so
			// changes made from the model raise no action.
			if (valueChanged)
			{
				double toValue = (double)num.Value;
				SetValue(toValue);
				if (spinnerValue != toValue)
				{
					spinnerValue = toValue;
					RaiseShapeAction(ShapeActionType.ValueChanged);

					RefocusEditorIfNecessary();
				}
			}
		}
	}
}
