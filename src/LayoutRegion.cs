/// <summary>
/// An immutable pairing of bounds, a HandlePosition and an enabled flag. It counts as empty when
/// the bounds are all zero and the mode is None, whatever the enabled flag holds.
/// </summary>
internal struct LayoutRegion
{
	/// <summary>
	/// This value satisfies IsEmpty and is disabled.
	/// </summary>
	internal static readonly LayoutRegion Empty = new LayoutRegion(IntRectangle.Empty, HandlePosition.None, false);

	private IntRectangle bounds;

	private HandlePosition mode;

	private bool enabled;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEmpty()
	{
		return this.GetBounds().IsEmpty() && this.GetMode() == HandlePosition.None;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetEnabled()
	{
		return this.enabled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetBounds()
	{
		return this.bounds;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal HandlePosition GetMode()
	{
		return this.mode;
	}

	internal LayoutRegion(IntRectangle bounds, HandlePosition mode, bool enabled)
	{
		this.bounds = bounds;
		this.mode = mode;
		this.enabled = enabled;
	}
}
