using System;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		/// <summary>
		/// A copy of a cell comment kept by a snapshot of the cells: Restore puts it back into its
		/// collection, Discard lets it go.
		/// </summary>
		internal sealed class SavedComment
		{
			private readonly ShapeCollection owner;

			private ShapeImpl copy;

			internal SavedComment(ShapeCollection owner, ShapeImpl copy)
			{
				this.owner = owner;
				this.copy = copy;
			}

			internal void Discard()
			{
				if (copy != null)
				{
					copy.Release();
					copy = null;
				}
			}

			internal void Restore()
			{
				if (copy != null)
				{
					owner.Insert(copy, owner.Count);
					copy = null;
				}
			}
		}
	}
}
