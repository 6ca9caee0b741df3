namespace SG.Drawing.Gdi
{
	/// <summary>
	/// The GDI+ drawing factory: its measuring contexts are GdiRenderer instances.
	/// </summary>
	internal sealed class FactoryImpl : WindowInfo
	{
		internal override ViewMetrics CreateContext()
		{
			return new GdiRenderer();
		}

		/// <summary>
		/// True when metrics can be reused as they are: it exists and was measured for the same
		/// width mode, zoom and default font.
		/// </summary>
		internal override bool TryLayoutCell(ViewMetrics metrics, bool flag, int index, CellFormat format)
		{
			return metrics != null && metrics.MatchesFormat(flag, index, format);
		}
	}
}
