/// <summary>
/// The print job a print area draws for: its render context, page numbers and page bounds.
/// </summary>
internal interface IRangeIterator
{
    RenderContext GetGraphicsUI();
    bool IsPrintCancelled();
    bool IsPreview2();
    int GetCurrentPage();
    int GetPageCount();
    void GetPageBounds(out IntRectangle bounds, out int hardMarginX, out int hardMarginY);
    void RefreshGraphics();
}
