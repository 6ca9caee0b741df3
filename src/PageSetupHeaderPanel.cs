using SpreadsheetGear;

/// <summary>
/// Options panel for the left, center and right page headers of the current printable.
/// </summary>
internal class PageSetupHeaderPanel : PageSetupFooterPanel
{
    public PageSetupHeaderPanel() : this(null)
    {
    }

    internal PageSetupHeaderPanel(WorkbookSetContext context) : base(context)
    {
        SetCaptions("&Left Header", "&Center Header", "&Right Header", "PanelPageSetupHeader");
    }

    protected override string LeftText
    {
        get { return PageSetup.LeftHeader; }
        set { PageSetup.LeftHeader = value; }
    }

    protected override string CenterText
    {
        get { return PageSetup.CenterHeader; }
        set { PageSetup.CenterHeader = value; }
    }

    protected override string RightText
    {
        get { return PageSetup.RightHeader; }
        set { PageSetup.RightHeader = value; }
    }
}
