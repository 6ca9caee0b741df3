using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Pastes the clipboard into the selection with the chosen paste type and operation, through
	/// the command manager's paste special command.
	/// </summary>
	class PasteSpecialDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private GroupBox groupBoxPaste;
		private GroupBox groupBoxOperation;
		private RadioButton[] radioButtonsPaste;
		private RadioButton[] radioButtonsOperation;
		private CheckBox checkBoxSkipBlanks;
		private CheckBox checkBoxTranspose;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// Matches PasteTypeTexts index for index: radio button i selects PasteTypes[i], so both
		/// arrays need the same order and length.
		/// </summary>
		private static readonly PasteType[] PasteTypes = new PasteType[]
		{
			PasteType.All,
			PasteType.Formulas,
			PasteType.Values,
			PasteType.Formats,
			PasteType.Comments,
			PasteType.Validation,
			PasteType.AllExceptBorders,
			PasteType.ColumnWidths,
			PasteType.FormulasAndNumberFormats,
			PasteType.ValuesAndNumberFormats
		};

		private static readonly string[] PasteTypeTexts = new string[]
		{
			"&All",
			"&Formulas",
			"&Values",
			"Forma&ts",
			"&Comments",
			"Validatio&n",
			"All e&xcept borders",
			"Column &widths",
			"Formulas and number formats",
			"Values and number formats"
		};

		/// <summary>
		/// Matches PasteOperationTexts index for index, as PasteTypes does PasteTypeTexts.
		/// </summary>
		private static readonly PasteOperation[] PasteOperations = new PasteOperation[]
		{
			PasteOperation.None,
			PasteOperation.Add,
			PasteOperation.Subtract,
			PasteOperation.Multiply
		};

		private static readonly string[] PasteOperationTexts = new string[]
		{
			"N&one",
			"A&dd",
			"&Subtract",
			"&Multiply"
		};

		internal PasteSpecialDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		internal override void InitEx()
		{
			// Checking the first button of each group means OK always finds a checked button. The
			// defaults are All and None.
			radioButtonsPaste[0].Checked = true;
			radioButtonsOperation[0].Checked = true;
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			// Every host event refreshes the dialog, so OK's enabled state follows the current
			// selection.
			return true;
		}

		internal override void ValidateUIStateEx()
		{
			buttonOK.Enabled = Validator.CanPasteSelection;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			// The checked index is used as an array index, so this relies on the matching text and
			// value arrays.
			PasteType pasteType = PasteTypes[CheckedIndex(radioButtonsPaste)];
			PasteOperation pasteOperation = PasteOperations[CheckedIndex(radioButtonsOperation)];
			ExecuteAndClose(() => Host.GetCommandManager().CreateCommandPasteSpecial(SelectedRange, pasteType, pasteOperation, checkBoxSkipBlanks.Checked, checkBoxTranspose.Checked));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.groupBoxPaste = new GroupBox();
			this.groupBoxOperation = new GroupBox();
			this.checkBoxSkipBlanks = new CheckBox();
			this.checkBoxTranspose = new CheckBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.groupBoxPaste.SuspendLayout();
			this.groupBoxOperation.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 2;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxPaste, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxOperation, 1, 0);
			this.tableLayoutPanelMain.Controls.Add(this.checkBoxSkipBlanks, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.checkBoxTranspose, 1, 1);
			this.tableLayoutPanelMain.RowCount = 3;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// groupBoxPaste
			// 
			this.radioButtonsPaste = CreateRadioButtons(this.groupBoxPaste, "radioButtonPaste", PasteTypeTexts);
			this.groupBoxPaste.Name = "groupBoxPaste";
			this.groupBoxPaste.TabIndex = 0;
			this.groupBoxPaste.TabStop = false;
			this.groupBoxPaste.Text = "Paste";
			// 
			// groupBoxOperation
			// 
			this.radioButtonsOperation = CreateRadioButtons(this.groupBoxOperation, "radioButtonOperation", PasteOperationTexts);
			this.groupBoxOperation.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.groupBoxOperation.Name = "groupBoxOperation";
			this.groupBoxOperation.TabIndex = 1;
			this.groupBoxOperation.TabStop = false;
			this.groupBoxOperation.Text = "Operation";
			// 
			// checkBoxSkipBlanks
			// 
			this.checkBoxSkipBlanks.AutoSize = true;
			this.checkBoxSkipBlanks.Name = "checkBoxSkipBlanks";
			this.checkBoxSkipBlanks.TabIndex = 2;
			this.checkBoxSkipBlanks.Text = "Skip &blanks";
			this.checkBoxSkipBlanks.UseVisualStyleBackColor = true;
			// 
			// checkBoxTranspose
			// 
			this.checkBoxTranspose.AutoSize = true;
			this.checkBoxTranspose.Name = "checkBoxTranspose";
			this.checkBoxTranspose.TabIndex = 3;
			this.checkBoxTranspose.Text = "Transpos&e";
			this.checkBoxTranspose.UseVisualStyleBackColor = true;
			this.groupBoxPaste.ResumeLayout(false);
			this.groupBoxPaste.PerformLayout();
			this.groupBoxOperation.ResumeLayout(false);
			this.groupBoxOperation.PerformLayout();
			LayOutFixedDialog(this.tableLayoutPanelMain, "PasteSpecialDialog", "Paste Special", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
