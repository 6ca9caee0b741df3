using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// The actions that link collections run on each of their links, made once and kept.
	/// </summary>
	[Serializable]
	internal sealed class be
	{
		internal static readonly be nv = new be();

		internal static Action<ExternalLink> nw;

		internal static Action<ExternalLink> nx;

		internal static Action<ExternalLink> ny;

		internal static Action<ExternalLink> nz;

		internal void method_0(ExternalLink link)
		{
			link.BeginUpdate();
		}

		internal void method_1(ExternalLink link)
		{
			link.EndUpdate();
		}

		internal void method_2(ExternalLink link)
		{
			link.OnLoaded();
		}

		internal void method_3(ExternalLink link)
		{
			link.RefreshSheetLinks();
		}
	}
}
