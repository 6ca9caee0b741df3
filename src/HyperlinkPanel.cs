/*
 * Edits the hyperlink on the currently selected spreadsheet range from an options panel. Apply
 * reads the selection's first hyperlink, turns its kind into a combo index and fills the matching
 * text boxes; OnAction reads the boxes back, builds address and sub-address strings through the
 * context's HyperlinkOpener, and runs a range command. The combo index and the Level value are
 * tied together by two mirrored switches, GetSelectedLinkType and SelectLinkType.
 * UpdateLinkTypePanels shows the group for the chosen kind, and four TextBoxBinding objects are
 * revalidated whenever the kind or the box contents change.
 */
using System.Windows.Forms;

internal class HyperlinkPanel : OptionsPanelBase
{
        /// <summary>
        /// Reused on every Apply; the controls are refreshed only when CaptureFrom on it returns
        /// true.
        /// </summary>
        private HyperlinkCommands.HyperlinkState hyperlinkState;
        /// <summary>
        /// Each binding is built by CreateValidatorPair from one kind's required text box and its
        /// label; WireEvents then attaches it to further boxes.
        /// </summary>
        private TextBoxBinding webAddressBinding;
        private TextBoxBinding emailAddressBinding;
        private TextBoxBinding filenameBinding;
        private TextBoxBinding cellReferenceBinding;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.Label labelTextToDisplay;
        private System.Windows.Forms.TextBox textBoxTextToDisplay;
        private System.Windows.Forms.Label labelScreenTip;
        private System.Windows.Forms.TextBox textBoxScreenTip;
        private System.Windows.Forms.Label labelLinkTo;
        private System.Windows.Forms.ComboBox comboBoxLinkTo;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelEmailAddress;
        private System.Windows.Forms.Label labelEmailAddress;
        private System.Windows.Forms.Label labelEmailSubject;
        private System.Windows.Forms.TextBox textBoxEmailAddress;
        private System.Windows.Forms.TextBox textBoxEmailSubject;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelExistingFile;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCurrentWorkbook;
        private System.Windows.Forms.Label labelFilename;
        private System.Windows.Forms.TextBox textBoxFilename;
        private System.Windows.Forms.Label labelCellReference;
        private System.Windows.Forms.TextBox textBoxCellReference;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelWebAddress;
        private System.Windows.Forms.Label labelWebAddress;
        private System.Windows.Forms.TextBox textBoxWebAddress;
        private System.Windows.Forms.Label labelFilenameBookmark;
        private System.Windows.Forms.TextBox textBoxFilenameBookmark;
        private System.Windows.Forms.Label labelWebAddressBookmark;
        private System.Windows.Forms.TextBox textBoxWebAddressBookmark;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
        /// <summary>
        /// Chains to the internal constructor with a null context.
        /// </summary>
        public HyperlinkPanel() : this(null)
        {
        }
        internal HyperlinkPanel(WorkbookSetContext context) : base(context)
        {
            // Must run before the bindings below, because they take text boxes that only exist
            // after InitializeComponent creates them.
            InitializeComponent();
            hyperlinkState = new HyperlinkCommands.HyperlinkState();
            // The text-to-display and screen-tip boxes are wired into all four bindings, since
            // they are shared by every link kind.
            webAddressBinding = CreateValidatorPair(textBoxWebAddress, labelWebAddress, true);
            webAddressBinding.WireEvents(textBoxWebAddressBookmark);
            webAddressBinding.WireEvents(textBoxTextToDisplay);
            webAddressBinding.WireEvents(textBoxScreenTip);
            emailAddressBinding = CreateValidatorPair(textBoxEmailAddress, labelEmailAddress, true);
            emailAddressBinding.WireEvents(textBoxEmailSubject);
            emailAddressBinding.WireEvents(textBoxTextToDisplay);
            emailAddressBinding.WireEvents(textBoxScreenTip);
            filenameBinding = CreateValidatorPair(textBoxFilename, labelFilename, true);
            filenameBinding.WireEvents(textBoxFilenameBookmark);
            filenameBinding.WireEvents(textBoxTextToDisplay);
            filenameBinding.WireEvents(textBoxScreenTip);
            cellReferenceBinding = CreateValidatorPair(textBoxCellReference, labelCellReference, true);
            cellReferenceBinding.WireEvents(textBoxTextToDisplay);
            cellReferenceBinding.WireEvents(textBoxScreenTip);
        }
        internal override void UpdateEnabled()
        {
            // The whole panel is enabled or disabled from the view state, not per control.
            this.Enabled = GetViewState().CanEditHyperlink();
        }
        internal override void Apply()
        {
            // Every local starts as null, so when there is no link or its kind is Level.Trace, all
            // nine text boxes are cleared below.
            if (hyperlinkState.CaptureFrom(GetContext()))
            {
                // Level.Trace is the kind shown as "None" at combo index 0.
                Level linkType = Level.Trace;
                string wEBADDRESS = null;
                string bOOKMARK = null;
                string eMAILADDRESS = null;
                string sUBJECT = null;
                string fILENAME = null;
                string fILENAMEBOOKMARK = null;
                string cELLREFERENCE = null;
                string tEXTTODISPLAY = null;
                string sCREENTIP = null;
                if (hyperlinkState.HasLink)
                {
                    linkType = hyperlinkState.GetLinkType();
                    if (linkType != Level.Trace)
                    {
                        // Only the first hyperlink of the selection is read, even when the range
                        // holds several.
                        SpreadsheetGear.IHyperlink hyperlink = GetFirstHyperlink();
                        switch (linkType)
                        {
                            case Level.Debug:
                                // Each kind splits the link into its own pair of boxes;
                                // Level.Critical fills only the cell reference, from the target
                                // sub-address.
                                wEBADDRESS = GetHyperlinkOpener().GetAddress(hyperlink);
                                bOOKMARK = GetHyperlinkOpener().GetSubAddress(hyperlink);
                                break;
                            case Level.Info:
                                eMAILADDRESS = GetHyperlinkOpener().GetAddressWithoutSubject(hyperlink);
                                sUBJECT = GetHyperlinkOpener().GetEmailSubject(hyperlink);
                                break;
                            case Level.Warning:
                                fILENAME = GetHyperlinkOpener().GetAddressValue(hyperlink);
                                fILENAMEBOOKMARK = GetHyperlinkOpener().GetSubAddressValue(hyperlink);
                                break;
                            case Level.Critical:
                                cELLREFERENCE = GetHyperlinkOpener().GetTargetSubAddress(hyperlink);
                                break;
                        }
                        tEXTTODISPLAY = hyperlink.TextToDisplay;
                        sCREENTIP = hyperlink.ScreenTip;
                    }
                }
                // The combo is changed before the boxes are filled, so the handler's panel update
                // runs against the old text and UpdateBindings at the end revalidates the new
                // text.
                if (hyperlinkState.HasLink)
                {
                    SelectLinkType(linkType);
                }
                else
                {
                    // A ComboBox raises SelectedIndexChanged only when the index really changes,
                    // so if it was already -1 the handler would not run and the panels are
                    // refreshed directly instead.
                    int selectedIndex = comboBoxLinkTo.SelectedIndex;
                    comboBoxLinkTo.SelectedIndex = -1;
                    if (selectedIndex == -1)
                    {
                        UpdateLinkTypePanels();
                    }
                }
                textBoxWebAddress.Text = wEBADDRESS;
                textBoxWebAddressBookmark.Text = bOOKMARK;
                textBoxEmailAddress.Text = eMAILADDRESS;
                textBoxEmailSubject.Text = sUBJECT;
                textBoxFilename.Text = fILENAME;
                textBoxFilenameBookmark.Text = fILENAMEBOOKMARK;
                textBoxCellReference.Text = cELLREFERENCE;
                textBoxTextToDisplay.Text = tEXTTODISPLAY;
                textBoxScreenTip.Text = sCREENTIP;
                UpdateBindings();
            }
        }
        internal override void OnAction(object sender)
        {
            // Nothing happens when there is no selection range to edit.
            if (IsWorkbookAvailable())
            {
                Level linkType = GetSelectedLinkType();
                string wEBADDRESS = null;
                string bOOKMARK = null;
                string sCREENTIP = textBoxScreenTip.Text;
                string tEXTTODISPLAY = textBoxTextToDisplay.Text;
                // Web: address passes through EnsureHttpPrefix and the bookmark is copied. Email:
                // BuildMailto folds address and subject into the address, leaving no sub-address.
                // File: address and bookmark. Place in workbook: only the sub-address is set and
                // the address stays null.
                switch (linkType)
                {
                    case Level.Debug:
                        wEBADDRESS = GetHyperlinkOpener().EnsureHttpPrefix(textBoxWebAddress.Text);
                        bOOKMARK = GetHyperlinkOpener().CopyText(textBoxWebAddressBookmark.Text);
                        break;
                    case Level.Info:
                        wEBADDRESS = GetHyperlinkOpener().BuildMailto(textBoxEmailAddress.Text, textBoxEmailSubject.Text);
                        break;
                    case Level.Warning:
                        wEBADDRESS = GetHyperlinkOpener().CopyAddress(textBoxFilename.Text);
                        bOOKMARK = GetHyperlinkOpener().CopyTarget(textBoxFilenameBookmark.Text);
                        break;
                    case Level.Critical:
                        bOOKMARK = GetHyperlinkOpener().CopyDisplayText(textBoxCellReference.Text);
                        break;
                }
                // Any kind other than None edits through HyperlinkEditor; all four fields are set,
                // nulls included, and the method returns before the None branch.
                if (linkType != Level.Trace)
                {
                    RangeCommands.HyperlinkEditor editor = new RangeCommands.HyperlinkEditor(GetSelectedRange());
                    HyperlinkCommands.HyperlinkState state = editor.GetHyperlinkOptions();
                    state.SetAddress(wEBADDRESS);
                    state.SetSubAddress(bOOKMARK);
                    state.SetScreenTip(sCREENTIP);
                    state.SetTextToDisplay(tEXTTODISPLAY);
                    ExecuteCommand(editor);
                    return;
                }
                // With None chosen, the HyperlinkInserter command runs on the selection only if it
                // already has hyperlinks; an empty range gets no command at all.
                if (GetHyperlinks().Count > 0)
                {
                    RangeCommands.HyperlinkInserter inserter = new RangeCommands.HyperlinkInserter(GetSelectedRange());
                    ExecuteCommand(inserter);
                }
            }
        }
        /// <summary>
        /// Each kind requires its main box to be non-empty; None, or no selection in the combo,
        /// always passes.
        /// </summary>
        internal override bool Validate(object sender)
        {
            bool flag = true;
            switch (GetSelectedLinkType())
            {
                case Level.Debug:
                    flag = (textBoxWebAddress.TextLength > 0);
                    break;
                case Level.Info:
                    flag = (textBoxEmailAddress.TextLength > 0);
                    break;
                case Level.Warning:
                    flag = (textBoxFilename.TextLength > 0);
                    break;
                case Level.Critical:
                    // The assignment inside the condition means an empty cell reference fails at
                    // once without evaluating; with text but no selection range, non-empty is
                    // enough. Otherwise the text must evaluate to a non-null range relative to the
                    // selection.
                    if ((flag = (textBoxCellReference.TextLength > 0)) && IsWorkbookAvailable())
                    {
                        flag = (RangeHelper.EvaluateRangeText(GetSelectedRange(), textBoxCellReference.Text) != null);
                    }
                    break;
            }
            return flag;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override Bucket GetPanelMode()
        {
            return Bucket.Two;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override string GetTitle()
        {
            return "Select or enter hyperlink options";
        }
        private void comboBoxLinkTo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Panels are refreshed first so the layout matches the new kind before any action
            // runs.
            UpdateLinkTypePanels();
            // Choosing None, or clearing the selection to -1, applies at once through HandleAction
            // rather than waiting for a later action.
            if (GetSelectedLinkType() == Level.Trace)
            {
                HandleAction(sender);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        private bool IsWorkbookAvailable()
        {
            return GetActiveValidator().HasSelectionRange;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private SpreadsheetGear.IHyperlink GetFirstHyperlink()
        {
            // Returns null for a range without hyperlinks, so callers that dereference the result
            // need a link to be present.
            if (GetHyperlinks().Count <= 0)
            {
                return null;
            }
            return GetHyperlinks()[0];
        }
        [System.Runtime.CompilerServices.SpecialName]
        private SpreadsheetGear.IHyperlinks GetHyperlinks()
        {
            return GetSelectedRange().Hyperlinks;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private HyperlinkOpener GetHyperlinkOpener()
        {
            // The opener is taken fresh from the context's data store on every call rather than
            // cached.
            return GetContext().GetDataStore();
        }
        [System.Runtime.CompilerServices.SpecialName]
        private SpreadsheetGear.IRange GetSelectedRange()
        {
            return GetActiveValidator().SelectionRange;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private Level GetSelectedLinkType()
        {
            // Indexes 1 to 4 map to the four link kinds; 0, -1 and any other index fall through to
            // Level.Trace. This order must match the combo items added in InitializeComponent and
            // the reverse switch in SelectLinkType.
            switch (comboBoxLinkTo.SelectedIndex)
            {
                case 1:
                    return Level.Debug;
                case 2:
                    return Level.Info;
                case 3:
                    return Level.Warning;
                case 4:
                    return Level.Critical;
            }
            return Level.Trace;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SelectLinkType(Level linkType)
        {
            int selectedIndex;
            // Reverse of GetSelectedLinkType; an unknown Level falls back to index 0, the None
            // entry.
            switch (linkType)
            {
                case Level.Trace:
                    selectedIndex = 0;
                    break;
                case Level.Debug:
                    selectedIndex = 1;
                    break;
                case Level.Info:
                    selectedIndex = 2;
                    break;
                case Level.Warning:
                    selectedIndex = 3;
                    break;
                case Level.Critical:
                    selectedIndex = 4;
                    break;
                default:
                    selectedIndex = 0;
                    break;
            }
            // Setting the index raises SelectedIndexChanged only if it differs from the current
            // one, and the handler then calls HandleAction when the kind is None.
            comboBoxLinkTo.SelectedIndex = selectedIndex;
        }
        private void UpdateLinkTypePanels()
        {
            Level linkType = GetSelectedLinkType();
            // All groups are hidden first so that at most one kind's group is visible afterwards.
            tableLayoutPanelOptions.Visible = false;
            tableLayoutPanelWebAddress.Visible = false;
            tableLayoutPanelEmailAddress.Visible = false;
            tableLayoutPanelExistingFile.Visible = false;
            tableLayoutPanelCurrentWorkbook.Visible = false;
            switch (linkType)
            {
                // None shares the web-address group so the space is not left empty, but the enable
                // step below disables it.
                case Level.Trace:
                case Level.Debug:
                    tableLayoutPanelWebAddress.Visible = true;
                    break;
                case Level.Info:
                    tableLayoutPanelEmailAddress.Visible = true;
                    break;
                case Level.Warning:
                    tableLayoutPanelExistingFile.Visible = true;
                    break;
                case Level.Critical:
                    tableLayoutPanelCurrentWorkbook.Visible = true;
                    break;
            }
            tableLayoutPanelOptions.Visible = true;
            // For None every group, including the shared text and screen-tip options, is shown but
            // disabled.
            bool enabled = linkType != Level.Trace;
            tableLayoutPanelWebAddress.Enabled = enabled;
            tableLayoutPanelEmailAddress.Enabled = enabled;
            tableLayoutPanelExistingFile.Enabled = enabled;
            tableLayoutPanelCurrentWorkbook.Enabled = enabled;
            tableLayoutPanelOptions.Enabled = enabled;
            // The kind has changed, so each binding is rechecked against the newly visible boxes.
            UpdateBindings();
        }
        private void UpdateBindings()
        {
            // All four bindings are revalidated, not only the visible one.
            this.webAddressBinding.ValidateInput();
            this.emailAddressBinding.ValidateInput();
            this.filenameBinding.ValidateInput();
            this.cellReferenceBinding.ValidateInput();
        }
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose and only when one
            // was created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the layout: an eight-row main table with the link-type label and combo in row 0,
        /// the email, file, workbook and web groups in rows 2 to 5, and the shared options in row
        /// 7. The combo's item order fixes the index mapping used by GetSelectedLinkType and
        /// SelectLinkType.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelWebAddress = new System.Windows.Forms.TableLayoutPanel();
            this.labelWebAddress = new System.Windows.Forms.Label();
            this.textBoxWebAddress = new System.Windows.Forms.TextBox();
            this.labelWebAddressBookmark = new System.Windows.Forms.Label();
            this.textBoxWebAddressBookmark = new System.Windows.Forms.TextBox();
            this.labelLinkTo = new System.Windows.Forms.Label();
            this.tableLayoutPanelEmailAddress = new System.Windows.Forms.TableLayoutPanel();
            this.labelEmailAddress = new System.Windows.Forms.Label();
            this.labelEmailSubject = new System.Windows.Forms.Label();
            this.textBoxEmailAddress = new System.Windows.Forms.TextBox();
            this.textBoxEmailSubject = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelExistingFile = new System.Windows.Forms.TableLayoutPanel();
            this.labelFilename = new System.Windows.Forms.Label();
            this.textBoxFilename = new System.Windows.Forms.TextBox();
            this.labelFilenameBookmark = new System.Windows.Forms.Label();
            this.textBoxFilenameBookmark = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelCurrentWorkbook = new System.Windows.Forms.TableLayoutPanel();
            this.labelCellReference = new System.Windows.Forms.Label();
            this.textBoxCellReference = new System.Windows.Forms.TextBox();
            this.comboBoxLinkTo = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
            this.labelTextToDisplay = new System.Windows.Forms.Label();
            this.labelScreenTip = new System.Windows.Forms.Label();
            this.textBoxTextToDisplay = new System.Windows.Forms.TextBox();
            this.textBoxScreenTip = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelWebAddress.SuspendLayout();
            this.tableLayoutPanelEmailAddress.SuspendLayout();
            this.tableLayoutPanelExistingFile.SuspendLayout();
            this.tableLayoutPanelCurrentWorkbook.SuspendLayout();
            this.tableLayoutPanelOptions.SuspendLayout();
            base.SuspendLayout();
            this.tableLayoutPanelMain.ColumnCount = 2;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelWebAddress, 0, 5);
            this.tableLayoutPanelMain.Controls.Add(this.labelLinkTo, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelEmailAddress, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelExistingFile, 0, 3);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCurrentWorkbook, 0, 4);
            this.tableLayoutPanelMain.Controls.Add(this.comboBoxLinkTo, 1, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOptions, 0, 7);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(320, 220);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
            this.tableLayoutPanelMain.RowCount = 8;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 4f));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
            this.tableLayoutPanelMain.TabIndex = 0;
            this.tableLayoutPanelWebAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelWebAddress.AutoSize = true;
            this.tableLayoutPanelWebAddress.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelWebAddress.ColumnCount = 1;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelWebAddress, 2);
            this.tableLayoutPanelWebAddress.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelWebAddress.Controls.Add(this.labelWebAddress, 0, 0);
            this.tableLayoutPanelWebAddress.Controls.Add(this.textBoxWebAddress, 0, 1);
            this.tableLayoutPanelWebAddress.Controls.Add(this.labelWebAddressBookmark, 0, 3);
            this.tableLayoutPanelWebAddress.Controls.Add(this.textBoxWebAddressBookmark, 0, 4);
            this.tableLayoutPanelWebAddress.Location = new System.Drawing.Point(11, 281);
            this.tableLayoutPanelWebAddress.Name = "tableLayoutPanelWebAddress";
            this.tableLayoutPanelWebAddress.RowCount = 5;
            this.tableLayoutPanelWebAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelWebAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelWebAddress.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
            this.tableLayoutPanelWebAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelWebAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelWebAddress.Size = new System.Drawing.Size(458, 88);
            this.tableLayoutPanelWebAddress.TabIndex = 5;
            this.labelWebAddress.AutoSize = true;
            this.labelWebAddress.Location = new System.Drawing.Point(3, 0);
            this.labelWebAddress.Name = "labelWebAddress";
            this.labelWebAddress.Size = new System.Drawing.Size(73, 13);
            this.labelWebAddress.TabIndex = 0;
            this.labelWebAddress.Text = "W&eb address:";
            this.textBoxWebAddress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxWebAddress.Location = new System.Drawing.Point(3, 16);
            this.textBoxWebAddress.Name = "textBoxWebAddress";
            this.textBoxWebAddress.Size = new System.Drawing.Size(452, 20);
            this.textBoxWebAddress.TabIndex = 1;
            this.labelWebAddressBookmark.AutoSize = true;
            this.labelWebAddressBookmark.Location = new System.Drawing.Point(3, 49);
            this.labelWebAddressBookmark.Name = "labelWebAddressBookmark";
            this.labelWebAddressBookmark.Size = new System.Drawing.Size(58, 13);
            this.labelWebAddressBookmark.TabIndex = 2;
            this.labelWebAddressBookmark.Text = "B&ookmark:";
            this.textBoxWebAddressBookmark.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxWebAddressBookmark.Location = new System.Drawing.Point(3, 65);
            this.textBoxWebAddressBookmark.Name = "textBoxWebAddressBookmark";
            this.textBoxWebAddressBookmark.Size = new System.Drawing.Size(452, 20);
            this.textBoxWebAddressBookmark.TabIndex = 3;
            this.labelLinkTo.Anchor = AnchorStyles.Left;
            this.labelLinkTo.AutoSize = true;
            this.labelLinkTo.Location = new System.Drawing.Point(11, 15);
            this.labelLinkTo.Name = "labelLinkTo";
            this.labelLinkTo.Size = new System.Drawing.Size(53, 13);
            this.labelLinkTo.TabIndex = 0;
            this.labelLinkTo.Text = "&Link type:";
            this.tableLayoutPanelEmailAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelEmailAddress.AutoSize = true;
            this.tableLayoutPanelEmailAddress.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelEmailAddress.ColumnCount = 1;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelEmailAddress, 2);
            this.tableLayoutPanelEmailAddress.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelEmailAddress.Controls.Add(this.labelEmailAddress, 0, 0);
            this.tableLayoutPanelEmailAddress.Controls.Add(this.labelEmailSubject, 0, 3);
            this.tableLayoutPanelEmailAddress.Controls.Add(this.textBoxEmailAddress, 0, 1);
            this.tableLayoutPanelEmailAddress.Controls.Add(this.textBoxEmailSubject, 0, 4);
            this.tableLayoutPanelEmailAddress.Location = new System.Drawing.Point(11, 48);
            this.tableLayoutPanelEmailAddress.Name = "tableLayoutPanelEmailAddress";
            this.tableLayoutPanelEmailAddress.RowCount = 5;
            this.tableLayoutPanelEmailAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelEmailAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelEmailAddress.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
            this.tableLayoutPanelEmailAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelEmailAddress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelEmailAddress.Size = new System.Drawing.Size(458, 88);
            this.tableLayoutPanelEmailAddress.TabIndex = 2;
            this.labelEmailAddress.AutoSize = true;
            this.labelEmailAddress.Location = new System.Drawing.Point(3, 0);
            this.labelEmailAddress.Name = "labelEmailAddress";
            this.labelEmailAddress.Size = new System.Drawing.Size(78, 13);
            this.labelEmailAddress.TabIndex = 0;
            this.labelEmailAddress.Text = "&E-mail address:";
            this.labelEmailSubject.AutoSize = true;
            this.labelEmailSubject.Location = new System.Drawing.Point(3, 49);
            this.labelEmailSubject.Name = "labelEmailSubject";
            this.labelEmailSubject.Size = new System.Drawing.Size(46, 13);
            this.labelEmailSubject.TabIndex = 2;
            this.labelEmailSubject.Text = "S&ubject:";
            this.textBoxEmailAddress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEmailAddress.Location = new System.Drawing.Point(3, 16);
            this.textBoxEmailAddress.Name = "textBoxEmailAddress";
            this.textBoxEmailAddress.Size = new System.Drawing.Size(452, 20);
            this.textBoxEmailAddress.TabIndex = 1;
            this.textBoxEmailSubject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEmailSubject.Location = new System.Drawing.Point(3, 65);
            this.textBoxEmailSubject.Name = "textBoxEmailSubject";
            this.textBoxEmailSubject.Size = new System.Drawing.Size(452, 20);
            this.textBoxEmailSubject.TabIndex = 3;
            this.tableLayoutPanelExistingFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelExistingFile.AutoSize = true;
            this.tableLayoutPanelExistingFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelExistingFile.ColumnCount = 1;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelExistingFile, 2);
            this.tableLayoutPanelExistingFile.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelExistingFile.Controls.Add(this.labelFilename, 0, 0);
            this.tableLayoutPanelExistingFile.Controls.Add(this.textBoxFilename, 0, 1);
            this.tableLayoutPanelExistingFile.Controls.Add(this.labelFilenameBookmark, 0, 3);
            this.tableLayoutPanelExistingFile.Controls.Add(this.textBoxFilenameBookmark, 0, 4);
            this.tableLayoutPanelExistingFile.Location = new System.Drawing.Point(11, 142);
            this.tableLayoutPanelExistingFile.Name = "tableLayoutPanelExistingFile";
            this.tableLayoutPanelExistingFile.RowCount = 5;
            this.tableLayoutPanelExistingFile.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelExistingFile.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelExistingFile.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
            this.tableLayoutPanelExistingFile.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelExistingFile.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelExistingFile.Size = new System.Drawing.Size(458, 88);
            this.tableLayoutPanelExistingFile.TabIndex = 3;
            this.labelFilename.AutoSize = true;
            this.labelFilename.Location = new System.Drawing.Point(3, 0);
            this.labelFilename.Name = "labelFilename";
            this.labelFilename.Size = new System.Drawing.Size(55, 13);
            this.labelFilename.TabIndex = 0;
            this.labelFilename.Text = "Fil&e name:";
            this.textBoxFilename.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxFilename.Location = new System.Drawing.Point(3, 16);
            this.textBoxFilename.Name = "textBoxFilename";
            this.textBoxFilename.Size = new System.Drawing.Size(452, 20);
            this.textBoxFilename.TabIndex = 1;
            this.labelFilenameBookmark.AutoSize = true;
            this.labelFilenameBookmark.Location = new System.Drawing.Point(3, 49);
            this.labelFilenameBookmark.Name = "labelFilenameBookmark";
            this.labelFilenameBookmark.Size = new System.Drawing.Size(58, 13);
            this.labelFilenameBookmark.TabIndex = 2;
            this.labelFilenameBookmark.Text = "B&ookmark:";
            this.textBoxFilenameBookmark.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxFilenameBookmark.Location = new System.Drawing.Point(3, 65);
            this.textBoxFilenameBookmark.Name = "textBoxFilenameBookmark";
            this.textBoxFilenameBookmark.Size = new System.Drawing.Size(452, 20);
            this.textBoxFilenameBookmark.TabIndex = 3;
            this.tableLayoutPanelCurrentWorkbook.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelCurrentWorkbook.AutoSize = true;
            this.tableLayoutPanelCurrentWorkbook.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelCurrentWorkbook.ColumnCount = 1;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelCurrentWorkbook, 2);
            this.tableLayoutPanelCurrentWorkbook.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelCurrentWorkbook.Controls.Add(this.labelCellReference, 0, 0);
            this.tableLayoutPanelCurrentWorkbook.Controls.Add(this.textBoxCellReference, 0, 1);
            this.tableLayoutPanelCurrentWorkbook.Location = new System.Drawing.Point(11, 236);
            this.tableLayoutPanelCurrentWorkbook.Name = "tableLayoutPanelCurrentWorkbook";
            this.tableLayoutPanelCurrentWorkbook.RowCount = 2;
            this.tableLayoutPanelCurrentWorkbook.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCurrentWorkbook.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCurrentWorkbook.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tableLayoutPanelCurrentWorkbook.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tableLayoutPanelCurrentWorkbook.Size = new System.Drawing.Size(458, 39);
            this.tableLayoutPanelCurrentWorkbook.TabIndex = 4;
            this.labelCellReference.AutoSize = true;
            this.labelCellReference.Location = new System.Drawing.Point(3, 0);
            this.labelCellReference.Name = "labelCellReference";
            this.labelCellReference.Size = new System.Drawing.Size(154, 13);
            this.labelCellReference.TabIndex = 0;
            this.labelCellReference.Text = "C&ell reference or defined name:";
            this.textBoxCellReference.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCellReference.Location = new System.Drawing.Point(3, 16);
            this.textBoxCellReference.Name = "textBoxCellReference";
            this.textBoxCellReference.Size = new System.Drawing.Size(452, 20);
            this.textBoxCellReference.TabIndex = 1;
            this.comboBoxLinkTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLinkTo.FormattingEnabled = true;
            this.comboBoxLinkTo.Items.AddRange(new object[]
            {
                "None",
                "Web Address",
                "Email Address",
                "Existing File",
                "Place in This Workbook"
            });
            this.comboBoxLinkTo.Location = new System.Drawing.Point(70, 11);
            this.comboBoxLinkTo.Name = "comboBoxLinkTo";
            this.comboBoxLinkTo.Size = new System.Drawing.Size(165, 21);
            this.comboBoxLinkTo.TabIndex = 1;
            this.comboBoxLinkTo.SelectedIndexChanged += new System.EventHandler(this.comboBoxLinkTo_SelectedIndexChanged);
            this.tableLayoutPanelOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelOptions.AutoSize = true;
            this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelOptions.ColumnCount = 1;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelOptions, 2);
            this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelOptions.Controls.Add(this.labelTextToDisplay, 0, 0);
            this.tableLayoutPanelOptions.Controls.Add(this.labelScreenTip, 0, 3);
            this.tableLayoutPanelOptions.Controls.Add(this.textBoxTextToDisplay, 0, 1);
            this.tableLayoutPanelOptions.Controls.Add(this.textBoxScreenTip, 0, 4);
            this.tableLayoutPanelOptions.Location = new System.Drawing.Point(11, 379);
            this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
            this.tableLayoutPanelOptions.RowCount = 5;
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tableLayoutPanelOptions.Size = new System.Drawing.Size(458, 88);
            this.tableLayoutPanelOptions.TabIndex = 6;
            this.labelTextToDisplay.AutoSize = true;
            this.labelTextToDisplay.Location = new System.Drawing.Point(3, 0);
            this.labelTextToDisplay.Name = "labelTextToDisplay";
            this.labelTextToDisplay.Size = new System.Drawing.Size(78, 13);
            this.labelTextToDisplay.TabIndex = 0;
            this.labelTextToDisplay.Text = "&Text to display:";
            this.labelScreenTip.AutoSize = true;
            this.labelScreenTip.Location = new System.Drawing.Point(3, 49);
            this.labelScreenTip.Name = "labelScreenTip";
            this.labelScreenTip.Size = new System.Drawing.Size(58, 13);
            this.labelScreenTip.TabIndex = 2;
            this.labelScreenTip.Text = "Screen ti&p:";
            this.textBoxTextToDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTextToDisplay.Location = new System.Drawing.Point(3, 16);
            this.textBoxTextToDisplay.Name = "textBoxTextToDisplay";
            this.textBoxTextToDisplay.Size = new System.Drawing.Size(452, 20);
            this.textBoxTextToDisplay.TabIndex = 1;
            this.textBoxScreenTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxScreenTip.Location = new System.Drawing.Point(3, 65);
            this.textBoxScreenTip.Name = "textBoxScreenTip";
            this.textBoxScreenTip.Size = new System.Drawing.Size(452, 20);
            this.textBoxScreenTip.TabIndex = 3;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.tableLayoutPanelMain);
            base.Name = "PanelHyperlink";
            base.Size = new System.Drawing.Size(480, 480);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.tableLayoutPanelWebAddress.ResumeLayout(false);
            this.tableLayoutPanelWebAddress.PerformLayout();
            this.tableLayoutPanelEmailAddress.ResumeLayout(false);
            this.tableLayoutPanelEmailAddress.PerformLayout();
            this.tableLayoutPanelExistingFile.ResumeLayout(false);
            this.tableLayoutPanelExistingFile.PerformLayout();
            this.tableLayoutPanelCurrentWorkbook.ResumeLayout(false);
            this.tableLayoutPanelCurrentWorkbook.PerformLayout();
            this.tableLayoutPanelOptions.ResumeLayout(false);
            this.tableLayoutPanelOptions.PerformLayout();
            base.ResumeLayout(false);
        }
}
