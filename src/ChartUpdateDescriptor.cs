/// <summary>
/// Tracks which chart element is selected. Hit tests that match set currentTarget, and SavePrevious
/// or CommitTarget move it to previousTarget and clear it, so a change means the two references
/// differ. GetTargetKind reports None when there is no target, and only a target with a kind other
/// than None counts as active. ApplySelection resets the handle set, lets the active target add its
/// handles, then draws them, and draws nothing without a target.
/// </summary>
internal class ChartUpdateDescriptor
{
	private IEnumSource currentTarget;

	private IEnumSource previousTarget;

	private SelectionHandles selectionHandles;

	internal ChartUpdateDescriptor()
	{
		this.selectionHandles = new SelectionHandles();
	}

	internal bool IsDraggingTarget()
	{
		return this.GetTargetKind() == ChartElementKind.DragHandle;
	}

	internal bool HasTargetChanged()
	{
		return !object.ReferenceEquals(this.currentTarget, this.previousTarget);
	}

	internal bool HasActiveTarget()
	{
		return this.GetTargetKind() != ChartElementKind.None;
	}

	internal ChartElementKind GetTargetKind()
	{
		if (this.currentTarget == null)
		{
			return ChartElementKind.None;
		}
		return this.currentTarget.GetElementKind();
	}

	internal bool TryHitByRange(IEnumSource target, int x, int y)
	{
		if (target.HitTest(x, y))
		{
			this.SetTarget(target);
			return true;
		}
		return false;
	}

	internal bool TryHitByKind(IEnumSource target, ChartElementKind kind)
	{
		if (target.GetElementKind() == kind)
		{
			this.SetTarget(target);
			return true;
		}
		return false;
	}

	internal bool CommitTarget()
	{
		this.previousTarget = this.currentTarget;
		this.currentTarget = null;
		return this.IsChanged();
	}

	internal bool IsChanged()
	{
		return this.HasTargetChanged();
	}

	internal void ApplySelection(RenderContext renderContext)
	{
		if (this.HasActiveTarget())
		{
			this.selectionHandles.Reset(false);
			this.currentTarget.AddHandles(this.selectionHandles);
			this.selectionHandles.DrawItems(renderContext);
		}
	}

	internal void SavePrevious()
	{
		this.previousTarget = this.currentTarget;
		this.currentTarget = null;
	}

	private void SetTarget(IEnumSource target)
	{
		this.currentTarget = target;
	}
}
