internal partial class FormulaNodes
{
	/// <summary>
	/// Looks for the link to a workbook named by a cursor: a link whose whole path matches goes
	/// in the first slot, one whose file name alone matches in the second; the first of each kind
	/// found is kept.
	/// </summary>
	internal sealed class LinkFinder
	{
		internal FormulaCursor struct103_0;

		internal ExternalLink class733_0;

		internal ExternalLink fileNameMatch;

		internal void method_0(ExternalLink link)
		{
			if (link.HasLinkSource() || !link.HasBookReference())
			{
				return;
			}
			CharBuffer path = link.GetBookReference().DirectoryBuffer;
			if (this.class733_0 == null && Workbook2.CursorMatchesBuffer(this.struct103_0, path, true))
			{
				this.class733_0 = link;
			}
			else if (this.fileNameMatch == null && Workbook2.CursorMatchesBuffer(this.struct103_0, path, false))
			{
				this.fileNameMatch = link;
			}
		}
	}
}
