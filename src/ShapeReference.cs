/*
 * Wraps a ReferenceState that describes a drawing target as an existing surface, a point outline
 * or a rectangle, or that forwards every query to another ShapeReference's state. For point and
 * rectangle kinds with a target, ResolveTarget creates a canvas from ViewMetrics on first use and
 * caches it in the state. Because ReferenceState is a struct in a non-readonly field, reached by
 * field access, those cached writes land in the stored state; copying it to a local first would
 * lose them. Dispose flushes the surfaces of an enabled, non-forwarding state and then resets it.
 */
using System;

internal class ShapeReference : IDisposable
{
	internal struct ReferenceState
	{
		private readonly ReferenceKind kind;

		private readonly ShapeReference owner;

		private readonly GridPoint[] points;

		private readonly GridPoint[] targetPoints;

		private readonly FloatRectangle bounds;

		private readonly Nullable<FloatRectangle> targetBounds;

		private readonly bool hasTarget;

		private readonly bool isOriginRelative;

		private readonly bool isEnabled;

		private DrawingSurface surface;

		private DrawingSurface targetSurface;

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetHasTarget()
		{
			bool result;
			// A non-null owner makes this state a proxy: this getter and the ones below answer
			// from the owner's state instead of the local fields.
			if (this.owner != null)
			{
				result = this.owner.state.GetHasTarget();
			}
			else
			{
				result = this.hasTarget;
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetIsEmpty()
		{
			bool result;
			if (this.owner != null)
			{
				result = this.owner.state.GetIsEmpty();
			}
			else
			{
				// Only a surface-kind state without a surface counts as empty; point and rectangle
				// kinds never do.
				result = (this.surface == null && this.kind == ReferenceKind.Surface);
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal DrawingSurface GetTarget()
		{
			DrawingSurface result;
			if (this.owner != null)
			{
				result = this.owner.state.GetTarget();
			}
			else
			{
				result = this.surface;
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FloatRectangle GetBounds()
		{
			FloatRectangle result;
			if (this.owner != null)
			{
				result = this.owner.state.GetBounds();
			}
			else
			{
				switch (this.kind)
				{
				case ReferenceKind.Points:
				{
					// The target outline takes precedence over the source points when both exist.
					if (this.targetPoints != null)
					{
						result = ColorPalette.GetBoundingRectangle(this.targetPoints);
						return result;
					}
					result = ColorPalette.GetBoundingRectangle(this.points);
					return result;
				}
				case ReferenceKind.Rectangle:
				{
					// An origin-relative rectangle keeps only its size: (5, 7, 20, 10) reports as
					// (0, 0, 20, 10).
					if (this.isOriginRelative)
					{
						result = new FloatRectangle(0f, 0f, this.bounds.GetWidth(), this.bounds.GetHeight());
					}
					else
					{
						result = this.bounds;
					}
					return result;
				}
				}
				// For the surface kind, this uses the target surface's bounds if one is present,
				// otherwise the source surface's, which must then be non-null.
				if (this.targetSurface != null)
				{
					result = this.targetSurface.GetBounds3();
				}
				else
				{
					result = this.surface.GetBounds3();
				}
			}
			return result;
		}

		internal void ReleaseTargets()
		{
			// Forwarding states and disabled states flush nothing, so after Dispose resets the
			// state, a second Dispose skips this step.
			if (this.owner == null && this.isEnabled)
			{
				if (this.surface != null)
				{
					this.surface.Flush();
				}
				if (this.targetSurface != null)
				{
					this.targetSurface.Flush();
				}
			}
		}

		internal DrawingSurface ResolveTarget(ViewMetrics metrics)
		{
			DrawingSurface result;
			if (this.owner != null)
			{
				result = this.owner.state.ResolveTarget(metrics);
			}
			else
			{
				// A canvas is created at most once; once targetSurface is set, later calls return
				// it unchanged.
				if (this.targetSurface == null && this.hasTarget)
				{
					switch (this.kind)
					{
					case ReferenceKind.Points:
					{
						if (this.targetPoints != null)
						{
							DrawingSurface canvas = metrics.CreateCanvas();
							this.targetSurface = canvas;
							canvas.DrawPolygon(this.targetPoints);
							// This is a reference comparison: when source and target are the same
							// array, the new canvas also serves as the source surface.
							if (this.points == this.targetPoints)
							{
								this.surface = this.targetSurface;
							}
						}
						break;
					}
					case ReferenceKind.Rectangle:
					{
						Nullable<FloatRectangle> clip = this.targetBounds;
						if (clip.HasValue)
						{
							DrawingSurface canvas = metrics.CreateCanvas();
							this.targetSurface = canvas;
							canvas.SetBounds(clip.Value);
							// The source rectangle is compared with the boxed target; when they
							// match, the canvas doubles as the source surface, as in the points
							// case.
							if (this.bounds.Equals(this.targetBounds))
							{
								this.surface = this.targetSurface;
							}
						}
						break;
					}
					}
				}
				result = this.targetSurface;
			}
			return result;
		}

		/// <summary>
		/// In a proxy state, every local field stays unset and all getters forward to the owner.
		/// </summary>
		internal ReferenceState(ShapeReference owner)
		{
			this.kind = ReferenceKind.Surface;
			this.owner = owner;
			this.hasTarget = false;
			this.isOriginRelative = false;
			this.isEnabled = false;
			this.targetSurface = (this.surface = null);
			this.targetPoints = (this.points = null);
			this.bounds = default(FloatRectangle);
			this.targetBounds = default(Nullable<FloatRectangle>);
		}

		/// <summary>
		/// With isTarget, the same surface serves as both source and target; without it, there is
		/// no target.
		/// </summary>
		internal ReferenceState(DrawingSurface surface, bool isTarget, bool isEnabled) : this(surface, isTarget ? surface : null, isEnabled)
		{
		}

		internal ReferenceState(DrawingSurface surface, DrawingSurface targetSurface, bool isEnabled)
		{
			this.kind = ReferenceKind.Surface;
			this.owner = null;
			this.hasTarget = (targetSurface != null);
			this.isOriginRelative = false;
			this.isEnabled = isEnabled;
			this.surface = surface;
			this.targetSurface = targetSurface;
			this.targetPoints = (this.points = null);
			this.bounds = default(FloatRectangle);
			this.targetBounds = default(Nullable<FloatRectangle>);
		}

		/// <summary>
		/// Points follow the same pattern: isTarget shares the array as the target, which lets
		/// ResolveTarget reuse its canvas as the source surface.
		/// </summary>
		internal ReferenceState(GridPoint[] points, bool isTarget) : this(points, isTarget ? points : null)
		{
		}

		internal ReferenceState(GridPoint[] points, GridPoint[] targetPoints)
		{
			this.kind = ReferenceKind.Points;
			this.owner = null;
			this.hasTarget = (targetPoints != null);
			this.isOriginRelative = false;
			this.isEnabled = true;
			this.targetSurface = (this.surface = null);
			this.points = points;
			this.targetPoints = targetPoints;
			this.bounds = default(FloatRectangle);
			this.targetBounds = default(Nullable<FloatRectangle>);
		}

		internal ReferenceState(FloatRectangle bounds, Nullable<FloatRectangle> targetBounds, bool isOriginRelative)
		{
			this.kind = ReferenceKind.Rectangle;
			this.owner = null;
			this.targetSurface = (this.surface = null);
			this.hasTarget = targetBounds.HasValue;
			this.isOriginRelative = isOriginRelative;
			this.isEnabled = true;
			this.targetPoints = (this.points = null);
			this.bounds = bounds;
			this.targetBounds = targetBounds;
		}
	}

	internal static readonly ShapeReference Empty = new ShapeReference();

	private ShapeReference.ReferenceState state;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetIsEmpty()
	{
		return this.state.GetIsEmpty();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal DrawingSurface GetTarget()
	{
		return this.state.GetTarget();
	}

	public void Dispose()
	{
		this.state.ReleaseTargets();
		// Resetting to default drops the surface references and clears the enabled flag, so a
		// repeated Dispose does not flush again.
		this.state = default(ShapeReference.ReferenceState);
	}

	internal ShapeReference()
	{
		this.state = default(ShapeReference.ReferenceState);
	}

	internal ShapeReference(DrawingSurface surface, bool isTarget, bool isEnabled)
	{
		this.state = new ShapeReference.ReferenceState(surface, isTarget, isEnabled);
	}

	internal ShapeReference(DrawingSurface surface, DrawingSurface targetSurface, bool isEnabled)
	{
		this.state = new ShapeReference.ReferenceState(surface, targetSurface, isEnabled);
	}
}
