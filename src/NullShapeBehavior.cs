/// <summary>
/// A do-nothing shape behavior: Release and Paint are empty, and HitTest always returns false.
/// </summary>
internal class NullShapeBehavior : ShapeBase
{
	internal NullShapeBehavior(ShapeContainer container)
		: base(container)
	{
	}

	internal override void Release()
	{
	}

	internal override bool HitTest(int x, int y)
	{
		return false;
	}

	internal override void Paint(RenderContext context)
	{
	}
}
