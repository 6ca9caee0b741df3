/*
 * A WinForms options panel that edits a chart's date axis: display options, the date scale
 * (minimum, maximum, major and minor units, base unit) and where the axis crosses. Apply copies
 * the axis held in iaxis into the controls. Each control's change event goes through HandleAction
 * to OnAction, which picks one of three groups by sender, builds one chart command and executes
 * it. Dates travel between the pickers and the axis as workbook numbers, converted by the workbook
 * settings reached through the axis's chart. Each value editor is enabled only while its Manual or
 * Custom radio button is checked and the chart sheet can be edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;

#pragma warning disable 1591

class PanelChartAxisDate : OptionsPanelBase
{
	/// <summary>
	/// The axis being edited, null until SetAxis runs; every property below reads it, so none of
	/// them can be used before SetAxis.
	/// </summary>
	IAxis iaxis;


	#region Constructor and InitializeComponent

	/// <summary>
	/// Passes a null context to the base.
	/// </summary>
	public PanelChartAxisDate() : this(null)
	{
	}

	internal PanelChartAxisDate(WorkbookSetContext context) : base(context)
	{
		InitializeComponent();
		// Major and minor unit counts are limited to 1 through 999999999; each shows its error
		// icon on its unit combo.
		this.textBoxMajorController = this.CreateRangeValidator(this.textBoxMajor, Tone.One, 1d, 999999999d);
		this.textBoxMajorController.SetErrorControl(this.comboBoxMajor);
		this.textBoxMinorController = this.CreateRangeValidator(this.textBoxMinor, Tone.One, 1d, 999999999d);
		this.textBoxMinorController.SetErrorControl(this.comboBoxMinor);
	}

	#region InitializeComponent
	IContainer components;
	TableLayoutPanel tableLayoutPanelMain;
	LineLabel lineLabelDisplayOptions;
	TableLayoutPanel tableLayoutPanelOptions2;
	CheckBox checkBoxHasAxis;
	CheckBox checkBoxHasMajorGridlines;
	CheckBox checkBoxReversed;
	Label labelMajorTickMark;
	Label labelTickLabelPosition;
	ComboBox comboBoxMajorTickMark;
	ComboBox comboBoxTickLabelPosition;
	TableLayoutPanel tableLayoutPanelOptions;
	TableLayoutPanel tableLayoutPanelDisplayOptions;
	CheckBox checkBoxHasMinorGridlines;
	Label labelMinorTickMark;
	ComboBox comboBoxMinorTickMark;
	LineLabel lineLabelScale;
	TableLayoutPanel tableLayoutPanelScale;
	Label labelMajor;
	Label labelMax;
	Label labelMin;
	Label labelMinor;
	TableLayoutPanel tableLayoutPanelMin;
	RadioButton radioButtonMinAuto;
	RadioButton radioButtonMinManual;
	DateTimePicker dateTimeMin;
	TableLayoutPanel tableLayoutPanelMax;
	RadioButton radioButtonMaxAuto;
	RadioButton radioButtonMaxManual;
	DateTimePicker dateTimeMax;
	TableLayoutPanel tableLayoutPanelMajor;
	RadioButton radioButtonMajorAuto;
	RadioButton radioButtonMajorManual;
	TextBox textBoxMajor;
	TableLayoutPanel tableLayoutPanelMinor;
	TextBox textBoxMinor;
	RadioButton radioButtonMinorManual;
	RadioButton radioButtonMinorAuto;
	ComboBox comboBoxMajor;
	ComboBox comboBoxMinor;
	Label labelBase;
	TableLayoutPanel tableLayoutPanelBase;
	RadioButton radioButtonBaseManual;
	RadioButton radioButtonBaseAuto;
	ComboBox comboBoxBase;
	LineLabel lineLabelCrosses;
	TableLayoutPanel tableLayoutPanelCrosses;
	RadioButton radioButtonCrossesAuto;
	CheckBox checkBoxCrossBetween;
	RadioButton radioButtonCrossesMin;
	RadioButton radioButtonCrossesMax;
	RadioButton radioButtonCrossesCustom;
	DateTimePicker dateTimeCrosses;

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Several controls share one handler: all radio buttons go to
	/// radioButtonBaseAuto_CheckedChanged, all check boxes to
	/// checkBoxHasMinorGridlines_CheckedChanged, all combos to
	/// comboBoxMajorTickMark_SelectedIndexChanged and all pickers to dateTimeMax_ValueChanged;
	/// OnAction tells them apart by sender.
	/// </summary>
	void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelCrosses = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonCrossesAuto = new System.Windows.Forms.RadioButton();
		this.checkBoxCrossBetween = new System.Windows.Forms.CheckBox();
		this.radioButtonCrossesMin = new System.Windows.Forms.RadioButton();
		this.radioButtonCrossesMax = new System.Windows.Forms.RadioButton();
		this.radioButtonCrossesCustom = new System.Windows.Forms.RadioButton();
		this.dateTimeCrosses = new System.Windows.Forms.DateTimePicker();
		this.lineLabelCrosses = new LineLabel();
		this.tableLayoutPanelScale = new System.Windows.Forms.TableLayoutPanel();
		this.labelBase = new System.Windows.Forms.Label();
		this.labelMajor = new System.Windows.Forms.Label();
		this.labelMax = new System.Windows.Forms.Label();
		this.labelMin = new System.Windows.Forms.Label();
		this.labelMinor = new System.Windows.Forms.Label();
		this.tableLayoutPanelMin = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonMinAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonMinManual = new System.Windows.Forms.RadioButton();
		this.dateTimeMin = new System.Windows.Forms.DateTimePicker();
		this.tableLayoutPanelMax = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonMaxAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonMaxManual = new System.Windows.Forms.RadioButton();
		this.dateTimeMax = new System.Windows.Forms.DateTimePicker();
		this.tableLayoutPanelMajor = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonMajorAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonMajorManual = new System.Windows.Forms.RadioButton();
		this.textBoxMajor = new System.Windows.Forms.TextBox();
		this.comboBoxMajor = new System.Windows.Forms.ComboBox();
		this.tableLayoutPanelMinor = new System.Windows.Forms.TableLayoutPanel();
		this.textBoxMinor = new System.Windows.Forms.TextBox();
		this.radioButtonMinorManual = new System.Windows.Forms.RadioButton();
		this.radioButtonMinorAuto = new System.Windows.Forms.RadioButton();
		this.comboBoxMinor = new System.Windows.Forms.ComboBox();
		this.tableLayoutPanelBase = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonBaseManual = new System.Windows.Forms.RadioButton();
		this.radioButtonBaseAuto = new System.Windows.Forms.RadioButton();
		this.comboBoxBase = new System.Windows.Forms.ComboBox();
		this.lineLabelScale = new LineLabel();
		this.lineLabelDisplayOptions = new LineLabel();
		this.tableLayoutPanelDisplayOptions = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
		this.checkBoxHasAxis = new System.Windows.Forms.CheckBox();
		this.checkBoxHasMajorGridlines = new System.Windows.Forms.CheckBox();
		this.checkBoxReversed = new System.Windows.Forms.CheckBox();
		this.checkBoxHasMinorGridlines = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelOptions2 = new System.Windows.Forms.TableLayoutPanel();
		this.comboBoxMinorTickMark = new System.Windows.Forms.ComboBox();
		this.comboBoxTickLabelPosition = new System.Windows.Forms.ComboBox();
		this.comboBoxMajorTickMark = new System.Windows.Forms.ComboBox();
		this.labelTickLabelPosition = new System.Windows.Forms.Label();
		this.labelMajorTickMark = new System.Windows.Forms.Label();
		this.labelMinorTickMark = new System.Windows.Forms.Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelCrosses.SuspendLayout();
		this.tableLayoutPanelScale.SuspendLayout();
		this.tableLayoutPanelMin.SuspendLayout();
		this.tableLayoutPanelMax.SuspendLayout();
		this.tableLayoutPanelMajor.SuspendLayout();
		this.tableLayoutPanelMinor.SuspendLayout();
		this.tableLayoutPanelBase.SuspendLayout();
		this.tableLayoutPanelDisplayOptions.SuspendLayout();
		this.tableLayoutPanelOptions.SuspendLayout();
		this.tableLayoutPanelOptions2.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCrosses, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelCrosses, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelScale, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelScale, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDisplayOptions, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDisplayOptions, 0, 1);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// tableLayoutPanelCrosses
		// 
		this.tableLayoutPanelCrosses.AutoSize = true;
		this.tableLayoutPanelCrosses.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelCrosses.ColumnCount = 6;
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesAuto, 0, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.checkBoxCrossBetween, 0, 1);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMin, 1, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMax, 2, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesCustom, 3, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.dateTimeCrosses, 4, 0);
		this.tableLayoutPanelCrosses.Location = new System.Drawing.Point(11, 300);
		this.tableLayoutPanelCrosses.Name = "tableLayoutPanelCrosses";
		this.tableLayoutPanelCrosses.RowCount = 2;
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelCrosses.Size = new System.Drawing.Size(409, 46);
		this.tableLayoutPanelCrosses.TabIndex = 6;
		// 
		// radioButtonCrossesAuto
		// 
		this.radioButtonCrossesAuto.AutoSize = true;
		this.radioButtonCrossesAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonCrossesAuto.Name = "radioButtonCrossesAuto";
		this.radioButtonCrossesAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonCrossesAuto.TabIndex = 0;
		this.radioButtonCrossesAuto.TabStop = true;
		this.radioButtonCrossesAuto.Text = "Aut&o";
		this.radioButtonCrossesAuto.UseVisualStyleBackColor = true;
		this.radioButtonCrossesAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// checkBoxCrossBetween
		// 
		this.checkBoxCrossBetween.AutoSize = true;
		this.tableLayoutPanelCrosses.SetColumnSpan(this.checkBoxCrossBetween, 5);
		this.checkBoxCrossBetween.Location = new System.Drawing.Point(3, 26);
		this.checkBoxCrossBetween.Name = "checkBoxCrossBetween";
		this.checkBoxCrossBetween.Size = new System.Drawing.Size(180, 17);
		this.checkBoxCrossBetween.TabIndex = 5;
		this.checkBoxCrossBetween.Text = "Axis crosses &between categories";
		this.checkBoxCrossBetween.UseVisualStyleBackColor = true;
		this.checkBoxCrossBetween.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// radioButtonCrossesMin
		// 
		this.radioButtonCrossesMin.AutoSize = true;
		this.radioButtonCrossesMin.Location = new System.Drawing.Point(56, 3);
		this.radioButtonCrossesMin.Name = "radioButtonCrossesMin";
		this.radioButtonCrossesMin.Size = new System.Drawing.Size(66, 17);
		this.radioButtonCrossesMin.TabIndex = 1;
		this.radioButtonCrossesMin.TabStop = true;
		this.radioButtonCrossesMin.Text = "M&inimum";
		this.radioButtonCrossesMin.UseVisualStyleBackColor = true;
		this.radioButtonCrossesMin.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonCrossesMax
		// 
		this.radioButtonCrossesMax.AutoSize = true;
		this.radioButtonCrossesMax.Location = new System.Drawing.Point(128, 3);
		this.radioButtonCrossesMax.Name = "radioButtonCrossesMax";
		this.radioButtonCrossesMax.Size = new System.Drawing.Size(69, 17);
		this.radioButtonCrossesMax.TabIndex = 2;
		this.radioButtonCrossesMax.TabStop = true;
		this.radioButtonCrossesMax.Text = "Ma&ximum";
		this.radioButtonCrossesMax.UseVisualStyleBackColor = true;
		this.radioButtonCrossesMax.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonCrossesCustom
		// 
		this.radioButtonCrossesCustom.AutoSize = true;
		this.radioButtonCrossesCustom.Location = new System.Drawing.Point(203, 3);
		this.radioButtonCrossesCustom.Name = "radioButtonCrossesCustom";
		this.radioButtonCrossesCustom.Size = new System.Drawing.Size(60, 17);
		this.radioButtonCrossesCustom.TabIndex = 3;
		this.radioButtonCrossesCustom.TabStop = true;
		this.radioButtonCrossesCustom.Text = "&Custom";
		this.radioButtonCrossesCustom.UseVisualStyleBackColor = true;
		this.radioButtonCrossesCustom.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// dateTimeCrosses
		// 
		this.dateTimeCrosses.CustomFormat = "";
		this.dateTimeCrosses.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		this.dateTimeCrosses.Location = new System.Drawing.Point(269, 0);
		this.dateTimeCrosses.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.dateTimeCrosses.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeCrosses.Name = "dateTimeCrosses";
		this.dateTimeCrosses.Size = new System.Drawing.Size(100, 20);
		this.dateTimeCrosses.TabIndex = 6;
		this.dateTimeCrosses.Value = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeCrosses.ValueChanged += new System.EventHandler(this.dateTimeMax_ValueChanged);
		// 
		// lineLabelCrosses
		// 
		this.lineLabelCrosses.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelCrosses.Location = new System.Drawing.Point(11, 279);
		this.lineLabelCrosses.Name = "lineLabelCrosses";
		this.lineLabelCrosses.Size = new System.Drawing.Size(458, 15);
		this.lineLabelCrosses.TabIndex = 5;
		this.lineLabelCrosses.TabStop = false;
		this.lineLabelCrosses.Text = "Axis crosses";
		// 
		// tableLayoutPanelScale
		// 
		this.tableLayoutPanelScale.AutoSize = true;
		this.tableLayoutPanelScale.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelScale.ColumnCount = 2;
		this.tableLayoutPanelScale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelScale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelScale.Controls.Add(this.labelBase, 0, 4);
		this.tableLayoutPanelScale.Controls.Add(this.labelMajor, 0, 2);
		this.tableLayoutPanelScale.Controls.Add(this.labelMax, 0, 1);
		this.tableLayoutPanelScale.Controls.Add(this.labelMin, 0, 0);
		this.tableLayoutPanelScale.Controls.Add(this.labelMinor, 0, 3);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMin, 1, 0);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMax, 1, 1);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMajor, 1, 2);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMinor, 1, 3);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelBase, 1, 4);
		this.tableLayoutPanelScale.Location = new System.Drawing.Point(11, 153);
		this.tableLayoutPanelScale.Name = "tableLayoutPanelScale";
		this.tableLayoutPanelScale.RowCount = 5;
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.Size = new System.Drawing.Size(400, 115);
		this.tableLayoutPanelScale.TabIndex = 4;
		// 
		// labelBase
		// 
		this.labelBase.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelBase.AutoSize = true;
		this.labelBase.Location = new System.Drawing.Point(3, 97);
		this.labelBase.Name = "labelBase";
		this.labelBase.Size = new System.Drawing.Size(54, 13);
		this.labelBase.TabIndex = 8;
		this.labelBase.Text = "Base unit:";
		// 
		// labelMajor
		// 
		this.labelMajor.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMajor.AutoSize = true;
		this.labelMajor.Location = new System.Drawing.Point(3, 51);
		this.labelMajor.Name = "labelMajor";
		this.labelMajor.Size = new System.Drawing.Size(56, 13);
		this.labelMajor.TabIndex = 4;
		this.labelMajor.Text = "Major unit:";
		// 
		// labelMax
		// 
		this.labelMax.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMax.AutoSize = true;
		this.labelMax.Location = new System.Drawing.Point(3, 28);
		this.labelMax.Name = "labelMax";
		this.labelMax.Size = new System.Drawing.Size(54, 13);
		this.labelMax.TabIndex = 2;
		this.labelMax.Text = "Maximum:";
		// 
		// labelMin
		// 
		this.labelMin.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMin.AutoSize = true;
		this.labelMin.Location = new System.Drawing.Point(3, 5);
		this.labelMin.Name = "labelMin";
		this.labelMin.Size = new System.Drawing.Size(51, 13);
		this.labelMin.TabIndex = 0;
		this.labelMin.Text = "Minimum:";
		// 
		// labelMinor
		// 
		this.labelMinor.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMinor.AutoSize = true;
		this.labelMinor.Location = new System.Drawing.Point(3, 74);
		this.labelMinor.Name = "labelMinor";
		this.labelMinor.Size = new System.Drawing.Size(56, 13);
		this.labelMinor.TabIndex = 6;
		this.labelMinor.Text = "Minor unit:";
		// 
		// tableLayoutPanelMin
		// 
		this.tableLayoutPanelMin.AutoSize = true;
		this.tableLayoutPanelMin.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMin.ColumnCount = 4;
		this.tableLayoutPanelMin.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelMin.Controls.Add(this.radioButtonMinAuto, 0, 0);
		this.tableLayoutPanelMin.Controls.Add(this.radioButtonMinManual, 1, 0);
		this.tableLayoutPanelMin.Controls.Add(this.dateTimeMin, 2, 0);
		this.tableLayoutPanelMin.Location = new System.Drawing.Point(62, 0);
		this.tableLayoutPanelMin.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMin.Name = "tableLayoutPanelMin";
		this.tableLayoutPanelMin.RowCount = 1;
		this.tableLayoutPanelMin.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMin.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMin.TabIndex = 1;
		// 
		// radioButtonMinAuto
		// 
		this.radioButtonMinAuto.AutoSize = true;
		this.radioButtonMinAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMinAuto.Name = "radioButtonMinAuto";
		this.radioButtonMinAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMinAuto.TabIndex = 0;
		this.radioButtonMinAuto.TabStop = true;
		this.radioButtonMinAuto.Text = "&Auto";
		this.radioButtonMinAuto.UseVisualStyleBackColor = true;
		this.radioButtonMinAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonMinManual
		// 
		this.radioButtonMinManual.AutoSize = true;
		this.radioButtonMinManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMinManual.Name = "radioButtonMinManual";
		this.radioButtonMinManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMinManual.TabIndex = 1;
		this.radioButtonMinManual.TabStop = true;
		this.radioButtonMinManual.Text = "&Manual";
		this.radioButtonMinManual.UseVisualStyleBackColor = true;
		this.radioButtonMinManual.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// dateTimeMin
		// 
		this.dateTimeMin.CustomFormat = "";
		this.dateTimeMin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		this.dateTimeMin.Location = new System.Drawing.Point(122, 0);
		this.dateTimeMin.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.dateTimeMin.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeMin.Name = "dateTimeMin";
		this.dateTimeMin.Size = new System.Drawing.Size(100, 20);
		this.dateTimeMin.TabIndex = 2;
		this.dateTimeMin.Value = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeMin.ValueChanged += new System.EventHandler(this.dateTimeMax_ValueChanged);
		// 
		// tableLayoutPanelMax
		// 
		this.tableLayoutPanelMax.AutoSize = true;
		this.tableLayoutPanelMax.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMax.ColumnCount = 4;
		this.tableLayoutPanelMax.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelMax.Controls.Add(this.radioButtonMaxAuto, 0, 0);
		this.tableLayoutPanelMax.Controls.Add(this.radioButtonMaxManual, 1, 0);
		this.tableLayoutPanelMax.Controls.Add(this.dateTimeMax, 2, 0);
		this.tableLayoutPanelMax.Location = new System.Drawing.Point(62, 23);
		this.tableLayoutPanelMax.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMax.Name = "tableLayoutPanelMax";
		this.tableLayoutPanelMax.RowCount = 1;
		this.tableLayoutPanelMax.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMax.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMax.TabIndex = 3;
		// 
		// radioButtonMaxAuto
		// 
		this.radioButtonMaxAuto.AutoSize = true;
		this.radioButtonMaxAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMaxAuto.Name = "radioButtonMaxAuto";
		this.radioButtonMaxAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMaxAuto.TabIndex = 0;
		this.radioButtonMaxAuto.TabStop = true;
		this.radioButtonMaxAuto.Text = "A&uto";
		this.radioButtonMaxAuto.UseVisualStyleBackColor = true;
		this.radioButtonMaxAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonMaxManual
		// 
		this.radioButtonMaxManual.AutoSize = true;
		this.radioButtonMaxManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMaxManual.Name = "radioButtonMaxManual";
		this.radioButtonMaxManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMaxManual.TabIndex = 1;
		this.radioButtonMaxManual.TabStop = true;
		this.radioButtonMaxManual.Text = "Ma&nual";
		this.radioButtonMaxManual.UseVisualStyleBackColor = true;
		this.radioButtonMaxManual.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// dateTimeMax
		// 
		this.dateTimeMax.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		this.dateTimeMax.Location = new System.Drawing.Point(122, 0);
		this.dateTimeMax.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.dateTimeMax.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeMax.Name = "dateTimeMax";
		this.dateTimeMax.Size = new System.Drawing.Size(100, 20);
		this.dateTimeMax.TabIndex = 2;
		this.dateTimeMax.Value = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
		this.dateTimeMax.ValueChanged += new System.EventHandler(this.dateTimeMax_ValueChanged);
		// 
		// tableLayoutPanelMajor
		// 
		this.tableLayoutPanelMajor.AutoSize = true;
		this.tableLayoutPanelMajor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMajor.ColumnCount = 6;
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelMajor.Controls.Add(this.radioButtonMajorAuto, 0, 0);
		this.tableLayoutPanelMajor.Controls.Add(this.radioButtonMajorManual, 1, 0);
		this.tableLayoutPanelMajor.Controls.Add(this.textBoxMajor, 2, 0);
		this.tableLayoutPanelMajor.Controls.Add(this.comboBoxMajor, 4, 0);
		this.tableLayoutPanelMajor.Location = new System.Drawing.Point(62, 46);
		this.tableLayoutPanelMajor.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMajor.Name = "tableLayoutPanelMajor";
		this.tableLayoutPanelMajor.RowCount = 1;
		this.tableLayoutPanelMajor.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMajor.Size = new System.Drawing.Size(338, 23);
		this.tableLayoutPanelMajor.TabIndex = 5;
		// 
		// radioButtonMajorAuto
		// 
		this.radioButtonMajorAuto.AutoSize = true;
		this.radioButtonMajorAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMajorAuto.Name = "radioButtonMajorAuto";
		this.radioButtonMajorAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMajorAuto.TabIndex = 0;
		this.radioButtonMajorAuto.TabStop = true;
		this.radioButtonMajorAuto.Text = "Au&to";
		this.radioButtonMajorAuto.UseVisualStyleBackColor = true;
		this.radioButtonMajorAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonMajorManual
		// 
		this.radioButtonMajorManual.AutoSize = true;
		this.radioButtonMajorManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMajorManual.Name = "radioButtonMajorManual";
		this.radioButtonMajorManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMajorManual.TabIndex = 1;
		this.radioButtonMajorManual.TabStop = true;
		this.radioButtonMajorManual.Text = "Man&ual";
		this.radioButtonMajorManual.UseVisualStyleBackColor = true;
		this.radioButtonMajorManual.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// textBoxMajor
		// 
		this.textBoxMajor.Location = new System.Drawing.Point(122, 0);
		this.textBoxMajor.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.textBoxMajor.Name = "textBoxMajor";
		this.textBoxMajor.Size = new System.Drawing.Size(100, 20);
		this.textBoxMajor.TabIndex = 2;
		// 
		// comboBoxMajor
		// 
		this.comboBoxMajor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMajor.FormattingEnabled = true;
		this.comboBoxMajor.Items.AddRange(new object[] {
            "Days",
            "Months",
            "Years"});
		this.comboBoxMajor.Location = new System.Drawing.Point(230, 0);
		this.comboBoxMajor.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.comboBoxMajor.Name = "comboBoxMajor";
		this.comboBoxMajor.Size = new System.Drawing.Size(68, 21);
		this.comboBoxMajor.TabIndex = 3;
		this.comboBoxMajor.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// tableLayoutPanelMinor
		// 
		this.tableLayoutPanelMinor.AutoSize = true;
		this.tableLayoutPanelMinor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMinor.ColumnCount = 6;
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelMinor.Controls.Add(this.textBoxMinor, 2, 0);
		this.tableLayoutPanelMinor.Controls.Add(this.radioButtonMinorManual, 1, 0);
		this.tableLayoutPanelMinor.Controls.Add(this.radioButtonMinorAuto, 0, 0);
		this.tableLayoutPanelMinor.Controls.Add(this.comboBoxMinor, 4, 0);
		this.tableLayoutPanelMinor.Location = new System.Drawing.Point(62, 69);
		this.tableLayoutPanelMinor.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMinor.Name = "tableLayoutPanelMinor";
		this.tableLayoutPanelMinor.RowCount = 1;
		this.tableLayoutPanelMinor.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMinor.Size = new System.Drawing.Size(338, 23);
		this.tableLayoutPanelMinor.TabIndex = 7;
		// 
		// textBoxMinor
		// 
		this.textBoxMinor.Location = new System.Drawing.Point(122, 0);
		this.textBoxMinor.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.textBoxMinor.Name = "textBoxMinor";
		this.textBoxMinor.Size = new System.Drawing.Size(100, 20);
		this.textBoxMinor.TabIndex = 2;
		// 
		// radioButtonMinorManual
		// 
		this.radioButtonMinorManual.AutoSize = true;
		this.radioButtonMinorManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMinorManual.Name = "radioButtonMinorManual";
		this.radioButtonMinorManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMinorManual.TabIndex = 1;
		this.radioButtonMinorManual.TabStop = true;
		this.radioButtonMinorManual.Text = "Man&ual";
		this.radioButtonMinorManual.UseVisualStyleBackColor = true;
		this.radioButtonMinorManual.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonMinorAuto
		// 
		this.radioButtonMinorAuto.AutoSize = true;
		this.radioButtonMinorAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMinorAuto.Name = "radioButtonMinorAuto";
		this.radioButtonMinorAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMinorAuto.TabIndex = 0;
		this.radioButtonMinorAuto.TabStop = true;
		this.radioButtonMinorAuto.Text = "Aut&o";
		this.radioButtonMinorAuto.UseVisualStyleBackColor = true;
		this.radioButtonMinorAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// comboBoxMinor
		// 
		this.comboBoxMinor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMinor.FormattingEnabled = true;
		this.comboBoxMinor.Items.AddRange(new object[] {
            "Days",
            "Months",
            "Years"});
		this.comboBoxMinor.Location = new System.Drawing.Point(230, 0);
		this.comboBoxMinor.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.comboBoxMinor.Name = "comboBoxMinor";
		this.comboBoxMinor.Size = new System.Drawing.Size(68, 21);
		this.comboBoxMinor.TabIndex = 3;
		this.comboBoxMinor.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// tableLayoutPanelBase
		// 
		this.tableLayoutPanelBase.AutoSize = true;
		this.tableLayoutPanelBase.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelBase.ColumnCount = 4;
		this.tableLayoutPanelBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelBase.Controls.Add(this.radioButtonBaseManual, 1, 0);
		this.tableLayoutPanelBase.Controls.Add(this.radioButtonBaseAuto, 0, 0);
		this.tableLayoutPanelBase.Controls.Add(this.comboBoxBase, 2, 0);
		this.tableLayoutPanelBase.Location = new System.Drawing.Point(62, 92);
		this.tableLayoutPanelBase.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelBase.Name = "tableLayoutPanelBase";
		this.tableLayoutPanelBase.RowCount = 1;
		this.tableLayoutPanelBase.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelBase.Size = new System.Drawing.Size(230, 23);
		this.tableLayoutPanelBase.TabIndex = 9;
		// 
		// radioButtonBaseManual
		// 
		this.radioButtonBaseManual.AutoSize = true;
		this.radioButtonBaseManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonBaseManual.Name = "radioButtonBaseManual";
		this.radioButtonBaseManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonBaseManual.TabIndex = 1;
		this.radioButtonBaseManual.TabStop = true;
		this.radioButtonBaseManual.Text = "Man&ual";
		this.radioButtonBaseManual.UseVisualStyleBackColor = true;
		this.radioButtonBaseManual.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// radioButtonBaseAuto
		// 
		this.radioButtonBaseAuto.AutoSize = true;
		this.radioButtonBaseAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonBaseAuto.Name = "radioButtonBaseAuto";
		this.radioButtonBaseAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonBaseAuto.TabIndex = 0;
		this.radioButtonBaseAuto.TabStop = true;
		this.radioButtonBaseAuto.Text = "Aut&o";
		this.radioButtonBaseAuto.UseVisualStyleBackColor = true;
		this.radioButtonBaseAuto.CheckedChanged += new System.EventHandler(this.radioButtonBaseAuto_CheckedChanged);
		// 
		// comboBoxBase
		// 
		this.comboBoxBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxBase.FormattingEnabled = true;
		this.comboBoxBase.Items.AddRange(new object[] {
            "Days",
            "Months",
            "Years"});
		this.comboBoxBase.Location = new System.Drawing.Point(122, 0);
		this.comboBoxBase.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.comboBoxBase.Name = "comboBoxBase";
		this.comboBoxBase.Size = new System.Drawing.Size(68, 21);
		this.comboBoxBase.TabIndex = 3;
		this.comboBoxBase.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// lineLabelScale
		// 
		this.lineLabelScale.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelScale.Location = new System.Drawing.Point(11, 132);
		this.lineLabelScale.Name = "lineLabelScale";
		this.lineLabelScale.Size = new System.Drawing.Size(458, 15);
		this.lineLabelScale.TabIndex = 3;
		this.lineLabelScale.TabStop = false;
		this.lineLabelScale.Text = "Date scale";
		// 
		// lineLabelDisplayOptions
		// 
		this.lineLabelDisplayOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelDisplayOptions.Location = new System.Drawing.Point(11, 8);
		this.lineLabelDisplayOptions.Name = "lineLabelDisplayOptions";
		this.lineLabelDisplayOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDisplayOptions.TabIndex = 0;
		this.lineLabelDisplayOptions.TabStop = false;
		this.lineLabelDisplayOptions.Text = "Display options";
		// 
		// tableLayoutPanelDisplayOptions
		// 
		this.tableLayoutPanelDisplayOptions.AutoSize = true;
		this.tableLayoutPanelDisplayOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDisplayOptions.ColumnCount = 2;
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelOptions, 0, 0);
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelOptions2, 1, 0);
		this.tableLayoutPanelDisplayOptions.Location = new System.Drawing.Point(8, 26);
		this.tableLayoutPanelDisplayOptions.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelDisplayOptions.Name = "tableLayoutPanelDisplayOptions";
		this.tableLayoutPanelDisplayOptions.RowCount = 1;
		this.tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDisplayOptions.Size = new System.Drawing.Size(319, 98);
		this.tableLayoutPanelDisplayOptions.TabIndex = 1;
		// 
		// tableLayoutPanelOptions
		// 
		this.tableLayoutPanelOptions.AutoSize = true;
		this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions.ColumnCount = 1;
		this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasAxis, 0, 0);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMajorGridlines, 0, 1);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxReversed, 0, 3);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMinorGridlines, 0, 2);
		this.tableLayoutPanelOptions.Location = new System.Drawing.Point(3, 3);
		this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
		this.tableLayoutPanelOptions.RowCount = 4;
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.Size = new System.Drawing.Size(100, 92);
		this.tableLayoutPanelOptions.TabIndex = 0;
		// 
		// checkBoxHasAxis
		// 
		this.checkBoxHasAxis.AutoSize = true;
		this.checkBoxHasAxis.Location = new System.Drawing.Point(3, 3);
		this.checkBoxHasAxis.Name = "checkBoxHasAxis";
		this.checkBoxHasAxis.Size = new System.Drawing.Size(74, 17);
		this.checkBoxHasAxis.TabIndex = 0;
		this.checkBoxHasAxis.Text = "&Show axis";
		this.checkBoxHasAxis.UseVisualStyleBackColor = true;
		this.checkBoxHasAxis.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// checkBoxHasMajorGridlines
		// 
		this.checkBoxHasMajorGridlines.AutoSize = true;
		this.checkBoxHasMajorGridlines.Location = new System.Drawing.Point(3, 26);
		this.checkBoxHasMajorGridlines.Name = "checkBoxHasMajorGridlines";
		this.checkBoxHasMajorGridlines.Size = new System.Drawing.Size(93, 17);
		this.checkBoxHasMajorGridlines.TabIndex = 1;
		this.checkBoxHasMajorGridlines.Text = "Major gridlin&es";
		this.checkBoxHasMajorGridlines.UseVisualStyleBackColor = true;
		this.checkBoxHasMajorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// checkBoxReversed
		// 
		this.checkBoxReversed.AutoSize = true;
		this.checkBoxReversed.Location = new System.Drawing.Point(3, 72);
		this.checkBoxReversed.Name = "checkBoxReversed";
		this.checkBoxReversed.Size = new System.Drawing.Size(94, 17);
		this.checkBoxReversed.TabIndex = 3;
		this.checkBoxReversed.Text = "&Reverse scale";
		this.checkBoxReversed.UseVisualStyleBackColor = true;
		this.checkBoxReversed.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// checkBoxHasMinorGridlines
		// 
		this.checkBoxHasMinorGridlines.AutoSize = true;
		this.checkBoxHasMinorGridlines.Location = new System.Drawing.Point(3, 49);
		this.checkBoxHasMinorGridlines.Name = "checkBoxHasMinorGridlines";
		this.checkBoxHasMinorGridlines.Size = new System.Drawing.Size(93, 17);
		this.checkBoxHasMinorGridlines.TabIndex = 2;
		this.checkBoxHasMinorGridlines.Text = "Minor gri&dlines";
		this.checkBoxHasMinorGridlines.UseVisualStyleBackColor = true;
		this.checkBoxHasMinorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// tableLayoutPanelOptions2
		// 
		this.tableLayoutPanelOptions2.AutoSize = true;
		this.tableLayoutPanelOptions2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions2.ColumnCount = 2;
		this.tableLayoutPanelOptions2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxMinorTickMark, 1, 1);
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxTickLabelPosition, 1, 2);
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxMajorTickMark, 1, 0);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelTickLabelPosition, 0, 2);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelMajorTickMark, 0, 0);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelMinorTickMark, 0, 1);
		this.tableLayoutPanelOptions2.Location = new System.Drawing.Point(109, 3);
		this.tableLayoutPanelOptions2.Name = "tableLayoutPanelOptions2";
		this.tableLayoutPanelOptions2.RowCount = 3;
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.Size = new System.Drawing.Size(207, 81);
		this.tableLayoutPanelOptions2.TabIndex = 1;
		// 
		// comboBoxMinorTickMark
		// 
		this.comboBoxMinorTickMark.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMinorTickMark.FormattingEnabled = true;
		this.comboBoxMinorTickMark.Items.AddRange(new object[] {
            "None",
            "Inside",
            "Outside",
            "Cross"});
		this.comboBoxMinorTickMark.Location = new System.Drawing.Point(104, 30);
		this.comboBoxMinorTickMark.Name = "comboBoxMinorTickMark";
		this.comboBoxMinorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMinorTickMark.TabIndex = 3;
		this.comboBoxMinorTickMark.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxTickLabelPosition
		// 
		this.comboBoxTickLabelPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxTickLabelPosition.FormattingEnabled = true;
		this.comboBoxTickLabelPosition.Items.AddRange(new object[] {
            "None",
            "Low",
            "High",
            "Next to Axis"});
		this.comboBoxTickLabelPosition.Location = new System.Drawing.Point(104, 57);
		this.comboBoxTickLabelPosition.Name = "comboBoxTickLabelPosition";
		this.comboBoxTickLabelPosition.Size = new System.Drawing.Size(100, 21);
		this.comboBoxTickLabelPosition.TabIndex = 5;
		this.comboBoxTickLabelPosition.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxMajorTickMark
		// 
		this.comboBoxMajorTickMark.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMajorTickMark.FormattingEnabled = true;
		this.comboBoxMajorTickMark.Items.AddRange(new object[] {
            "None",
            "Inside",
            "Outside",
            "Cross"});
		this.comboBoxMajorTickMark.Location = new System.Drawing.Point(104, 3);
		this.comboBoxMajorTickMark.Name = "comboBoxMajorTickMark";
		this.comboBoxMajorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMajorTickMark.TabIndex = 1;
		this.comboBoxMajorTickMark.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// labelTickLabelPosition
		// 
		this.labelTickLabelPosition.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelTickLabelPosition.AutoSize = true;
		this.labelTickLabelPosition.Location = new System.Drawing.Point(3, 61);
		this.labelTickLabelPosition.Name = "labelTickLabelPosition";
		this.labelTickLabelPosition.Size = new System.Drawing.Size(95, 13);
		this.labelTickLabelPosition.TabIndex = 4;
		this.labelTickLabelPosition.Text = "Tick label &position:";
		// 
		// labelMajorTickMark
		// 
		this.labelMajorTickMark.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMajorTickMark.AutoSize = true;
		this.labelMajorTickMark.Location = new System.Drawing.Point(3, 7);
		this.labelMajorTickMark.Name = "labelMajorTickMark";
		this.labelMajorTickMark.Size = new System.Drawing.Size(87, 13);
		this.labelMajorTickMark.TabIndex = 0;
		this.labelMajorTickMark.Text = "Major tic&k marks:";
		// 
		// labelMinorTickMark
		// 
		this.labelMinorTickMark.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMinorTickMark.AutoSize = true;
		this.labelMinorTickMark.Location = new System.Drawing.Point(3, 34);
		this.labelMinorTickMark.Name = "labelMinorTickMark";
		this.labelMinorTickMark.Size = new System.Drawing.Size(87, 13);
		this.labelMinorTickMark.TabIndex = 2;
		this.labelMinorTickMark.Text = "Minor tic&k marks:";
		// 
		// PanelChartAxisDate
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelChartAxisDate";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelCrosses.ResumeLayout(false);
		this.tableLayoutPanelCrosses.PerformLayout();
		this.tableLayoutPanelScale.ResumeLayout(false);
		this.tableLayoutPanelScale.PerformLayout();
		this.tableLayoutPanelMin.ResumeLayout(false);
		this.tableLayoutPanelMin.PerformLayout();
		this.tableLayoutPanelMax.ResumeLayout(false);
		this.tableLayoutPanelMax.PerformLayout();
		this.tableLayoutPanelMajor.ResumeLayout(false);
		this.tableLayoutPanelMajor.PerformLayout();
		this.tableLayoutPanelMinor.ResumeLayout(false);
		this.tableLayoutPanelMinor.PerformLayout();
		this.tableLayoutPanelBase.ResumeLayout(false);
		this.tableLayoutPanelBase.PerformLayout();
		this.tableLayoutPanelDisplayOptions.ResumeLayout(false);
		this.tableLayoutPanelDisplayOptions.PerformLayout();
		this.tableLayoutPanelOptions.ResumeLayout(false);
		this.tableLayoutPanelOptions.PerformLayout();
		this.tableLayoutPanelOptions2.ResumeLayout(false);
		this.tableLayoutPanelOptions2.PerformLayout();
		this.ResumeLayout(false);
	}
	#endregion

	/// <summary>
	/// Created in the constructor with a 1 to 999999999 range; both Apply and OnAction call
	/// ValidateInput on them before their values are used.
	/// </summary>
	NumericInput textBoxMajorController;
	NumericInput textBoxMinorController;
	#endregion

	#region Public Methods
	/// <summary>
	/// The field is set before the base call, so any work that call runs sees the new axis.
	/// </summary>
	internal void SetAxis(IAxis iaxis)
	{
		this.iaxis = iaxis;
		base.RunGuarded();
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Disables the whole panel when the chart sheet is not editable, then sets the per-control
	/// states.
	/// </summary>
	internal override void UpdateEnabled()
	{
		this.Enabled = this.IsWorkbookEditable();

		UpdateOptionsEnabledAndVisible();
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// Each SelectedIndex comes from casting an axis enum to int, so each enum's integer values
	/// must match the item order of its combo; OnAction casts back the same way.
	/// </summary>
	internal override void Apply()
	{
		this.checkBoxHasAxis.Checked = this.IAxis2.IsVisible();
		this.checkBoxHasMajorGridlines.Checked = this.IAxis.HasMajorGridlines;
		this.checkBoxHasMinorGridlines.Checked = this.IAxis.HasMinorGridlines;
		this.checkBoxReversed.Checked = this.IAxis.ReversePlotOrder;
		this.comboBoxMajorTickMark.SelectedIndex = (int)this.IAxis.MajorTickMark;
		this.comboBoxMinorTickMark.SelectedIndex = (int)this.IAxis.MinorTickMark;
		this.comboBoxTickLabelPosition.SelectedIndex = (int)this.IAxis.TickLabelPosition;

		// Scale
		this.SetDateAxisScale(this.dateTimeMin, this.radioButtonMinAuto, this.radioButtonMinManual, this.IAxis.MinimumScale, this.IAxis.MinimumScaleIsAuto);
		this.SetDateAxisScale(this.dateTimeMax, this.radioButtonMaxAuto, this.radioButtonMaxManual, this.IAxis.MaximumScale, this.IAxis.MaximumScaleIsAuto);
		this.SetTimeUnit(this.textBoxMajorController, this.comboBoxMajor, this.radioButtonMajorAuto, this.radioButtonMajorManual, this.IAxis.MajorUnitScale, this.IAxis.MajorUnit, this.IAxis.MajorUnitIsAuto);
		this.SetTimeUnit(this.textBoxMinorController, this.comboBoxMinor, this.radioButtonMinorAuto, this.radioButtonMinorManual, this.IAxis.MinorUnitScale, this.IAxis.MinorUnit, this.IAxis.MinorUnitIsAuto);
		// The base unit has no count, so no controller is passed and the 0 is never shown.
		this.SetTimeUnit(null, this.comboBoxBase, this.radioButtonBaseAuto, this.radioButtonBaseManual, this.IAxis.BaseUnit, 0d, this.IAxis.BaseUnitIsAuto);

		// Crossing
		this.dateTimeCrosses.Value = this.Axis2Workbook.NumberToDateTime(this.IAxis.CrossesAt);

		// An AxisCrosses value not listed here leaves the four radio buttons as they were.
		switch (this.IAxis.Crosses)
		{
			case AxisCrosses.Automatic: this.radioButtonCrossesAuto.Checked = true; break;
			case AxisCrosses.Custom: this.radioButtonCrossesCustom.Checked = true; break;
			case AxisCrosses.Maximum: this.radioButtonCrossesMax.Checked = true; break;
			case AxisCrosses.Minimum: this.radioButtonCrossesMin.Checked = true; break;
		}

		// When unsupported, the check box keeps its old state; UpdateOptionsEnabledAndVisible
		// hides it.
		if (CrossBetweenCategoriesEnabled)
		{
			this.checkBoxCrossBetween.Checked = this.IAxis.AxisBetweenCategories;
		}

		// The controllers validate their text last, after their unit combos have been set.
		this.textBoxMajorController.ValidateInput();
		this.textBoxMinorController.ValidateInput();
	}

	#region Action Methods
	/// <summary>
	/// Only one flag can be true per call, because each compares sender with a different control.
	/// The three groups are tested in order and each builds its own command type, so one change
	/// yields exactly one executed command.
	/// </summary>
	internal override void OnAction(object sender)
	{
		bool hasAxisChanged = sender == this.checkBoxHasAxis;
		bool hasMajorGridlines = sender == this.checkBoxHasMajorGridlines;
		bool hasMinorGridlines = sender == this.checkBoxHasMinorGridlines;
		bool reversedChanged = sender == this.checkBoxReversed;
		bool majorTickMark = sender == this.comboBoxMajorTickMark;
		bool minorTickMark = sender == this.comboBoxMinorTickMark;
		bool tickLabelPosition = sender == this.comboBoxTickLabelPosition;

		bool scaleMinChanged = sender == this.radioButtonMinAuto || sender == this.radioButtonMinManual || sender == this.dateTimeMin;
		bool scaleMaxChanged = sender == this.radioButtonMaxAuto || sender == this.radioButtonMaxManual || sender == this.dateTimeMax;
		bool tickMajorChanged = sender == this.radioButtonMajorAuto || sender == this.radioButtonMajorManual || sender == this.textBoxMajor || sender == this.comboBoxMajor;
		bool tickMinorChanged = sender == this.radioButtonMinorAuto || sender == this.radioButtonMinorManual || sender == this.textBoxMinor || sender == this.comboBoxMinor;
		bool baseChanged = sender == this.radioButtonBaseAuto || sender == this.radioButtonBaseManual || sender == this.comboBoxBase;

		bool crossesChanged = sender == this.radioButtonCrossesAuto || sender == this.radioButtonCrossesMax || sender == this.radioButtonCrossesMin || sender == this.radioButtonCrossesCustom || sender == this.dateTimeCrosses;
		bool crossesBwChanged = sender == this.checkBoxCrossBetween;

		if (hasAxisChanged || hasMajorGridlines || hasMinorGridlines || reversedChanged || majorTickMark || minorTickMark || tickLabelPosition)
		{
			// Exactly one setter is called in the chain below, matching the control that changed.
			ChartCommand.AxisElementOptionsCommand catransaction = new ChartCommand.AxisElementOptionsCommand(this.IChart, this.IAxis);

			if (hasAxisChanged)
				catransaction.SetHasAxis(this.checkBoxHasAxis.Checked);
			else if (hasMajorGridlines)
				catransaction.SetMajorGridlines(this.checkBoxHasMajorGridlines.Checked);
			else if (hasMinorGridlines)
				catransaction.SetMinorGridlines(this.checkBoxHasMinorGridlines.Checked);
			else if (reversedChanged)
				catransaction.SetReversePlotOrder(this.checkBoxReversed.Checked);
			else if (majorTickMark)
				catransaction.SetMajorTickMark((TickMark)this.comboBoxMajorTickMark.SelectedIndex);
			else if (minorTickMark)
				catransaction.SetMinorTickMark((TickMark)this.comboBoxMinorTickMark.SelectedIndex);
			else if (tickLabelPosition)
				catransaction.SetTickLabelPosition((TickLabelPosition)this.comboBoxTickLabelPosition.SelectedIndex);

			this.ExecuteCommand(catransaction);
		}
		// Scale
		else if (scaleMinChanged || scaleMaxChanged || tickMajorChanged || tickMinorChanged || baseChanged)
		{
			// Only the setting whose control changed is passed; the others are not sent.
			ChartCommand.AxisDateScaleCommand catransaction = new ChartCommand.AxisDateScaleCommand(this.IChart, this.IAxis);

			// The picker's DateTime is converted to a workbook number and sent with the Auto radio
			// state, so switching Auto or Manual also resends the date shown.
			if (scaleMinChanged)
				catransaction.SetMinimumScale(this.Axis2Workbook.DateTimeToNumber(this.dateTimeMin.Value), this.radioButtonMinAuto.Checked);
			if (scaleMaxChanged)
				catransaction.SetMaximumScale(this.Axis2Workbook.DateTimeToNumber(this.dateTimeMax.Value), this.radioButtonMaxAuto.Checked);

			if (tickMajorChanged)
			{
				// The text is validated first so GetParsedValue reads what was just typed, not the
				// value from the last validation.
				this.textBoxMajorController.ValidateInput();
				catransaction.SetMajorUnit((TimeUnit)this.comboBoxMajor.SelectedIndex, this.textBoxMajorController.GetParsedValue(), this.radioButtonMajorAuto.Checked);
			}
			if (tickMinorChanged)
			{
				this.textBoxMinorController.ValidateInput();
				catransaction.SetMinorUnit((TimeUnit)this.comboBoxMinor.SelectedIndex, this.textBoxMinorController.GetParsedValue(), this.radioButtonMinorAuto.Checked);
			}
			if (baseChanged)
				catransaction.SetBaseUnit((TimeUnit)this.comboBoxBase.SelectedIndex, this.radioButtonBaseAuto.Checked);

			this.ExecuteCommand(catransaction);

			// Called after the command because a Manual or Auto switch changes which editors are
			// enabled.
			this.UpdateOptionsEnabledAndVisible();
		}
		else if (crossesChanged || crossesBwChanged)
		{
			// The crossing mode is read from whichever radio is checked, not from the sender. When
			// none of Auto, Maximum or Minimum is checked the result is Custom.
			AxisCrosses crosses;

			if (this.radioButtonCrossesAuto.Checked)
				crosses = AxisCrosses.Automatic;
			else if (this.radioButtonCrossesMax.Checked)
				crosses = AxisCrosses.Maximum;
			else if (this.radioButtonCrossesMin.Checked)
				crosses = AxisCrosses.Minimum;
			else
				crosses = AxisCrosses.Custom;

			// The custom date is sent with every crossing command, even when the mode is not
			// Custom.
			double d = this.Axis2Workbook.DateTimeToNumber(this.dateTimeCrosses.Value);

			ChartCommand.AxisCrossesCommand catransaction2 = new ChartCommand.AxisCrossesCommand(this.IChart,
				this.IAxis, crosses, d);

			// Between-categories is sent only when its own check box is the sender.
			if (crossesBwChanged)
				catransaction2.SetAxisBetweenCategories(this.checkBoxCrossBetween.Checked);

			this.ExecuteCommand(catransaction2);

			this.UpdateOptionsEnabledAndVisible();

		}


	}

	#endregion
	#region IHelpContext Members

	internal override string GetTitle()
	{
		return "Select or enter date axis options";
	}
	#endregion
	#region UpdateOptionsEnabledAndVisible
	/// <summary>
	/// Example: with Minimum set to Auto, dateTimeMin is disabled; choosing Manual enables it, but
	/// only if the chart sheet is editable.
	/// </summary>
	void UpdateOptionsEnabledAndVisible()
	{
		// Update Enabled states
		bool isWorkbookEditable = this.IsWorkbookEditable();
		this.dateTimeMin.Enabled = this.radioButtonMinManual.Checked && isWorkbookEditable;
		this.dateTimeMax.Enabled = this.radioButtonMaxManual.Checked && isWorkbookEditable;
		this.textBoxMajor.Enabled = this.comboBoxMajor.Enabled = this.radioButtonMajorManual.Checked && isWorkbookEditable;
		this.textBoxMinor.Enabled = this.comboBoxMinor.Enabled = this.radioButtonMinorManual.Checked && isWorkbookEditable;
		this.comboBoxBase.Enabled = this.radioButtonBaseManual.Checked && isWorkbookEditable;
		this.dateTimeCrosses.Enabled = this.radioButtonCrossesCustom.Checked && isWorkbookEditable;

		// Only visibility follows this flag; Apply also reads the axis value only when it is true.
		this.checkBoxCrossBetween.Visible = CrossBetweenCategoriesEnabled;
	}
	#endregion


	#region SetDateAxisScale
	/// <summary>
	/// The picker always gets the axis value, even in Auto mode, so switching to Manual shows the
	/// current bound instead of a blank.
	/// </summary>
	void SetDateAxisScale(DateTimePicker dateTimePicker, RadioButton radioButtonAuto,
		RadioButton radioButtonManual, double scale, bool scaleIsAuto)
	{
		dateTimePicker.Value = this.Axis2Workbook.NumberToDateTime(scale);

		if (scaleIsAuto)
			radioButtonAuto.Checked = true;
		else
			radioButtonManual.Checked = true;
	}
	#endregion
	#region SetTimeUnit
	/// <summary>
	/// With a null controller, only the combo and radio buttons are set. The combo index is the
	/// TimeUnit value cast to int, so item order must follow that enum.
	/// </summary>
	void SetTimeUnit(NumericInput controller, ComboBox timeUnitCombo,
		RadioButton radioButtonAuto, RadioButton radioButtonManual, TimeUnit timeUnit,
		double scale, bool scaleIsAuto)
	{
		if (controller != null)
			controller.SetText(scale.ToString());

		timeUnitCombo.SelectedIndex = (int)timeUnit;

		if (scaleIsAuto)
			radioButtonAuto.Checked = true;
		else
			radioButtonManual.Checked = true;
	}
	#endregion

	#region Nested Control Events
	void checkBoxHasMinorGridlines_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	/// <summary>
	/// CheckedChanged fires for the button being cleared and for the one being checked; acting only
	/// on the checked one keeps a single switch down to one command.
	/// </summary>
	void radioButtonBaseAuto_CheckedChanged(object sender, EventArgs e)
	{
		if (((RadioButton)sender).Checked)
			this.HandleAction(sender);
	}

	void comboBoxMajorTickMark_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	void dateTimeMax_ValueChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}
	#endregion

	#endregion

	#region Private Properties

	IAxis IAxis
	{
		get
		{
			return this.iaxis;
		}
	}

	AxisAdapter IAxis2
	{
		get
		{
			// A plain cast: if the axis is not an AxisAdapter, it throws InvalidCastException.
			return (AxisAdapter)(object)this.iaxis;
		}
	}

	IChart IChart
	{
		get
		{
			return this.IChart2;
		}
	}

	/// <summary>
	/// Looked up from the axis on every access, so it follows whatever axis SetAxis last stored.
	/// </summary>
	ChartAdapter IChart2
	{
		get
		{
			return this.IAxis2.GetChart();
		}
	}

	bool IsWorkbookEditable()
	{
		return this.GetActiveValidator().CanEditChartSheet;
	}

	/// <summary>
	/// True only when the axis group info supports between-categories and the group from
	/// GetAxisGroup(false) reports no category binding.
	/// </summary>
	bool CrossBetweenCategoriesEnabled
	{
		get
		{
			return (this.IAxis2.GetGroupInfo().SupportsBetweenCategories()) && (this.IAxis2.GetAxisGroup(false).HasNoCategoryBinding());
		}
	}

	/// <summary>
	/// Supplies the NumberToDateTime and DateTimeToNumber conversions used for all dates on this
	/// panel.
	/// </summary>
	Workbook2 Axis2Workbook
	{
		get
		{
			return this.IChart2.GetWorkbookSettings();
		}
	}

	#endregion
}

#pragma warning restore 1591
