/// <summary>
/// Owns twelve TrackedList instances for one workbook, all built against the workbook's owningSet
/// context so that an out-of-range read on any of them reports through the same ThrowCorruptStream.
/// Items739A and Items739B share an element type but are separate lists. FlushAll walks the lists
/// in order and releases each item through UpdateAll, except Items732, which is passed to the
/// defined-names state instead.
/// </summary>
internal class TrackedListRegistry
{
	internal TrackedList<DrawingTypes.CatalogEntry, DrawingTypes.CatalogEntry.CatalogEntryRecord> Items740;

	internal TrackedList<CellBorders, CellBorders.BorderFactory> Items734;

	internal TrackedList<Fill2, Fill2.FillFactory> Items736;

	internal TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo> Items732;

	internal TrackedList<FormulaNodes.AreaReference, FormulaNodes.AreaReference.ItemSetDeltaRecord> Items730;

	internal TrackedList<FormulaNodes.ExternalLink, FormulaNodes.ExternalLink.ExternalLinkCollection> Items733;

	internal TrackedList<CellFormat, CellFormat.ItemZetaRecord> Items737;

	internal TrackedList<ItemEta, ItemEta.ItemEtaRecord> Items738;

	internal TrackedList<CellFormat2, CellFormat2.ItemThetaRecord> Items739A;

	internal TrackedList<CellFormat2, CellFormat2.ItemThetaRecord> Items739B;

	internal TrackedList<ItemIota, ItemIota.DxfCollection> Items735;

	internal TrackedList<FormulaNodes.ArrayFormulaBlock, FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord> Items731;

	private Workbook2 workbook;

	internal TrackedListRegistry(Workbook2 workbook)
	{
		this.workbook = workbook;
		WorkbookContext context = workbook.owningSet;
		Items740 = new TrackedList<DrawingTypes.CatalogEntry, DrawingTypes.CatalogEntry.CatalogEntryRecord>(context);
		Items734 = new TrackedList<CellBorders, CellBorders.BorderFactory>(context);
		Items736 = new TrackedList<Fill2, Fill2.FillFactory>(context);
		Items732 = new TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo>(context);
		Items730 = new TrackedList<FormulaNodes.AreaReference, FormulaNodes.AreaReference.ItemSetDeltaRecord>(context);
		Items733 = new TrackedList<FormulaNodes.ExternalLink, FormulaNodes.ExternalLink.ExternalLinkCollection>(context);
		Items737 = new TrackedList<CellFormat, CellFormat.ItemZetaRecord>(context);
		Items738 = new TrackedList<ItemEta, ItemEta.ItemEtaRecord>(context);
		Items739A = new TrackedList<CellFormat2, CellFormat2.ItemThetaRecord>(context);
		Items739B = new TrackedList<CellFormat2, CellFormat2.ItemThetaRecord>(context);
		Items735 = new TrackedList<ItemIota, ItemIota.DxfCollection>(context);
		Items731 = new TrackedList<FormulaNodes.ArrayFormulaBlock, FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord>(context);
	}

	/// <summary>
	/// Refreshes every list in a fixed order. Items732 is passed to the object returned by
	/// workbook.GetDefinedNamesState instead of being refreshed through UpdateAll, and Items735 is refreshed
	/// between Items739A and Items739B.
	/// </summary>
	internal void FlushAll()
	{
		// UpdateAll calls Release on every item in the list, so each list is released exactly once
		// per call here. The order of these calls is the order in which the items are released.
		Items740.UpdateAll();
		Items734.UpdateAll();
		Items736.UpdateAll();
		workbook.GetDefinedNamesState().method_32(Items732);
		Items730.UpdateAll();
		Items733.UpdateAll();
		Items737.UpdateAll();
		Items738.UpdateAll();
		Items739A.UpdateAll();
		Items735.UpdateAll();
		Items739B.UpdateAll();
		Items731.UpdateAll();
	}
}
