/*
 * Implements the filter drop-down button for a worksheet column. DropDownButtonBase is a
 * self-painted WinForms control that opens a ToolStripDropDown on a mouse press or on the Up, Down
 * or Return key, and learns whether that drop-down is open from the drop-down's Opened and Closed
 * callbacks. AutoFilterButton owns an AutoFilterMenu model and serves as its IMenuBuilder, so the
 * model pushes menu items, value tree nodes and colour pickers into a FilterTreeDropDown. Before
 * each show the drop-down repopulates through Refresh and PopulateItems while holding the
 * workbook-set lock. Clicks, OK and colour choices return to the model through OnItemActivated
 * under the same lock. DropDownHost is a separate drop-down made of a single list box that sizes
 * itself to its strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SpreadsheetGear.Commands;

/// <summary>
/// The IMenuBuilder members all forward to the FilterTreeDropDown that CreateDropDown built, so the
/// model fills that drop-down without touching WinForms types.
/// </summary>
internal class AutoFilterButton : DropDownButtonBase, AutoFilterMenu.IMenuBuilder
{
	/// <summary>
	/// The base constructor has already called CreateDropDown by the time this body runs, so
	/// dropDownControl is set before the model gets this button as its builder.
	/// </summary>
	internal AutoFilterButton(SpreadsheetGear.Shapes.IShape shape) : base(shape.Sheet)
	{
		this.filterMenu = new AutoFilterMenu(this);
		this.filterMenu.Attach(shape);
	}

	internal AutoFilterMenu GetModel()
	{
		return this.filterMenu;
	}

	protected FilterTreeDropDown GetDropDown2()
	{
		return this.dropDownControl;
	}

	/// <summary>
	/// Opening is refused while the edit context has pending notifications or the sheet's contents
	/// are protected; both the mouse path and the key path check this.
	/// </summary>
	protected override bool CanOpen()
	{
		return !this.GetEditContext().HasPendingNotifications() && !this.GetWorksheet().ProtectContents;
	}

	/// <summary>
	/// Keeping the typed reference makes GetDropDown2 and the base's GetDropDown return the same
	/// object.
	/// </summary>
	protected override System.Windows.Forms.ToolStripDropDown CreateDropDown()
	{
		return this.dropDownControl = new FilterTreeDropDown(this);
	}

	/// <summary>
	/// Refresh rebuilds the items from the model before showing. Anchoring at (Width, Height) with
	/// BelowLeft puts the drop-down's top-right corner at the button's bottom-right corner, so it
	/// extends to the left.
	/// </summary>
	protected override void ShowDropDown()
	{
		this.GetDropDown2().Refresh();
		this.GetDropDown().Show(this, new System.Drawing.Point(this.Width, this.Height), ToolStripDropDownDirection.BelowLeft);
	}

	protected override void DrawContent(System.Drawing.Graphics graphics, System.Drawing.Rectangle rect)
	{
		// The rectangle is shrunk by one pixel because DrawRectangle's outline covers width+1 by
		// height+1 pixels and would otherwise be clipped.
		Rectangle dropDownButtonRect = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);

		if(this.IsActive())
			ControlHelper.DrawButtonFace(graphics, dropDownButtonRect);
		else
		{
			graphics.FillRectangle(System.Drawing.SystemBrushes.ButtonFace, dropDownButtonRect);
			graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, dropDownButtonRect);
		}


		Rectangle borderRect = rect;
		Rectangle innerRect = Rectangle.Empty;
		// This path stays null unless a filter is on. The using block at the later line accepts
		// null and then disposes nothing.
		GraphicsPath arrowPath = null;
		if(this.IsColumnFilterOn())
		{
			int x = rect.X;
			int y = rect.Y;
			int w = rect.Width;
			int h = rect.Height;
			int borderRight = rect.Right;
			int borderBottom = rect.Bottom;
			// Worked example for a 16x16 rect at (0,0): w80 = h80 = 12 and w10 = h10 = 1. The
			// small arrow rect becomes (4,5,12,12), in the lower right. The second shape gets
			// (-1,-1,12,12), in the upper left and partly clipped.
			int w80 = w * 80 / 100;
			int h80 = h * 80 / 100;
			int w10 = w * 10 / 100;
			int h10 = h * 10 / 100;
			borderRect = new Rectangle(borderRight - w80 + w10 - 1, borderBottom - h80 + w10, w80, h80);
			innerRect = new Rectangle(x - w10, y - h10, w80, h80);
			// The shape has a full-width top edge that narrows to a thin stem. Its points span
			// -0.5..0.5 around the origin and are scaled into innerRect below.
			PointF[] ptsArrow = new PointF[]
			{
				new PointF(-.5f, -.5f),
				new PointF(.5f, -.5f),
				new PointF(.1f, -.1f),
				new PointF(.1f, .4f),
				new PointF(-.1f, .4f),
				new PointF(-.1f, -.1f),
			};
			arrowPath = new GraphicsPath();
			arrowPath.AddPolygon(ptsArrow);
		}

		using(Brush s = new SolidBrush(SystemColors.ControlText))
		using(GraphicsPath arrowPath2 = new GraphicsPath())
		{
			PointF[] ptsArrow2 = new PointF[]
			{
				new PointF(-.5f, -.25f),
				new PointF(.5f, -.25f),
				new PointF(0f, .25f),
			};
			arrowPath2.AddPolygon(ptsArrow2);
			using(arrowPath)
			{
				// The down arrow always uses borderRect. That is the whole rect when no filter is
				// on, or the shrunken lower-right rect when one is.
				ShapeGeometry.ApplyTransform(arrowPath2, borderRect, 0f, false, false);
				graphics.FillPath(s, arrowPath2);
				if(arrowPath != null)
				{
					ShapeGeometry.ApplyTransform(arrowPath, innerRect, 0f, false, false);
					graphics.FillPath(s, arrowPath);
				}
			}
		}
	}

	/// <summary>
	/// The model is read under the workbook-set lock, and the finally block releases the lock even
	/// if the model throws. DrawContent calls this on every paint.
	/// </summary>
	private bool IsColumnFilterOn()
	{
		this.BeginEdit();
		try
		{
			return this.GetModel().IsColumnFilterOn();
		}
		finally
		{
			this.EndEdit();
		}
	}

	private readonly AutoFilterMenu filterMenu;
	/// <summary>
	/// Assigned inside the base constructor through CreateDropDown, not in this class's
	/// constructor.
	/// </summary>
	private FilterTreeDropDown dropDownControl;

	#region IMenuBuilder Members

	/// <summary>
	/// AddItemsToMenu runs after the model's items are added, so the tree and the OK/Cancel row
	/// always come last.
	/// </summary>
	void AutoFilterMenu.IMenuBuilder.SetMenuItems(IControlItem[] p0)
	{
		CommonHelpers.AddAllConditionalItems(this.GetDropDown2().Items, p0);
		this.GetDropDown2().AddItemsToMenu();
	}

	void AutoFilterMenu.IMenuBuilder.SetValueNodes(ITreeNode[] p0)
	{
		// The model's nodes replace the tree's whole top-level node list.
		CommonHelpers.ReplaceAllItems(this.GetDropDown2().GetTree().Nodes, p0);
	}

	void AutoFilterMenu.IMenuBuilder.GetColorPicker(IControlItem p0, int p1, out int p2, out INamedNode p3)
	{
		this.GetDropDown2().AttachSubmenu(p0, p1, out p2, out p3);
	}

	IControlItem AutoFilterMenu.IMenuBuilder.CreateMenuItem(Choice p0, Scope p1, string p2, string p3)
	{
		return this.GetDropDown2().CreateMenuItem(p0, p1, p2, p3);
	}

	IControlItem AutoFilterMenu.IMenuBuilder.CreateSeparator()
	{
		return this.GetDropDown2().CreateSeparator();
	}

	ITreeNode AutoFilterMenu.IMenuBuilder.CreateValueNode(object tag, string text, bool check)
	{
		return this.GetDropDown2().CreateNode(tag, text, check);
	}

	#endregion

	internal class FilterTreeDropDown : DropDownButtonBase.FilterTreePanel
	{
		internal FilterTreeDropDown(DropDownButtonBase owner) : base(owner)
		{
		}

		/// <summary>
		/// The threshold reported back is always 5. Only when count is above it, for example 6,
		/// does the item get a submenu that hosts a ColorPickerControl, and that picker is
		/// returned. With 5 or fewer the item is left unchanged and picker stays null.
		/// </summary>
		internal void AttachSubmenu(IControlItem item, int count, out int threshold, out INamedNode picker)
		{
			threshold = 5;
			picker = null;
			if(count > threshold)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				ColorPickerControl colorPicker = new ColorPickerControl();
				// The swatch picker lists only the given colours; it has no Automatic entry to turn off.
				colorPicker.AddSelectionChanged(new System.EventHandler(this.HandleColorSelected));
				ToolStripControlHost host = new ToolStripControlHost(colorPicker);
				System.Windows.Forms.ToolStripDropDown subMenu = new System.Windows.Forms.ToolStripDropDown();
				subMenu.Items.Add(host);
				menuItem.DropDown = subMenu;
				picker = colorPicker;
			}
		}

		/// <summary>
		/// This runs inside Refresh, so the lock is held and IsPopulating is true. The model
		/// refreshes first so that IsFilterActive is current. That flag drives the check mark
		/// OnPaint draws, and then the base sizes the tree and buttons.
		/// </summary>
		protected override void PopulateItems()
		{
			this.GetModel().Refresh();
			this.SetPendingChanges(this.GetModel().IsFilterActive());
			base.PopulateItems();
		}

		/// <summary>
		/// The item may be a clicked menu item, the OK button or the colour picker. OnItemActivated
		/// has already taken the lock and will show any exception.
		/// </summary>
		protected override void ActivateItem(object item)
		{
			this.GetModel().HandleMenuClick(item);
		}

		protected override void OnClosed(System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
		{
			// The base call clears the button's active state before the model's ReleaseTemp is
			// called.
			base.OnClosed(e);
			this.GetModel().ReleaseTemp();
		}

		/// <summary>
		/// This runs only for items that CreateMenuItem gave a Paint handler (Choice.Cancel or
		/// Choice.No), and the item's Name picks the drawing. For example, with a 100x20 content
		/// rect at y=2 and DisplayRectangle.X of 2, a colour swatch becomes (5,4,94,15).
		/// </summary>
		protected override void PaintItem(System.Drawing.Graphics graphics, System.Windows.Forms.ToolStripMenuItem item)
		{
			Rectangle contentRect = item.ContentRectangle;
			int x = contentRect.X;
			int y = contentRect.Y;
			int width = contentRect.Width;
			int height = contentRect.Height;
			string name = item.Name;
			if(name == "filterColorLabelMenuItem")
			{
				string text = item.Text;
				// The label face starts one pixel higher and is one pixel taller than the content
				// rect.
				Rectangle labelRect = new Rectangle(x, y - 1, width, height + 1);
				ControlHelper.DrawButtonFace(graphics, labelRect);
				ControlHelper.DrawCenteredText(graphics, FontStyle.Bold, contentRect, text, true);
			}
			else if(name == "filterCellColorMenuItem" || name == "filterFontColorMenuItem")
			{
				int left = this.DisplayRectangle.X;
				int swatchX = left + 3;
				int swatchWidth = width - left * 2 - 2;
				int swatchHeight = height - 5;
				int swatchY = y + (height - swatchHeight) / 2;
				Rectangle swatchRect = new Rectangle(swatchX, swatchY, swatchWidth, swatchHeight);
				// For these two names the item's Tag must be a ColorChoice, because the cast is
				// unchecked.
				using(Brush brush = ControlHelper.CreateSolidBrush(((ColorChoice)item.Tag).GetColor()))
				{
					graphics.FillRectangle(brush, swatchRect);
				}
				graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, swatchRect);
			}
			else
				base.PaintItem(graphics, item);
		}

		private AutoFilterButton GetButton()
		{
			return (AutoFilterButton)this.GetOwner();
		}

		private AutoFilterMenu GetModel()
		{
			return this.GetButton().GetModel();
		}

		/// <summary>
		/// Selection changes raised while Refresh is populating are ignored. Otherwise the
		/// drop-down closes first and then the picker is passed to the model as the activated item.
		/// </summary>
		private void HandleColorSelected(object sender, System.EventArgs e)
		{
			if(this.IsPopulating())
				return;
			this.CloseOwner();
			this.OnItemActivated(sender);
		}
	}
}

internal abstract class DropDownButtonBase : System.Windows.Forms.Control
{
	/// <summary>
	/// The sheet is cast with 'as', so GetWorksheet is null when the sheet is not a worksheet.
	/// CreateDropDown is virtual and runs here, before any derived constructor body.
	/// </summary>
	internal DropDownButtonBase(SpreadsheetGear.ISheet sheet) : base()
	{
		this.iworksheet = sheet as SpreadsheetGear.IWorksheet;
		this.workbookSetContext = WorkbookSetContext.GetForWorkbookSet(sheet.WorkbookSet);
		this.components = new System.ComponentModel.Container();

		this.dropDown = this.CreateDropDown();
		this.popupOpen = false;

		// UserPaint and AllPaintingInWmPaint, together with the empty OnPaintBackground, leave
		// OnPaint to draw the whole control. ResizeRedraw repaints after every size change.
		this.DoubleBuffered = true;
		this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.SetStyle(ControlStyles.UserPaint, true);
		this.SetStyle(ControlStyles.ResizeRedraw, true);
		this.SetStyle(ControlStyles.FixedHeight, true);
	}

	protected override void Dispose(bool disposing)
	{
		if(disposing && (this.components != null))
		{
			this.components.Dispose();
		}
		// The drop-down is not a child control, so it has to be disposed here explicitly.
		if(disposing && (this.dropDown != null))
		{
			this.dropDown.Dispose();
		}
		base.Dispose(disposing);
	}

	internal System.Windows.Forms.ToolStripDropDown GetDropDown()
	{
		return this.dropDown;
	}

	/// <summary>
	/// The request is compared with popupOpen, which follows the drop-down's Opened and Closed
	/// callbacks, so a request matching the current state does nothing.
	/// </summary>
	internal void SetOpen(bool show)
	{
		if(this.IsActive() != show)
		{
			if(show)
				this.ShowDropDown();
			else
			{
				this.Focus(); // just to make sure we implicitly lose a TextBox or ComboBox or whatever when the dropdown goes away
				this.dropDown.Close(ToolStripDropDownCloseReason.ItemClicked);
			}
		}
	}

	protected abstract bool CanOpen();

	protected abstract System.Windows.Forms.ToolStripDropDown CreateDropDown();

	protected abstract void ShowDropDown();

	protected CommandManager GetCommandManager()
	{
		return this.GetEditContext().GetCommandManager();
	}

	protected bool IsActive()
	{
		return this.popupOpen;
	}

	/// <summary>
	/// Clearing dropDownPainted on close means a mouse press that arrives before the invalidated
	/// repaint does not reopen the drop-down at once. The click that dismissed the drop-down is one
	/// such press.
	/// </summary>
	protected void SetActive(bool show)
	{
		if(this.popupOpen != show)
		{
			this.popupOpen = show;
			if(!this.popupOpen)
				this.dropDownPainted = false;
			this.Invalidate();
		}
	}

	protected SpreadsheetGear.IWorksheet GetWorksheet()
	{
		return this.iworksheet;
	}

	protected WorkbookSetContext GetEditContext()
	{
		return this.workbookSetContext;
	}

	/// <summary>
	/// This takes the workbook-set lock. Every caller pairs it with EndEdit in a finally block.
	/// </summary>
	protected void BeginEdit()
	{
		this.GetEditContext().AcquireLock();
	}

	protected void EndEdit()
	{
		this.GetEditContext().ReleaseLock5();
	}

	protected override bool IsInputKey(Keys key)
	{
		// Masking with KeyCode means Up, Down and Return count as input keys with any modifier, so
		// OnKeyDown receives them and dialog navigation does not.
		switch(key & Keys.KeyCode)
		{
			case Keys.Up: 
			case Keys.Down: 
			case Keys.Return: 
				return true;
		}
		return base.IsInputKey(key);
	}

	protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs kea)
	{
		base.OnKeyDown(kea);
		if(this.Enabled)
		{
			// The three opening keys are marked handled even when CanOpen refuses. All other keys,
			// and every key while the control is disabled, stay unhandled.
			kea.Handled = true;
			switch(kea.KeyCode)
			{
				case Keys.Up: 
				case Keys.Down: 
				case Keys.Return: 
					if(this.CanOpen())
						this.SetOpen(true);
					break;
				default:
					kea.Handled = false;
					break;
			}
		}
		else
			kea.Handled = false;
	}

	protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if(this.Enabled)
		{
			// A press opens the drop-down only after at least one paint since it last closed (see
			// SetActive).
			if(this.CanOpen() && this.dropDownPainted)
				this.SetOpen(true);
		}
	}

	protected override void OnPaint(System.Windows.Forms.PaintEventArgs pea)
	{
		Graphics g = pea.Graphics;
		Rectangle rect = this.ClientRectangle;
		this.DrawContent(g, rect);
		this.dropDownPainted = true;
	}

	protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pe)
	{
		// Don't paint the background - we do our own thing...
	}

	/// <summary>
	/// The default face is a downward triangle whose points span -0.5..0.5 wide and -0.25..0.25
	/// high, scaled into the full client rect.
	/// </summary>
	protected virtual void DrawContent(Graphics graphics, Rectangle rect)
	{
		Rectangle dropDownButtonRect = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);

		if(this.IsActive())
			ControlHelper.DrawButtonFace(graphics, dropDownButtonRect);
		else
		{
			graphics.FillRectangle(System.Drawing.SystemBrushes.ButtonFace, dropDownButtonRect);
			graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, dropDownButtonRect);
		}


		Rectangle arrowRect = rect;
		using(Brush s = new SolidBrush(SystemColors.ControlText))
		using(GraphicsPath arrowPath = new GraphicsPath())
		{
			PointF[] ptsArrow = new PointF[]
			{
				new PointF(-.5f, -.25f),
				new PointF(.5f, -.25f),
				new PointF(0f, .25f),
			};
			arrowPath.AddPolygon(ptsArrow);
			ShapeGeometry.ApplyTransform(arrowPath, arrowRect, 0f, false, false);
			graphics.FillPath(s, arrowPath);
		}
	}

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ToolStripDropDown dropDown;
	private WorkbookSetContext workbookSetContext;
	private SpreadsheetGear.IWorksheet iworksheet;
	/// <summary>
	/// Set true by OnPaint and cleared by SetActive(false); it gates OnMouseDown.
	/// </summary>
	private bool dropDownPainted;
	/// <summary>
	/// Mirrors whether the drop-down is open. DropDownHost and DropDownMenuBase set it from
	/// OnOpened and OnClosed.
	/// </summary>
	private bool popupOpen;

	/// <summary>
	/// A menu whose lower part is a checkbox tree followed by an OK/Cancel row. It is built by
	/// ApplyStyle, and the rows are added to the menu by AddItemsToMenu.
	/// </summary>
	internal abstract class FilterTreePanel : DropDownMenuBase
	{
		internal FilterTreePanel(DropDownButtonBase controller) : base(controller)
		{
		}

		/// <summary>
		/// This is called from the DropDownMenuBase constructor, so these controls exist before any
		/// derived constructor body runs. The base call comes last and installs the
		/// CheckedMenuRenderer that OnPaint later casts.
		/// </summary>
		protected override void ApplyStyle()
		{
			this.treeView = new System.Windows.Forms.TreeView();
			this.userControl = new System.Windows.Forms.UserControl();
			this.buttonOk = new NamedButton();
			this.buttonCancel = new NamedButton();

			this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView.CheckBoxes = true;
			this.treeView.AfterCheck += new TreeViewEventHandler(HandleTreeViewAfterCheck);
			this.treeView.BeforeCheck += new TreeViewCancelEventHandler(HandleTreeViewBeforeCheck);
			this.treeView.MouseDown += new MouseEventHandler(HandleTreeViewMouseDown);
			this.treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(HandleTreeViewNodeMouseClick);
			this.treeView.AfterCollapse += new TreeViewEventHandler(HandleTreeViewLargeChange);
			this.treeView.AfterExpand += new TreeViewEventHandler(HandleTreeViewLargeChange);

			this.buttonOk.Name = "buttonOK";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += new System.EventHandler(HandleButtonOkClick);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(HandleButtonCancelClick);

			this.userControl.Controls.Add(this.buttonOk);
			this.userControl.Controls.Add(this.buttonCancel);

			base.ApplyStyle();
		}

		protected override void PopulateItems()
		{
			// Example with 75-pixel buttons: uch = 155 and uw = 200, so OK sits at 45 and Cancel
			// at 125, right-aligned with a 5-pixel gap. With 110-pixel buttons, uw grows to 225
			// and OK starts at 0.
			int ws = this.buttonOk.Width;
			int wc = this.buttonCancel.Width;
			int xsep = 5;
			int uch = ws + xsep + wc;
			int uw = Math.Max(uch, 200);
			int uh = this.buttonOk.Height;
			this.treeView.Width = 200;
			this.treeView.Height = 200;
			this.userControl.Width = uw;
			this.userControl.Height = uh;

			this.buttonOk.Left = uw - uch;
			this.buttonCancel.Left = uw - wc;

			base.PopulateItems();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pea)
		{
			base.OnPaint(pea);

			System.Drawing.Graphics g = pea.Graphics;
			// Two vertical lines are drawn two pixels left of the button row's edges, running the
			// full height of the tree.
			int x1 = this.userControl.Left - 2;
			int x2 = this.userControl.Right - 2;
			int y1 = this.treeView.Top;
			int y2 = this.treeView.Bottom;
			g.DrawLine(System.Drawing.SystemPens.ControlDark, x1, y1, x1, y2);
			g.DrawLine(System.Drawing.SystemPens.ControlDark, x2, y1, x2, y2);

			if(this.HasPendingChanges())
			{
				// When the model reports an active filter, a raised box is drawn in the renderer's
				// check column at the tree's top. A two-stroke tick goes inside it, from (midx-3,
				// midy) down to (midx, midy+3) and then up to (midx+6, midy-3).
				System.Drawing.Rectangle rectBig = ((CheckedMenuRenderer)this.Renderer).GetCheckRectangle();
				rectBig.Y = y1;
				ControlHelper.DrawButtonFace(g, rectBig);
				using(System.Drawing.Pen p = new System.Drawing.Pen(Color.Black, 2f))
				{
					int midx = (rectBig.Left + rectBig.Right)/2;
					int midy = (rectBig.Top + rectBig.Bottom)/2;
					x1 = midx -3;
					y1 = midy;
					x2 = midx;
					y2 = midy+3;
					g.DrawLine(p, x1, y1, x2, y2);
					x1 = midx+6;
					y1 = midy-3;
					g.DrawLine(p, x1, y1, x2, y2);
				}
			}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			bool handled = false;
			// Return acts as OK when focus is on the OK button or the tree, and as Cancel when
			// focus is on Cancel. Any other key goes to the base.
			if(keyData == Keys.Return)
			{
				if(this.buttonOk.Focused || this.treeView.Focused)
				{
					this.HandleButtonOkClick(this.buttonOk, EventArgs.Empty);
					handled = true;
				}
				if(this.buttonCancel.Focused)
				{
					this.HandleButtonCancelClick(this.buttonCancel, EventArgs.Empty);
					handled = true;
				}
			}
			return handled || base.ProcessDialogKey(keyData);
		}

		private void HandleButtonOkClick(object sender, System.EventArgs e)
		{
			// The drop-down closes before activation, and the OK button is the item the model
			// receives.
			this.CloseOwner();
			this.OnItemActivated(sender);
		}

		private void HandleButtonCancelClick(object sender, System.EventArgs e)
		{
			this.CloseOwner();
		}

		private void HandleTreeViewAfterCheck(object sender, TreeViewEventArgs e)
		{
			// The helpers set Checked on other nodes, which raises AfterCheck again.
			// updatingTreeViewCheck stops that re-entry, and the handler is also skipped while
			// items are being populated.
			if(!this.IsPopulating() && !this.updatingTreeViewCheck)
			{
				this.updatingTreeViewCheck = true;

				ITreeNode node = e.Node as ITreeNode;
				CommonHelpers.SetDescendantsCheckState(node);
				CommonHelpers.UpdateAncestorCheckStates(node);
				
				this.updatingTreeViewCheck = false;
			}
		}

		private void HandleTreeViewLargeChange(object sender, TreeViewEventArgs e)
		{
			if(this.ignoreMouseDown)
				this.largeChange = true;
		}

		/// <summary>
		/// Between a mouse press and its NodeMouseClick, the tree's own check toggle is cancelled,
		/// so only the explicit toggle in NodeMouseClick changes the state.
		/// </summary>
		private void HandleTreeViewBeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			if(this.ignoreMouseDown)
				e.Cancel = true;
		}

		private void HandleTreeViewMouseDown(object sender, MouseEventArgs e)
		{
			this.ignoreMouseDown = true;
			this.largeChange = false;
		}

		private void HandleTreeViewNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// The node is toggled only if no expand or collapse happened during this click, so
			// clicking a node's expander leaves its check alone. ignoreMouseDown is cleared first
			// so that BeforeCheck does not cancel this toggle.
			if(this.largeChange == false)
			{
				this.ignoreMouseDown = false;
				e.Node.Checked = !e.Node.Checked;
			}
			if(this.GetTree().SelectedNode != e.Node)
				this.GetTree().SelectedNode = e.Node;
			this.largeChange = false;
		}

		protected bool HasPendingChanges()
		{
			return this.pendingChanges;
		}

		protected void SetPendingChanges(bool value)
		{
			this.pendingChanges = value;
		}

		internal System.Windows.Forms.TreeView GetTree()
		{
			return this.treeView;
		}

		/// <summary>
		/// The order is: separator, tree, separator, then the OK/Cancel row, appended after any
		/// items already present.
		/// </summary>
		internal virtual void AddItemsToMenu()
		{
			this.Items.Add(new ToolStripSeparator());
			this.Items.Add(new ToolStripControlHost(this.treeView));
			this.Items.Add(new ToolStripSeparator());
			this.Items.Add(new ToolStripControlHost(this.userControl));
		}

		internal ITreeNode CreateNode(object tag, string text, bool check)
		{
			CheckableTreeNode itn = new CheckableTreeNode();
			itn.Checked = check;
			// Name is set to the text, so the Nodes collection can find a node by its text through
			// key lookups.
			itn.Name = text;
			itn.Text = text;
			itn.Tag = tag;
			return itn;
		}

		private System.Windows.Forms.TreeView treeView;

		private NamedButton buttonOk, buttonCancel;
		private System.Windows.Forms.UserControl userControl;
		private bool pendingChanges;
		private bool ignoreMouseDown, largeChange;
		private bool updatingTreeViewCheck;
	}

	//------------------------------------------------------------------
	// Base class for our list drop downs
	//------------------------------------------------------------------
	internal abstract class DropDownHost : System.Windows.Forms.ToolStripDropDown
	{
		/// <summary>
		/// InitializeHost runs with layout suspended. It adds the borderless list box as the
		/// drop-down's only item, hosted with zero margin and padding.
		/// </summary>
		internal DropDownHost(DropDownButtonBase owner) : base()
		{
			this.owner = owner;
			this.SuspendLayout();
			this.InitializeHost();
			this.ResumeLayout();
		}

		internal DropDownButtonBase GetOwner()
		{
			return this.owner;
		}

		internal DropDownHost.DropDownListBox GetListBox()
		{
			return this.listBox;
		}

		protected void CloseOwner()
		{
			this.GetOwner().SetOpen(false);
		}

		protected void InitializeHost()
		{
			this.BackColor = System.Windows.Forms.ProfessionalColors.ToolStripDropDownBackground;
			this.Padding = new System.Windows.Forms.Padding(1,1,1,1);
			this.listBox = new DropDownHost.DropDownListBox(this);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			System.Windows.Forms.ToolStripControlHost tsch = new System.Windows.Forms.ToolStripControlHost(this.listBox);
			tsch.Margin = new System.Windows.Forms.Padding(0,0,0,0);
			tsch.Padding = new System.Windows.Forms.Padding(0,0,0,0);
			this.Items.Add(tsch);
		}

		protected override void OnClosed(System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
		{
			base.OnClosed(e);
			this.GetOwner().SetActive(false);
		}

		protected override void OnOpened(System.EventArgs e)
		{
			// Focus goes to the list so that the keys reach it, and then the owner is marked
			// active.
			base.OnOpened(e);
			this.listBox.Focus();
			this.GetOwner().SetActive(true);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Up or Down reaching this method closes the drop-down. While Alt is held the key is
			// reported as handled and the base never sees it.
			bool altPressed = (Control.ModifierKeys & Keys.Alt) != 0;
			Keys k = keyData & Keys.KeyCode;
			if(k == Keys.Up || k == Keys.Down)
				this.CloseOwner();
			return altPressed || base.ProcessDialogKey(keyData);
		}

		private DropDownButtonBase owner;
		private DropDownHost.DropDownListBox listBox;

		internal class DropDownListBox : System.Windows.Forms.ListBox
		{
			internal DropDownListBox(DropDownHost ownerDropDown)
			{
				this.ownerDropDown = ownerDropDown;
				// The defaults are 8 visible rows and a width floor of 64 pixels.
				this.maxVisibleItems = 8;
				this.minimumWidth = MinWidth;
			}

			internal int GetMinimumWidth()
			{
				return this.minimumWidth;
			}

			internal void SetMinimumWidth(int i)
			{
				if(this.minimumWidth != i)
				{
					this.minimumWidth = i;
					this.layoutDirty = true;
				}
			}

			internal int GetMaxVisibleItems()
			{
				return this.maxVisibleItems;
			}

			internal void SetMaxVisibleItems(int i)
			{
				if(this.maxVisibleItems != i)
				{
					this.maxVisibleItems = i;
					this.layoutDirty = true;
				}
			}

			internal void SetItems(string[] stringArray)
			{
				System.Windows.Forms.ListBox.ObjectCollection iList = base.Items;
				// The list is rebuilt only when the strings differ, so an unchanged list keeps its
				// selection and its cached size.
				if(!CommonHelpers.AreStringListsEqual(stringArray, iList))
				{
					this.BeginUpdate();
					iList.Clear();
					iList.AddRange(stringArray);
					this.layoutDirty = true;
					this.EndUpdate();
				}
			}

			/// <summary>
			/// Asking the owner drop-down to lay out makes the host query GetPreferredSize, which
			/// recomputes the cached size.
			/// </summary>
			internal void ApplyLayoutIfDirty()
			{
				if(this.layoutDirty)
				{
					this.ownerDropDown.PerformLayout();
				}
			}

			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				// The size is recomputed only when layoutDirty is set. Example: 10 items with the
				// widest string at 150 pixels. The width is 150 plus the list padding plus the
				// scroll-bar width (because 10 > 8), capped at 320, then raised to at least
				// minimumWidth-2 and 64. The height is min(10,8) = 8 rows times ItemHeight. An
				// empty list is still one row high.
				if(this.layoutDirty)
				{
					using(System.Drawing.Graphics gObj1 = this.CreateGraphics())
					{
						List<string> stringList1 = new System.Collections.Generic.List<string>();
						System.Windows.Forms.ListBox.ObjectCollection iList2 = base.Items;
						int num2 = iList2.Count;
						for(int num3 = 0; num3 < num2; num3++)
						{
							stringList1.Add(iList2[num3].ToString());
						}
						int num4 = ControlHelper.MeasureMaxStringWidth(gObj1, this.Font, stringList1, num2);
						num4 += ControlHelper.DefaultListBoxPadding;
						if(num2 > this.GetMaxVisibleItems())
						{
							num4 += ControlHelper.DefaultScrollBarWidth;
						}
						int num5 = Math.Min(num4, 320);
						int num1 = Math.Max(this.minimumWidth - 2, num5);
						num1 = Math.Max(num1, MinWidth);
						num4 = Math.Max(Math.Min(num2, this.GetMaxVisibleItems()), 1) * this.ItemHeight;
						this.preferredSize = new System.Drawing.Size(num1, num4);
					}
					this.layoutDirty = false;
				}
				return this.preferredSize;
			}

			protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs kea)
			{
				base.OnKeyDown(kea);
				Keys k = kea.KeyCode;
				if(k == Keys.Return)
				{
					// Return closes the drop-down after the base list box has handled the key.
					this.ownerDropDown.CloseOwner();
				}
			}

			/// <summary>
			/// Any mouse release in the list closes the drop-down, after the base handler has
			/// picked the item under it.
			/// </summary>
			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs mouseEventArgs)
			{
				base.OnMouseUp(mouseEventArgs);
				this.ownerDropDown.CloseOwner();
			}

			private DropDownHost ownerDropDown;
			private int maxVisibleItems;
			private int minimumWidth;
			private bool layoutDirty;
			private System.Drawing.Size preferredSize;
			private const int MinWidth = 64;
		}
	}

	//------------------------------------------------------------------
	// Base class for all our cascading menus
	//------------------------------------------------------------------
	internal abstract class DropDownMenuBase : System.Windows.Forms.ToolStripDropDownMenu
	{
		/// <summary>
		/// ApplyStyle is virtual and runs here with layout suspended, before derived constructor
		/// bodies run.
		/// </summary>
		internal DropDownMenuBase(DropDownButtonBase owner) : base()
		{
			this.owner = owner;
			this.SuspendLayout();
			this.ApplyStyle();
			this.ResumeLayout();
		}

		internal DropDownButtonBase GetOwner()
		{
			return this.owner;
		}

		/// <summary>
		/// 'new' hides Control.Refresh, so this runs only through references typed as this class or
		/// a subclass. AutoFilterButton calls it that way. While PopulateItems runs, the lock is
		/// held and IsPopulating is true. Exceptions are shown through the edit context, not
		/// rethrown. The finally block clears the flag, releases the lock and resumes layout.
		/// </summary>
		internal new void Refresh()
		{
			this.populating = true;
			this.SuspendLayout();
			this.BeginEdit();
			try
			{
				this.PopulateItems();
			}
			catch(System.Exception exception)
			{
				this.GetEditContext().ShowException(exception);
			}
			finally
			{
				this.populating = false;
				this.EndEdit();
				this.ResumeLayout();
			}
		}

		internal IControlItem CreateMenuItem(Choice choice, Scope scope, string name, string text)
		{
			CheckableMenuItem menuItem = new CheckableMenuItem();
			menuItem.Name = name;
			menuItem.Text = text;
			// An item gets a click handler only when the scope includes the Workbook flag.
			// Choice.Cancel makes it disabled and custom-painted, and Choice.No makes it
			// custom-painted only. For example, Choice.No without Workbook scope is painted but
			// cannot be clicked.
			bool clickable = (scope & Scope.Workbook) != 0;
			bool painted = false;
			switch(choice)
			{
			case Choice.Cancel:
				menuItem.Enabled = false;
				painted = true;
				break;

			case Choice.No:
				painted = true;
				break;
			}
			if(clickable)
			{
				menuItem.Click += new System.EventHandler(this.OnItemClick);
			}
			if(painted)
			{
				menuItem.Paint += new System.Windows.Forms.PaintEventHandler(this.OnItemPaint);
			}
			return menuItem;
		}

		internal IControlItem CreateSeparator()
		{
			return new PlaceholderSeparator();
		}

		protected CommandManager GetCommandManager()
		{
			return this.GetOwner().GetCommandManager();
		}

		protected bool IsPopulating()
		{
			return this.populating;
		}

		protected WorkbookSetContext GetEditContext()
		{
			return this.GetOwner().GetEditContext();
		}

		protected SpreadsheetGear.IWorkbookSet GetWorkbookSet()
		{
			return this.GetEditContext().GetWorkbookSet();
		}

		protected SpreadsheetGear.IWorksheet GetWorksheet()
		{
			return this.GetOwner().GetWorksheet();
		}

		protected bool ExecuteCommand(SpreadsheetGear.Commands.Command command)
		{
			return this.GetCommandManager().Execute(command);
		}

		protected void BeginEdit()
		{
			this.GetOwner().BeginEdit();
		}

		protected void EndEdit()
		{
			this.GetOwner().EndEdit();
		}

		protected void CloseOwner()
		{
			this.GetOwner().SetOpen(false);
		}

		protected virtual void ApplyStyle()
		{
			this.BackColor = System.Windows.Forms.ProfessionalColors.ToolStripDropDownBackground;
			this.Renderer = new CheckedMenuRenderer();
		}

		protected virtual void PopulateItems()
		{
		}

		/// <summary>
		/// Only ToolStripMenuItem entries are checked and other item types are skipped. An empty
		/// array returns false.
		/// </summary>
		protected bool AnyChecked(System.Windows.Forms.ToolStripItem[] items)
		{
			for(int i = 0; i < items.Length; i++)
			{
				System.Windows.Forms.ToolStripMenuItem menuItem = items[i] as System.Windows.Forms.ToolStripMenuItem;
				if((menuItem != null) && menuItem.Checked)
				{
					return true;
				}
			}
			return false;
		}

		protected void OnItemClick(object sender, System.EventArgs e)
		{
			this.OnItemActivated(sender);
		}

		protected void OnItemPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			this.PaintItem(e.Graphics, sender as System.Windows.Forms.ToolStripMenuItem);
		}

		protected override void OnClosed(System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
		{
			base.OnClosed(e);
			// Closing and opening report to the owner through SetActive, which keeps popupOpen and
			// the button face in step.
			this.GetOwner().SetActive(false);
		}

		protected override void OnOpened(System.EventArgs e)
		{
			base.OnOpened(e);
			this.GetOwner().SetActive(true);
		}

		protected virtual void PaintItem(System.Drawing.Graphics graphics, System.Windows.Forms.ToolStripMenuItem item)
		{
		}

		/// <summary>
		/// ActivateItem runs under the workbook-set lock. Any exception is shown through the edit
		/// context and not rethrown, and the lock is always released.
		/// </summary>
		protected void OnItemActivated(object item)
		{
			this.BeginEdit();
			try
			{
				this.ActivateItem(item);
			}
			catch(System.Exception exception)
			{
				this.GetEditContext().ShowException(exception);
			}
			finally
			{
				this.EndEdit();
			}
		}

		protected virtual void ActivateItem(object item)
		{
		}

		private DropDownButtonBase owner;
		private bool populating;
	}
}
