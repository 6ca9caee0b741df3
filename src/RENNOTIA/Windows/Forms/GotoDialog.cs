using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Goes to a reference or defined name. The list holds the recent ranges and the names of the
	/// active workbook (WorkbookSetContext.GetValidationAddresses); going there remembers the
	/// selection left behind as a recent range.
	/// </summary>
	class GotoDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelGoTo;
		private ListBox listBoxAddresses;
		private Label labelReference;
		private TextBox textBoxReference;
		private Button buttonOK;
		private Button buttonCancel;

		internal GotoDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		internal override void InitEx()
		{
			// Rebuilt on every InitEx, so the list shows the current names and recent ranges.
			List<string> addresses = Host.GetValidationAddresses(true);
			listBoxAddresses.BeginUpdate();
			listBoxAddresses.Items.Clear();
			CommonHelpers.AddAllStrings(listBoxAddresses.Items, addresses);
			listBoxAddresses.EndUpdate();
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			return true;
		}

		internal override void ValidateUIStateEx()
		{
			// Going to a reference needs only an active worksheet, a looser check than the
			// CanActOnWorksheet used by the filter dialogs.
			buttonOK.Enabled = Validator.HasActiveWorksheet;
		}

		private void Addresses_SelectedIndexChanged(object sender, EventArgs e)
		{
			// When the selection is cleared, the typed text is kept.
			if (listBoxAddresses.SelectedItem != null)
				textBoxReference.Text = (string)listBoxAddresses.SelectedItem;
		}

		private void Addresses_DoubleClick(object sender, EventArgs e)
		{
			if (listBoxAddresses.SelectedItem != null)
				GoTo();
		}

		private void OK_Click(object sender, EventArgs e)
		{
			GoTo();
		}

		/// <summary>
		/// A reference that does not resolve is reported next to the text box and the dialog stays
		/// open.
		/// </summary>
		private void GoTo()
		{
			// Clears the error from an earlier attempt.
			_errorProvider.SetError(textBoxReference, "");
			try
			{
				// Only ArgumentException is reported in the dialog; any other exception
				// propagates.
				Host.ValidateTarget(textBoxReference.Text.Trim(), Speed.Crawl);
			}
			catch (ArgumentException ex)
			{
				_errorProvider.SetError(textBoxReference, ex.Message);
				return;
			}
			// Closes only after the target has resolved.
			Close();
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelGoTo = new Label();
			this.listBoxAddresses = new ListBox();
			this.labelReference = new Label();
			this.textBoxReference = new TextBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanelMain.Controls.Add(this.labelGoTo, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.listBoxAddresses, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.labelReference, 0, 2);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxReference, 0, 3);
			this.tableLayoutPanelMain.Dock = DockStyle.Fill;
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 5;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// labelGoTo
			// 
			this.labelGoTo.AutoSize = true;
			this.labelGoTo.Name = "labelGoTo";
			this.labelGoTo.TabIndex = 0;
			this.labelGoTo.Text = "&Go to:";
			// 
			// listBoxAddresses
			// 
			this.listBoxAddresses.Dock = DockStyle.Fill;
			this.listBoxAddresses.IntegralHeight = false;
			this.listBoxAddresses.Name = "listBoxAddresses";
			this.listBoxAddresses.TabIndex = 1;
			this.listBoxAddresses.SelectedIndexChanged += new EventHandler(this.Addresses_SelectedIndexChanged);
			this.listBoxAddresses.DoubleClick += new EventHandler(this.Addresses_DoubleClick);
			// 
			// labelReference
			// 
			this.labelReference.AutoSize = true;
			this.labelReference.Name = "labelReference";
			this.labelReference.TabIndex = 2;
			this.labelReference.Text = "&Reference:";
			// 
			// textBoxReference
			// 
			this.textBoxReference.Dock = DockStyle.Fill;
			this.textBoxReference.Name = "textBoxReference";
			this.textBoxReference.TabIndex = 3;
			AddOKCancelRow(this.tableLayoutPanelMain, new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
			// 
			// GotoDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(260, 280);
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.tableLayoutPanelMain);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GotoDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Go To";
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
