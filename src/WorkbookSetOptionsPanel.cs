/*
 * Shows and edits the calculation and iteration settings of a SpreadsheetGear workbook set in a
 * Windows Forms panel. SetWorkbookSet stores the target set. Apply then copies its values into the
 * radio buttons, check boxes and the two numeric text boxes. User changes raise a shared
 * CheckedChanged handler, which passes the sender to HandleAction. OnAction writes back only the
 * one setting tied to the control it is given. Every method reads the stored workbook set, so it
 * must be set before Apply or OnAction runs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

class WorkbookSetOptionsPanel : OptionsPanelBase
{
    #region Fields
    SpreadsheetGear.IWorkbookSet			iworkbookSet;
	NumericInput		maxIterationsInput;
	NumericInput		maxChangeInput;
    private System.ComponentModel.IContainer components;
    #endregion

    #region Constructors & Destructor

    public WorkbookSetOptionsPanel() : this(null) {}
    internal WorkbookSetOptionsPanel(WorkbookSetContext context) 
        : base(context)
    {
		// InitializeComponent must run first, because the validators below wrap text boxes that it
		// creates.
		InitializeComponent();
        // Max iterations is bounded to the range 1 through 32767.
        maxIterationsInput = CreateRangeValidator(textBoxMaxIterations, Tone.Five, 1.0, 32767.0);
        maxChangeInput = CreateRangeValidator(textBoxMaxChange,     Tone.Four, 0.0, 0.0);
	}

    #endregion

    #region Methods

    internal void SetWorkbookSet(SpreadsheetGear.IWorkbookSet workbookSet) 
    {
        iworkbookSet = workbookSet;
		base.RunGuarded();
	}

    internal override void Apply() 
    {
		checkBoxCalcBeforeSave.Checked		= iworkbookSet.CalculateBeforeSave;
	    checkBoxIteration.Checked			= iworkbookSet.Iteration;
		textBoxMaxIterations.Text			= iworkbookSet.MaxIterations.ToString();
		textBoxMaxChange.Text				= iworkbookSet.MaxChange.ToString();

		// A Calculation value outside these three cases leaves the radio buttons as they were.
		switch (iworkbookSet.Calculation) 
        {
			case SpreadsheetGear.Calculation.Manual:
				radioButtonCalcManual.Checked = true;  
				break;

			case SpreadsheetGear.Calculation.Automatic:
				radioButtonCalcAutomatic.Checked = true;  
				break;

			case SpreadsheetGear.Calculation.SemiAutomatic:
				radioButtonCalcSemiAutomatic.Checked = true;  
				break;
		}
		
		// Runs after the text boxes are filled, so validation checks the workbook set's values
		// rather than earlier text.
		maxIterationsInput.ValidateInput();
        maxChangeInput.ValidateInput();
    }

	/// <summary>
	/// The radio branch reads which button is checked rather than which one sent the event.
	/// Switching mode raises CheckedChanged on both the cleared button and the newly checked one,
	/// so either event yields the same mode.
	/// </summary>
	internal override void OnAction(object sender) 
    {
		if (sender == checkBoxCalcBeforeSave)
			iworkbookSet.CalculateBeforeSave = checkBoxCalcBeforeSave.Checked;
		else if (sender == checkBoxIteration)
			this.iworkbookSet.Iteration = this.checkBoxIteration.Checked;
        else if (sender == textBoxMaxIterations)
            this.iworkbookSet.MaxIterations = this.maxIterationsInput.GetParsedInteger();
        else if (sender == textBoxMaxChange)
            this.iworkbookSet.MaxChange = this.maxChangeInput.GetParsedValue();
		else if (sender==radioButtonCalcAutomatic || sender==radioButtonCalcSemiAutomatic || sender==radioButtonCalcManual) 
        {
			if (radioButtonCalcAutomatic.Checked) 
				iworkbookSet.Calculation = SpreadsheetGear.Calculation.Automatic;
			else if (radioButtonCalcManual.Checked) 
				iworkbookSet.Calculation = SpreadsheetGear.Calculation.Manual;
			else if (radioButtonCalcSemiAutomatic.Checked) 
				iworkbookSet.Calculation = SpreadsheetGear.Calculation.SemiAutomatic;
		}
	}

	internal override string GetTitle() 
    {
		return "Select or enter workbook set options, or right click WorkbookSet for available actions";
	}


    #endregion

    #region Event Handlers

    /// <summary>
    /// All three radio buttons and both check boxes are wired to this one handler in
    /// InitializeComponent.
    /// </summary>
    private void checkBoxIteration_CheckedChanged(object sender, System.EventArgs e) 
    {
		this.HandleAction(sender);
	}

    #endregion
    #region Implements Dispose

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion
    #region Methods used by the Forms Designer
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelCalculation = new System.Windows.Forms.TableLayoutPanel();
        this.radioButtonCalcAutomatic = new System.Windows.Forms.RadioButton();
        this.radioButtonCalcSemiAutomatic = new System.Windows.Forms.RadioButton();
        this.radioButtonCalcManual = new System.Windows.Forms.RadioButton();
        this.checkBoxCalcBeforeSave = new System.Windows.Forms.CheckBox();
        this.lineLabelCalculation = new LineLabel();
        this.lineLabelIteration = new LineLabel();
        this.tableLayoutPanelIteration = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxIteration = new System.Windows.Forms.CheckBox();
        this.labelMaxIterations = new System.Windows.Forms.Label();
        this.textBoxMaxIterations = new System.Windows.Forms.TextBox();
        this.textBoxMaxChange = new System.Windows.Forms.TextBox();
        this.labelMaxChange = new System.Windows.Forms.Label();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelCalculation.SuspendLayout();
        this.tableLayoutPanelIteration.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCalculation, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelCalculation, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelIteration, 0, 2);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelIteration, 0, 3);
        this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 4;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tableLayoutPanelCalculation
        // 
        this.tableLayoutPanelCalculation.AutoSize = true;
        this.tableLayoutPanelCalculation.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelCalculation.ColumnCount = 3;
        this.tableLayoutPanelCalculation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCalculation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelCalculation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCalculation.Controls.Add(this.radioButtonCalcAutomatic, 0, 0);
        this.tableLayoutPanelCalculation.Controls.Add(this.radioButtonCalcSemiAutomatic, 0, 1);
        this.tableLayoutPanelCalculation.Controls.Add(this.radioButtonCalcManual, 0, 2);
        this.tableLayoutPanelCalculation.Controls.Add(this.checkBoxCalcBeforeSave, 2, 2);
        this.tableLayoutPanelCalculation.Location = new System.Drawing.Point(11, 29);
        this.tableLayoutPanelCalculation.Name = "tableLayoutPanelCalculation";
        this.tableLayoutPanelCalculation.RowCount = 3;
        this.tableLayoutPanelCalculation.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCalculation.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCalculation.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCalculation.Size = new System.Drawing.Size(258, 69);
        this.tableLayoutPanelCalculation.TabIndex = 1;
        // 
        // radioButtonCalcAutomatic
        // 
        this.radioButtonCalcAutomatic.AutoSize = true;
        this.radioButtonCalcAutomatic.Location = new System.Drawing.Point(3, 3);
        this.radioButtonCalcAutomatic.Name = "radioButtonCalcAutomatic";
        this.radioButtonCalcAutomatic.Size = new System.Drawing.Size(72, 17);
        this.radioButtonCalcAutomatic.TabIndex = 0;
        this.radioButtonCalcAutomatic.TabStop = true;
        this.radioButtonCalcAutomatic.Text = "&Automatic";
        this.radioButtonCalcAutomatic.UseVisualStyleBackColor = true;
        this.radioButtonCalcAutomatic.CheckedChanged += new System.EventHandler(this.checkBoxIteration_CheckedChanged);
        // 
        // radioButtonCalcSemiAutomatic
        // 
        this.radioButtonCalcSemiAutomatic.AutoSize = true;
        this.radioButtonCalcSemiAutomatic.Location = new System.Drawing.Point(3, 26);
        this.radioButtonCalcSemiAutomatic.Name = "radioButtonCalcSemiAutomatic";
        this.radioButtonCalcSemiAutomatic.Size = new System.Drawing.Size(97, 17);
        this.radioButtonCalcSemiAutomatic.TabIndex = 1;
        this.radioButtonCalcSemiAutomatic.TabStop = true;
        this.radioButtonCalcSemiAutomatic.Text = "&Semi-automatic";
        this.radioButtonCalcSemiAutomatic.UseVisualStyleBackColor = true;
        this.radioButtonCalcSemiAutomatic.CheckedChanged += new System.EventHandler(this.checkBoxIteration_CheckedChanged);
        // 
        // radioButtonCalcManual
        // 
        this.radioButtonCalcManual.AutoSize = true;
        this.radioButtonCalcManual.Location = new System.Drawing.Point(3, 49);
        this.radioButtonCalcManual.Name = "radioButtonCalcManual";
        this.radioButtonCalcManual.Size = new System.Drawing.Size(60, 17);
        this.radioButtonCalcManual.TabIndex = 2;
        this.radioButtonCalcManual.TabStop = true;
        this.radioButtonCalcManual.Text = "&Manual";
        this.radioButtonCalcManual.UseVisualStyleBackColor = true;
        this.radioButtonCalcManual.CheckedChanged += new System.EventHandler(this.checkBoxIteration_CheckedChanged);
        // 
        // checkBoxCalcBeforeSave
        // 
        this.checkBoxCalcBeforeSave.AutoSize = true;
        this.checkBoxCalcBeforeSave.Location = new System.Drawing.Point(126, 49);
        this.checkBoxCalcBeforeSave.Name = "checkBoxCalcBeforeSave";
        this.checkBoxCalcBeforeSave.Size = new System.Drawing.Size(129, 17);
        this.checkBoxCalcBeforeSave.TabIndex = 3;
        this.checkBoxCalcBeforeSave.Text = "Calc&ulate before save";
        this.checkBoxCalcBeforeSave.UseVisualStyleBackColor = true;
        this.checkBoxCalcBeforeSave.CheckedChanged += new System.EventHandler(this.checkBoxIteration_CheckedChanged);
        // 
        // lineLabelCalculation
        // 
        this.lineLabelCalculation.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelCalculation.Location = new System.Drawing.Point(11, 8);
        this.lineLabelCalculation.Name = "lineLabelCalculation";
        this.lineLabelCalculation.Size = new System.Drawing.Size(458, 15);
        this.lineLabelCalculation.TabIndex = 0;
        this.lineLabelCalculation.TabStop = false;
        this.lineLabelCalculation.Text = "Calculation";
        // 
        // lineLabelIteration
        // 
        this.lineLabelIteration.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelIteration.Location = new System.Drawing.Point(11, 104);
        this.lineLabelIteration.Name = "lineLabelIteration";
        this.lineLabelIteration.Size = new System.Drawing.Size(458, 15);
        this.lineLabelIteration.TabIndex = 2;
        this.lineLabelIteration.TabStop = false;
        // 
        // tableLayoutPanelIteration
        // 
        this.tableLayoutPanelIteration.AutoSize = true;
        this.tableLayoutPanelIteration.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelIteration.ColumnCount = 4;
        this.tableLayoutPanelIteration.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelIteration.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelIteration.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelIteration.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelIteration.Controls.Add(this.checkBoxIteration, 0, 0);
        this.tableLayoutPanelIteration.Controls.Add(this.labelMaxIterations, 0, 1);
        this.tableLayoutPanelIteration.Controls.Add(this.textBoxMaxIterations, 1, 1);
        this.tableLayoutPanelIteration.Controls.Add(this.textBoxMaxChange, 3, 1);
        this.tableLayoutPanelIteration.Controls.Add(this.labelMaxChange, 2, 1);
        this.tableLayoutPanelIteration.Location = new System.Drawing.Point(11, 125);
        this.tableLayoutPanelIteration.Name = "tableLayoutPanelIteration";
        this.tableLayoutPanelIteration.RowCount = 2;
        this.tableLayoutPanelIteration.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelIteration.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelIteration.Size = new System.Drawing.Size(319, 49);
        this.tableLayoutPanelIteration.TabIndex = 3;
        // 
        // checkBoxIteration
        // 
        this.checkBoxIteration.AutoSize = true;
        this.checkBoxIteration.Location = new System.Drawing.Point(3, 3);
        this.checkBoxIteration.Name = "checkBoxIteration";
        this.checkBoxIteration.Size = new System.Drawing.Size(64, 17);
        this.checkBoxIteration.TabIndex = 0;
        this.checkBoxIteration.Text = "&Iteration";
        this.checkBoxIteration.UseVisualStyleBackColor = true;
        this.checkBoxIteration.CheckedChanged += new System.EventHandler(this.checkBoxIteration_CheckedChanged);
        // 
        // labelMaxIterations
        // 
        this.labelMaxIterations.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this.labelMaxIterations.AutoSize = true;
        this.labelMaxIterations.Location = new System.Drawing.Point(20, 29);
        this.labelMaxIterations.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
        this.labelMaxIterations.Name = "labelMaxIterations";
        this.labelMaxIterations.Size = new System.Drawing.Size(75, 13);
        this.labelMaxIterations.TabIndex = 1;
        this.labelMaxIterations.Text = "Max it&erations:";
        // 
        // textBoxMaxIterations
        // 
        this.textBoxMaxIterations.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.textBoxMaxIterations.Location = new System.Drawing.Point(101, 26);
        this.textBoxMaxIterations.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
        this.textBoxMaxIterations.Name = "textBoxMaxIterations";
        this.textBoxMaxIterations.Size = new System.Drawing.Size(50, 20);
        this.textBoxMaxIterations.TabIndex = 2;
        // 
        // textBoxMaxChange
        // 
        this.textBoxMaxChange.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.textBoxMaxChange.Location = new System.Drawing.Point(249, 26);
        this.textBoxMaxChange.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
        this.textBoxMaxChange.Name = "textBoxMaxChange";
        this.textBoxMaxChange.Size = new System.Drawing.Size(50, 20);
        this.textBoxMaxChange.TabIndex = 4;
        // 
        // labelMaxChange
        // 
        this.labelMaxChange.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this.labelMaxChange.AutoSize = true;
        this.labelMaxChange.Location = new System.Drawing.Point(174, 29);
        this.labelMaxChange.Name = "labelMaxChange";
        this.labelMaxChange.Size = new System.Drawing.Size(69, 13);
        this.labelMaxChange.TabIndex = 3;
        this.labelMaxChange.Text = "Max &change:";
        // 
        // PanelWorkbookSet
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelWorkbookSet";
        this.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelCalculation.ResumeLayout(false);
        this.tableLayoutPanelCalculation.PerformLayout();
        this.tableLayoutPanelIteration.ResumeLayout(false);
        this.tableLayoutPanelIteration.PerformLayout();
        this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// These controls are created in InitializeComponent and stay null until it runs.
    /// </summary>
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelCalculation;
    private RadioButton radioButtonCalcAutomatic;
    private RadioButton radioButtonCalcSemiAutomatic;
    private RadioButton radioButtonCalcManual;
    private CheckBox checkBoxIteration;
    private Label labelMaxIterations;
    private Label labelMaxChange;
    private TextBox textBoxMaxIterations;
    private TextBox textBoxMaxChange;
    private LineLabel lineLabelCalculation;
    private LineLabel lineLabelIteration;
    private TableLayoutPanel tableLayoutPanelIteration;
    private CheckBox checkBoxCalcBeforeSave;

}
