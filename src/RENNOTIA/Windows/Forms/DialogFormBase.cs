using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Base form of the dialogs of a workbook set. It registers with the set's dialog registry, turns
	/// host events into CheckUIStateChange and ValidateUIStateEx calls, and keeps its size through
	/// the Setting* members. Derived dialogs override the internal virtual members.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DialogFormBase : Form, IWindowBounds
	{
		private WorkbookSetContext context;
		private DialogArgs pendingArgs;

		/// <summary>
		/// Shows validation messages next to the dialog's controls.
		/// </summary>
		internal ErrorProvider _errorProvider;

		internal DialogFormBase(IWorkbookSet workbookSet)
		{
			context = WorkbookSetContext.GetForWorkbookSet(workbookSet);
			_errorProvider = new ErrorProvider(this);
			Load += new EventHandler(Form_Load);
			Shown += new EventHandler(Form_Shown);
			FormClosing += new FormClosingEventHandler(Form_Closing);
			FormClosed += new FormClosedEventHandler(Form_Closed);
			// Registering is what brings host and status events to this form.
			context.GetExplorers().Register(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_errorProvider.Dispose();
			base.Dispose(disposing);
		}

		internal IWorkbookSet WorkbookSet
		{
			get { return context.GetWorkbookSet(); }
		}

		internal WorkbookSetContext Host
		{
			get { return context; }
		}

		/// <summary>
		/// The state of the active window's selection, shared with the command manager.
		/// </summary>
		internal SelectionState Validator
		{
			get { return context.GetCommandManager().ActiveValidator; }
		}

		internal IWorkbook ActiveWorkbook
		{
			get { return Validator.Workbook; }
		}

		internal IWorksheet ActiveWorksheet
		{
			get { return Validator.Worksheet; }
		}

		internal IRange ActiveCell
		{
			get { return Validator.ActiveCellRange; }
		}

		internal IRange SelectedRange
		{
			get { return Validator.SelectionRange; }
		}

		/// <summary>
		/// Locks the workbook set; every call must be paired with ReleaseLock.
		/// </summary>
		internal void GetLock()
		{
			context.AcquireLock();
		}

		internal void ReleaseLock()
		{
			context.ReleaseLock5();
		}

		internal bool ExecuteCommand(Command command)
		{
			return context.GetCommandManager().Execute(command);
		}

		/// <summary>
		/// Makes the command and runs it under the set's lock, then closes the dialog; a command
		/// that does not run leaves the dialog open.
		/// </summary>
		internal void ExecuteAndClose(Func<Command> makeCommand)
		{
			GetLock();
			try
			{
				if (!ExecuteCommand(makeCommand()))
					return;
			}
			finally
			{
				ReleaseLock();
			}
			Close();
		}

		/// <summary>
		/// Adds the row of OK and Cancel buttons to the last row of the dialog's main panel, across
		/// all its columns, after the fields; OK runs okClick and Cancel closes the dialog.
		/// </summary>
		internal void AddOKCancelRow(TableLayoutPanel main, EventHandler okClick, out Button buttonOK, out Button buttonCancel)
		{
			TableLayoutPanel buttons = new TableLayoutPanel();
			buttonOK = new Button();
			buttonCancel = new Button();
			buttons.SuspendLayout();
			buttons.Anchor = AnchorStyles.Right;
			buttons.AutoSize = true;
			buttons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			buttons.ColumnCount = 2;
			buttons.ColumnStyles.Add(new ColumnStyle());
			buttons.ColumnStyles.Add(new ColumnStyle());
			buttons.Controls.Add(buttonOK, 0, 0);
			buttons.Controls.Add(buttonCancel, 1, 0);
			buttons.Margin = new Padding(3, 10, 0, 0);
			buttons.Name = "tableLayoutPanelButtons";
			buttons.RowCount = 1;
			buttons.RowStyles.Add(new RowStyle());
			buttons.TabIndex = main.Controls.Count;
			main.Controls.Add(buttons, 0, main.RowCount - 1);
			main.SetColumnSpan(buttons, main.ColumnCount);
			buttonOK.AutoSize = true;
			buttonOK.MinimumSize = new Size(75, 0);
			buttonOK.Name = "buttonOK";
			buttonOK.TabIndex = 0;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += okClick;
			buttonCancel.AutoSize = true;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.MinimumSize = new Size(75, 0);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.TabIndex = 1;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += new EventHandler(this.Cancel_Click);
			buttons.ResumeLayout(false);
			buttons.PerformLayout();
		}

		/// <summary>
		/// Ends the layout of a small fixed dialog: adds the OK and Cancel row to the main panel
		/// (AddOKCancelRow), fits the form to the panel, 10 pixels in, and resumes the layout of
		/// the panel and the form, which the caller suspended.
		/// </summary>
		internal void LayOutFixedDialog(TableLayoutPanel main, string name, string text, EventHandler okClick, out Button buttonOK, out Button buttonCancel)
		{
			AddOKCancelRow(main, okClick, out buttonOK, out buttonCancel);
			main.AutoSize = true;
			main.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			main.Location = new Point(10, 10);
			main.Margin = new Padding(0);
			main.Name = "tableLayoutPanelMain";
			main.TabIndex = 0;
			this.AcceptButton = buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = buttonCancel;
			this.Controls.Add(main);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = name;
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = text;
			main.ResumeLayout(false);
			main.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>The index of the checked button, or 0 when none is checked.</summary>
		internal static int CheckedIndex(RadioButton[] radioButtons)
		{
			for (int i = 0; i < radioButtons.Length; i++)
			{
				if (radioButtons[i].Checked)
					return i;
			}
			return 0;
		}

		/// <summary>
		/// One radio button a text in the group box, stacked 23 pixels apart, named name + index; the
		/// group box is sized to hold them.
		/// </summary>
		internal static RadioButton[] CreateRadioButtons(GroupBox groupBox, string name, string[] texts)
		{
			RadioButton[] radioButtons = new RadioButton[texts.Length];
			for (int i = 0; i < texts.Length; i++)
			{
				RadioButton radioButton = new RadioButton();
				radioButton.AutoSize = true;
				radioButton.Location = new Point(10, 20 + 23 * i);
				radioButton.Name = name + i;
				radioButton.TabIndex = i;
				radioButton.Text = texts[i];
				radioButton.UseVisualStyleBackColor = true;
				groupBox.Controls.Add(radioButton);
				radioButtons[i] = radioButton;
			}
			groupBox.Size = new Size(200, 30 + 23 * texts.Length);
			return radioButtons;
		}

		private void Cancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		internal virtual Size SettingDefaultSize
		{
			get { return Size; }
		}

		/// <summary>
		/// True to scale SettingDefaultSize from 96 dpi to the screen's resolution.
		/// </summary>
		internal virtual bool SettingScaleDPI
		{
			get { return false; }
		}

		internal virtual Size SettingSize
		{
			get { return Size.Empty; }
			set { }
		}

		/// <summary>
		/// Returns true when a host event makes the dialog's state stale; ValidateUIStateEx then
		/// runs.
		/// </summary>
		internal virtual bool CheckUIStateChange(HostEventArgs e)
		{
			return false;
		}

		internal virtual void ValidateUIStateEx()
		{
		}

		internal virtual void InitEx()
		{
		}

		internal virtual void LoadSettings()
		{
		}

		internal virtual void SaveSettings()
		{
		}

		internal virtual void Form_Load(object sender, EventArgs e)
		{
			ControlHelper.OnWindowLoad(sender, e);
			LoadSettings();
			InitEx();
			ValidateUIStateEx();
		}

		internal virtual void Form_Shown(object sender, EventArgs e)
		{
		}

		internal virtual void Form_Closing(object sender, FormClosingEventArgs e)
		{
		}

		internal virtual void Form_Closed(object sender, FormClosedEventArgs e)
		{
			ControlHelper.OnWindowClosed(context, sender, e);
			ControlHelper.ReleaseWindow(this);
		}

		DialogArgs IWindowBounds.GetPendingArgs()
		{
			return pendingArgs;
		}

		void IWindowBounds.SetPendingArgs(DialogArgs value)
		{
			pendingArgs = value;
		}

		string IWindowBounds.GetSettingsName()
		{
			return GetType().Name;
		}

		void IWindowBounds.GetBounds(out int left, out int top, out int width, out int height, out int defaultWidth, out int defaultHeight, out bool hasBounds)
		{
			Point location = Location;
			Size settingSize = SettingSize;
			Size defaultSize = SettingDefaultSize;
			if (SettingScaleDPI)
			{
				using (Graphics graphics = CreateGraphics())
				{
					defaultSize = new Size((int)Math.Round(defaultSize.Width * graphics.DpiX / 96f), (int)Math.Round(defaultSize.Height * graphics.DpiY / 96f));
				}
			}
			left = location.X;
			top = location.Y;
			width = settingSize.Width;
			height = settingSize.Height;
			defaultWidth = defaultSize.Width;
			defaultHeight = defaultSize.Height;
			hasBounds = true;
		}

		void IWindowBounds.LoadSettings()
		{
			LoadSettings();
		}

		void IWindowBounds.Restore()
		{
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
		}

		void IWindowBounds.SaveSettings()
		{
			SaveSettings();
		}

		void IWindowBounds.SetBounds(int left, int top, int width, int height)
		{
			SettingSize = new Size(width, height);
		}

		void IWindowBounds.Navigate(object target)
		{
			ControlHelper.NavigateWindow(context, target, this, pendingArgs);
		}

		/// <summary>
		/// A dialog has no status line, so status events are not shown.
		/// </summary>
		void IWindowBounds.OnStatusChanged(object sender, StatusEventArgs e)
		{
		}

		void IWindowBounds.OnHostStateChanged(object sender, HostEventArgs e)
		{
			if (CheckUIStateChange(e))
				ValidateUIStateEx();
		}

		int IWindowBounds.Bottom
		{
			get { return Bottom; }
		}

		int IWindowBounds.Height
		{
			get { return Height; }
			set { Height = value; }
		}

		int IWindowBounds.Left
		{
			get { return Left; }
			set { Left = value; }
		}

		int IWindowBounds.Right
		{
			get { return Right; }
		}

		int IWindowBounds.Top
		{
			get { return Top; }
			set { Top = value; }
		}

		int IWindowBounds.Width
		{
			get { return Width; }
			set { Width = value; }
		}

		void IWindowBounds.Close()
		{
			Close();
		}

		void IWindowBounds.Show()
		{
			Show();
		}
	}
}
