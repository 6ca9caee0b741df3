/*
 * Shows a tree of nodes beside a main panel that holds the options panel created by the selected
 * node. A navigation request is stored as a pending DialogArgs and applied once, when the form
 * loads, is activated, or ends a tree update. It chooses a node by object, name or key, or from a
 * saved tree view state. Window size, splitter position and tree state are saved and restored
 * through IWindowBounds, using virtual Setting properties that here store nothing. Layout controls
 * are virtual and return null here, so a derived form must supply them. Most handlers bracket
 * their work with BeginSuspend and EndSuspend, which take and release the context lock.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using SystemColors = System.Drawing.SystemColors;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[EditorBrowsable(EditorBrowsableState.Never)]
public class TreeNavigationForm : Form, IWindowBounds, IRowStore
{
  private WorkbookSetContext context;
  private ControlRegistry controlRegistry;
  /// <summary>
  /// Consumed and cleared by ApplyPendingNavigation.
  /// </summary>
  private DialogArgs pendingNavigation;
  /// <summary>
  /// Name of a control to focus inside the content panel. FocusPendingControl clears it after one
  /// attempt.
  /// </summary>
  private string pendingFocusName;
  /// <summary>
  /// True between SetUpdating(true) and EndTreeUpdate. While set, the content panel is neither
  /// replaced nor written back.
  /// </summary>
  private bool updating;
  /// <summary>
  /// The selection before the latest SelectNode call. ValidateLabelEdit compares the current
  /// selection against it.
  /// </summary>
  private ExplorerNode previousSelectedNode;
  private TreeViewState treeViewState;
  /// <summary>
  /// Set by MarkStatePending and consumed once by ApplyPendingTreeState.
  /// </summary>
  private bool statePending;
  private ExplorerNode draggedNode;
  /// <summary>
  /// False only while BeginNodeEdit runs, so an edit started in code is not refused for a fresh
  /// selection.
  /// </summary>
  private bool isEnabled = true;
  /// <summary>
  /// The node currently drawn with the drop highlight.
  /// </summary>
  private ExplorerNode dropTargetNode;

  /// <summary>
  /// Leaves the context null, so the context-based members need SetContext first.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public TreeNavigationForm()
  {
  }

  internal TreeNavigationForm(IWorkbookSet workbookSet)
  {
    this.context = WorkbookSetContext.GetForWorkbookSet(workbookSet);
    // The context must be assigned before this call, because the event registry is read from it.
    this.GetEventRegistry().Register(this);
    this.controlRegistry = new ControlRegistry(this.context);
  }

  /// <summary>
  /// Escape closes the form. Delete acts only when the tree has focus and the selected node allows
  /// both paste and delete; it then calls OnSelected under the context lock. Keys handled here skip
  /// the base processing.
  /// </summary>
  protected override bool ProcessDialogKey(Keys keyData)
  {
    bool flag = false;
    switch (keyData)
    {
      case Keys.Escape:
        this.Close();
        flag = true;
        break;
      case Keys.Delete:
        if (this.TreeView.Focused)
        {
          ExplorerNode selectedNode = this.GetSelectedNode();
          if (selectedNode != null)
          {
            this.BeginSuspend();
            try
            {
              if (selectedNode.CanPaste() && selectedNode.CanDelete())
              {
                selectedNode.OnSelected();
                flag = true;
                break;
              }
              break;
            }
            finally
            {
              this.EndSuspend();
            }
          }
          else
            break;
        }
        else
          break;
    }
    return flag || base.ProcessDialogKey(keyData);
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
      this.controlRegistry.DisposeAll();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Returns true only if a request was pending. Focusing the control is optional because Form_Load
  /// calls this before the form is shown.
  /// </summary>
  private bool ApplyPendingNavigation(bool focusControl)
  {
    if (this.pendingNavigation != null)
    {
      ExplorerNode node = null;
      object target = this.pendingNavigation.GetTarget();
      bool isExpand = this.pendingNavigation.ShouldExpand();
      bool beginEdit = this.pendingNavigation.ShouldBeginEdit();
      string str = this.pendingNavigation.GetFocusControlName();
      // The target type chooses the lookup: a node is used directly, a string is matched against
      // node names, and any other non-null value is matched by key.
      if (target is ExplorerNode)
        node = (ExplorerNode) target;
      else if (target is string)
        node = this.FindNodeByName(this.TreeView.Nodes, (string) target);
      else if (target != null)
        node = this.FindNodeByKey(this.TreeView.Nodes, target);
      TreeViewState state = this.pendingNavigation.GetTreeViewState();
      if (state != null)
      {
        state.ApplyTo(this.TreeView);
        // Unless the request is explicit, the selection stored in the saved tree state replaces
        // the target, and expansion is dropped.
        if (!this.pendingNavigation.IsExplicit() && state.GetSelectedNode() != null)
        {
          node = (ExplorerNode) state.GetSelectedNode();
          isExpand = false;
        }
      }
      if (node != null)
      {
        // When the found node has a parent, the parent is selected, expanded and scrolled into
        // view instead.
        ExplorerNode parentNode = node.GetParentNode();
        if (parentNode != null)
          node = parentNode;
        this.SelectNode(node);
        if (isExpand)
          node.Expand();
        node.EnsureVisible();
        if (beginEdit)
          this.BeginNodeEdit(node);
      }
      // The focus name is kept even when focusControl is false, so Form_Shown can focus it later.
      this.pendingFocusName = str;
      if (focusControl)
        this.FocusPendingControl();
      // Cleared so that each request is applied only once.
      this.pendingNavigation = null;
      return true;
    }
    return false;
  }

  private void FocusPendingControl()
  {
    if (this.pendingFocusName == null)
      return;
    OptionsPanelBase panel = this.GetContentControl();
    if (panel != null)
    {
      // The search covers nested controls. Focus moves only when exactly one control has that
      // name; zero or several matches leave focus unchanged.
      Control[] controlArray = panel.Controls.Find(this.pendingFocusName, true);
      if (controlArray != null && controlArray.Length == 1)
        controlArray[0].Focus();
    }
    this.pendingFocusName = null;
  }

  /// <summary>
  /// Searches depth-first, visiting a node before its children. MatchKey may return a node, and the
  /// first non-null result wins.
  /// </summary>
  private ExplorerNode FindNodeByKey(TreeNodeCollection nodes, object key)
  {
    for (int index = 0; index < nodes.Count; ++index)
    {
      ExplorerNode current = (ExplorerNode) nodes[index];
      ExplorerNode node = current.MatchKey(key);
      if (node != null)
        return node;
      ExplorerNode child = this.FindNodeByKey(current.Nodes, key);
      if (child != null)
        return child;
    }
    return null;
  }

  /// <summary>
  /// Depth-first, ordinal, case-sensitive name match; the first match wins.
  /// </summary>
  private ExplorerNode FindNodeByName(TreeNodeCollection nodes, string name)
  {
    for (int index = 0; index < nodes.Count; ++index)
    {
      ExplorerNode node = (ExplorerNode) nodes[index];
      if (string.Equals(node.Name, name))
        return node;
      ExplorerNode child = this.FindNodeByName(node.Nodes, name);
      if (child != null)
        return child;
    }
    return null;
  }

  /// <summary>
  /// Drag events report screen coordinates, while mouse events report tree client coordinates.
  /// </summary>
  private ExplorerNode GetNodeAt(int x, int y, bool screenCoordinates)
  {
    if (screenCoordinates)
    {
      Point point = this.TreeView.PointToClient(new Point(x, y));
      return (ExplorerNode) this.TreeView.GetNodeAt(point);
    }
    return (ExplorerNode) this.TreeView.GetNodeAt(x, y);
  }

  private void SetDropHighlight(ExplorerNode node, bool clear)
  {
    if (node == null)
      return;
    if (clear)
    {
      // Color.Empty makes the node use the tree's own colors again.
      node.BackColor = Color.Empty;
      node.ForeColor = Color.Empty;
    }
    else
    {
      node.BackColor = SystemColors.Highlight;
      node.ForeColor = SystemColors.HighlightText;
    }
  }

  internal void OnNodeActivated(ExplorerNode node)
  {
    this.GetContext().GetHostForPair(this, node.GetKey());
  }

  /// <summary>
  /// Skipped while an update is running; EndTreeUpdate calls it afterwards. The panel is replaced
  /// only when the selected node yields a different one.
  /// </summary>
  private void ShowSelectedNodeContent()
  {
    if (this.updating)
      return;
    this.BeginSuspend();
    try
    {
      IApplicationWindow window = this.GetContext().ActiveWorkbookState();
      // Records whether the workbook window was active, so it can be reactivated if swapping
      // panels took activation away.
      bool flag = window != null && window.IsActive();
      ExplorerNode selectedNode = this.GetSelectedNode();
      OptionsPanelBase current = this.GetContentControl();
      OptionsPanelBase control = selectedNode != null ? selectedNode.CreateValue(this.controlRegistry) : null;
      if (current != control)
      {
        this.MainPanel.Controls.Clear();
        if (control != null)
        {
          // A panel that is not fill-docked is set to Fill and laid out once in a temporary panel
          // with the main panel's size, margin and padding. It is then detached and the temporary
          // panel disposed before the real add.
          if (control.Dock != DockStyle.Fill)
          {
            control.Dock = DockStyle.Fill;
            Panel layoutPanel = new Panel()
            {
              Margin = this.MainPanel.Margin,
              Padding = this.MainPanel.Padding,
              Size = this.MainPanel.Size,
              Controls = {
                control
              }
            };
            layoutPanel.PerformLayout();
            layoutPanel.Controls.Remove(control);
            layoutPanel.Controls.Clear();
            layoutPanel.Dispose();
          }
          this.MainPanel.Controls.Add(control);
          // The form's Enter-key button follows the newly shown panel.
          this.AcceptButton = control.GetDefaultButton();
        }
      }
      if (flag && !window.IsActive())
        window.Activate();
      // Sent on every call, even when the panel did not change.
      this.GetContext().HandleExplorerEvent(control, new StatusEventArgs(null, Orientation22.Horizontal));
    }
    finally
    {
      this.EndSuspend();
    }
  }

  /// <summary>
  /// Needs a selected node. BeginUpdate and EndUpdate suppress redrawing while the tree changes.
  /// </summary>
  internal void CollapseSelectedNode()
  {
    this.TreeView.BeginUpdate();
    this.GetSelectedNode().Collapse();
    this.TreeView.EndUpdate();
  }

  internal void ExpandSelectedNode()
  {
    this.TreeView.BeginUpdate();
    this.GetSelectedNode().ExpandAll();
    this.GetSelectedNode().EnsureVisible();
    this.TreeView.EndUpdate();
  }

  internal bool ExecuteCommand(Command command)
  {
    return this.GetCommandManager().Execute(command);
  }

  internal void ApplySelectedNodeContent()
  {
    if (this.updating)
      return;
    ExplorerNode node = this.GetSelectedNode();
    OptionsPanelBase panel = this.GetContentControl();
    // Writes the panel's values back into the node. Nothing happens while updating or when the
    // node or panel is missing.
    if (node == null || panel == null)
      return;
    node.ApplyValue(panel);
  }

  internal void SetUpdating(bool value)
  {
    // Passing true starts a tree update. Passing false only clears the flag without calling
    // EndUpdate, so a later EndTreeUpdate returns at once.
    if (!(this.updating = value))
      return;
    this.TreeView.BeginUpdate();
  }

  internal void EndTreeUpdate()
  {
    if (!this.updating)
      return;
    this.updating = false;
    this.TreeView.EndUpdate();
    // A pending navigation takes precedence over refreshing the selected node's content.
    if (this.ApplyPendingNavigation(true))
      return;
    this.ShowSelectedNodeContent();
  }

  [SpecialName]
  internal DialogArgs GetPendingNavigation()
  {
    return this.pendingNavigation;
  }

  [SpecialName]
  internal void SetPendingNavigation(DialogArgs value)
  {
    this.pendingNavigation = value;
  }

  [SpecialName]
  internal OptionsPanelBase GetContentControl()
  {
    Control.ControlCollection controls = this.MainPanel.Controls;
    // ShowSelectedNodeContent clears the main panel before adding, so index 0 holds its panel.
    if (controls.Count > 0)
      return (OptionsPanelBase) controls[0];
    return null;
  }

  [SpecialName]
  internal Bucket GetContentKind()
  {
    OptionsPanelBase panel = this.GetContentControl();
    // Returns Bucket.Zero when no panel is shown.
    if (panel == null)
      return Bucket.Zero;
    return panel.GetPanelMode();
  }

  [SpecialName]
  internal ExplorerNode GetSelectedNode()
  {
    return (ExplorerNode) this.TreeView.SelectedNode;
  }

  [SpecialName]
  internal void SelectNode(ExplorerNode node)
  {
    // Recorded before the change so that ValidateLabelEdit can detect a selection made just before
    // an edit.
    this.previousSelectedNode = this.GetSelectedNode();
    this.TreeView.SelectedNode = node;
  }

  [SpecialName]
  internal object GetSelectedNodeValue()
  {
    ExplorerNode node = this.GetSelectedNode();
    if (node != null)
      return node.GetKey();
    return null;
  }

  [SpecialName]
  internal bool HasNodes()
  {
    return this.TreeView.Nodes.Count > 0;
  }

  /// <summary>
  /// Returns null here; a derived form supplies the real control. The same holds for the three
  /// properties below.
  /// </summary>
  internal virtual Panel MainPanel
  {
    get
    {
      return null;
    }
  }

  internal virtual SplitContainer SplitContainer
  {
    get
    {
      return null;
    }
  }

  internal virtual ToolStripStatusLabel StatusLabel
  {
    get
    {
      return null;
    }
  }

  internal virtual TreeView TreeView
  {
    get
    {
      return null;
    }
  }

  internal virtual void OnUIStateChange(HostEventArgs e)
  {
  }

  internal virtual void UpdateStatusText(object sender, StatusEventArgs e)
  {
    if (this.StatusLabel == null)
      return;
    string status = null;
    OptionsPanelBase panel = this.GetContentControl();
    // Status text is taken only from the panel or a control nested in it. It falls back to the
    // event's name, then the panel title, then "Ready"; a sender outside the panel always shows
    // "Ready".
    if (panel != null && (sender == panel || (sender is Control && panel.Contains(sender as Control))))
    {
      status = e.GetName();
      if (status == null)
        status = panel.GetTitle();
    }
    if (status == null)
      status = "Ready";
    this.StatusLabel.Text = status;
  }

  internal void ActivateAndNavigate()
  {
    this.Activate();
    this.ApplyPendingNavigation(true);
  }

  internal virtual Size SettingDefaultSize
  {
    get
    {
      // Default size of 620 by 412 pixels, reported through GetBounds.
      return new Size(620, 412);
    }
  }

  /// <summary>
  /// Here the Setting properties return empty or zero values and ignore writes. Derived forms give
  /// them storage.
  /// </summary>
  internal virtual Size SettingSize
  {
    get
    {
      return Size.Empty;
    }
    set
    {
    }
  }

  internal virtual int SettingSplitterDistance
  {
    get
    {
      return 0;
    }
    set
    {
    }
  }

  internal virtual string SettingTreeViewState
  {
    get
    {
      return null;
    }
    set
    {
    }
  }

  [SpecialName]
  DialogArgs IWindowBounds.GetPendingArgs()
  {
    return this.GetPendingNavigation();
  }

  [SpecialName]
  void IWindowBounds.SetPendingArgs(DialogArgs value)
  {
    this.SetPendingNavigation(value);
  }

  [SpecialName]
  string IWindowBounds.GetSettingsName()
  {
    // The runtime type name gives each derived form its own settings name.
    return this.GetType().Name;
  }

  /// <summary>
  /// Position comes from the live form, but width and height come from the saved setting rather
  /// than the current size. hasBounds is always true.
  /// </summary>
  void IWindowBounds.GetBounds(out int left, out int top, out int width, out int height, out int defaultWidth, out int defaultHeight, out bool hasBounds)
  {
    Point location = this.Location;
    Size settingSize = this.SettingSize;
    Size settingDefaultSize = this.SettingDefaultSize;
    left = location.X;
    top = location.Y;
    width = settingSize.Width;
    height = settingSize.Height;
    defaultWidth = settingDefaultSize.Width;
    defaultHeight = settingDefaultSize.Height;
    hasBounds = true;
  }

  void IWindowBounds.LoadSettings()
  {
    // Requires SplitContainer to be supplied by a derived form.
    this.SplitContainer.SplitterDistance = this.SettingSplitterDistance;
    this.treeViewState = TreeViewState.FromXml(this.SettingTreeViewState);
    // A saved tree state with no pending request gets an empty request, so the next
    // ApplyPendingNavigation restores that state.
    if (this.treeViewState != null && this.GetPendingNavigation() == null)
      this.SetPendingNavigation(DialogArgs.Create(null, null, false, false, false, false));
    if (this.GetPendingNavigation() != null)
      this.GetPendingNavigation().SetTreeViewState(this.treeViewState);
  }

  void IWindowBounds.Restore()
  {
    if (this.WindowState == FormWindowState.Minimized)
      this.WindowState = FormWindowState.Normal;
    this.ActivateAndNavigate();
  }

  void IWindowBounds.SaveSettings()
  {
    this.SettingSplitterDistance = this.SplitContainer.SplitterDistance;
    // If no state was captured during the session, the current tree is captured so that one is
    // always saved.
    if (this.treeViewState == null)
      this.CaptureTreeState();
    this.SettingTreeViewState = this.treeViewState.ToXml();
  }

  void IWindowBounds.SetBounds(int left, int top, int width, int height)
  {
    // Only width and height are stored; the position arguments are not used.
    this.SettingSize = new Size(width, height);
  }

  void IWindowBounds.Navigate(object target)
  {
    ControlHelper.NavigateWindow(this.GetContext(), target, this, this.GetPendingNavigation());
  }

  void IWindowBounds.OnStatusChanged(object sender, StatusEventArgs e)
  {
    this.UpdateStatusText(sender, e);
  }

  void IWindowBounds.OnHostStateChanged(object sender, HostEventArgs e)
  {
    this.OnUIStateChange(e);
  }

  [SpecialName]
  int IRowStore.RowCount()
  {
    // The IRowStore members read the selected node and require one to exist.
    return this.GetSelectedNode().Nodes.Count;
  }

  [SpecialName]
  string IRowStore.RowKey()
  {
    return this.GetSelectedNode().Name;
  }

  [SpecialName]
  string IRowStore.RowLabel()
  {
    return this.GetSelectedNode().Text;
  }

  void IRowStore.SetRowCount(int delay)
  {
    this.CycleNodes(this.TreeView.Nodes, delay);
  }

  /// <summary>
  /// Walks every node depth-first, selecting and repainting each one. Messages are processed before
  /// and after an optional pause of delay milliseconds; zero or negative skips the pause.
  /// </summary>
  private void CycleNodes(TreeNodeCollection nodes, int delay)
  {
    foreach (TreeNode treeNode in nodes)
    {
      ExplorerNode node = (ExplorerNode) treeNode;
      this.TreeView.SelectedNode = node;
      this.Refresh();
      Application.DoEvents();
      if (delay > 0)
        System.Threading.Thread.Sleep(delay);
      Application.DoEvents();
      this.CycleNodes(node.Nodes, delay);
    }
  }

  [SpecialName]
  internal WorkbookSetContext GetContext()
  {
    return this.context;
  }

  [SpecialName]
  internal void SetContext(WorkbookSetContext value)
  {
    this.context = value;
  }

  [SpecialName]
  internal CommandManager GetCommandManager()
  {
    return this.GetContext().GetCommandManager();
  }

  [SpecialName]
  internal EventRegistry GetEventRegistry()
  {
    return this.GetContext().GetExplorers();
  }

  [SpecialName]
  internal SelectionState GetActiveValidator()
  {
    return this.GetCommandManager().ActiveValidator;
  }

  [SpecialName]
  internal IWorkbookSet GetWorkbookSet()
  {
    return this.GetContext().GetWorkbookSet();
  }

  /// <summary>
  /// Pairs with EndSuspend. Each caller puts the release in a finally block so the lock is freed
  /// even on an exception.
  /// </summary>
  internal void BeginSuspend()
  {
    this.GetContext().AcquireLock();
  }

  internal void EndSuspend()
  {
    this.GetContext().ReleaseLock5();
  }

  private void CaptureTreeStateIfNeeded()
  {
    // Captures the tree state only while an explicit request is pending or the form contains
    // focus.
    if (this.pendingNavigation != null && this.pendingNavigation.IsExplicit() || this.ContainsFocus)
      this.CaptureTreeState();
  }

  internal virtual void AfterTreeViewStateSaved(TreeViewState treeViewState)
  {
  }

  internal virtual TreeViewState BeforeLoadTreeViewState(TreeViewState treeViewState)
  {
    return treeViewState;
  }

  /// <summary>
  /// Runs at most once per MarkStatePending. The saved state is reapplied only when no request is
  /// pending and a state exists, after the BeforeLoadTreeViewState hook may replace it.
  /// </summary>
  internal void ApplyPendingTreeState()
  {
    if (this.statePending)
    {
      if (this.GetPendingNavigation() == null && this.treeViewState != null)
      {
        this.treeViewState = this.BeforeLoadTreeViewState(this.treeViewState);
        this.SetPendingNavigation(DialogArgs.Create(null, null, false, false, false, false));
        this.GetPendingNavigation().SetTreeViewState(this.treeViewState);
        this.ApplyPendingNavigation(true);
      }
      this.statePending = false;
    }
  }

  internal void MarkStatePending()
  {
    this.statePending = true;
  }

  private void CaptureTreeState()
  {
    // A fresh state object is built on each capture before the hook sees it.
    this.treeViewState = new TreeViewState();
    this.treeViewState.CaptureFrom(this.TreeView);
    this.AfterTreeViewStateSaved(this.treeViewState);
  }

  internal virtual void TreeView_AfterCollapse(object sender, TreeViewEventArgs e)
  {
    this.CaptureTreeStateIfNeeded();
  }

  internal virtual void TreeView_AfterExpand(object sender, TreeViewEventArgs e)
  {
    this.CaptureTreeStateIfNeeded();
  }

  internal virtual void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
  {
    // The tree state is captured before the content panel is swapped.
    this.CaptureTreeStateIfNeeded();
    this.ShowSelectedNodeContent();
  }

  internal virtual void TreeView_MouseDown(object sender, MouseEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      // Any mouse button selects the node under the pointer, under the context lock.
      ExplorerNode node = this.GetNodeAt(e.X, e.Y, false);
      if (node == null)
        return;
      this.SelectNode(node);
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void TreeView_MouseUp(object sender, MouseEventArgs e)
  {
  }

  /// <summary>
  /// Clearing isEnabled while BeginEdit runs makes ValidateLabelEdit skip its previous-selection
  /// check.
  /// </summary>
  internal void BeginNodeEdit(ExplorerNode node)
  {
    this.isEnabled = false;
    node.BeginEdit();
    this.isEnabled = true;
  }

  internal virtual void ValidateLabelEdit(object sender, NodeLabelEditEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      bool flag = false;
      // Cancels an edit when the selection just changed, when the edited node is not the selected
      // one, or when the node's CanRefresh returns false. For example, a click that both selects
      // and starts an edit is cancelled unless BeginNodeEdit started it.
      if (this.isEnabled && this.previousSelectedNode != this.GetSelectedNode())
        flag = true;
      else if (this.GetSelectedNode() != e.Node)
        flag = true;
      else if (!(e.Node as ExplorerNode).CanRefresh())
        flag = true;
      if (!flag)
        return;
      e.CancelEdit = true;
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void CommitLabelEdit(object sender, NodeLabelEditEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      if ((e.Node as ExplorerNode).TryRename(e.Label))
        this.GetContext().HandleExplorerEvent(this.GetContentControl(), new StatusEventArgs(null, Orientation22.Horizontal));
      // The tree's own label change is always cancelled; TryRename handles the name, and a
      // successful rename is reported to the context.
      e.CancelEdit = true;
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void StartNodeDrag(object sender, ItemDragEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      bool flag;
      // The non-short-circuit | ensures the right-button flag is always assigned. A right-drag or
      // a held Ctrl key gives Copy; a plain left-drag gives Move.
      if (e.Button == MouseButtons.Left | (flag = e.Button == MouseButtons.Right))
      {
        DragDropEffects allowedEffects = flag || (Control.ModifierKeys & Keys.Control) != Keys.None ? DragDropEffects.Copy : DragDropEffects.Move;
        ExplorerNode node = e.Item as ExplorerNode;
        this.draggedNode = node;
        // DoDragDrop returns only when the drag ends, so the lock is held for the whole drag.
        this.DoDragDrop(this.draggedNode, allowedEffects);
      }
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void DragOverNode(object sender, DragEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      // The effect starts as None and is raised only when both nodes accept the drag.
      e.Effect = DragDropEffects.None;
      if (this.draggedNode == null || sender != this.TreeView)
        return;
      ExplorerNode node = this.GetNodeAt(e.X, e.Y, true);
      // When the pointer leaves the previous target, that target's highlight is removed.
      if (this.dropTargetNode != node)
        this.SetDropHighlight(this.dropTargetNode, true);
      if (node == null || !this.draggedNode.CanDragOver(e.AllowedEffect) || !node.CanDropNode(this.draggedNode, e.AllowedEffect))
        return;
      e.Effect = e.AllowedEffect;
      this.SetDropHighlight(node, false);
      this.dropTargetNode = node;
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void DropNode(object sender, DragEventArgs e)
  {
    this.BeginSuspend();
    try
    {
      ExplorerNode node = this.GetNodeAt(e.X, e.Y, true);
      // The effect chosen during the drag-over is passed on, and all drag state is cleared after
      // the drop.
      node.DropNode(this.draggedNode, e.Effect);
      this.SetDropHighlight(node, true);
      this.draggedNode = null;
      this.dropTargetNode = null;
    }
    finally
    {
      this.EndSuspend();
    }
  }

  internal virtual void Form_Closed(object sender, FormClosedEventArgs e)
  {
    ControlHelper.OnWindowClosed(this.GetContext(), sender, e);
    ControlHelper.ReleaseWindow(this);
  }

  internal virtual void Form_Closing(object sender, FormClosingEventArgs e)
  {
  }

  internal virtual void Form_Load(object sender, EventArgs e)
  {
    ControlHelper.OnWindowLoad(sender, e);
    // Trial contexts get an evaluation suffix on the title.
    if (this.GetContext().IsTrial())
      this.Text = this.Text + " - Evaluation Version";
    // Navigation is applied without moving focus, because the form is not shown yet; Form_Shown
    // then focuses the stored control.
    this.ApplyPendingNavigation(false);
  }

  internal virtual void Form_Shown(object sender, EventArgs e)
  {
    this.FocusPendingControl();
  }

  internal virtual void SplitPanel_Paint(object sender, PaintEventArgs e)
  {
    Panel panel = (Panel) sender;
    // Paints the splitter background over the sender panel's full client area.
    ControlHelper.DrawSplitterBackground(e.Graphics, new Rectangle(0, 0, panel.Width, panel.Height), false);
  }

  /// <summary>
  /// These IWindowBounds members pass straight through to the form's own position, size, Close and
  /// Show.
  /// </summary>
  int IWindowBounds.Bottom
  {
    get
    {
      return this.Bottom;
    }
  }

  int IWindowBounds.Height
  {
    get
    {
      return this.Height;
    }
    set
    {
      this.Height = value;
    }
  }

  int IWindowBounds.Left
  {
    get
    {
      return this.Left;
    }
    set
    {
      this.Left = value;
    }
  }

  int IWindowBounds.Right
  {
    get
    {
      return this.Right;
    }
  }

  int IWindowBounds.Top
  {
    get
    {
      return this.Top;
    }
    set
    {
      this.Top = value;
    }
  }

  int IWindowBounds.Width
  {
    get
    {
      return this.Width;
    }
    set
    {
      this.Width = value;
    }
  }

  void IWindowBounds.Close()
  {
    this.Close();
  }

  void IWindowBounds.Show()
  {
    this.Show();
  }
}
