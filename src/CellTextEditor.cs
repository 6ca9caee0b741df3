/*
 * Edits a cell's text in place by placing a borderless multiline text box, hosted in a child
 * control, over the cell in the workbook view. The outer editor adds the control to the view when
 * a session is set, shows it, and keeps the text box and edit source in step through ApplyChange.
 * The inner text box forwards keys, key presses, mouse clicks and wheel input to the owner, and
 * sends a snapshot of its text on each change. Each text change reruns LayoutText in grow-only
 * mode. That sizes the control to the merged cell, widens or deepens it over neighbouring cells
 * and rows when the text does not fit, and clips it to the visible pane.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Implement support for editing cell text in place.
/// </summary>
internal class CellTextEditor : CellEditor
{
	#region Class EditorControl

	/// <summary>
	/// Child control that frames the text box; its bounds are the visible edit area, and the text
	/// box may sit at a negative offset inside it so the frame clips it.
	/// </summary>
	internal class EditorControl : Control
	{
		/// <summary>
		/// Builds a double-buffered, user-painted frame, adds the text box and ends hidden with
		/// zero bounds through ResetLayout, so nothing shows until Show runs.
		/// </summary>
		internal EditorControl(CellTextEditor editor)
		{
			this.editor = editor;

			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			this.SuspendLayout();
			this.Cursor = Cursors.IBeam;
			this.DoubleBuffered = true;

			// Clear the Margin and Padding since this Control is expected to
			// be located with no space around the text box.
			this.Margin = new Padding(0);
			this.Padding = new Padding(0);

			textBox = new CellEditorTextBox(this);
			textBox.BorderStyle = BorderStyle.None;
			textBox.Margin = new Padding(0);
			textBox.Padding = new Padding(0);
			// Multiline is needed so the box can be sized over several rows and hold the line
			// breaks that InsertLineBreak writes.
			textBox.Multiline = true;
			this.Controls.Add(textBox);
			this.ResumeLayout(false);
			ResetLayout();
		}

		internal CellEditorTextBox GetTextBox()
		{
			return textBox;
		}

		/// <summary>
		/// Disposes the text box and clears the field, so a later Dispose call skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && textBox != null)
			{
				textBox.Dispose();
				this.textBox = null;
			}
			base.Dispose(disposing);
		}


		#region Internal Methods

		/// <summary>
		/// Hides the frame, collapses it to zero bounds and clears the text box's text and font;
		/// Show reverses this.
		/// </summary>
		internal void ResetLayout()
		{
			Visible = false;
			HideX();
			textBox.Reset();
		}

		/// <summary>
		/// SetBounds is called only when the bounds are not already empty, so repeated hides cause
		/// no further layout work.
		/// </summary>
		void HideX()
		{
			if (!Bounds.IsEmpty)
				SetBounds(0, 0, 0, 0);
		}

		/// <summary>
		/// Positions the frame over the merged area of the target cell and places the text box
		/// inside it by the cell's alignment. With growOnly true, as from text changes, a frame
		/// with a size keeps at least its current left, top and right edges, so typing never
		/// shrinks it sideways.
		/// </summary>
		internal void LayoutText(bool growOnly)
		{
			// Returns at once when HasState is false, which also stops text-change notifications
			// from re-entering layout.
			if (!EditManager.HasState())
				return;
			// A hidden frame is only collapsed to zero bounds, not laid out.
			if (!Visible)
			{
				HideX();
				return;
			}

			// LockHost and UnlockHost bracket the layout work, and the finally block ensures the
			// closing call runs even on early returns.
			EditManager.LockHost();
			try
			{
				CellEditor.RangeEditor target = EditFontBase;
				SheetContext sheet = target.GetCellOwner();
				SpreadsheetGear.IRange mergeArea = target.GetTargetCell().MergeArea;
				CellHitInfo hitInfo = sheet.LayoutPanes().SelectPane(mergeArea.Row, mergeArea.Column, ScrollAlignment.const_2, true);
				GridLayout layout = hitInfo.GetRangeView();
				// address is changed in place by later steps, which move its top, bottom and
				// column edges and then measure it again.
				CellRange address = RangeHelper.ToCellRect(mergeArea);

				// Only the top-left cell of the merged area is tested; when it is out of the pane,
				// the frame is collapsed.
				if (!layout.IsVisible(address.Top(), address.FirstColumn(), address.Top(), address.FirstColumn()))
				{
					HideX();
					return;
				}

				// The four intended edges start as the pixel bounds of the merged area and are
				// then widened, clipped and shifted below.
				IntRectangle areaLayoutRegion = layout.GetRangeBounds(address, true);
				int intendedX = areaLayoutRegion.GetX();
				int intendedY = areaLayoutRegion.GetY();
				int intendedRight = areaLayoutRegion.GetRight();
				int intendedBottom = areaLayoutRegion.GetBottom();

				// While growing, keep at least the current bounds of the control.
				const int minWidthInPixels = 1;
				const int minHeightInPixels = 1;
				if (growOnly)
				{
					if (!Size.IsEmpty)
					{
						// Subtracting one undoes the one pixel added to X and Y before SetBounds,
						// so the old left and top are recovered: a frame at X 101 gives back 100.
						intendedX = System.Math.Min(intendedX, Location.X - minWidthInPixels);
						intendedY = System.Math.Min(intendedY, Location.Y - minHeightInPixels);
						intendedRight = System.Math.Max(intendedRight, Right);
					}
				}
				SpreadsheetGear.HAlign halign;
				SpreadsheetGear.VAlign valign;
				bool wrapText;
				target.GetAlignment(out halign, out valign, out wrapText);

				// While GetOwner reports suspended, the text is laid out left aligned whatever the
				// cell format says.
				if (EditManager.GetOwner().IsSuspended())
					halign = SpreadsheetGear.HAlign.Left;

				// Clip limits: wrapped text may not extend left of the cell, and its right limit
				// is the cell's own right edge. Unwrapped text may run to the layout's edges, with
				// the right edge also capped by the hit info value and the bottom by
				// GetViewportBottomEdge.
				int clippedIntendedX = wrapText ? intendedX : layout.GetLeft();
				int clippedIntendedY = layout.GetTop();

				int clippedIntendedRight = System.Math.Min(wrapText ? intendedRight : layout.GetRight(), hitInfo.GetViewportLastRow());
				int clippedIntendedBottom = System.Math.Min(layout.GetBottom(), hitInfo.GetViewportBottomEdge());

				// Clamp the cell rectangle to the clip limits.
				intendedX = System.Math.Max(intendedX, clippedIntendedX);
				intendedY = System.Math.Max(intendedY, clippedIntendedY);
				intendedRight = System.Math.Min(intendedRight, clippedIntendedRight);
				intendedBottom = System.Math.Min(intendedBottom, clippedIntendedBottom);

				// middleX is the cell centre after clamping; centred text grows symmetrically
				// about it further down.
				int middleX = (intendedX + intendedRight) / 2;

				int textBoxX, textBoxY, textBoxWidth, textBoxHeight;

				switch (halign)
				{
					// Centred: widen equally on both sides by the smaller free space. Example: a
					// cell from 100 to 200 with clip limits 0 and 350 leaves free space of 100 and
					// 150, so the box spans 0 to 300, at textBoxX -100 and width 300, still
					// centred on 150.
					case SpreadsheetGear.HAlign.Center:
						int leftWidth = intendedX - clippedIntendedX;
						int rightWidth = clippedIntendedRight - intendedRight;
						int tempWidth = System.Math.Min(leftWidth, rightWidth);
						clippedIntendedX = intendedX - tempWidth;
						clippedIntendedRight = intendedRight + tempWidth;
						textBoxX = clippedIntendedX - intendedX;
						textBoxWidth = clippedIntendedRight - clippedIntendedX;
						textBox.TextAlign = HorizontalAlignment.Center;
						break;
					// Right: the box starts at the left clip edge and ends at the cell's right
					// edge, so right-aligned text can run left; textBoxX is zero or negative.
					case SpreadsheetGear.HAlign.Right:
						textBoxX = clippedIntendedX - intendedX;
						textBoxWidth = intendedRight - clippedIntendedX;
						textBox.TextAlign = HorizontalAlignment.Right;
						break;
					// Left and all other values: the box starts at the cell's left edge and runs
					// to the right clip edge.
					default:
						textBoxX = 0;
						textBoxWidth = clippedIntendedRight - intendedX - textBoxX;
						textBox.TextAlign = HorizontalAlignment.Left;
						break;
				}

				// Vertical placement uses the single-line height measured in ApplyStyle. Example:
				// a 40 pixel cell and a 20 pixel line give textBoxY 10 when centred and 19 at the
				// bottom; in every case the height runs to the bottom clip edge.
				int textBoxPreferredHeight = textBox.GetPreferredHeight();
				switch (valign)
				{
					case SpreadsheetGear.VAlign.Center:
						textBoxY = (intendedBottom - intendedY - textBoxPreferredHeight) / 2;
						textBoxHeight = clippedIntendedBottom - intendedY - textBoxY;
						break;
					case SpreadsheetGear.VAlign.Bottom:
						textBoxY = intendedBottom - intendedY - textBoxPreferredHeight - 1;
						textBoxHeight = clippedIntendedBottom - intendedY - textBoxY;
						break;
					default:
						textBoxY = 0;
						textBoxHeight = clippedIntendedBottom - intendedY - textBoxY;
						break;
				}

				textBox.Width = textBoxWidth;
				textBox.Height = textBoxHeight;
				// Text height is the number of lines times the line height, so three lines at 15
				// pixels give 45; the last line index is taken from the position after the final
				// character.
				int lastLine = textBox.GetLineFromCharIndex(textBox.TextLength);
				int textPreferredWidth = textBox.PreferredSize.Width;
				int textHeight = (lastLine + 1) * textBoxPreferredHeight;

				if (wrapText)
				{
					// Wrapped text that would pass the cell bottom is moved up by the overflow,
					// but never above the frame's top.
					int textBoxRequiredExtentY = intendedY + textBoxY + textHeight;
					if (intendedBottom < textBoxRequiredExtentY)
						textBoxY -= textBoxRequiredExtentY - intendedBottom;
					textBoxY = System.Math.Max(textBoxY, 0);
				}
				else
				{
					// Unwrapped text placed above the cell top, where textBoxY is negative, pulls
					// the area's top up to the row holding that pixel. Example: cell top 100 and
					// textBoxY -10 in a row starting at 80 give textBoxY 10 and intendedY 80, so
					// the text keeps its screen position.
					int intendedYWithTextBoxY = intendedY + textBoxY;
					if (intendedY > intendedYWithTextBoxY)
					{
						CellPosition intendedYWithTextBoxYPoint = layout.GetCellAt(intendedX, intendedYWithTextBoxY);
						address.Top(intendedYWithTextBoxYPoint.Row());

						IntRectangle clippedAreaLayoutRegion = layout.GetRangeBounds(address, true);
						int moreThanNeeded = intendedY - clippedAreaLayoutRegion.GetY();
						textBoxY += moreThanNeeded;
						intendedY = clippedAreaLayoutRegion.GetY();
						intendedBottom = clippedAreaLayoutRegion.GetBottom();
					}
				}

				// When the text still reaches below the area, the bottom is extended to the row
				// under the text's last pixel and the area is measured again.
				int textBoxY2Pixels = intendedY + textBoxY + textHeight;
				if (intendedBottom < textBoxY2Pixels)
				{
					CellPosition intendedBottomPoint = layout.GetCellAt(intendedX, textBoxY2Pixels);
					address.Bottom(intendedBottomPoint.Row());

					IntRectangle clippedAreaLayoutRegion = layout.GetRangeBounds(address, true);
					intendedY = clippedAreaLayoutRegion.GetY();
					intendedBottom = clippedAreaLayoutRegion.GetBottom();
				}

				// Extend the edit area over neighbouring cells when the text does not fit.
				if (!wrapText)
				{
					switch (halign)
					{
						case SpreadsheetGear.HAlign.Center:
							// Centred text grows to the columns under both ends of its preferred
							// width. It is then trimmed back to equal halves about middleX within
							// the clip limits, and textBoxX is recomputed against the new left
							// edge.
							int halfWidth = textPreferredWidth / 2;
							int leftPixel = middleX - halfWidth;
							int rightPixel2 = middleX + halfWidth;
							if (intendedX > leftPixel || intendedRight < rightPixel2)
							{
								CellPosition minPoint = layout.GetCellAt(leftPixel, intendedY);
								CellPosition maxPoint = layout.GetCellAt(rightPixel2, intendedY);
								address.FirstColumn(minPoint.Column());
								address.LastColumn(maxPoint.Column());
								IntRectangle areaLayoutRegion2 = layout.GetRangeBounds(address, true);
								int translationX1 = System.Math.Max(areaLayoutRegion2.GetX(), clippedIntendedX);
								int translationX2 = System.Math.Min(areaLayoutRegion2.GetRight(), clippedIntendedRight);
								int leftWidth2 = middleX - translationX1;
								int rightWidth2 = translationX2 - middleX;
								int min = System.Math.Min(leftWidth2, rightWidth2);
								intendedX = middleX - min;
								intendedRight = middleX + min;
								textBoxX = clippedIntendedX - intendedX;
							}
							break;
						case SpreadsheetGear.HAlign.Right:
							// Right-aligned text moves the first column left, to the column under
							// the left end of its preferred width.
							int leftPixel2 = intendedRight - textPreferredWidth;
							if (intendedX > leftPixel2)
							{
								address.FirstColumn(layout.GetCellAt(leftPixel2, intendedY).Column());
								IntRectangle areaLayoutRegionX = layout.GetRangeBounds(address, true);
								intendedX = areaLayoutRegionX.GetX();
								intendedRight = areaLayoutRegionX.GetRight();
								textBoxX = clippedIntendedX - intendedX;
							}
							break;
						default:
							// Left-aligned text moves the last column right, to the column under
							// the right end of its preferred width; textBoxX is left as it is.
							int rightPixel = intendedX + textPreferredWidth;
							if (intendedRight < rightPixel)
							{
								CellPosition maxPoint = layout.GetCellAt(rightPixel, intendedY);
								address.LastColumn(maxPoint.Column());
								IntRectangle areaLayoutRegion1 = layout.GetRangeBounds(address, true);
								intendedX = areaLayoutRegion1.GetX();
								intendedRight = areaLayoutRegion1.GetRight();
							}
							break;
					}
				}

				textBox.Location = new Point(textBoxX, textBoxY);

				// Clip once more, then step one pixel in from the left and top edges, matching the
				// minus one used when growing.
				intendedX = System.Math.Max(intendedX, clippedIntendedX) + minWidthInPixels;
				intendedY = System.Math.Max(intendedY, clippedIntendedY) + minHeightInPixels;
				intendedRight = System.Math.Min(intendedRight, clippedIntendedRight);
				intendedBottom = System.Math.Min(intendedBottom, clippedIntendedBottom);

				// Note that Control bounds are the text area, but don't include the grid lines,
				// so these bounds are used to create the graphical effect of editing the cell's text in place.
				this.SetBounds(intendedX, intendedY, intendedRight - intendedX, intendedBottom - intendedY);
			}
			finally
			{
				EditManager.UnlockHost();
			}
		}

		/// <summary>
		/// Focus on the frame is passed straight to the text box.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			this.textBox.Focus();
		}

		/// <summary>
		/// A click on the frame outside the text box focuses the frame, which then hands focus to
		/// the text box.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			this.Focus();
		}

		/// <summary>
		/// The base is not called; the wheel event goes to the workbook view instead of this
		/// control.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			EditManager.ForwardMouseWheel(e);
		}

		/// <summary>
		/// Order matters: ApplyStyle sets the font and measures the line height that LayoutText
		/// uses, and the frame must be visible before LayoutText, which otherwise only collapses
		/// it.
		/// </summary>
		internal new void Show()
		{
			this.textBox.ApplyStyle();
			HideX();
			Visible = true;
			LayoutText(false);
			this.textBox.Focus();
		}

		CellTextEditor EditManager
		{
			get { return this.editor; }
		}

		CellEditor.RangeEditor EditFontBase
		{
			get { return EditManager.GetRangeEditor(); }
		}

		#endregion

		#region Class CellEditorTextBox

		/// <summary>
		/// Derived from standard .NET TextBox so that the keyboard input is forwarded to the edit controller when the editbox has the focus.
		/// </summary>
		internal class CellEditorTextBox : TextBox, ISynchronizedInvoke, ITextEditor
		{
			#region  Constructors

			internal CellEditorTextBox(EditorControl parentControl)
			{
				this.parentControl = parentControl;
			}

			#endregion

			#region Internal Methods

			/// <summary>
			/// Single-line height recorded by ApplyStyle for the current font; it is zero until
			/// ApplyStyle first runs.
			/// </summary>
			internal int GetPreferredHeight()
			{
				return preferredHeight;
			}

			/// <summary>
			/// Clears the text, bounds and font. The font is switched to the system default before
			/// the clone is disposed, so the box never holds a disposed font.
			/// </summary>
			internal void Reset()
			{
				this.Text = "";
				this.ClearBounds();
				if (this.font != null)
				{
					this.Font = System.Drawing.SystemFonts.DefaultFont;
					this.font.Dispose();
					this.font = null;
				}
			}

			#endregion

			#region Protected Methods

			/// <summary>
			/// Tab and Enter count as input keys, so they arrive at OnKeyDown instead of being used
			/// for dialog navigation.
			/// </summary>
			protected override bool IsInputKey(Keys keyData)
			{
				if (keyData == Keys.Tab)
					return true;
				if (keyData == Keys.Enter)
					return true;
				return base.IsInputKey(keyData);
			}

			/// <summary>
			/// The base is not called, so this box's GotFocus event is not raised.
			/// </summary>
			protected override void OnGotFocus(EventArgs e)
			{
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				OptionsState keyData = ControlHelper.ToOptionsState(e);
				// Let the edit controller go first in case it wants to process this KeyDown,
				// and then after that we'll let the base do its thing.
				EditManager.GetOwner().AddKeyHandler(this, keyData);
				// ApplyOptionsState writes the owner's result back into e, so a key the owner
				// handled skips the base TextBox.
				ControlHelper.ApplyOptionsState(e, keyData);
				if (!e.Handled)
					base.OnKeyDown(e);
			}

			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				TextState keyPressEvent = ControlHelper.ToTextState(e);
				// Let the edit controller go first in case it wants to process this KeyPress,
				// and then after that we'll let the base do its thing.
				EditManager.GetOwner().AddMouseHandler(this, keyPressEvent);
				// The owner's result is written back into e; a key press the owner handled is not
				// passed to the base.
				ControlHelper.ApplyTextState(e, keyPressEvent);
				if (!e.Handled)
					base.OnKeyPress(e);
			}

			protected override void OnKeyUp(KeyEventArgs e)
			{
				OptionsState keyData = ControlHelper.ToOptionsState(e);
				// Let the edit controller go first in case it wants to process this KeyUp,
				// and then after that we'll let the base do its thing.
				EditManager.GetOwner().AddKeyUpHandler(this, keyData);
				ControlHelper.ApplyOptionsState(e, keyData);
				if (!e.Handled)
					base.OnKeyUp(e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// The base runs first, then the mouse state goes to the owner through
				// HandleEvent4.
				base.OnMouseDown(e);
				EditManager.HandleEvent4(this, ControlHelper.ToMouseState(e));
			}

			protected override void OnMouseWheel(MouseEventArgs e)
			{
				EditManager.ForwardMouseWheel(e);
			}

			/// <summary>
			/// Each change regrows the layout before the snapshot goes to the controller, and only
			/// while HasState holds.
			/// </summary>
			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged (e);
				if (EditManager.HasState())
				{
					ParentControl.LayoutText(true);
					EditManager.GetOwner().AddSnapshotHandler(this, CreateSnapshot());
				}
			}

			#endregion


			#region Internal Methods

			/// <summary>
			/// Styles the box from the target cell. Fill and font colours go on both box and frame,
			/// a clone of the renderer's font becomes this box's own font (Reset disposes it), and
			/// then the line height and text are set. Setting the text last means TextChanged
			/// handling sees the final font and height.
			/// </summary>
			internal void ApplyStyle()
			{
				ClearBounds();
				CellEditor.RangeEditor target = ParentControl.EditFontBase;
				this.BackColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(target.GetFillColor());
				ParentControl.BackColor = this.BackColor;
				this.ForeColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(target.GetFontColor());
				GdiRenderer renderer = target.BeginUpdate() as GdiRenderer;
				try
				{
					System.Drawing.Font gdipFont = renderer.GetFont(target.GetFormat());
					font = (System.Drawing.Font)gdipFont.Clone();
					this.Font = font;
				}
				finally
				{
					target.EndUpdate();
				}

				// PreferredHeight depends on the font, so it is read only after the font is set.
				preferredHeight = this.PreferredHeight;
				SetContent(target.GetChange());
			}

			/// <summary>
			/// Creates a snapshot of the current text of the text box.
			/// </summary>
			EditSnapshot CreateSnapshot()
			{
				return ParentControl.EditFontBase.GetChange().CreateNamed(this.Text, false);
			}

			void ClearBounds()
			{
				if (!this.Bounds.IsEmpty)
					this.SetBounds(0, 0, 0, 0);
			}

			/// <summary>
			/// Replaces the text. For a restored snapshot it also sets the caret, where -1 means
			/// the end of the text: for "abc" the caret goes to 3.
			/// </summary>
			void SetContent(EditSnapshot snapshot)
			{
				string @string = snapshot.get_Content();
				this.Text = @string;
				if (snapshot.IsRestored())
				{
					int start = snapshot.CaretOffset();
					if (start == -1)
						start = @string.Length;
					this.Select(start, 0);
				}
			}

			#endregion

			#region Private Methods

			CellTextEditor EditManager
			{
				get { return ParentControl.EditManager; }
			}

			EditorControl ParentControl
			{
				get { return parentControl; }
			}

			#endregion

			#region ISynchronizedInvoke Members

			bool ISynchronizedInvoke.ContainsFocus()
			{
				return this.ContainsFocus;
			}

			bool ISynchronizedInvoke.IsFocused()
			{
				return this.Focused;
			}

			bool ISynchronizedInvoke.InvokeRequired
			{
				get { return false; }
			}

			FloatPoint2 ISynchronizedInvoke.GetLocation()
			{
				return FloatPoint2.Empty;
			}

			void ISynchronizedInvoke.SetLocation(FloatPoint2 point)
			{
			}

			void ISynchronizedInvoke.BeginInvoke(Delegate method, object[] args)
			{
			}

			void ISynchronizedInvoke.Focus()
			{
				this.Focus();
			}

			#endregion

			#region ITextEditor Members

			bool ITextEditor.IsFontSet()
			{
				return false;
			}

			SpreadsheetGear.IFont ITextEditor.GetFont()
			{
				return null;
			}

			int ITextEditor.SelectionLength
			{
				get { return this.SelectionLength; }
			}

			int ITextEditor.SelectionStart
			{
				get { return this.SelectionStart; }
			}

			/// <summary>
			/// Replaces the selection with CR LF, the line break a multiline TextBox uses.
			/// </summary>
			void ITextEditor.InsertLineBreak()
			{
				this.SelectedText = "\r\n";
			}

			void ITextEditor.Cut()
			{
				this.Cut();
			}

			void ITextEditor.Copy()
			{
				this.Copy();
			}

			void ITextEditor.Paste()
			{
				base.Paste();
			}

			void ITextEditor.MoveCaretToEnd()
			{
				this.Select(this.Text.Length, 0);
			}

			void ITextEditor.Select(int start, int length)
			{
				this.Select(start, length);
			}

			/// <summary>
			/// Snapshots from the controller go through SetContent, so a restored one also places
			/// the caret.
			/// </summary>
			void ITextEditor.ApplySnapshot(EditSnapshot snapshot)
			{
				SetContent(snapshot);
			}

			#endregion

			#region Fields

			EditorControl parentControl;
			/// <summary>
			/// Clone owned by this box; Reset disposes it.
			/// </summary>
			System.Drawing.Font font;
			int preferredHeight;

			#endregion
		}

		#endregion

		#region Fields

		CellEditorTextBox textBox;
		CellTextEditor editor;

		#endregion
	}

	#endregion

	#region Constructors

	/// <summary>
	/// The frame is created once per editor; SetSession adds it to the view, End removes it and
	/// Close disposes it.
	/// </summary>
	internal CellTextEditor(CellEditController controller) : base(controller)
	{
		control = new EditorControl(this);
	}

	#endregion

	#region Internal Properties

	internal WorkbookView GetWorkbookView()
	{
		return (WorkbookView)this.GetHost();
	}

	#endregion

	#region Protected Properties
	/// <summary>
	/// While IsRecalculating is true, the edit source's text editor is returned; otherwise the
	/// in-cell text box is.
	/// </summary>
	internal override ITextEditor GetStyle()
	{
		if (IsRecalculating())
			return GetEditSource().GetTextEditor();
		return EditorTextBox;
	}
	#endregion

	#region Public Properties

	internal WorkbookView GetWorkbookControl()
	{
		return (WorkbookView)this.GetHostView();
	}

	#endregion

	#region Internal Methods
	internal override LoadStage GetCapabilities()
	{
		return LoadStage.Middle;
	}

	/// <summary>
	/// Visibility follows IsSameSheet and is assigned only when it changes; relayout runs
	/// LayoutText without the grow-only rule.
	/// </summary>
	internal override void UpdateControl(bool relayout)
	{
		if (this.control.Visible != IsSameSheet())
			this.control.Visible = IsSameSheet();
		if (relayout)
			this.control.LayoutText(false);
	}

	internal override void SetSession(EditSession.EditSessionState state)
	{
		base.SetSession(state);
		GetWorkbookControl().Controls.Add(control);
	}

	/// <summary>
	/// The control leaves the view before the base ends the session.
	/// </summary>
	internal override void End()
	{
		GetWorkbookControl().Controls.Remove(control);
		base.End();
	}

	internal override void Close()
	{
		// The workbook context is looked up before base.Close runs, because afterwards it
		// may no longer be reachable.
		WorkbookSetContext workbookSetContext = GetBookView();
		WorkbookContext workbookContext = (workbookSetContext != null) ? workbookSetContext.GetWorkbookSetExtension() : null;
		base.Close();
		if (this.control != null)
		{
			if (workbookContext != null)
				workbookContext.BeginNestedCall();
			// The disposal of the control runs as a nested call, and the closing call
			// runs even if Dispose throws.
			try
			{
				this.control.Dispose();
			}
			finally
			{
				if (workbookContext != null)
					workbookContext.EndNestedCall();
			}
			this.control = null;
		}
	}

	internal override void ResetControl()
	{
		// The frame is cleared before the base reset runs.
		this.control.ResetLayout();
		base.ResetControl();
	}

	internal override void HandleEvent2(object sender, TextState e)
	{
		// Tab, LF and CR characters are marked through WriteActive(true) and return without
		// reaching the base handler.
		switch (e.FirstChar())
		{
			case '\t':	// Tab.
			case '\n':	// LF.
			case '\r':	// CR.
				e.WriteActive(true);
				return;
		}

		base.HandleEvent2(sender, e);
	}

	/// <summary>
	/// Forwards the given mouse wheel event to the WorkbookView.
	/// </summary>
	internal void ForwardMouseWheel(MouseEventArgs e)
	{
		GetWorkbookView().HandleMouseWheel(e);
	}

	/// <summary>
	/// Only a snapshot that cannot merge with the current change is stored. The stored change is
	/// then written to the in-cell box and, while editing, to the edit source, but not to a sender
	/// that already holds that exact instance. Rewriting that sender's text would raise TextChanged
	/// and send yet another snapshot.
	/// </summary>
	internal override void ApplyChange(object sender, EditSnapshot text)
	{
		if (!GetSession().GetChange().CanMergeWith(text))
		{
			GetSession().SetChange(text);
			EditSnapshot current = GetSession().GetChange();

			if (sender != EditorTextBox || !ReferenceEquals(current, text))
				EditorTextBox.ApplySnapshot(current);

			if (IsEditing())
			{
				if (!IsSourceOf(sender) || !ReferenceEquals(current, text))
					GetEditSource().ApplySnapshot(current);
			}
		}
	}

	/// <summary>
	/// The base shows first, then the frame is styled and laid out; while editing, the edit source
	/// also gets the current change.
	/// </summary>
	internal override void Show()
	{
		base.Show();
		this.control.Show();
		if (IsEditing())
		{
			GetEditSource().ApplySnapshot(GetSession().GetChange());
		}
	}
	#endregion

	#region Methods

	ITextEditor EditorTextBox
	{
		get { return control.GetTextBox(); }
	}

	#endregion

	#region Fields

	EditorControl	control;
	#endregion
}
