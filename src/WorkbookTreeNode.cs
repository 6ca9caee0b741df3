/*
 * Builds and keeps in step a Windows Forms tree that mirrors a SpreadsheetGear workbook set:
 * workbooks, then sheets, then defined names, outline and page-setup entries under each worksheet.
 * The abstract base supplies "cannot" defaults for every capability query and empty actions, and
 * each nested node type overrides only what applies at its level. Edits run as SpreadsheetGear
 * commands through ExecuteCommand. Before a command a node stores a marker in its own or its
 * parent's Tag, and clears it if the command fails. The Sync methods then rebuild child order from
 * the model, swap the Tag for any node they had to create, and call RunPendingAction. Selecting a
 * node binds one shared options panel per panel type, looked up in a ControlRegistry, to that
 * node's model object.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Commands;

/// <summary>
/// Base of every node in the workbook tree; subclasses describe one model object (set, workbook,
/// sheet, names, name, outline or page setup) and differ only in which capability queries and
/// actions they override.
/// </summary>
internal abstract class WorkbookTreeNode : ExplorerNode
{
    internal WorkbookTreeNode(TreeNavigationForm form)
        : base(form)
    {
    }

    /// <summary>
    /// Capability queries default to false so a node only offers an operation after its subclass
    /// overrides the query; the action methods below default to doing nothing for the same reason.
    /// </summary>
    [SpecialName]
    internal virtual bool IsRootLevel()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanAddWorkbook()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanCopyWorkbook()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanRefreshWorkbooks()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool IsWorkbookLevel()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanDeleteWorkbook()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanInsertSheet()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanInsertSheetAtEnd()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool IsSheetLevel()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanEditSheetStructure()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanMoveSheet()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanHideSheet()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool IsDefinedNamesLevel()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanAddDefinedName()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanRenameNode()
    {
        return false;
    }

    [SpecialName]
    internal virtual bool CanDragNode()
    {
        return false;
    }


    internal virtual void AddWorkbook()
    {
    }

    internal virtual void AddWorkbooksFromQueue()
    {
    }

    internal virtual void AddWorksheet()
    {
    }

    internal virtual void InsertWorksheet()
    {
    }

    internal virtual void CopySheet()
    {
    }

    internal virtual void HideSheet()
    {
    }

    internal virtual void AddDefinedName()
    {
    }

    /// <summary>
    /// Returns false while the controller reports pending notifications or while the workbook's
    /// structure is protected; sheet-level edits and workbook deletion are gated through this
    /// single check.
    /// </summary>
    protected bool IsWorkbookEditable(IWorkbook workbook)
    {
        return !GetController().HasPendingNotifications() && !workbook.ProtectStructure;
    }

    #region Nested type: WorkbookSetNode

    /// <summary>
    /// Root node for one IWorkbookSet; it holds one WorkbookNode per workbook, in the set's order,
    /// and attaches itself to the main form's TreeView when loaded.
    /// </summary>
    internal class WorkbookSetNode : WorkbookTreeNode
    {
        /// <summary>
        /// Assigned by LoadWorkbooks rather than the constructor, so GetKey, ApplyValue and
        /// GetWorkbooks rely on LoadWorkbooks having run first.
        /// </summary>
        private IWorkbookSet workbookSet;

        internal WorkbookSetNode(TreeNavigationForm form, IWorkbookSet workbookSet)
            : base(form)
        {
            LoadWorkbooks(workbookSet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "WorkbookSet";
        }

        [SpecialName]
        internal override bool IsRootLevel()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanAddWorkbook()
        {
            return !GetController().HasPendingNotifications();
        }


        /// <summary>
        /// Passing null as the file name leaves the choice of target to the controller's
        /// SaveWorkbookAs.
        /// </summary>
        internal override void AddWorkbook()
        {
            AddWorkbookFile(null);
        }

        private WorkbookSetCommand.AddWorkbookCommand AddWorkbookFile(string fileName)
        {
            // The string marker tells SyncWorkbooks that an add is in progress, so the node it
            // creates for the new workbook replaces the marker in Tag before RunPendingAction
            // runs.
            Tag = "AddWorkbook";
            bool added;
            WorkbookSetCommand.AddWorkbookCommand command = GetController().SaveWorkbookAs(fileName, out added);
            // When the controller reports that nothing was added, the marker is cleared so a later
            // sync does not mistake an unrelated new workbook for this request.
            if (!added)
            {
                Tag = null;
            }
            return command;
        }

        [SpecialName]
        internal override bool CanCopyWorkbook()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanRefreshWorkbooks()
        {
            return !GetController().HasPendingNotifications();
        }


        /// <summary>
        /// Repeats the open-file dialog until the user cancels (a null file name), the add returns
        /// no command, or the returned command finished without an exception; a failed load
        /// therefore gives the user another choice of file.
        /// </summary>
        internal override void AddWorkbooksFromQueue()
        {
            string fileName;
            Command command;
            do
            {
                fileName = ControlHelper.ShowOpenFileDialog();
                if (fileName == null)
                {
                    break;
                }
                command = AddWorkbookFile(fileName);
            } while (command != null && command.HasException);
        }

        internal override object GetKey()
        {
            return workbookSet;
        }

        /// <summary>
        /// Reuses the single WorkbookSetOptionsPanel kept in the registry, creating and registering
        /// it only on first use, then binds it to this set through ApplyValue.
        /// </summary>
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (WorkbookSetOptionsPanel));
            if (panel == null)
            {
                panel = new WorkbookSetOptionsPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((WorkbookSetOptionsPanel) panel).SetWorkbookSet(workbookSet);
        }

        /// <summary>
        /// Rebuilds the children from scratch; the workbook count is read again on each pass, so
        /// the loop follows the collection as it stands at each step.
        /// </summary>
        internal void LoadWorkbooks(IWorkbookSet set)
        {
            workbookSet = set;
            Text = "WorkbookSet";
            Nodes.Clear();
            for (int i = 0; i < GetWorkbooks().Count; i++)
            {
                Nodes.Add(new WorkbookNode(GetMainForm(), GetWorkbooks()[i]));
            }
            // The node adds itself as a top-level node of the form's tree, which makes it the root
            // of everything below.
            GetMainForm().TreeView.Nodes.Add(this);
        }

        /// <summary>
        /// Reorders, renames, adds and removes WorkbookNode children until they match the workbook
        /// collection, reusing existing nodes so their expansion and subtrees survive.
        /// </summary>
        internal void SyncWorkbooks()
        {
            int position;
            // The removal pass runs from the last child down so that removing a node does not
            // shift the indices still to be visited.
            int index = Nodes.Count;
            while (index-- > 0)
            {
                WorkbookNode node = (WorkbookNode) Nodes[index];
                if (!GetWorkbooks().Contains(node.GetWorkbook()))
                {
                    Nodes.Remove(node);
                }
            }
            // position is the tree slot being filled and moves in step with i. For example,
            // workbooks [A, B, C] against nodes [A, C]: A matches slot 0; at slot 1 the node C is
            // not B, no node for B is found, so a new node is inserted at 1, giving [A, B, C]; C
            // then matches slot 2.
            position = 0;
            for (int i = 0; i < GetWorkbooks().Count; position++, i++)
            {
                IWorkbook workbook = GetWorkbooks()[i];
                WorkbookNode node = position < Nodes.Count ? (WorkbookNode) Nodes[position] : null;
                // A node already in the right slot only needs its text refreshed, since a
                // workbook's name can change without the set changing.
                if (node != null && node.GetWorkbook() == workbook)
                {
                    node.Text = workbook.Name;
                    continue;
                }
                // The workbook may already have a node elsewhere in the subtree; that node is
                // moved rather than duplicated.
                node = (WorkbookNode) FindDescendant(workbook);
                if (node == null)
                {
                    node = new WorkbookNode(GetMainForm(), workbook);
                    // A non-null Tag means an add is in progress, so the freshly created node
                    // becomes the Tag value that RunPendingAction receives.
                    if (Tag != null)
                    {
                        Tag = node;
                    }
                }
                else
                {
                    Nodes.Remove(node);
                }
                Nodes.Insert(position, node);
            }
            // Runs once after both passes, so any pending action sees the finished child list.
            RunPendingAction(false, false);
        }

        /// <summary>
        /// Cascades sheet synchronisation into every workbook child; it casts each child to
        /// WorkbookNode, as this node holds no other kind.
        /// </summary>
        internal void UpdateWorkbookNodes()
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                ((WorkbookNode) Nodes[i]).SyncSheetNodes();
            }
        }

        /// <summary>
        /// Cascades defined-name synchronisation to each workbook, which in turn reaches each
        /// worksheet's names node.
        /// </summary>
        internal void UpdateWorkbookChildren()
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                ((WorkbookNode) Nodes[i]).UpdateDefinedNames();
            }
        }

        /// <summary>
        /// Calls are compiled only in DEBUG builds; it walks the children alongside the workbook
        /// collection and discards the values, so only the casts and the indexing can fail.
        /// </summary>
        [Conditional("DEBUG")]
        internal void VerifyWorkbookNodes()
        {
            int index = 0;
            foreach (object node in Nodes)
            {
                _ = (WorkbookNode) (TreeNode) node;
                _ = workbookSet.Workbooks[index++];
            }
        }


        [SpecialName]
        private IWorkbooks GetWorkbooks()
        {
            return workbookSet.Workbooks;
        }
    }

    #endregion

    #region Nested type: WorkbookNode

    /// <summary>
    /// Node for one workbook; its children are one SheetNode per sheet that is not VeryHidden, in
    /// sheet order, followed by a single DefinedNamesNode for the workbook-scoped names.
    /// </summary>
    private class WorkbookNode : WorkbookTreeNode
    {
        private IWorkbook workbook;

        internal WorkbookNode(TreeNavigationForm form, IWorkbook workbook)
            : base(form)
        {
            LoadWorkbook(workbook);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "Workbook";
        }

        [SpecialName]
        internal override bool IsWorkbookLevel()
        {
            return true;
        }

        /// <summary>
        /// Deletion needs the workbook to be editable, meaning no pending notifications and an
        /// unprotected structure.
        /// </summary>
        [SpecialName]
        internal override bool CanDeleteWorkbook()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// A null second argument to AddWorksheetCommand gives no reference sheet, unlike
        /// SheetNode.InsertWorksheet, which passes its own sheet.
        /// </summary>
        internal override void AddWorksheet()
        {
            // The marker makes SyncSheetNodes put the new sheet's node into Tag; it is cleared if
            // the command does not succeed.
            Tag = "AddWorksheet";
            WorkbookCommand.AddWorksheetCommand command = new WorkbookCommand.AddWorksheetCommand(GetWorkbook(), null);
            if (!ExecuteCommand(command))
            {
                Tag = null;
            }
        }

        [SpecialName]
        internal override bool CanOpen()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanClose()
        {
            return !GetController().HasPendingNotifications();
        }


        internal override void OnStateChanged(bool first, bool second)
        {
            // Forwards both flags unchanged, together with this node's workbook, to the
            // controller's SaveWorkbookLocked.
            GetController().SaveWorkbookLocked(GetWorkbook(), first, second);
        }

        [SpecialName]
        internal override bool CanCut()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanCopy()
        {
            return !GetController().HasPendingNotifications();
        }


        internal override void OnActivate()
        {
            // Activation is handed to the controller's CloseWorkbook for this node's workbook.
            GetController().CloseWorkbook(GetWorkbook());
        }

        [SpecialName]
        internal override bool CanRenameNode()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanDragNode()
        {
            return !GetController().HasPendingNotifications();
        }


        /// <summary>
        /// Only sheet nodes can be dropped on a workbook. A copy is accepted from any workbook; a
        /// move only within this workbook, and not when the dragged sheet is already the last sheet
        /// node.
        /// </summary>
        internal override bool CanDropNode(ExplorerNode source, DragDropEffects effect)
        {
            if (source is SheetNode)
            {
                if (effect == DragDropEffects.Copy)
                {
                    return true;
                }
                SheetNode sheetNode = (SheetNode) source;
                return sheetNode != GetLastSheetNode() && sheetNode.GetSheet().Workbook == workbook;
            }
            return false;
        }

        /// <summary>
        /// Dropping on the workbook node uses the last visible sheet node as the reference sheet; a
        /// move records the dragged node in Tag, and a copy records a string marker.
        /// </summary>
        internal override void DropNode(ExplorerNode source, DragDropEffects effect)
        {
            if (source is SheetNode)
            {
                SheetNode sheetNode = (SheetNode) source;
                ISheet sheet = sheetNode.GetSheet();
                ISheet target = GetLastSheetNode().GetSheet();
                if (effect == DragDropEffects.Move)
                {
                    Tag = sheetNode;
                    // The third argument is false here, whereas a drop onto a sheet node passes
                    // true to the same command.
                    SheetCommand.MoveSheetCommand move = new SheetCommand.MoveSheetCommand(sheet, target, false);
                    if (!ExecuteCommand(move))
                    {
                        Tag = null;
                        return;
                    }
                }
                else if (effect == DragDropEffects.Copy)
                {
                    Tag = "CopySheet";
                    SheetCommand.CopySheetCommand copy = new SheetCommand.CopySheetCommand(sheet, target, false);
                    if (!ExecuteCommand(copy))
                    {
                        Tag = null;
                    }
                }
            }
        }

        /// <summary>
        /// The key is the workbook itself, so the tree can locate this node from the workbook
        /// object.
        /// </summary>
        internal override object GetKey()
        {
            return workbook;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (WorkbookOptionsPanel));
            if (panel == null)
            {
                panel = new WorkbookOptionsPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((WorkbookOptionsPanel) panel).SetWorkbook(workbook);
        }


        [SpecialName]
        internal ISheets GetSheets()
        {
            return GetWorkbook().Sheets;
        }

        [SpecialName]
        internal IWorkbook GetWorkbook()
        {
            return workbook;
        }

        /// <summary>
        /// Builds the children: sheets that are not VeryHidden, in order, then the workbook's
        /// DefinedNamesNode last. SyncSheetNodes relies on that layout, inserting sheet nodes ahead
        /// of the names node.
        /// </summary>
        internal void LoadWorkbook(IWorkbook book)
        {
            workbook = book;
            Text = book.Name;
            Nodes.Clear();
            for (int i = 0; i < GetSheets().Count; i++)
            {
                ISheet sheet = GetSheets()[i];
                if (sheet.Visible != SheetVisibility.VeryHidden)
                {
                    Nodes.Add(new SheetNode(GetMainForm(), sheet));
                }
            }
            // The names node is always added, even for a workbook with no names, so
            // GetDefinedNamesNode can find it.
            Nodes.Add(new DefinedNamesNode(GetMainForm(), workbook));
        }


        /// <summary>
        /// Scans every child and keeps the last SheetNode seen; it returns null when the workbook
        /// shows no sheet nodes.
        /// </summary>
        [SpecialName]
        private SheetNode GetLastSheetNode()
        {
            SheetNode last = null;
            for (int i = 0; i < Nodes.Count; i++)
            {
                TreeNode node = Nodes[i];
                if (node is SheetNode)
                {
                    last = (SheetNode) node;
                }
            }
            return last;
        }

        /// <summary>
        /// Looks the child up by the key "DefinedNames", the same string
        /// DefinedNamesNode.GetNodeName returns.
        /// </summary>
        [SpecialName]
        private DefinedNamesNode GetDefinedNamesNode()
        {
            return (DefinedNamesNode) Nodes["DefinedNames"];
        }

        /// <summary>
        /// Same two-pass synchronisation as SyncWorkbooks, except that non-sheet children are
        /// skipped and VeryHidden sheets are treated as absent.
        /// </summary>
        internal void SyncSheetNodes()
        {
            int position;
            int index = Nodes.Count;
            while (index-- > 0)
            {
                // The as-cast lets the DefinedNamesNode child pass through untouched.
                SheetNode node = Nodes[index] as SheetNode;
                if (node != null)
                {
                    ISheet sheet = node.GetSheet();
                    // A sheet that still exists but became VeryHidden loses its node, just as a
                    // deleted sheet does.
                    if (!GetSheets().Contains(sheet) || sheet.Visible == SheetVisibility.VeryHidden)
                    {
                        Nodes.Remove(node);
                    }
                }
            }
            // position counts only visible slots. For example, with sheets [S1, S2 VeryHidden, S3]
            // and nodes [S1, Names]: S1 matches slot 0, S2 is skipped, and at slot 1 Names is not
            // a SheetNode, so a new S3 node goes in at 1, giving [S1, S3, Names].
            position = 0;
            for (int i = 0; i < GetSheets().Count; i++)
            {
                ISheet sheet = GetSheets()[i];
                if (sheet.Visible != SheetVisibility.VeryHidden)
                {
                    // Past the end of the children, or on the names node, this yields null and
                    // takes the find-or-create path.
                    SheetNode node = (Nodes.Count > position ? Nodes[position] : null) as SheetNode;
                    if (node != null && node.GetSheet() == sheet)
                    {
                        node.Text = sheet.Name;
                    }
                    else
                    {
                        node = (SheetNode) FindDescendant(sheet);
                        if (node == null)
                        {
                            node = new SheetNode(GetMainForm(), sheet);
                            if (Tag != null)
                            {
                                Tag = node;
                            }
                        }
                        else
                        {
                            Nodes.Remove(node);
                        }
                        Nodes.Insert(position, node);
                    }
                    // Advances only for sheets that received a slot, keeping the tree index
                    // aligned with the visible sheets.
                    position++;
                }
            }
            RunPendingAction(false, false);
        }

        /// <summary>
        /// Brings the workbook-level names up to date first, then each sheet's own names node.
        /// </summary>
        internal void UpdateDefinedNames()
        {
            GetDefinedNamesNode().SyncNameNodes();
            for (int i = 0; i < Nodes.Count; i++)
            {
                SheetNode node = Nodes[i] as SheetNode;
                if (node != null)
                {
                    node.UpdateSheetChildren();
                }
            }
        }

        /// <summary>
        /// Compiled into calls only in DEBUG builds; for each sheet node it steps the sheet index
        /// past VeryHidden sheets, mirroring how SyncSheetNodes skips them.
        /// </summary>
        [Conditional("DEBUG")]
        internal void VerifySheetNodes()
        {
            int index = 0;
            foreach (TreeNode node in Nodes)
            {
                if (node is SheetNode)
                {
                    ISheet sheet = GetSheets()[index++];
                    while (sheet.Visible == SheetVisibility.VeryHidden)
                    {
                        sheet = GetSheets()[index++];
                    }
                }
            }
        }
    }

    #endregion

    #region Nested type: SheetNode

    /// <summary>
    /// Node for one sheet. Worksheets get Defined Names, Outline and Page Setup children; any other
    /// kind of sheet, such as a chart sheet, gets none and a chart-sheet options panel.
    /// </summary>
    private class SheetNode : WorkbookTreeNode
    {
        private ISheet sheet;

        internal SheetNode(TreeNavigationForm form, ISheet sheet)
            : base(form)
        {
            LoadSheet(sheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "Sheet";
        }

        [SpecialName]
        internal override bool CanPaste()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanDelete()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// Selecting the node runs a DeleteSheetCommand for its sheet through ExecuteCommand.
        /// </summary>
        internal override void OnSelected()
        {
            ExecuteCommand(new SheetCommand.DeleteSheetCommand(sheet));
        }

        [SpecialName]
        internal override bool IsSheetLevel()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanEditSheetStructure()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// The marker goes on the parent WorkbookNode, because that node's SyncSheetNodes creates
        /// the node for the copy.
        /// </summary>
        internal override void CopySheet()
        {
            Parent.Tag = "CopySheet";
            // The sheet is passed as both source and reference, so the copy is positioned relative
            // to the original.
            SheetCommand.CopySheetCommand command = new SheetCommand.CopySheetCommand(sheet, sheet, false);
            if (!ExecuteCommand(command))
            {
                Parent.Tag = null;
            }
        }

        [SpecialName]
        internal override bool CanInsertSheet()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanInsertSheetAtEnd()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// The marker is again placed on the parent, whose sync later records the inserted sheet's
        /// node.
        /// </summary>
        internal override void InsertWorksheet()
        {
            Parent.Tag = "InsertWorksheet";
            // Passing this sheet as the reference places the new worksheet relative to it;
            // WorkbookNode.AddWorksheet passes null instead.
            WorkbookCommand.AddWorksheetCommand command = new WorkbookCommand.AddWorksheetCommand(GetWorkbook(), GetSheet());
            if (!ExecuteCommand(command))
            {
                Parent.Tag = null;
            }
        }

        [SpecialName]
        internal override bool CanMoveSheet()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanHideSheet()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// Hiding sets VeryHidden; SyncSheetNodes then drops this node, since such sheets are never
        /// shown.
        /// </summary>
        internal override void HideSheet()
        {
            ExecuteCommand(new SheetCommand.SetSheetVisibilityCommand(sheet, SheetVisibility.VeryHidden));
        }

        [SpecialName]
        internal override bool CanExport()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanRefresh()
        {
            return IsWorkbookEditable(GetWorkbook());
        }


        /// <summary>
        /// A null or empty name returns false without building a command; otherwise the result is
        /// whether the rename command succeeded.
        /// </summary>
        internal override bool TryRename(string newName)
        {
            return newName != null && newName.Length != 0 && ExecuteCommand(new SheetCommand.RenameSheetCommand(sheet, newName));
        }

        [SpecialName]
        internal override bool CanRenameNode()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanDragNode()
        {
            return !GetController().HasPendingNotifications();
        }


        /// <summary>
        /// Copying is always allowed over a sheet; moving needs at least two sheets with Visible
        /// state, so a workbook with 2 visible sheets allows it and one with 1 does not.
        /// </summary>
        internal override bool CanDragOver(DragDropEffects effect)
        {
            return effect == DragDropEffects.Copy || HasMultipleVisibleSheets();
        }

        /// <summary>
        /// A node cannot be dropped on itself; a copy may come from any workbook, but a move must
        /// stay within the same workbook.
        /// </summary>
        internal override bool CanDropNode(ExplorerNode source, DragDropEffects effect)
        {
            if (source is SheetNode)
            {
                SheetNode sheetNode = (SheetNode) source;
                if (sheetNode != this)
                {
                    if (effect == DragDropEffects.Copy)
                    {
                        return true;
                    }
                    return sheetNode.GetWorkbook() == GetWorkbook();
                }
            }
            return false;
        }

        /// <summary>
        /// As with dropping on the workbook node, the parent's Tag records the moved node or a copy
        /// marker, and is reset when the command fails.
        /// </summary>
        internal override void DropNode(ExplorerNode source, DragDropEffects effect)
        {
            if (source is SheetNode)
            {
                SheetNode sheetNode = (SheetNode) source;
                ISheet sourceSheet = sheetNode.GetSheet();
                if (effect == DragDropEffects.Move)
                {
                    Parent.Tag = sheetNode;
                    // Here the drop target's own sheet is the reference and the third argument is
                    // true.
                    SheetCommand.MoveSheetCommand move = new SheetCommand.MoveSheetCommand(sourceSheet, sheet, true);
                    if (!ExecuteCommand(move))
                    {
                        Parent.Tag = null;
                        return;
                    }
                }
                else if (effect == DragDropEffects.Copy)
                {
                    Parent.Tag = "CopySheet";
                    SheetCommand.CopySheetCommand copy = new SheetCommand.CopySheetCommand(sourceSheet, sheet, true);
                    if (!ExecuteCommand(copy))
                    {
                        Parent.Tag = null;
                    }
                }
            }
        }

        internal override object GetKey()
        {
            return sheet;
        }

        /// <summary>
        /// Worksheets get the shared WorksheetOptionsPanel; every other sheet gets the shared
        /// ChartSheetOptionsPanel. Each is created and registered only if the registry has none
        /// yet.
        /// </summary>
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel;
            if (GetWorksheet() != null)
            {
                panel = registry.FindByType(typeof (WorksheetOptionsPanel));
                if (panel == null)
                {
                    panel = new WorksheetOptionsPanel(GetController());
                    registry.Add(panel);
                }
                ApplyValue(panel);
                return panel;
            }
            OptionsPanelBase chartPanel = registry.FindByType(typeof (ChartSheetOptionsPanel));
            if (chartPanel == null)
            {
                chartPanel = new ChartSheetOptionsPanel(GetController());
                registry.Add(chartPanel);
            }
            ApplyValue(chartPanel);
            return chartPanel;
        }

        /// <summary>
        /// Dispatches on the panel's type: a worksheet panel receives the IWorksheet, and anything
        /// else is cast to the chart-sheet panel and receives the ISheet.
        /// </summary>
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            if (panel is WorksheetOptionsPanel)
            {
                ((WorksheetOptionsPanel) panel).SetWorksheet(GetWorksheet());
                return;
            }
            ((ChartSheetOptionsPanel) panel).SetSheet(GetSheet());
        }

        /// <summary>
        /// Only worksheets get the three child nodes, so a chart or other non-worksheet sheet node
        /// has no children.
        /// </summary>
        internal void LoadSheet(ISheet value)
        {
            sheet = value;
            Text = value.Name;
            Nodes.Clear();
            IWorksheet worksheet = GetWorksheet();
            if (worksheet != null)
            {
                Nodes.Add(new DefinedNamesNode(GetMainForm(), worksheet));
                Nodes.Add(new OutlineNode(GetMainForm(), worksheet));
                Nodes.Add(new PageSetupNode(GetMainForm(), worksheet));
            }
        }

        /// <summary>
        /// The guard matters because non-worksheet sheets have no DefinedNamesNode child for
        /// GetDefinedNamesNode to return.
        /// </summary>
        internal void UpdateSheetChildren()
        {
            if (GetWorksheet() != null)
            {
                GetDefinedNamesNode().SyncNameNodes();
            }
        }


        [SpecialName]
        internal ISheet GetSheet()
        {
            return sheet;
        }

        [SpecialName]
        internal IWorksheet GetWorksheet()
        {
            return GetSheet() as IWorksheet;
        }

        [SpecialName]
        private IWorkbook GetWorkbook()
        {
            return sheet.Workbook;
        }

        [SpecialName]
        private bool HasMultipleVisibleSheets()
        {
            return CountVisibleSheets() > 1;
        }

        [SpecialName]
        private DefinedNamesNode GetDefinedNamesNode()
        {
            return (DefinedNamesNode) Nodes["DefinedNames"];
        }

        /// <summary>
        /// Counts only sheets whose visibility is exactly Visible; both Hidden and VeryHidden
        /// sheets are left out.
        /// </summary>
        [SpecialName]
        private int CountVisibleSheets()
        {
            int count = 0;
            ISheets sheets = GetWorkbook().Sheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                if (sheets[i].Visible == SheetVisibility.Visible)
                {
                    count++;
                }
            }
            return count;
        }
    }

    #endregion

    #region Nested type: DefinedNamesNode

    /// <summary>
    /// Lists the visible defined names of one scope: a workbook's names or a worksheet's names,
    /// depending on which constructor built it.
    /// </summary>
    private class DefinedNamesNode : WorkbookTreeNode
    {
        /// <summary>
        /// The collection whose visible entries become children; it is also this node's key and the
        /// data bound to the panel.
        /// </summary>
        private INames names;
        private IWorkbook workbook;
        private IWorksheet worksheet;

        /// <summary>
        /// Workbook scope; the worksheet field stays null, which is what IsWorksheetScoped tests.
        /// </summary>
        internal DefinedNamesNode(TreeNavigationForm form, IWorkbook workbook)
            : base(form)
        {
            this.workbook = workbook;
            LoadNames(workbook.Names);
        }

        /// <summary>
        /// Worksheet scope; the workbook field stays null and GetWorkbook derives it from the
        /// worksheet.
        /// </summary>
        internal DefinedNamesNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            this.worksheet = worksheet;
            LoadNames(worksheet.Names);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "DefinedNames";
        }

        [SpecialName]
        internal override bool IsDefinedNamesLevel()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanAddDefinedName()
        {
            return CanAddName();
        }


        /// <summary>
        /// Recalc is requested before the add and redraw in the finally block, so the redraw is
        /// requested even when the command throws.
        /// </summary>
        internal override void AddDefinedName()
        {
            RequestRecalc();
            try
            {
                // Uses the current selection from the validator; when there is none it falls back
                // to cell A1 (Cells[0, 0]) of the scoped worksheet, or of the workbook's first
                // worksheet.
                IRange range = GetValidator().SelectionRange;
                if (range == null)
                {
                    if (IsWorksheetScoped())
                    {
                        range = GetWorksheet().Cells[0, 0];
                    }
                    else
                    {
                        IWorksheet first = GetWorkbook().Worksheets[0];
                        if (first != null)
                        {
                            range = first.Cells[0, 0];
                        }
                    }
                }
                // The marker lets SyncNameNodes record the node created for the new name and pass
                // true as RunPendingAction's second argument.
                Tag = "AddDefinedName";
                WorkbookCommand.AddDefinedNameCommand command = new WorkbookCommand.AddDefinedNameCommand(GetWorkbook(), names, range);
                if (!ExecuteCommand(command))
                {
                    Tag = null;
                }
            }
            finally
            {
                RequestRedraw();
            }
        }

        internal override object GetKey()
        {
            return names;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (DefinedNamesPanel));
            if (panel == null)
            {
                panel = new DefinedNamesPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((DefinedNamesPanel) panel).SetNames(names);
        }

        /// <summary>
        /// Only names whose Visible flag is set get a child node; hidden names stay out of the
        /// tree.
        /// </summary>
        internal void LoadNames(INames value)
        {
            names = value;
            Text = "Defined Names";
            Nodes.Clear();
            for (int i = 0; i < names.Count; i++)
            {
                IName name = names[i];
                if (name.Visible)
                {
                    Nodes.Add(new DefinedNameNode(GetMainForm(), name));
                }
            }
        }


        /// <summary>
        /// Adding is allowed only with no pending notifications and a target worksheet whose
        /// contents are unprotected: the scoped worksheet, or for workbook scope the active
        /// worksheet. A null target returns false.
        /// </summary>
        [SpecialName]
        internal bool CanAddName()
        {
            if (GetController().HasPendingNotifications())
            {
                return false;
            }
            IWorksheet target = IsWorksheetScoped() ? worksheet : workbook.ActiveWorksheet;
            return target != null && !target.ProtectContents;
        }

        [SpecialName]
        internal bool IsWorksheetScoped()
        {
            return GetWorksheet() != null;
        }

        /// <summary>
        /// Picks whichever of the two fields the constructor filled, so callers get a workbook in
        /// either scope.
        /// </summary>
        [SpecialName]
        internal IWorkbook GetWorkbook()
        {
            if (!IsWorksheetScoped())
            {
                return workbook;
            }
            return GetWorksheet().Workbook;
        }

        [SpecialName]
        internal IWorksheet GetWorksheet()
        {
            return worksheet;
        }

        /// <summary>
        /// Same two-pass synchronisation as the sheet and workbook syncs, with visible names as the
        /// model. Every child here is a DefinedNameNode, so the casts hold.
        /// </summary>
        internal void SyncNameNodes()
        {
            int position;
            bool added;
            int index = Nodes.Count;
            while (index-- > 0)
            {
                DefinedNameNode node = (DefinedNameNode) Nodes[index];
                IName name = node.GetName();
                // A name that was deleted or made invisible loses its node.
                if (!names.Contains(name) || !name.Visible)
                {
                    Nodes.Remove(node);
                }
            }
            position = 0;
            added = false;
            for (int i = 0; i < names.Count; i++)
            {
                IName name = names[i];
                if (name.Visible)
                {
                    DefinedNameNode node = position < Nodes.Count ? (DefinedNameNode) Nodes[position] : null;
                    if (node != null && node.GetName() == name)
                    {
                        // Reloading refreshes the node's text in case the name was renamed in
                        // place.
                        node.LoadName(name);
                    }
                    else
                    {
                        // An existing node found elsewhere is reloaded, because the name's text
                        // may have changed, and then moved to this slot.
                        node = (DefinedNameNode) FindDescendant(name);
                        if (node == null)
                        {
                            node = new DefinedNameNode(GetMainForm(), name);
                            if (Tag != null)
                            {
                                Tag = node;
                                // added tells RunPendingAction that Tag now holds a node created
                                // for a pending add or rename.
                                added = true;
                            }
                        }
                        else
                        {
                            node.LoadName(name);
                            Nodes.Remove(node);
                        }
                        Nodes.Insert(position, node);
                    }
                    position++;
                }
            }
            RunPendingAction(false, added);
        }

        /// <summary>
        /// Compiled into calls only in DEBUG builds; it walks the children while skipping invisible
        /// names, in the same way SyncNameNodes does.
        /// </summary>
        [Conditional("DEBUG")]
        internal void VerifyNameNodes()
        {
            int index = 0;
            foreach (object node in Nodes)
            {
                _ = (DefinedNameNode) (TreeNode) node;
                IName name = names[index++];
                while (!name.Visible)
                {
                    name = names[index++];
                }
            }
        }
    }

    #endregion

    #region Nested type: DefinedNameNode

    /// <summary>
    /// Leaf node for one defined name; its parent is always a DefinedNamesNode, which supplies the
    /// workbook and the permission checks.
    /// </summary>
    private class DefinedNameNode : WorkbookTreeNode
    {
        private IName name;

        internal DefinedNameNode(TreeNavigationForm form, IName name)
            : base(form)
        {
            LoadName(name);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "DefinedName";
        }

        [SpecialName]
        internal override bool CanPaste()
        {
            return true;
        }

        /// <summary>
        /// Deleting and refreshing use the same rule as adding: no pending notifications and an
        /// unprotected target sheet.
        /// </summary>
        [SpecialName]
        internal override bool CanDelete()
        {
            return GetNamesNode().CanAddName();
        }


        /// <summary>
        /// Selecting the node runs a DeleteDefinedNameCommand for its name in the owning workbook.
        /// </summary>
        internal override void OnSelected()
        {
            ExecuteCommand(new WorkbookCommand.DeleteDefinedNameCommand(GetWorkbook(), name));
        }

        [SpecialName]
        internal override bool CanExport()
        {
            return true;
        }

        [SpecialName]
        internal override bool CanRefresh()
        {
            return GetNamesNode().CanAddName();
        }


        internal override bool TryRename(string newName)
        {
            if (newName != null && newName.Length != 0)
            {
                // Putting this node in the parent's Tag marks the rename as pending, so the
                // parent's SyncNameNodes and RunPendingAction can act on it afterwards.
                Parent.Tag = this;
                WorkbookCommand.RenameDefinedNameCommand command = new WorkbookCommand.RenameDefinedNameCommand(GetWorkbook(), name, newName);
                bool succeeded = ExecuteCommand(command);
                if (!succeeded)
                {
                    Parent.Tag = null;
                }
                return succeeded;
            }
            return false;
        }

        internal override object GetKey()
        {
            return name;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (DefinedNamePanel));
            if (panel == null)
            {
                panel = new DefinedNamePanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((DefinedNamePanel) panel).SetName(name);
        }

        internal void LoadName(IName value)
        {
            name = value;
            Text = value.Name;
            Nodes.Clear();
        }


        [SpecialName]
        internal IName GetName()
        {
            return name;
        }

        [SpecialName]
        internal IWorkbook GetWorkbook()
        {
            return GetNamesNode().GetWorkbook();
        }

        /// <summary>
        /// Casts Parent directly, so the node must already be attached under a DefinedNamesNode
        /// before any member that uses it is called.
        /// </summary>
        [SpecialName]
        private DefinedNamesNode GetNamesNode()
        {
            return (DefinedNamesNode) Parent;
        }
    }

    #endregion

    #region Nested type: OutlineNode

    /// <summary>
    /// Leaf node that exposes a worksheet's outline settings through the shared OutlinePanel.
    /// </summary>
    private class OutlineNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal OutlineNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadOutline(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "Outline";
        }


        internal override object GetKey()
        {
            // The key is the worksheet's Outline object rather than the worksheet, so it does not
            // coincide with the sheet node's key.
            return worksheet.Outline;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (OutlinePanel));
            if (panel == null)
            {
                panel = new OutlinePanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((OutlinePanel) panel).SetWorksheet(worksheet);
        }

        internal void LoadOutline(IWorksheet value)
        {
            worksheet = value;
            Text = "Outline";
            Nodes.Clear();
        }
    }

    #endregion

    #region Nested type: PageSetupNode

    /// <summary>
    /// Groups the worksheet's print settings and always has exactly four children: margins, header,
    /// footer and sheet options, in that order.
    /// </summary>
    private class PageSetupNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal PageSetupNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadPageSetup(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "PageSetup";
        }


        internal override object GetKey()
        {
            // This node and all four of its children use the same PageSetup object as their key.
            return worksheet.PageSetup;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            // The page-setup node and each child bind their own panel type, and each panel
            // receives the worksheet through SetPrintable.
            OptionsPanelBase panel = registry.FindByType(typeof (PanelPageSetupPage));
            if (panel == null)
            {
                panel = new PanelPageSetupPage(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((PanelPageSetupPage) panel).SetPrintable(worksheet);
        }

        internal void LoadPageSetup(IWorksheet value)
        {
            worksheet = value;
            Text = "Page Setup";
            Nodes.Clear();
            Nodes.Add(new PageSetupMarginsNode(GetMainForm(), value));
            Nodes.Add(new PageSetupHeaderNode(GetMainForm(), value));
            Nodes.Add(new PageSetupFooterNode(GetMainForm(), value));
            Nodes.Add(new PageSetupSheetNode(GetMainForm(), value));
        }
    }

    #endregion

    #region Nested type: PageSetupMarginsNode

    /// <summary>
    /// Leaf under Page Setup that binds the shared PageSetupMarginsView to the worksheet.
    /// </summary>
    private class PageSetupMarginsNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal PageSetupMarginsNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadMargins(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "PageSetupMargins";
        }


        internal override object GetKey()
        {
            return worksheet.PageSetup;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (PageSetupMarginsView));
            if (panel == null)
            {
                panel = new PageSetupMarginsView(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((PageSetupMarginsView) panel).SetPrintable(worksheet);
        }

        internal void LoadMargins(IWorksheet value)
        {
            worksheet = value;
            Text = "Margins";
            Nodes.Clear();
        }
    }

    #endregion

    #region Nested type: PageSetupHeaderNode

    /// <summary>
    /// Leaf under Page Setup that binds the shared PageSetupHeaderPanel to the worksheet.
    /// </summary>
    private class PageSetupHeaderNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal PageSetupHeaderNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadHeader(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "PageSetupHeader";
        }


        internal override object GetKey()
        {
            return worksheet.PageSetup;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (PageSetupHeaderPanel));
            if (panel == null)
            {
                panel = new PageSetupHeaderPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((PageSetupHeaderPanel) panel).SetPrintable(worksheet);
        }

        internal void LoadHeader(IWorksheet value)
        {
            worksheet = value;
            Text = "Header";
            Nodes.Clear();
        }
    }

    #endregion

    #region Nested type: PageSetupFooterNode

    /// <summary>
    /// Leaf under Page Setup that binds the shared PageSetupFooterPanel to the worksheet.
    /// </summary>
    private class PageSetupFooterNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal PageSetupFooterNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadFooter(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "PageSetupFooter";
        }


        internal override object GetKey()
        {
            return worksheet.PageSetup;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (PageSetupFooterPanel));
            if (panel == null)
            {
                panel = new PageSetupFooterPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((PageSetupFooterPanel) panel).SetPrintable(worksheet);
        }

        internal void LoadFooter(IWorksheet value)
        {
            worksheet = value;
            Text = "Footer";
            Nodes.Clear();
        }
    }

    #endregion

    #region Nested type: PageSetupSheetNode

    /// <summary>
    /// Leaf under Page Setup, labelled "Sheet", that binds the shared PageSetupSheetPanel to the
    /// worksheet.
    /// </summary>
    private class PageSetupSheetNode : WorkbookTreeNode
    {
        private IWorksheet worksheet;

        internal PageSetupSheetNode(TreeNavigationForm form, IWorksheet worksheet)
            : base(form)
        {
            LoadSheetOptions(worksheet);
        }

        [SpecialName]
        internal override string GetNodeName()
        {
            return "PageSetupSheet";
        }


        internal override object GetKey()
        {
            return worksheet.PageSetup;
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof (PageSetupSheetPanel));
            if (panel == null)
            {
                panel = new PageSetupSheetPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((PageSetupSheetPanel) panel).SetPrintable(worksheet);
        }

        internal void LoadSheetOptions(IWorksheet value)
        {
            worksheet = value;
            Text = "Sheet";
            Nodes.Clear();
        }
    }

    #endregion
}
