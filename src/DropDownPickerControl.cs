/// <summary>
/// A one-line button that shows the selected item of a picker and opens the picker in a drop-down
/// below it. The picker is created once, in CreatePicker, and marks this control as its overlay;
/// picking an item closes the drop-down and raises the selection-changed event.
/// </summary>
internal abstract class DropDownPickerControl<T> : System.Windows.Forms.Control where T : PickerItem {
    /// <summary>
    /// Width of the arrow part at the right of the button.
    /// </summary>
    private const int ArrowWidth = 15;
    private PickerControl<T> picker;
    private System.Windows.Forms.ToolStripDropDown dropDown;
    private System.Windows.Forms.ToolStripControlHost host;
    private System.EventHandler selectionChanged;

    internal abstract PickerControl<T> CreatePicker();

    public DropDownPickerControl() {
        // CreatePicker runs from this constructor before a derived constructor body, so it must
        // not rely on fields that body sets.
        picker = CreatePicker();
        picker.SetOverlay(this);
        picker.AddSelectionChanged(OnPickerSelectionChanged);
        host = new System.Windows.Forms.ToolStripControlHost(picker);
        host.Margin = System.Windows.Forms.Padding.Empty;
        host.Padding = System.Windows.Forms.Padding.Empty;
        host.AutoSize = true;
        dropDown = new System.Windows.Forms.ToolStripDropDown();
        dropDown.Padding = new System.Windows.Forms.Padding(1);
        dropDown.Items.Add(host);
        dropDown.Closed += OnDropDownClosed;
        DoubleBuffered = true;
        SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
        SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
        SetStyle(System.Windows.Forms.ControlStyles.FixedHeight, true);
    }

    /// <summary>
    /// The item the button shows. A picker whose items cache drawings sized to their grid cell
    /// returns a separate copy here.
    /// </summary>
    internal virtual T CloneSelected() {
        return picker.GetSelectedItem();
    }

    internal void AddSelectionChanged(System.EventHandler handler) {
        selectionChanged += handler;
    }

    internal bool HasSelectedItem() {
        return picker.HasSelectedItem();
    }

    /// <summary>
    /// Leaves no item selected, as for a value that differs across a selection.
    /// </summary>
    internal void ResetSelection() {
        picker.ResetSelection();
        Invalidate();
    }

    private bool IsDroppedDown() {
        return dropDown.Visible;
    }

    protected override System.Drawing.Size DefaultSize {
        get { return new System.Drawing.Size(100, ControlHelper.DefaultControlHeight); }
    }

    /// <summary>
    /// Together with FixedHeight, this keeps the height at the one-line value whatever the layout
    /// asks.
    /// </summary>
    protected override void SetBoundsCore(int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified) {
        // The height is always the one-line control height.
        base.SetBoundsCore(x, y, width, ControlHelper.DefaultControlHeight, specified);
    }

    protected override void Dispose(bool disposing) {
        if (disposing) {
            // Both are owned here and are disposed with the control.
            dropDown.Dispose();
            picker.Dispose();
        }
        base.Dispose(disposing);
    }

    protected override void OnEnabledChanged(System.EventArgs e) {
        base.OnEnabledChanged(e);
        Invalidate();
    }

    protected override void OnGotFocus(System.EventArgs e) {
        base.OnGotFocus(e);
        Invalidate();
    }

    protected override void OnLostFocus(System.EventArgs e) {
        base.OnLostFocus(e);
        Invalidate();
    }

    protected override bool IsInputKey(System.Windows.Forms.Keys key) {
        // Modifier bits are masked off, so Alt+Down and Alt+F4 also count as input keys here.
        switch (key & System.Windows.Forms.Keys.KeyCode) {
        case System.Windows.Forms.Keys.Down:
        case System.Windows.Forms.Keys.F4:
            return true;
        default:
            return base.IsInputKey(key);
        }
    }

    protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
        base.OnKeyDown(e);
        // When disabled, KeyDown is still raised to listeners, but the drop-down stays shut.
        if (!Enabled) {
            return;
        }
        switch (e.KeyCode) {
        case System.Windows.Forms.Keys.Down:
        case System.Windows.Forms.Keys.F4:
        case System.Windows.Forms.Keys.Space:
            OpenDropDown();
            e.Handled = true;
            break;
        }
    }

    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        base.OnMouseDown(e);
        if (Enabled && e.Button == System.Windows.Forms.MouseButtons.Left) {
            Focus();
            OpenDropDown();
        }
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
        bool enabled = Enabled;
        System.Drawing.Graphics graphics = e.Graphics;
        System.Drawing.Rectangle bounds = ClientRectangle;
        graphics.FillRectangle(enabled ? System.Drawing.SystemBrushes.Window : System.Drawing.SystemBrushes.Control, bounds);
        // E.g. a width of 100 puts the arrow from x 85 to 100.
        System.Drawing.Rectangle arrow = new System.Drawing.Rectangle(bounds.Right - ArrowWidth, bounds.Y, ArrowWidth, bounds.Height);
        if (IsDroppedDown()) {
            ControlHelper.DrawButtonFace(graphics, new System.Drawing.Rectangle(arrow.X, arrow.Y, arrow.Width - 1, arrow.Height - 1));
        }
        DrawArrow(graphics, arrow, enabled);
        // Inset 2 pixels and clear of the arrow, e.g. width 100 leaves 81. Nothing is drawn when
        // this is empty.
        System.Drawing.Rectangle content = new System.Drawing.Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - ArrowWidth - 4, bounds.Height - 4);
        T item = CloneSelected();
        if (item != null && content.Width > 0 && content.Height > 0) {
            item.DrawContent(graphics, content, true, enabled);
        }
        // No focus rectangle while dropped down, since focus is then in the picker.
        if (enabled && Focused && !IsDroppedDown()) {
            System.Windows.Forms.ControlPaint.DrawFocusRectangle(graphics, new System.Drawing.Rectangle(content.X - 1, content.Y - 1, content.Width + 2, content.Height + 2));
        }
        // DrawRectangle covers one pixel past width and height, hence the decrement.
        System.Drawing.Rectangle border = bounds;
        border.Width--;
        border.Height--;
        graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, border);
    }

    /// <summary>
    /// OnPaint fills the whole client area.
    /// </summary>
    protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pe) {
    }

    protected virtual void OnSelectionChanged(System.EventArgs e) {
        if (selectionChanged != null) {
            selectionChanged(this, e);
        }
    }

    private static void DrawArrow(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, bool enabled) {
        int x = bounds.X + bounds.Width / 2;
        int y = bounds.Y + bounds.Height / 2;
        System.Drawing.Point[] points = new System.Drawing.Point[] {
            new System.Drawing.Point(x - 3, y - 1),
            new System.Drawing.Point(x + 4, y - 1),
            new System.Drawing.Point(x, y + 3)
        };
        graphics.FillPolygon(enabled ? System.Drawing.SystemBrushes.ControlText : System.Drawing.SystemBrushes.GrayText, points);
    }

    private void OpenDropDown() {
        if (IsDroppedDown()) {
            return;
        }
        // The host takes the picker's current size each time the drop-down opens.
        host.Size = picker.Size;
        // Opens just below the button, in this control's coordinates.
        dropDown.Show(this, new System.Drawing.Point(0, Height));
        picker.Focus();
        Invalidate();
    }

    private void OnDropDownClosed(object sender, System.Windows.Forms.ToolStripDropDownClosedEventArgs e) {
        // Runs on every close, whether an item was picked or the drop-down was dismissed.
        picker.ClearSelection();
        Invalidate();
    }

    /// <summary>
    /// A picked item closes the drop-down, is shown on the button and is passed on to the
    /// listeners.
    /// </summary>
    private void OnPickerSelectionChanged(object sender, System.EventArgs e) {
        // A selection change with the drop-down closed still repaints and raises the event.
        if (IsDroppedDown()) {
            dropDown.Close(System.Windows.Forms.ToolStripDropDownCloseReason.ItemClicked);
        }
        Invalidate();
        OnSelectionChanged(e);
    }
}
