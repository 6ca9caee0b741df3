/*
 * Defines an abstract tree-view node for a navigation form. Every capability query (cut, copy,
 * rename, drop and the rest) returns false and every hook does nothing until a subclass overrides
 * it. Each node reaches the spreadsheet through one chain: owner form, then its context, then the
 * command manager, then the active validator. The selection and command helpers read through that
 * chain. Key lookup asks each direct child to match through MatchKey. A Tag set on a node is
 * handed once to the owner form as pending navigation.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System;
using System.Windows.Forms;

internal abstract class ExplorerNode : TreeNode
{
	internal abstract string GetNodeName();

	/// <summary>
	/// GetNodeName runs before the owner is stored, so an override must not call GetMainForm or
	/// rely on subclass fields.
	/// </summary>
	internal ExplorerNode(TreeNavigationForm owner)
	{
		this.Name = this.GetNodeName();
		this.form = owner;
	}

	internal virtual bool HasChildNodes()
	{
		return this.Nodes.Count > 0;
	}

	internal virtual bool ExpandedState()
	{
		return this.IsExpanded;
	}

	internal virtual bool CanCut()
	{
		return false;
	}

	internal virtual bool CanCopy()
	{
		return false;
	}

	internal virtual bool CanPaste()
	{
		return false;
	}

	internal virtual bool CanDelete()
	{
		return false;
	}

	internal virtual bool CanRename()
	{
		return false;
	}

	internal virtual bool CanMove()
	{
		return false;
	}

	internal virtual bool CanInsert()
	{
		return false;
	}

	internal virtual bool CanSort()
	{
		return false;
	}

	internal virtual bool CanExport()
	{
		return false;
	}

	internal virtual bool CanRefresh()
	{
		return false;
	}

	internal virtual bool CanOpen()
	{
		return false;
	}

	internal virtual bool CanClose()
	{
		return false;
	}

	internal virtual bool CanDragOver(DragDropEffects A_0)
	{
		return false;
	}

	internal virtual bool CanDropNode(ExplorerNode A_0, DragDropEffects A_1)
	{
		return false;
	}

	internal virtual void DropNode(ExplorerNode A_0, DragDropEffects A_1)
	{
	}

	internal virtual void OnActivate()
	{
	}

	internal virtual void OnSelected()
	{
	}

	internal virtual void OnDeselected()
	{
	}

	internal virtual void OnRefresh()
	{
	}

	internal virtual bool TryRename(string A_0)
	{
		return false;
	}

	internal virtual void OnStateChanged(bool A_0, bool A_1)
	{
	}

	internal void RunPendingAction(bool A_0, bool A_1)
	{
		// Clearing the Tag after handing it over makes the navigation one-shot, so a second call
		// does nothing.
		if (this.Tag != null)
		{
			this.GetMainForm().SetPendingNavigation(DialogArgs.Create(this.Tag, null, A_0, A_1, true, false));
			this.Tag = null;
		}
	}

	/// <summary>
	/// Only direct children are asked, unless a MatchKey override searches deeper. Every child must
	/// be an ExplorerNode, or the cast throws.
	/// </summary>
	internal ExplorerNode FindDescendant(object key)
	{
		int i = 0;
		while (i < this.Nodes.Count)
		{
			ExplorerNode node = ((ExplorerNode)this.Nodes[i]).MatchKey(key);
			if (node != null)
			{
				return node;
			}
			i++;
		}
		return null;
	}

	internal virtual ExplorerNode MatchKey(object key)
	{
		// The == here is reference equality on object, so two equal boxed values do not match.
		// With the default null GetKey, a null key matches any node that doesn't override it.
		if (key == this.GetKey())
		{
			return this;
		}
		return null;
	}

	internal virtual ExplorerNode GetParentNode()
	{
		return null;
	}

	internal virtual object GetKey()
	{
		return null;
	}

	internal virtual OptionsPanelBase CreateValue(ControlRegistry A_0)
	{
		return null;
	}

	internal virtual void ApplyValue(OptionsPanelBase A_0)
	{
	}

	internal TreeNavigationForm GetMainForm()
	{
		return this.form;
	}

	internal WorkbookSetContext GetController()
	{
		return this.GetMainForm().GetContext();
	}

	internal CommandManager GetCommandManager()
	{
		return this.GetController().GetCommandManager();
	}

	internal SelectionState GetValidator()
	{
		return this.GetCommandManager().ActiveValidator;
	}

	internal IRange GetActiveRange()
	{
		return this.GetValidator().ActiveCellRange;
	}

	internal bool IsSelectionEditable()
	{
		return this.GetValidator().CanEditSelectionContents;
	}

	/// <summary>
	/// True when a range is selected (HasSelectionRange).
	/// </summary>
	internal bool IsRangeSelected()
	{
		return this.GetValidator().HasSelectionRange;
	}

	internal IRange GetVisibleRange()
	{
		return this.GetValidator().SelectionRange;
	}

	internal bool ExecuteCommand(Command command)
	{
		return this.GetCommandManager().Execute(command);
	}

	internal void RequestRecalc()
	{
		this.GetController().AcquireLock();
	}

	internal void RequestRedraw()
	{
		this.GetController().ReleaseLock5();
	}

	/// <summary>
	/// Set once in the constructor and read by every chain helper.
	/// </summary>
	private TreeNavigationForm form;
}
