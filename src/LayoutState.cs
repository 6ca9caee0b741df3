/// <summary>
/// Keeps the layout flags (active, dirty, needs-layout, locked) and five CellFormat references, all
/// exposed through plain get/set properties. Initialize sets the active flag and clears dirty,
/// needs-layout and all five references, but leaves the lock alone. ResetState installs a given
/// current node, clears the other four references and needs-layout, and keeps active, dirty and the
/// lock. Unlock only clears the lock, which is otherwise set through the IsLocked setter.
/// </summary>
internal class LayoutState
{
	private CellFormat primaryNode;

	private CellFormat secondaryNode;

	private CellFormat currentNode;

	private CellFormat pendingNode;

	private CellFormat cachedNode;

	private bool active;

	private bool isDirty;

	private bool needsLayout;

	private bool isLocked;

	internal void ResetState(CellFormat node)
	{
		currentNode = node;
		pendingNode = null;
		primaryNode = (secondaryNode = null);
		cachedNode = null;
		needsLayout = false;
	}

	internal void Unlock()
	{
		isLocked = false;
	}

	internal void Initialize(bool isActive)
	{
		active = isActive;
		needsLayout = false;
		isDirty = false;
		primaryNode = (secondaryNode = (currentNode = (pendingNode = (cachedNode = null))));
	}

	internal bool Active
	{
		get
		{
			return active;
		}
		set
		{
			active = value;
		}
	}

	internal bool NeedsLayout
	{
		get
		{
			return needsLayout;
		}
		set
		{
			needsLayout = value;
		}
	}

	internal bool IsDirty
	{
		get
		{
			return isDirty;
		}
		set
		{
			isDirty = value;
		}
	}

	internal bool IsLocked
	{
		get
		{
			return isLocked;
		}
		set
		{
			isLocked = value;
		}
	}

	internal CellFormat CurrentNode
	{
		get
		{
			return currentNode;
		}
		set
		{
			currentNode = value;
		}
	}

	internal CellFormat PendingNode
	{
		get
		{
			return pendingNode;
		}
		set
		{
			pendingNode = value;
		}
	}

	internal CellFormat CachedNode
	{
		get
		{
			return cachedNode;
		}
		set
		{
			cachedNode = value;
		}
	}

	internal CellFormat PrimaryNode
	{
		get
		{
			return primaryNode;
		}
		set
		{
			primaryNode = value;
		}
	}

	internal CellFormat SecondaryNode
	{
		get
		{
			return secondaryNode;
		}
		set
		{
			secondaryNode = value;
		}
	}
}
