/// <summary>
/// An owner-drawn WinForms control of fixed size that shows a grid of items, tracks one hovered
/// item and a checked (selected) item, and raises a selection-changed event. The grid from
/// CreateProvider holds the items, navigates between them and draws them; this control keeps each
/// item's hover and checked flags in step with mouse and keyboard input. Mouse moves and arrow keys
/// change only hover. Clicks, Enter and Space go through ApplySelection and then CommitSelection,
/// which fires the event only if the checked item changed. An attached overlay suppresses the
/// border, the focus rectangle and focus taking.
/// </summary>
internal abstract class PickerControl<T> : System.Windows.Forms.Control where T : PickerItem {
    private DropDownPickerControl<T> overlay;
    private PickerGrid<T> grid;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolTip toolTip;
    private bool drawBorder;
    /// <summary>
    /// Sentinel meaning no item. At -100 it is below any range IsValidIndex accepts, which starts
    /// at 0, or at -1 when there are no items.
    /// </summary>
    internal const int NoIndex = -100;
    private System.EventHandler selectionChanged;
    /// <summary>
    /// Starts at (-1, -1), so the first move is compared against a point outside the normal client
    /// coordinates; later events at an unchanged point are ignored.
    /// </summary>
    private System.Drawing.Point lastMouseLocation = new System.Drawing.Point(-1, -1);

    /// <summary>
    /// Called from the base constructor, so an override runs before the derived constructor body
    /// and can rely only on derived field initializers.
    /// </summary>
    internal abstract PickerGrid<T> CreateProvider();

    /// <summary>
    /// SetBoundsCore forces every bounds change to this size, so neither layout nor setting Size
    /// can resize the control.
    /// </summary>
    protected abstract override System.Drawing.Size DefaultSize {
        get;
    }

