/*
 * Edits a shape's text in place with a borderless multiline text box inside a child control added
 * to the workbook view. Placement comes from the shape context: LayoutText asks it for a layout
 * snapshot holding the frame bounds, the text bounds and the horizontal alignment. The text box
 * forwards key and wheel input to the owner. Once ApplyStyle has loaded the initial text, each
 * text change sends a snapshot and raises a TextChanged shape action. ApplyChange stores snapshots
 * from other sources when they cannot merge with the current change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Implements in-place editing of the text of a shape.
/// </summary>
internal class ShapeTextEditor : ShapeEditor
{
	#region Class EditorControl

	/// <summary>
	/// Frame control whose bounds come from the shape layout; the text box sits inside it at the
	/// text bounds.
	/// </summary>
	internal class EditorControl : Control
	{
		#region Constructors

		/// <summary>
		/// Builds the frame and text box and ends hidden with zero bounds, so nothing shows until
		/// Show runs.
		/// </summary>
		internal EditorControl(ShapeTextEditor editManager)
		{
			this.editManager = editManager;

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

			textBox = new ShapeEditorTextBox(this);
			textBox.BorderStyle = BorderStyle.None;
			textBox.Margin = new Padding(0);
			textBox.Padding = new Padding(0);
			textBox.Multiline = true;
			this.Controls.Add(textBox);
			this.ResumeLayout(false);
			ResetLayout();
		}

		internal ShapeEditorTextBox GetTextBox()
		{
			return textBox;
		}

		/// <summary>
		/// Disposes the text box once; clearing the field makes later calls skip it.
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

		#endregion

		#region Internal Methods

		/// <summary>
		/// Hides and collapses the frame and clears the text box, which also turns off its change
		/// notifications.
		/// </summary>
		internal void ResetLayout()
		{
			Visible = false;
			HideX();
			textBox.Reset();
		}

		void HideX()
		{
			if (!Bounds.IsEmpty)
				SetBounds(0, 0, 0, 0);
		}

		/// <summary>
		/// Returns at once when HasState is false. ApplyLayout receives the current visibility, so
		/// layout also runs for a hidden frame, and both frame and text box take their bounds from
		/// its result.
		/// </summary>
		internal void LayoutText()
		{
			if (!Editor.HasState())
				return;

			EditSnapshot layout = EditTarget.ApplyLayout(Visible, true);
			IntRectangle bounds = layout.GetBounds();
			IntRectangle textBounds = layout.Stamp();
			SpreadsheetGear.HAlign halign = layout.get_HorizontalAlign();
			SetBounds(bounds.GetX(), bounds.GetY(), bounds.GetWidth(), bounds.GetHeight());
			textBox.SetBounds(textBounds.GetX(), textBounds.GetY(), textBounds.GetWidth(), textBounds.GetHeight());

			// Alignment is applied only while visible; HAlign values other than Left, Center and
			// Right leave TextAlign unchanged.
			if (Visible)
			{
				switch (halign)
				{
					case SpreadsheetGear.HAlign.Left:
						this.textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
						break;
					case SpreadsheetGear.HAlign.Center:
						this.textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
						break;
					case SpreadsheetGear.HAlign.Right:
						this.textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						break;
				}
			}
		}

		/// <summary>
		/// Frame focus is passed on to the text box.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			this.textBox.Focus();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			this.Focus();
		}

		/// <summary>
		/// The base is not called; the wheel event goes to the workbook view.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			Editor.ForwardMouseWheel(e);
		}

		/// <summary>
		/// ApplyStyle runs first so font and text are set before layout, and Visible is set before
		/// LayoutText so the alignment is applied.
		/// </summary>
		internal new void Show()
		{
			textBox.ApplyStyle();
			HideX();
			Visible = true;
			LayoutText();
			this.textBox.Focus();
		}
		#endregion

		#region Private Methods

		ShapeTextEditor Editor
		{
			get { return this.editManager; }
		}

		ShapeEditor.ShapeEditContext EditTarget
		{
			get { return Editor.GetShapeContext(); }
		}

		#endregion

		#region Class ShapeEditorTextBox

		/// <summary>
		/// Derived from standard .NET TextBox so that the keyboard input is forwarded to the edit controller when the
		/// editbox has the focus.
		/// </summary>
		internal class ShapeEditorTextBox : TextBox, ISynchronizedInvoke, ITextEditor
		{
			#region Constructors

			internal ShapeEditorTextBox(EditorControl parentControl)
			{
				this.parentControl = parentControl;
			}
			#endregion

			#region Internal Methods

			/// <summary>
			/// notifyTextChanged is cleared first so emptying the text sends no snapshot; the font
			/// is switched to the default before the clone is disposed.
			/// </summary>
			internal void Reset()
			{
				this.notifyTextChanged = false;
				this.Text = "";
				ClearBounds();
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
			/// Only Tab is made an input key here; Enter follows the base TextBox rule.
			/// </summary>
			protected override bool IsInputKey(Keys keyData)
			{
				if (keyData == Keys.Tab)
					return true;
				return base.IsInputKey(keyData);
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				OptionsState keyData = ControlHelper.ToOptionsState(e);
				// Let the edit controller go first in case it wants to process this KeyDown,
				// and then after that we'll let the base do its thing.
				parentControl.Editor.GetOwner().AddKeyHandler(this, keyData);
				// ApplyOptionsState writes the owner's result back into e, so a handled key skips
				// the base TextBox.
				ControlHelper.ApplyOptionsState(e, keyData);
				if (!e.Handled)
					base.OnKeyDown(e);
			}

			protected override void OnKeyUp(KeyEventArgs e)
			{
				OptionsState keyData = ControlHelper.ToOptionsState(e);
				// Let the edit controller go first in case it wants to process this KeyUp,
				// and then after that we'll let the base do its thing.
				parentControl.Editor.GetOwner().AddKeyUpHandler(this, keyData);
				// Same pattern on key up: the owner's result decides whether the base runs.
				ControlHelper.ApplyOptionsState(e, keyData);
				if (!e.Handled)
					base.OnKeyUp(e);
			}

			protected override void OnMouseWheel(MouseEventArgs e)
			{
				parentControl.Editor.ForwardMouseWheel(e);
			}

			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged (e);
				// Nothing is sent until ApplyStyle sets notifyTextChanged, so loading the initial
				// text is not reported as an edit.
				if (this.notifyTextChanged)
				{
					ShapeTextEditor editManager = parentControl.Editor;
					if (editManager.HasState())
					{
						// The snapshot and the TextChanged shape event are bracketed by LockHost
						// and UnlockHost, and the closing call runs even if a handler throws.
						editManager.LockHost();
						try
						{
							editManager.GetOwner().AddSnapshotHandler(this, CreateSnapshot());
							ShapeEditor.ShapeEditContext context = parentControl.EditTarget;
							editManager.GetWorkbookControl().FireShapeAction(context.GetShape(), ShapeActionType.TextChanged, this);
						}
						finally
						{
							editManager.UnlockHost();
						}
					}
				}
			}

			#endregion

			#region Internal Methods

			/// <summary>
			/// Takes colours and a cloned font from the shape context, with renderer use bracketed
			/// by BeginLayout and EndLayout. It then loads the text, puts the caret at its end and
			/// only then turns on change notifications.
			/// </summary>
			internal void ApplyStyle()
			{
				ClearBounds();
				ShapeEditor.ShapeEditContext context = parentControl.EditTarget;
				this.BackColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(context.GetFillColor());
				parentControl.BackColor = this.BackColor;
				this.ForeColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(context.GetFontColor());
				GdiRenderer renderer = context.BeginLayout() as GdiRenderer;
				try
				{
					System.Drawing.Font gdipFont = renderer.GetFont(context.GetFormat());
					font = (System.Drawing.Font) gdipFont.Clone();
					this.Font = font;
				}
				finally
				{
					context.EndLayout();
				}
				string str = context.GetChangeText();
				this.Text = str;
				this.Select(str.Length, 0);
				this.notifyTextChanged = true;
			}

			/// <summary>
			/// Creates a snapshot of the current text of the text box.
			/// </summary>
			EditSnapshot CreateSnapshot()
			{
				return parentControl.EditTarget.GetChange().CreateNamed(this.Text, false);
			}

			void ClearBounds()
			{
				if (!this.Bounds.IsEmpty)
					this.SetBounds(0, 0, 0, 0);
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

			void ISynchronizedInvoke.BeginInvoke(System.Delegate method, object[] args)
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

			void ITextEditor.InsertLineBreak()
			{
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
			/// Sets the text directly; after ApplyStyle has run, this goes through OnTextChanged
			/// like a typed edit.
			/// </summary>
			void ITextEditor.ApplySnapshot(EditSnapshot others)
			{
				this.Text = others.get_Content();
			}

			#endregion

			#region Fields
			EditorControl parentControl;
			System.Drawing.Font font;
			/// <summary>
			/// False between Reset and the end of ApplyStyle; gates OnTextChanged.
			/// </summary>
			bool notifyTextChanged;
			#endregion
		}

		#endregion

		#region Fields

		ShapeTextEditor editManager;
		ShapeEditorTextBox textBox;
		#endregion
	}

	#endregion

	#region Constructors

	/// <summary>
	/// The frame is created once per editor; SetSession adds it to the view, End removes it and
	/// Close disposes it.
	/// </summary>
	internal ShapeTextEditor(CellEditController controller) : base(controller)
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

	internal override ITextEditor GetStyle()
	{
		return control.GetTextBox();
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
	/// Visibility follows IsSameSheet and is assigned only when it changes; relayout reruns
	/// LayoutText.
	/// </summary>
	internal override void UpdateControl(bool relayout)
	{
		if (this.control.Visible != this.IsSameSheet())
			this.control.Visible = this.IsSameSheet();
		if (relayout)
			this.control.LayoutText();
	}

	internal override void SetSession(EditSession.EditSessionState state)
	{
		base.SetSession(state);
		GetWorkbookControl().Controls.Add(control);
	}

	internal override void End()
	{
		// The control leaves the view before the base ends the session.
		GetWorkbookControl().Controls.Remove(control);
		base.End();
	}

	internal override void Close()
	{
		base.Close();
		if (this.control != null)
		{
			this.control.Dispose();
			this.control = null;
		}
	}

	internal override void ResetControl()
	{
		this.control.ResetLayout();
	}

	/// <summary>
	/// Forwards the given mouse wheel event to the WorkbookView.
	/// </summary>
	internal void ForwardMouseWheel(System.Windows.Forms.MouseEventArgs e)
	{
		GetWorkbookView().HandleMouseWheel(e);
	}

	internal override void Show()
	{
		base.Show();
		control.Show();
	}

	/// <summary>
	/// Snapshots from the edit source itself are ignored; others are stored only when they cannot
	/// merge with the current change. The text box itself is not updated here.
	/// </summary>
	internal override void ApplyChange(object sender, EditSnapshot text)
	{
		if (this.IsSourceOf(sender))
			return;

		if (!GetShapeContext().GetChange().CanMergeWith(text))
		{
			this.GetShapeContext().SetChange(text);
		}
	}

	#endregion

	#region Fields
	EditorControl control;
	#endregion
}
