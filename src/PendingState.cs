/*
 * Holds one pending render target and its Track kind for a view controller; Set stores both
 * together, and Clear goes back to Idle with no target.
 */
using SpreadsheetGear;

internal class PendingState
{
	internal PendingState(ViewControllerBase owner)
	{
		this.owner = owner;
		this.kind = Track.Idle;
	}

	internal RenderContext PendingTarget()
	{
		return this.target;
	}

	internal Track PendingKind()
	{
		return this.kind;
	}

	internal void Clear()
	{
		this.target = null;
		this.kind = Track.Idle;
	}

	internal void Set(RenderContext target, Track kind)
	{
		this.target = target;
		this.kind = kind;
	}

	private readonly ViewControllerBase owner;

	private Track kind;

	private RenderContext target;
}