    public PickerControl() {
        grid = CreateProvider();
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        drawBorder = true;
        overlay = null;
        DoubleBuffered = true;
        // With AllPaintingInWmPaint and UserPaint, all drawing happens in OnPaint; ResizeRedraw
        // repaints the whole control on a size change.
        SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
        SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
        SetStyle(System.Windows.Forms.ControlStyles.FixedHeight, true);
    }
    public void AddSelectionChanged(System.EventHandler handler) {
        selectionChanged += handler;
    }
    public void RemoveSelectionChanged(System.EventHandler handler) {
        selectionChanged -= handler;
    }
    /// <summary>
    /// Clears only hover: no item has index NoIndex, so HoverIndex turns every hover flag off and
    /// removes the tooltip, while checked flags stay as they are.
    /// </summary>
    internal void ClearSelection() {
        HoverIndex(NoIndex);
    }
    /// <summary>
    /// Unchecks every item: no item has index NoIndex, so SelectIndex targets null and
    /// ApplySelection's predicate matches nothing. The event fires only if something was checked
    /// before.
    /// </summary>
    internal void ResetSelection() {
        SelectIndex(NoIndex);
    }
    internal bool HasSelectedItem() {
        return GetSelectedItem() != null;
    }
    internal int GetSelectedIndex() {
        T item = GetSelectedItem();
        if (item == null) {
            return NoIndex;
        }
        return item.GetIndex();
    }
    internal T GetSelectedItem() {
        return GetPickerGrid().GetCheckedItem();
    }
    internal bool HasOverlay() {
        return GetOverlay() != null;
    }
    internal DropDownPickerControl<T> GetOverlay() {
        return overlay;
    }
    internal void SetOverlay(DropDownPickerControl<T> value) {
        overlay = value;
    }
    /// <summary>
    /// The border is hidden whenever an overlay is attached, regardless of drawBorder.
    /// </summary>
    internal bool ShouldDrawBorder() {
        return drawBorder && !HasOverlay();
    }
    internal void SetDrawBorder(bool value) {
        drawBorder = value;
    }
    private PickerGrid<T> GetPickerGrid() {
        return grid;
    }
    private System.Collections.Generic.List<T> GetItemList() {
        return GetPickerGrid().GetItems();
    }
    /// <summary>
    /// Returns the first item in list order whose HitTest accepts the point, or default(T) when
    /// none does.
    /// </summary>
    internal T FindItemAt(int x, int y) {
        foreach (T item in GetItemList()) {
            if (item.HitTest(x, y)) {
                return item;
            }
        }
        return default(T);
    }
    protected override void Dispose(bool disposing) {
        if (disposing) {
            if (components != null) {
                components.Dispose();
            }
            if (grid != null) {
                grid.Reset();
            }
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Keeps the position and the specified flags but replaces the requested width and height with
    /// DefaultSize.
    /// </summary>
    protected override void SetBoundsCore(int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified) {
        System.Drawing.Size size = DefaultSize;
        base.SetBoundsCore(x, y, size.Width, size.Height, specified);
    }
    protected override void OnEnabledChanged(System.EventArgs e) {
        base.OnEnabledChanged(e);
        Invalidate();
    }
    protected override void OnGotFocus(System.EventArgs e) {
        base.OnGotFocus(e);
        if (!HasOverlay()) {
            Invalidate();
        }
    }
    protected override void OnLostFocus(System.EventArgs e) {
        base.OnLostFocus(e);
        // Hover is cleared on focus loss only when no overlay is attached.
        if (!HasOverlay()) {
            ClearSelection();
            Invalidate();
        }
    }
    /// <summary>
    /// Arrow keys are otherwise treated as dialog navigation keys and never reach OnKeyDown;
    /// returning true sends them to HandleNavigationKey. Modifiers are masked off first, so
    /// Shift+Left counts as well.
    /// </summary>
    protected override bool IsInputKey(System.Windows.Forms.Keys key) {
        switch (key & System.Windows.Forms.Keys.KeyCode) {
        case System.Windows.Forms.Keys.Left:
        case System.Windows.Forms.Keys.Up:
        case System.Windows.Forms.Keys.Right:
        case System.Windows.Forms.Keys.Down:
            return true;
        default:
            return base.IsInputKey(key);
        }
    }
    protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
        base.OnKeyDown(e);
        HandleNavigationKey(e);
    }
    /// <summary>
    /// The overlay is repainted too, so both surfaces show the same item state.
    /// </summary>
    internal void InvalidateOverlay() {
        if (HasOverlay()) {
            overlay.Invalidate();
        }
    }
    internal void RefreshAll() {
        Invalidate();
        InvalidateOverlay();
    }
    /// <summary>
    /// A disabled control reports every key as unhandled. Tab acts like Right. For Enter and Space,
    /// Handled is true only if the checked item actually changed.
    /// </summary>
    internal void HandleNavigationKey(System.Windows.Forms.KeyEventArgs e) {
        System.Windows.Forms.Keys keyCode = e.KeyCode;
        if (!Enabled) {
            e.Handled = false;
            return;
        }
        switch (keyCode) {
        case System.Windows.Forms.Keys.Tab:
            e.Handled = NavigateByKey(System.Windows.Forms.Keys.Right);
            break;
        case System.Windows.Forms.Keys.Return:
        case System.Windows.Forms.Keys.Space:
            e.Handled = SelectHovered();
            break;
        case System.Windows.Forms.Keys.Left:
        case System.Windows.Forms.Keys.Up:
        case System.Windows.Forms.Keys.Right:
        case System.Windows.Forms.Keys.Down:
            e.Handled = NavigateByKey(keyCode);
            break;
        default:
            e.Handled = false;
            break;
        }
    }
    /// <summary>
    /// Moves hover and never the checked item. It starts from the hovered index, falls back to the
    /// checked index, and hovers index 0 when neither is valid. For example, with nothing hovered
    /// and item 3 checked, Down asks the grid for NavigateIndex(3, true, true). It always returns
    /// true, so navigation keys are consumed even when the index stays the same.
    /// </summary>
    private bool NavigateByKey(System.Windows.Forms.Keys key) {
        bool vertical = key == System.Windows.Forms.Keys.Up || key == System.Windows.Forms.Keys.Down;
        bool forward = key == System.Windows.Forms.Keys.Right || key == System.Windows.Forms.Keys.Down;
        int index = GetHoveredIndex();
        if (!IsValidIndex(index)) {
            index = GetSelectedIndex();
        }
        if (IsValidIndex(index)) {
            index = GetPickerGrid().NavigateIndex(index, vertical, forward);
        } else {
            index = 0;
        }
        HoverIndex(index);
        return true;
    }
    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        base.OnMouseDown(e);
        if (Enabled) {
            // With an overlay attached, a click selects without moving focus to this control.
            if (!HasOverlay()) {
                Focus();
            }
            SelectAt(e.X, e.Y);
        }
    }
    protected override void OnMouseLeave(System.EventArgs e) {
        base.OnMouseLeave(e);
        ClearSelection();
    }
    protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
        base.OnMouseMove(e);
        if (Enabled) {
            System.Drawing.Point location = e.Location;
            // Skipping an unchanged location avoids recomputing hover and resetting the tooltip
            // when the pointer has not moved.
            if (location != lastMouseLocation) {
                UpdateHoverAt(location.X, location.Y);
                lastMouseLocation = location;
            }
        }
    }
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
        bool enabled = Enabled;
        System.Drawing.Graphics graphics = e.Graphics;
        System.Drawing.Rectangle bounds = ClientRectangle;
        using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Windows.Forms.ProfessionalColors.ToolStripDropDownBackground)) {
            graphics.FillRectangle(brush, bounds);
        }
        GetPickerGrid().DrawItems(graphics, enabled);
        if (ShouldDrawBorder()) {
            System.Drawing.Rectangle border = bounds;
            // DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps the right
            // and bottom edges inside the client area.
            border.Width--;
            border.Height--;
            graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, border);
        }
        if (enabled && !HasOverlay() && Focused) {
            System.Drawing.Rectangle focus = bounds;
            // Inset by one pixel so the focus rectangle sits just inside the border line.
            focus.Inflate(-1, -1);
            System.Windows.Forms.ControlPaint.DrawFocusRectangle(graphics, focus);
        }
    }
    /// <summary>
    /// Left empty because OnPaint fills the whole client rectangle; erasing here as well would
    /// paint the background twice.
    /// </summary>
    protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pe) {
    }
    protected virtual void OnSelectionChanged(System.EventArgs e) {
        if (selectionChanged != null) {
            selectionChanged(this, e);
        }
    }
    private void RaiseSelectionChanged() {
        OnSelectionChanged(System.EventArgs.Empty);
    }
    /// <summary>
    /// Sets hover from the pointer position. Several items can end up hovered if their hit areas
    /// overlap. The tooltip shows the display name of the first hovered item.
    /// </summary>
    private void UpdateHoverAt(int x, int y) {
        T previous = GetHoveredItem();
        foreach (T item in GetItemList()) {
            bool hovered = item.HitTest(x, y);
            SetItemHovered(item, hovered);
        }
        UpdateToolTip(previous, true);
    }
    /// <summary>
    /// Hovers the item whose index equals index and clears all others. The tooltip is always
    /// removed, because this keyboard path passes showToolTip as false.
    /// </summary>
    private void HoverIndex(int index) {
        T previous = GetHoveredItem();
        foreach (T item in GetItemList()) {
            bool hovered = item.GetIndex() == index;
            SetItemHovered(item, hovered);
        }
        UpdateToolTip(previous, false);
    }
    /// <summary>
    /// Only items whose flag actually changes are invalidated, which keeps repainting small.
    /// </summary>
    private void SetItemHovered(T item, bool hovered) {
        if (hovered != item.GetHovered()) {
            item.SetHovered(hovered);
            InvalidateItem(item);
        }
    }
    private void UpdateToolTip(T previous, bool showToolTip) {
        T hovered = GetHoveredItem();
        if (showToolTip && hovered != null && !string.IsNullOrEmpty(hovered.GetDisplayName())) {
            toolTip.SetToolTip(this, hovered.GetDisplayName());
        } else {
            toolTip.RemoveAll();
        }
        // Update paints the invalidated item regions at once instead of waiting for the next paint
        // message.
        Update();
    }
    private int GetHoveredIndex() {
        T item = GetHoveredItem();
        if (item == null) {
            return NoIndex;
        }
        return item.GetIndex();
    }
    private T GetHoveredItem() {
        foreach (T item in GetItemList()) {
            if (item.GetHovered()) {
                return item;
            }
        }
        return default(T);
    }
    /// <summary>
    /// A click on an item whose CanSelect is false targets the item already checked, so the
    /// selection stays the same. A click that hits no item does nothing.
    /// </summary>
    private void SelectAt(int x, int y) {
        if (FindItemAt(x, y) != null) {
            T target = default(T);
            foreach (T item in GetItemList()) {
                if (item.HitTest(x, y)) {
                    target = item.CanSelect() ? item : GetSelectedItem();
                    break;
                }
            }
            ApplySelection(candidate => candidate == target);
        }
    }
    /// <summary>
    /// Returns whether the checked item changed. An index that matches no item leaves target null,
    /// which unchecks everything.
    /// </summary>
    private bool SelectIndex(int index) {
        T target = default(T);
        foreach (T item in GetItemList()) {
            if (item.GetIndex() == index) {
                target = item.CanSelect() ? item : GetSelectedItem();
                break;
            }
        }
        return ApplySelection(candidate => candidate == target);
    }
    private bool SelectHovered() {
        int index = GetHoveredIndex();
        // The IsValidIndex check stops NoIndex from reaching SelectIndex, which would otherwise
        // clear the selection.
        return IsValidIndex(index) && SelectIndex(index);
    }
    /// <summary>
    /// Sets each item's checked flag to match(item) and invalidates only the items that changed. It
    /// then returns whether GetSelectedItem now differs from the item checked before.
    /// </summary>
    internal bool ApplySelection(System.Predicate<T> match) {
        T previous = GetSelectedItem();
        foreach (T item in GetPickerGrid().GetItems()) {
            bool isChecked = match(item);
            if (isChecked != item.GetChecked()) {
                item.SetChecked(isChecked);
                InvalidateItem(item);
            }
        }
        return CommitSelection(previous);
    }
    /// <summary>
    /// Compares by reference against the checked item from before the change. On a change it clears
    /// hover, raises the event and then repaints at once; otherwise it returns false and raises
    /// nothing.
    /// </summary>
    private bool CommitSelection(T previous) {
        if (previous != GetSelectedItem()) {
            ClearSelection();
            RaiseSelectionChanged();
            Update();
            return true;
        }
        return false;
    }
    private int GetFirstIndex() {
        if (GetItemCount() <= 0) {
            return -1;
        }
        return 0;
    }
    private int GetLastIndex() {
        return GetItemCount() - 1;
    }
    /// <summary>
    /// Valid indexes run from 0 to count-1; with no items, both bounds are -1.
    /// </summary>
    private bool IsValidIndex(int index) {
        return index >= GetFirstIndex() && index <= GetLastIndex();
    }
    private int GetItemCount() {
        return GetItemList().Count;
    }
    /// <summary>
    /// Invalidates the item's bounds grown by 2 pixels on every side, so drawing up to 2 pixels
    /// outside the item is repainted too.
    /// </summary>
    private void InvalidateItem(T item) {
        System.Drawing.Rectangle bounds = item.GetBounds();
        bounds.Inflate(2, 2);
        Invalidate(bounds);
    }
}
