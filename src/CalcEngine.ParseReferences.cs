using System;
using System.Collections.Generic;

internal sealed partial class CalcEngine : CalcBase
{
	/// <summary>
	/// The pooled items (sheet references, linked names, defined names, links) taken while a
	/// formula is parsed or read.
	/// </summary>
	internal ParseReferences parseReferences;

	/// <summary>
	/// Pooled items taken as references while a formula is built, so they stay in their pools
	/// until the formula's nodes hold them; ReleaseCallStack lets them go again, whether the
	/// formula was kept or dropped.
	/// </summary>
	internal struct ParseReferences
	{
		private List<Action> releases;

		/// <summary>
		/// Takes the item as a reference until method_2.
		/// </summary>
		internal void method_1<T, U>(PooledItem<T, U> item) where T : TrackedItem<T>, ICounterSource, IRunnable, IKeyedSet<T> where U : PooledItem<T, U>.LocalPool
		{
			if (this.releases == null)
			{
				this.releases = new List<Action>();
			}
			item.method_17();
			this.releases.Add(item.Drop);
		}

		/// <summary>
		/// Lets go of every item taken since the last call, in the order taken.
		/// </summary>
		internal void method_2()
		{
			if (this.releases == null)
			{
				return;
			}
			for (int i = 0; i < this.releases.Count; i++)
			{
				this.releases[i]();
			}
			this.releases.Clear();
		}
	}
}
