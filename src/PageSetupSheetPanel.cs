/*
 * Shows and edits the page-setup values of whatever printable object is handed to SetPrintable:
 * print area, title rows and columns, gridlines, black and white, headings, comment placement and
 * page order. Apply copies the current page-setup values into the controls. Control events pass
 * their sender to HandleAction, and OnAction writes back only the property belonging to that
 * control. Text boxes are committed in Validate, which reports false when the page setup throws on
 * the text. Every read and write goes through GetPageSetup, so a printable must be set first;
 * UpdateEnabled keeps the panel disabled while it is null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear;

internal class PageSetupSheetPanel : OptionsPanelBase
{
    /// <summary>
    /// Target whose page setup is edited; null means there is nothing to edit.
    /// </summary>
    private IPrintable printable;
    private TextBoxBinding printAreaBinding;
    private TextBoxBinding printTitleRowsBinding;
    private TextBoxBinding printTitleColumnsBinding;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelPrintOptions;
    private TableLayoutPanel tableLayoutPanelPrintOptions;
    private CheckBox checkBoxGridlines;
    private CheckBox checkBoxBlackWhite;
    private CheckBox checkBoxHeaders;
    private TableLayoutPanel tableLayoutPanelPrint;
    private Button buttonPrint;
    private Button buttonPrintPreview;
    private LineLabel lineLabelPageOrder;
    private TableLayoutPanel tableLayoutPanelPageOrder;
    private RadioButton radioButtonDownThenOver;
    private RadioButton radioButtonOverThenDown;
    private LineLabel lineLabelPrintArea;
    private TableLayoutPanel tableLayoutPanelPrintArea;
    private TextBox textBoxPrintArea;
    private TextBox textBoxPrintTitleRows;
    private TextBox textBoxPrintTitleColumns;
    private Label labelPrintArea;
    private Label labelPrintTitleRows;
    private Label labelPrintTitleColumns;
    private Label labelComments;
    private ComboBox comboBoxComments;
    private TableLayoutPanel tableLayoutPanelComments;

    public PageSetupSheetPanel()
        : this(null)
    {
    }

    internal PageSetupSheetPanel(WorkbookSetContext context)
        : base(context)
    {
        // Must run before the CreateValidator calls, because it creates the text boxes those calls
        // receive; before it they are null.
        InitializeComponent();
        printAreaBinding = CreateValidator(textBoxPrintArea, true);
        printTitleRowsBinding = CreateValidator(textBoxPrintTitleRows, true);
        printTitleColumnsBinding = CreateValidator(textBoxPrintTitleColumns, true);
    }

    internal override void UpdateEnabled()
    {
        base.UpdateEnabled();
        // The AND keeps any disabling done by the base and adds one more condition: a printable
        // must be present.
        Enabled &= HasPrintable();
    }

    internal void SetPrintable(IPrintable value)
    {
        printable = value;
        RunGuarded();
    }

    internal override void Apply()
    {
        IPageSetup pageSetup = GetPageSetup();
        textBoxPrintArea.Text = pageSetup.PrintArea;
        textBoxPrintTitleRows.Text = pageSetup.PrintTitleRows;
        textBoxPrintTitleColumns.Text = pageSetup.PrintTitleColumns;
        checkBoxGridlines.Checked = pageSetup.PrintGridlines;
        checkBoxBlackWhite.Checked = pageSetup.BlackAndWhite;
        checkBoxHeaders.Checked = pageSetup.PrintHeadings;
        // The combo's item order is None, end of worksheet, as displayed, so NoComments maps to 0,
        // SheetEnd to 1 and InPlace to 2. Any other PrintLocation leaves the selection unchanged.
        switch (pageSetup.PrintComments)
        {
            case PrintLocation.InPlace:
                comboBoxComments.SelectedIndex = 2;
                break;
            case PrintLocation.NoComments:
                comboBoxComments.SelectedIndex = 0;
                break;
            case PrintLocation.SheetEnd:
                comboBoxComments.SelectedIndex = 1;
                break;
        }
        // Only one radio button is set here; both sit in the same container, so checking one
        // unchecks the other.
        switch (pageSetup.Order)
        {
            case Order.OverThenDown:
                radioButtonOverThenDown.Checked = true;
                break;
            case Order.DownThenOver:
                radioButtonDownThenOver.Checked = true;
                break;
        }
        // The error icons are cleared only after the text boxes hold the page-setup values.
        printAreaBinding.ClearError();
        printTitleRowsBinding.ClearError();
        printTitleColumnsBinding.ClearError();
    }

    internal override void OnAction(object sender)
    {
        if (sender == textBoxPrintArea)
        {
            GetPageSetup().PrintArea = textBoxPrintArea.Text;
        }
        else if (sender == textBoxPrintTitleRows)
        {
            GetPageSetup().PrintTitleRows = textBoxPrintTitleRows.Text;
        }
        else if (sender == textBoxPrintTitleColumns)
        {
            GetPageSetup().PrintTitleColumns = textBoxPrintTitleColumns.Text;
        }
        else if (sender == checkBoxGridlines)
        {
            GetPageSetup().PrintGridlines = checkBoxGridlines.Checked;
        }
        else if (sender == checkBoxBlackWhite)
        {
            GetPageSetup().BlackAndWhite = checkBoxBlackWhite.Checked;
        }
        else if (sender == checkBoxHeaders)
        {
            GetPageSetup().PrintHeadings = checkBoxHeaders.Checked;
        }
        else if (sender == comboBoxComments)
        {
            // This is the reverse of the mapping in Apply. An index of -1, meaning no selection,
            // writes nothing.
            switch (comboBoxComments.SelectedIndex)
            {
                case 0:
                    GetPageSetup().PrintComments = PrintLocation.NoComments;
                    break;
                case 1:
                    GetPageSetup().PrintComments = PrintLocation.SheetEnd;
                    break;
                case 2:
                    GetPageSetup().PrintComments = PrintLocation.InPlace;
                    break;
            }
        }
        else if (sender == radioButtonDownThenOver || sender == radioButtonOverThenDown)
        {
            if (radioButtonDownThenOver.Checked)
            {
                GetPageSetup().Order = Order.DownThenOver;
            }
            else if (radioButtonOverThenDown.Checked)
            {
                GetPageSetup().Order = Order.OverThenDown;
            }
        }
    }

    /// <summary>
    /// Writes the text into the matching page-setup property. Any exception yields false, including
    /// one thrown by the page setup for text it rejects. A sender that is not a TextBox also ends
    /// in the catch, through the null textBox.
    /// </summary>
    internal override bool Validate(object sender)
    {
        bool valid = true;
        try
        {
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;
            if (textBox == textBoxPrintArea)
            {
                // The property is assigned only when the text differs, so unchanged text causes no
                // write. string.Equals accepts nulls, and null versus "" counts as a change.
                if (!string.Equals(GetPageSetup().PrintArea, text))
                {
                    GetPageSetup().PrintArea = text;
                }
            }
            else if (textBox == textBoxPrintTitleRows)
            {
                if (!string.Equals(GetPageSetup().PrintTitleRows, text))
                {
                    GetPageSetup().PrintTitleRows = text;
                }
            }
            else if (textBox == textBoxPrintTitleColumns && !string.Equals(GetPageSetup().PrintTitleColumns, text))
            {
                GetPageSetup().PrintTitleColumns = text;
            }
        }
        catch (Exception)
        {
            valid = false;
        }
        return valid;
    }

    internal override string GetTitle()
    {
        return "Select or enter page setup options";
    }

    private bool HasPrintable()
    {
        return printable != null;
    }

    private IPageSetup GetPageSetup()
    {
        // Resolved again on every call with no caching, so a new printable from SetPrintable takes
        // effect at once.
        return ControlHelper.GetPageSetup(printable);
    }

    private void buttonPrint_Click(object sender, EventArgs e)
    {
        PrintItem(printable, false, true);
    }

    private void buttonPrintPreview_Click(object sender, EventArgs e)
    {
        PrintItem(printable, true, false);
    }

    /// <summary>
    /// Despite its name, this one handler is wired to all three check boxes and both radio buttons;
    /// it only forwards the sender.
    /// </summary>
    private void radioButtonOverThenDown_CheckedChanged(object sender, EventArgs e)
    {
        HandleAction(sender);
    }

    private void comboBoxComments_SelectedIndexChanged(object sender, EventArgs e)
    {
        HandleAction(sender);
    }

    protected override void Dispose(bool disposing)
    {
        // components is disposed only on an explicit dispose (disposing true) and only when it
        // exists.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// In the main table, column 0 holds the sections in rows 0, 1, 3, 4, 6, 8 and 9. Rows 2, 5 and
    /// 7 are fixed-height spacers. The print buttons sit in column 2 and span all ten rows.
    /// </summary>
    private void InitializeComponent()
    {
        tableLayoutPanelMain = new TableLayoutPanel();
        lineLabelPrintOptions = new LineLabel();
        tableLayoutPanelPrintOptions = new TableLayoutPanel();
        checkBoxGridlines = new CheckBox();
        checkBoxBlackWhite = new CheckBox();
        checkBoxHeaders = new CheckBox();
        tableLayoutPanelPrint = new TableLayoutPanel();
        buttonPrint = new Button();
        buttonPrintPreview = new Button();
        lineLabelPageOrder = new LineLabel();
        tableLayoutPanelPageOrder = new TableLayoutPanel();
        radioButtonDownThenOver = new RadioButton();
        radioButtonOverThenDown = new RadioButton();
        lineLabelPrintArea = new LineLabel();
        tableLayoutPanelPrintArea = new TableLayoutPanel();
        textBoxPrintArea = new TextBox();
        textBoxPrintTitleRows = new TextBox();
        textBoxPrintTitleColumns = new TextBox();
        labelPrintArea = new Label();
        labelPrintTitleRows = new Label();
        labelPrintTitleColumns = new Label();
        tableLayoutPanelComments = new TableLayoutPanel();
        labelComments = new Label();
        comboBoxComments = new ComboBox();
        tableLayoutPanelMain.SuspendLayout();
        tableLayoutPanelPrintOptions.SuspendLayout();
        tableLayoutPanelPrint.SuspendLayout();
        tableLayoutPanelPageOrder.SuspendLayout();
        tableLayoutPanelPrintArea.SuspendLayout();
        tableLayoutPanelComments.SuspendLayout();
        SuspendLayout();
        // tableLayoutPanelMain
        tableLayoutPanelMain.ColumnCount = 3;
        tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
        tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelMain.Controls.Add(lineLabelPrintOptions, 0, 3);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelPrintOptions, 0, 4);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelPrint, 2, 0);
        tableLayoutPanelMain.Controls.Add(lineLabelPageOrder, 0, 8);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelPageOrder, 0, 9);
        tableLayoutPanelMain.Controls.Add(lineLabelPrintArea, 0, 0);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelPrintArea, 0, 1);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelComments, 0, 6);
        tableLayoutPanelMain.Dock = DockStyle.Fill;
        tableLayoutPanelMain.Location = new Point(0, 0);
        tableLayoutPanelMain.Margin = new Padding(0);
        tableLayoutPanelMain.MinimumSize = new Size(372, 220);
        tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        tableLayoutPanelMain.RowCount = 10;
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 6F));
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.Size = new Size(480, 480);
        tableLayoutPanelMain.TabIndex = 0;
        // lineLabelPrintOptions
        lineLabelPrintOptions.Dock = DockStyle.Top;
        lineLabelPrintOptions.Location = new Point(11, 123);
        lineLabelPrintOptions.Name = "lineLabelPrintOptions";
        lineLabelPrintOptions.Size = new Size(362, 15);
        lineLabelPrintOptions.TabIndex = 2;
        lineLabelPrintOptions.TabStop = false;
        lineLabelPrintOptions.Text = "Print options";
        // tableLayoutPanelPrintOptions
        tableLayoutPanelPrintOptions.AutoSize = true;
        tableLayoutPanelPrintOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelPrintOptions.ColumnCount = 2;
        tableLayoutPanelPrintOptions.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPrintOptions.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPrintOptions.Controls.Add(checkBoxGridlines, 0, 0);
        tableLayoutPanelPrintOptions.Controls.Add(checkBoxBlackWhite, 0, 1);
        tableLayoutPanelPrintOptions.Controls.Add(checkBoxHeaders, 1, 1);
        tableLayoutPanelPrintOptions.Location = new Point(11, 144);
        tableLayoutPanelPrintOptions.Name = "tableLayoutPanelPrintOptions";
        tableLayoutPanelPrintOptions.RowCount = 2;
        tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        tableLayoutPanelPrintOptions.Size = new Size(261, 46);
        tableLayoutPanelPrintOptions.TabIndex = 3;
        // checkBoxGridlines
        checkBoxGridlines.AutoSize = true;
        checkBoxGridlines.Location = new Point(3, 3);
        checkBoxGridlines.Name = "checkBoxGridlines";
        checkBoxGridlines.Size = new Size(66, 17);
        checkBoxGridlines.TabIndex = 0;
        checkBoxGridlines.Text = "&Gridlines";
        checkBoxGridlines.UseVisualStyleBackColor = true;
        checkBoxGridlines.CheckedChanged += radioButtonOverThenDown_CheckedChanged;
        // checkBoxBlackWhite
        checkBoxBlackWhite.AutoSize = true;
        checkBoxBlackWhite.Location = new Point(3, 26);
        checkBoxBlackWhite.Name = "checkBoxBlackWhite";
        checkBoxBlackWhite.Size = new Size(102, 17);
        checkBoxBlackWhite.TabIndex = 1;
        checkBoxBlackWhite.Text = "&Black and white";
        checkBoxBlackWhite.UseVisualStyleBackColor = true;
        checkBoxBlackWhite.CheckedChanged += radioButtonOverThenDown_CheckedChanged;
        // checkBoxHeaders
        checkBoxHeaders.AutoSize = true;
        checkBoxHeaders.Location = new Point(111, 26);
        checkBoxHeaders.Name = "checkBoxHeaders";
        checkBoxHeaders.Size = new Size(147, 17);
        checkBoxHeaders.TabIndex = 2;
        checkBoxHeaders.Text = "Row and column &headers";
        checkBoxHeaders.UseVisualStyleBackColor = true;
        checkBoxHeaders.CheckedChanged += radioButtonOverThenDown_CheckedChanged;
        // tableLayoutPanelPrint
        tableLayoutPanelPrint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        tableLayoutPanelPrint.AutoSize = true;
        tableLayoutPanelPrint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelPrint.ColumnCount = 1;
        tableLayoutPanelPrint.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPrint.Controls.Add(buttonPrint, 0, 0);
        tableLayoutPanelPrint.Controls.Add(buttonPrintPreview, 0, 2);
        tableLayoutPanelPrint.Location = new Point(384, 8);
        tableLayoutPanelPrint.Name = "tableLayoutPanelPrint";
        tableLayoutPanelPrint.RowCount = 3;
        tableLayoutPanelMain.SetRowSpan(tableLayoutPanelPrint, 10);
        tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrint.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrint.Size = new Size(85, 63);
        tableLayoutPanelPrint.TabIndex = 7;
        // buttonPrint
        buttonPrint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        buttonPrint.AutoSize = true;
        buttonPrint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        buttonPrint.Location = new Point(3, 3);
        buttonPrint.Name = "buttonPrint";
        buttonPrint.Size = new Size(79, 23);
        buttonPrint.TabIndex = 0;
        buttonPrint.Text = "&Print...";
        buttonPrint.UseVisualStyleBackColor = true;
        buttonPrint.Click += buttonPrint_Click;
        // buttonPrintPreview
        buttonPrintPreview.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        buttonPrintPreview.AutoSize = true;
        buttonPrintPreview.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        buttonPrintPreview.Location = new Point(3, 37);
        buttonPrintPreview.Name = "buttonPrintPreview";
        buttonPrintPreview.Size = new Size(79, 23);
        buttonPrintPreview.TabIndex = 1;
        buttonPrintPreview.Text = "Print Previe&w";
        buttonPrintPreview.UseVisualStyleBackColor = true;
        buttonPrintPreview.Click += buttonPrintPreview_Click;
        // lineLabelPageOrder
        lineLabelPageOrder.Dock = DockStyle.Top;
        lineLabelPageOrder.Location = new Point(11, 245);
        lineLabelPageOrder.Name = "lineLabelPageOrder";
        lineLabelPageOrder.Size = new Size(362, 15);
        lineLabelPageOrder.TabIndex = 5;
        lineLabelPageOrder.TabStop = false;
        lineLabelPageOrder.Text = "Page order";
        // tableLayoutPanelPageOrder
        tableLayoutPanelPageOrder.AutoSize = true;
        tableLayoutPanelPageOrder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelPageOrder.ColumnCount = 2;
        tableLayoutPanelPageOrder.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPageOrder.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPageOrder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        tableLayoutPanelPageOrder.Controls.Add(radioButtonDownThenOver, 0, 0);
        tableLayoutPanelPageOrder.Controls.Add(radioButtonOverThenDown, 1, 0);
        tableLayoutPanelPageOrder.Location = new Point(11, 266);
        tableLayoutPanelPageOrder.Name = "tableLayoutPanelPageOrder";
        tableLayoutPanelPageOrder.RowCount = 1;
        tableLayoutPanelPageOrder.RowStyles.Add(new RowStyle());
        tableLayoutPanelPageOrder.Size = new Size(214, 23);
        tableLayoutPanelPageOrder.TabIndex = 6;
        // radioButtonDownThenOver
        radioButtonDownThenOver.AutoSize = true;
        radioButtonDownThenOver.Location = new Point(3, 3);
        radioButtonDownThenOver.Name = "radioButtonDownThenOver";
        radioButtonDownThenOver.Size = new Size(101, 17);
        radioButtonDownThenOver.TabIndex = 0;
        radioButtonDownThenOver.TabStop = true;
        radioButtonDownThenOver.Text = "&Down then over";
        radioButtonDownThenOver.UseVisualStyleBackColor = true;
        radioButtonDownThenOver.CheckedChanged += radioButtonOverThenDown_CheckedChanged;
        // radioButtonOverThenDown
        radioButtonOverThenDown.AutoSize = true;
        radioButtonOverThenDown.Location = new Point(110, 3);
        radioButtonOverThenDown.Name = "radioButtonOverThenDown";
        radioButtonOverThenDown.Size = new Size(101, 17);
        radioButtonOverThenDown.TabIndex = 1;
        radioButtonOverThenDown.TabStop = true;
        radioButtonOverThenDown.Text = "O&ver then down";
        radioButtonOverThenDown.UseVisualStyleBackColor = true;
        radioButtonOverThenDown.CheckedChanged += radioButtonOverThenDown_CheckedChanged;
        // lineLabelPrintArea
        lineLabelPrintArea.Dock = DockStyle.Top;
        lineLabelPrintArea.Location = new Point(11, 8);
        lineLabelPrintArea.Name = "lineLabelPrintArea";
        lineLabelPrintArea.Size = new Size(362, 15);
        lineLabelPrintArea.TabIndex = 0;
        lineLabelPrintArea.TabStop = false;
        lineLabelPrintArea.Text = "Print area and titles";
        // tableLayoutPanelPrintArea
        tableLayoutPanelPrintArea.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        tableLayoutPanelPrintArea.AutoSize = true;
        tableLayoutPanelPrintArea.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelPrintArea.ColumnCount = 3;
        tableLayoutPanelPrintArea.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPrintArea.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tableLayoutPanelPrintArea.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15F));
        tableLayoutPanelPrintArea.Controls.Add(textBoxPrintArea, 1, 0);
        tableLayoutPanelPrintArea.Controls.Add(textBoxPrintTitleRows, 1, 1);
        tableLayoutPanelPrintArea.Controls.Add(textBoxPrintTitleColumns, 1, 2);
        tableLayoutPanelPrintArea.Controls.Add(labelPrintArea, 0, 0);
        tableLayoutPanelPrintArea.Controls.Add(labelPrintTitleRows, 0, 1);
        tableLayoutPanelPrintArea.Controls.Add(labelPrintTitleColumns, 0, 2);
        tableLayoutPanelPrintArea.Location = new Point(11, 29);
        tableLayoutPanelPrintArea.Name = "tableLayoutPanelPrintArea";
        tableLayoutPanelPrintArea.RowCount = 3;
        tableLayoutPanelPrintArea.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrintArea.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrintArea.RowStyles.Add(new RowStyle());
        tableLayoutPanelPrintArea.Size = new Size(362, 78);
        tableLayoutPanelPrintArea.TabIndex = 1;
        // textBoxPrintArea
        textBoxPrintArea.Dock = DockStyle.Fill;
        textBoxPrintArea.Location = new Point(101, 3);
        textBoxPrintArea.Name = "textBoxPrintArea";
        textBoxPrintArea.Size = new Size(243, 20);
        textBoxPrintArea.TabIndex = 1;
        // textBoxPrintTitleRows
        textBoxPrintTitleRows.Dock = DockStyle.Fill;
        textBoxPrintTitleRows.Location = new Point(101, 29);
        textBoxPrintTitleRows.Name = "textBoxPrintTitleRows";
        textBoxPrintTitleRows.Size = new Size(243, 20);
        textBoxPrintTitleRows.TabIndex = 3;
        // textBoxPrintTitleColumns
        textBoxPrintTitleColumns.Dock = DockStyle.Fill;
        textBoxPrintTitleColumns.Location = new Point(101, 55);
        textBoxPrintTitleColumns.Name = "textBoxPrintTitleColumns";
        textBoxPrintTitleColumns.Size = new Size(243, 20);
        textBoxPrintTitleColumns.TabIndex = 5;
        // labelPrintArea
        labelPrintArea.Anchor = AnchorStyles.Left;
        labelPrintArea.AutoSize = true;
        labelPrintArea.Location = new Point(3, 6);
        labelPrintArea.Name = "labelPrintArea";
        labelPrintArea.Size = new Size(55, 13);
        labelPrintArea.TabIndex = 0;
        labelPrintArea.Text = "Print &area:";
        // labelPrintTitleRows
        labelPrintTitleRows.Anchor = AnchorStyles.Left;
        labelPrintTitleRows.AutoSize = true;
        labelPrintTitleRows.Location = new Point(3, 32);
        labelPrintTitleRows.Name = "labelPrintTitleRows";
        labelPrintTitleRows.Size = new Size(75, 13);
        labelPrintTitleRows.TabIndex = 2;
        labelPrintTitleRows.Text = "Print title &rows:";
        // labelPrintTitleColumns
        labelPrintTitleColumns.Anchor = AnchorStyles.Left;
        labelPrintTitleColumns.AutoSize = true;
        labelPrintTitleColumns.Location = new Point(3, 58);
        labelPrintTitleColumns.Name = "labelPrintTitleColumns";
        labelPrintTitleColumns.Size = new Size(92, 13);
        labelPrintTitleColumns.TabIndex = 4;
        labelPrintTitleColumns.Text = "Print title &columns:";
        // tableLayoutPanelComments
        tableLayoutPanelComments.AutoSize = true;
        tableLayoutPanelComments.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelComments.ColumnCount = 2;
        tableLayoutPanelComments.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelComments.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelComments.Controls.Add(labelComments, 0, 0);
        tableLayoutPanelComments.Controls.Add(comboBoxComments, 1, 0);
        tableLayoutPanelComments.Location = new Point(11, 202);
        tableLayoutPanelComments.Name = "tableLayoutPanelComments";
        tableLayoutPanelComments.RowCount = 1;
        tableLayoutPanelComments.RowStyles.Add(new RowStyle());
        tableLayoutPanelComments.Size = new Size(251, 27);
        tableLayoutPanelComments.TabIndex = 4;
        // labelComments
        labelComments.Anchor = AnchorStyles.Right;
        labelComments.AutoSize = true;
        labelComments.Location = new Point(3, 7);
        labelComments.Name = "labelComments";
        labelComments.Size = new Size(59, 13);
        labelComments.TabIndex = 0;
        labelComments.Text = "Co&mments:";
        // comboBoxComments
        comboBoxComments.DropDownStyle = ComboBoxStyle.DropDownList;
        comboBoxComments.FormattingEnabled = true;
        comboBoxComments.Items.AddRange(new object[] { "None", "At end of worksheet", "As displayed on worksheet" });
        comboBoxComments.Location = new Point(68, 3);
        comboBoxComments.Name = "comboBoxComments";
        comboBoxComments.Size = new Size(180, 21);
        comboBoxComments.TabIndex = 1;
        comboBoxComments.SelectedIndexChanged += comboBoxComments_SelectedIndexChanged;
        // PageSetupSheetPanel
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(tableLayoutPanelMain);
        Name = "PanelPageSetupSheet";
        Size = new Size(480, 480);
        tableLayoutPanelMain.ResumeLayout(false);
        tableLayoutPanelMain.PerformLayout();
        tableLayoutPanelPrintOptions.ResumeLayout(false);
        tableLayoutPanelPrintOptions.PerformLayout();
        tableLayoutPanelPrint.ResumeLayout(false);
        tableLayoutPanelPrint.PerformLayout();
        tableLayoutPanelPageOrder.ResumeLayout(false);
        tableLayoutPanelPageOrder.PerformLayout();
        tableLayoutPanelPrintArea.ResumeLayout(false);
        tableLayoutPanelPrintArea.PerformLayout();
        tableLayoutPanelComments.ResumeLayout(false);
        tableLayoutPanelComments.PerformLayout();
        ResumeLayout(false);
    }
}
