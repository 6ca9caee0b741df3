using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using Color = System.Drawing.Color;
using SystemColors = System.Drawing.SystemColors;

/// <summary>
/// Static helpers for the view, the dialogs and the pickers: WinForms event adapters, cursors,
/// list and check-box filling, display names of enum values, text and face drawing, window
/// placement and the picker layout sizes.
/// </summary>
internal static class ControlHelper
{
	#region Layout sizes

	/// <summary>
	/// Height of a one-line control such as a combo box or a drop-down picker.
	/// </summary>
	internal const int DefaultControlHeight = 21;

	/// <summary>
	/// Space between a picker's border and its first row and column of buttons.
	/// </summary>
	internal const int DefaultPickerMargin = 2;

	internal const int DefaultListBoxPadding = 8;

	internal const int LineLabelDefaultWidth = 100;

	internal const int LineLabelFixedHeight = 15;

	internal const int FillPickerButtonWidth = 18;

	internal const int FillPickerButtonHeight = 18;

	internal const int BorderPickerButtonWidth = 73;

	internal const int BorderPickerButtonHeight = 25;

	internal const int PatternPickerButtonSize = 30;

	internal const int GradientPickerButtonSize = 36;

	internal const int ChartTypePickerButtonSize = 62;

	internal const int AutoShapePickerButtonSize = 30;

	internal static readonly int DefaultScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

	#endregion

	#region Value lists

	internal static readonly ValidationType[] ValidationTypeList = new ValidationType[]
	{
		ValidationType.InputOnly,
		ValidationType.WholeNumber,
		ValidationType.Decimal,
		ValidationType.List,
		ValidationType.Date,
		ValidationType.Time,
		ValidationType.TextLength,
		ValidationType.Custom
	};

	internal static readonly ValidationOperator[] ValidationOperatorList = new ValidationOperator[]
	{
		ValidationOperator.Between,
		ValidationOperator.NotBetween,
		ValidationOperator.Equal,
		ValidationOperator.NotEqual,
		ValidationOperator.Greater,
		ValidationOperator.Less,
		ValidationOperator.GreaterEqual,
		ValidationOperator.LessEqual
	};

	internal static readonly ValidationAlertStyle[] ValidationAlertStyleList = new ValidationAlertStyle[]
	{
		ValidationAlertStyle.Stop,
		ValidationAlertStyle.Warning,
		ValidationAlertStyle.Information
	};

	internal static readonly FormatConditionType[] FormatConditionTypeList = new FormatConditionType[]
	{
		FormatConditionType.CellValue,
		FormatConditionType.Expression
	};

	internal static readonly FormatConditionOperator[] FormatConditionOperatorList = new FormatConditionOperator[]
	{
		FormatConditionOperator.Between,
		FormatConditionOperator.NotBetween,
		FormatConditionOperator.Equal,
		FormatConditionOperator.NotEqual,
		FormatConditionOperator.Greater,
		FormatConditionOperator.Less,
		FormatConditionOperator.GreaterEqual,
		FormatConditionOperator.LessEqual
	};

	internal static readonly FillFormat2.PathKind[] GradientTypeList = new FillFormat2.PathKind[]
	{
		FillFormat2.PathKind.Linear,
		FillFormat2.PathKind.Circle,
		FillFormat2.PathKind.Rect,
		FillFormat2.PathKind.Shape
	};

	internal static readonly ChartCategory[] ChartTypeCategoryList = new ChartCategory[]
	{
		ChartCategory.Column,
		ChartCategory.Bar,
		ChartCategory.Line,
		ChartCategory.Pie,
		ChartCategory.XYScatter,
		ChartCategory.Area,
		ChartCategory.Radar,
		ChartCategory.Bubble,
		ChartCategory.Stock
	};

	/// <summary>
	/// Names of the ten theme colour columns of the colour palette, in its column order.
	/// </summary>
	internal static readonly string[] ThemeColorNames = new string[]
	{
		"Background 1",
		"Text 1",
		"Background 2",
		"Text 2",
		"Accent 1",
		"Accent 2",
		"Accent 3",
		"Accent 4",
		"Accent 5",
		"Accent 6"
	};

	internal static readonly List<string> FontStyles = new List<string>(new string[] { "Regular", "Italic", "Bold", "Bold Italic" });

	internal static readonly List<string> FontSizes = new List<string>(new string[]
	{
		"8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72"
	});

	private static List<string> fontNames;

	/// <summary>
	/// The names of the installed font families, read once and sorted.
	/// </summary>
	internal static List<string> FontNames
	{
		get
		{
			if (fontNames == null)
			{
				List<string> names = new List<string>();
				using (InstalledFontCollection fonts = new InstalledFontCollection())
				{
					foreach (FontFamily family in fonts.Families)
					{
						names.Add(family.Name);
					}
				}
				names.Sort(StringComparer.CurrentCultureIgnoreCase);
				fontNames = names;
			}
			return fontNames;
		}
	}

	#endregion

	#region Event adapters

	/// <summary>
	/// Primary is Alt, Secondary is Control, Extended is Shift, Tertiary is Handled and Advanced is
	/// SuppressKeyPress.
	/// </summary>
	internal static OptionsState ToOptionsState(KeyEventArgs e)
	{
		OptionsState state = new OptionsState((Key)e.KeyCode);
		state.WritePrimary(e.Alt);
		state.WriteSecondary(e.Control);
		state.WriteExtended(e.Shift);
		state.WriteTertiary(e.Handled);
		state.WriteAdvanced(e.SuppressKeyPress);
		return state;
	}

	/// <summary>
	/// Copies the handler's decisions back. SuppressKeyPress is set first because setting it also
	/// sets Handled.
	/// </summary>
	internal static void ApplyOptionsState(KeyEventArgs e, OptionsState state)
	{
		e.SuppressKeyPress = state.ReadAdvanced();
		e.Handled = state.ReadTertiary();
	}

	internal static TextState ToTextState(KeyPressEventArgs e)
	{
		TextState state = new TextState(e.KeyChar.ToString());
		state.WriteActive(e.Handled);
		return state;
	}

	/// <summary>
	/// A handler may replace the character; a text that is not one character long leaves it as it
	/// is.
	/// </summary>
	internal static void ApplyTextState(KeyPressEventArgs e, TextState state)
	{
		if (state.Length() == 1)
		{
			e.KeyChar = state.FirstChar();
		}
		e.Handled = state.ReadActive();
	}

	/// <summary>
	/// The button, click count, position and wheel delta, in SlotLayout's constructor order.
	/// </summary>
	internal static SlotLayout ToMouseState(MouseEventArgs e)
	{
		return new SlotLayout((Limit)e.Button, e.Clicks, e.X, e.Y, e.Delta);
	}

	#endregion

	#region Cursors

	internal static Cursor GetCursor(CursorKind kind)
	{
		switch (kind)
		{
			case CursorKind.Default:
				return Cursors.Default;
			case CursorKind.Move:
				return Cursors.SizeAll;
			case CursorKind.Arrow:
			case CursorKind.TabScroll:
			case CursorKind.TabSelect:
				return Cursors.Arrow;
			case CursorKind.const_3:
			case CursorKind.Hand:
				return Cursors.Hand;
			case CursorKind.Text:
				return Cursors.IBeam;
			case CursorKind.const_5:
				return Cursors.Cross;
			case CursorKind.ResizeNESW:
				return Cursors.SizeNESW;
			case CursorKind.ResizeNS:
				return Cursors.SizeNS;
			case CursorKind.ResizeNWSE:
				return Cursors.SizeNWSE;
			case CursorKind.ResizeWE:
				return Cursors.SizeWE;
			case CursorKind.Cell:
			case CursorKind.SelectAll:
				return CursorResources.CrossHairCursor;
			case CursorKind.ColumnSelect:
				return CursorResources.DownArrowCursor;
			case CursorKind.RowSelect:
				return CursorResources.RightArrowCursor;
			case CursorKind.ColumnResize:
				return CursorResources.ResizeWECursor;
			case CursorKind.ColumnSplit:
				return CursorResources.UnhideWECursor;
			case CursorKind.RowResize:
				return CursorResources.ResizeNSCursor;
			case CursorKind.RowSplit:
				return CursorResources.UnhideNSCursor;
			case CursorKind.FillHandle:
				return CursorResources.AutoFillCursor;
		}
		return null;
	}

	#endregion

	#region Check boxes, radio buttons and lists

	/// <summary>
	/// An undefined value (mixed across a selection) shows as indeterminate.
	/// </summary>
	internal static void SetCheckBox(CheckBox checkBox, bool value, bool defined, bool visible)
	{
		CheckState state = !defined ? CheckState.Indeterminate : (value ? CheckState.Checked : CheckState.Unchecked);
		if (checkBox.CheckState != state)
		{
			checkBox.CheckState = state;
		}
		if (checkBox.Visible != visible)
		{
			checkBox.Visible = visible;
		}
	}

	/// <summary>
	/// An undefined value leaves the button unchecked and disabled.
	/// </summary>
	internal static void SetRadioState(RadioButton radioButton, bool value, bool defined)
	{
		bool isChecked = value && defined;
		if (radioButton.Checked != isChecked)
		{
			radioButton.Checked = isChecked;
		}
		if (radioButton.Enabled != defined)
		{
			radioButton.Enabled = defined;
		}
	}

	/// <summary>
	/// Replaces the items of a combo box or list box only when they differ, so an unchanged list
	/// keeps its selection.
	/// </summary>
	internal static void SetItems(ListControl listControl, IList<string> items)
	{
		string[] array = new string[items.Count];
		items.CopyTo(array, 0);
		System.Collections.IList list = GetItemList(listControl);
		if (list == null || CommonHelpers.AreStringListsEqual(array, list))
		{
			return;
		}
		ComboBox comboBox = listControl as ComboBox;
		if (comboBox != null)
		{
			comboBox.BeginUpdate();
			comboBox.Items.Clear();
			comboBox.Items.AddRange(array);
			comboBox.EndUpdate();
			return;
		}
		ListBox listBox = (ListBox)listControl;
		listBox.BeginUpdate();
		listBox.Items.Clear();
		listBox.Items.AddRange(array);
		listBox.EndUpdate();
	}

	private static System.Collections.IList GetItemList(ListControl listControl)
	{
		ComboBox comboBox = listControl as ComboBox;
		if (comboBox != null)
		{
			return comboBox.Items;
		}
		ListBox listBox = listControl as ListBox;
		if (listBox != null)
		{
			return listBox.Items;
		}
		return null;
	}

	internal static void SetDataSource(ListControl listControl, List<string> items)
	{
		listControl.DataSource = items;
	}

	/// <summary>
	/// Shows the value, or nothing when it is undefined (mixed across a selection).
	/// </summary>
	internal static void SetListValue(ListControl listControl, string text, bool defined)
	{
		if (!defined)
		{
			if (listControl.SelectedIndex != -1)
			{
				listControl.SelectedIndex = -1;
			}
			if (listControl is ComboBox && listControl.Text.Length != 0)
			{
				listControl.Text = "";
			}
		}
		else if (!string.Equals(listControl.Text, text))
		{
			listControl.Text = text;
		}
	}

	/// <summary>
	/// Widens the drop-down of a combo box to its widest entry, up to maxWidth and never narrower
	/// than the box. With no items given the box's own items are measured.
	/// </summary>
	internal static void AdjustDropDownWidth(ComboBox comboBox, List<string> items, int maxWidth)
	{
		if (comboBox == null)
		{
			return;
		}
		List<string> texts = items;
		if (texts == null)
		{
			texts = new List<string>(comboBox.Items.Count);
			foreach (object item in comboBox.Items)
			{
				texts.Add(comboBox.GetItemText(item));
			}
		}
		int width;
		using (Graphics graphics = comboBox.CreateGraphics())
		{
			width = MeasureMaxStringWidth(graphics, comboBox.Font, texts, texts.Count);
		}
		width += DefaultListBoxPadding;
		if (texts.Count > comboBox.MaxDropDownItems)
		{
			width += DefaultScrollBarWidth;
		}
		width = Math.Max(Math.Min(width, maxWidth), comboBox.Width);
		if (comboBox.DropDownWidth != width)
		{
			comboBox.DropDownWidth = width;
		}
	}

	/// <summary>
	/// The widest of the first count strings.
	/// </summary>
	internal static int MeasureMaxStringWidth(Graphics graphics, Font font, List<string> strings, int count)
	{
		int width = 0;
		for (int i = 0; i < count && i < strings.Count; i++)
		{
			width = Math.Max(width, TextRenderer.MeasureText(graphics, strings[i], font).Width);
		}
		return width;
	}

	/// <summary>
	/// Fills a history combo box from saved settings; with selectFirst the latest entry is shown.
	/// </summary>
	internal static void SetIndexAndChanged(ComboBox comboBox, StringCollection list, bool selectFirst)
	{
		comboBox.BeginUpdate();
		comboBox.Items.Clear();
		if (list != null)
		{
			foreach (string text in list)
			{
				comboBox.Items.Add(text);
			}
		}
		comboBox.EndUpdate();
		if (selectFirst && comboBox.Items.Count > 0)
		{
			comboBox.SelectedIndex = 0;
		}
	}

	internal static StringCollection GetList(ComboBox comboBox)
	{
		StringCollection list = new StringCollection();
		foreach (object item in comboBox.Items)
		{
			list.Add(comboBox.GetItemText(item));
		}
		return list;
	}

	/// <summary>
	/// Moves the typed text to the top of a history combo box, without duplicates, and keeps at
	/// most limit entries.
	/// </summary>
	internal static void Limit(ComboBox comboBox, int limit)
	{
		string text = comboBox.Text;
		if (text.Length == 0)
		{
			return;
		}
		comboBox.BeginUpdate();
		int index = -1;
		for (int i = 0; i < comboBox.Items.Count; i++)
		{
			if (string.Equals(comboBox.GetItemText(comboBox.Items[i]), text))
			{
				index = i;
				break;
			}
		}
		if (index != 0)
		{
			if (index > 0)
			{
				comboBox.Items.RemoveAt(index);
			}
			comboBox.Items.Insert(0, text);
		}
		while (comboBox.Items.Count > limit)
		{
			comboBox.Items.RemoveAt(comboBox.Items.Count - 1);
		}
		comboBox.EndUpdate();
		comboBox.SelectedIndex = 0;
	}

	#endregion

	#region Display names

	/// <summary>
	/// Inserts spaces between the words of an enum name: "CenterAcrossSelection" gives "Center
	/// Across Selection", "XYScatter" gives "XY Scatter" and "ColumnStacked100" gives "Column
	/// Stacked 100".
	/// </summary>
	internal static string SplitWords(string name)
	{
		StringBuilder builder = new StringBuilder(name.Length + 8);
		for (int i = 0; i < name.Length; i++)
		{
			char c = name[i];
			if (i > 0)
			{
				char previous = name[i - 1];
				bool next = i + 1 < name.Length && char.IsLower(name[i + 1]);
				if ((char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && next))) || (char.IsDigit(c) && char.IsLetter(previous)))
				{
					builder.Append(' ');
				}
			}
			builder.Append(c);
		}
		return builder.ToString();
	}

	internal static string GetHAlignName(HAlign value)
	{
		return SplitWords(value.ToString());
	}

	internal static string[] GetHAlignNames(HAlign[] values)
	{
		return Array.ConvertAll(values, GetHAlignName);
	}

	/// <summary>
	/// Unknown text gives General.
	/// </summary>
	internal static HAlign ParseHAlign(string text)
	{
		foreach (HAlign value in CommonHelpers.HorizontalAlignments)
		{
			if (string.Equals(GetHAlignName(value), text))
			{
				return value;
			}
		}
		return HAlign.General;
	}

	internal static string GetVAlignName(VAlign value)
	{
		return SplitWords(value.ToString());
	}

	internal static string[] GetVAlignNames(VAlign[] values)
	{
		return Array.ConvertAll(values, GetVAlignName);
	}

	/// <summary>
	/// Unknown text gives Bottom.
	/// </summary>
	internal static VAlign ParseVAlign(string text)
	{
		foreach (VAlign value in CommonHelpers.VerticalAlignments)
		{
			if (string.Equals(GetVAlignName(value), text))
			{
				return value;
			}
		}
		return VAlign.Bottom;
	}

	internal static string GetUnderlineName(UnderlineStyle value)
	{
		return SplitWords(value.ToString());
	}

	internal static string[] GetUnderlineNames(UnderlineStyle[] values)
	{
		return Array.ConvertAll(values, GetUnderlineName);
	}

	/// <summary>
	/// Unknown text gives None.
	/// </summary>
	internal static UnderlineStyle ParseUnderline(string text)
	{
		foreach (UnderlineStyle value in CommonHelpers.UnderlineStyles)
		{
			if (string.Equals(GetUnderlineName(value), text))
			{
				return value;
			}
		}
		return UnderlineStyle.None;
	}

	/// <summary>
	/// One of the FontStyles entries.
	/// </summary>
	internal static string GetFontStyleName(bool bold, bool italic)
	{
		return FontStyles[(bold ? 2 : 0) + (italic ? 1 : 0)];
	}

	/// <summary>
	/// Unknown text gives neither bold nor italic.
	/// </summary>
	internal static void ParseFontStyle(string text, out bool bold, out bool italic)
	{
		int index = FontStyles.IndexOf(text);
		if (index < 0)
		{
			index = 0;
		}
		bold = (index & 2) != 0;
		italic = (index & 1) != 0;
	}

	internal static string GetValidationTypeName(ValidationType value)
	{
		switch (value)
		{
			case ValidationType.InputOnly:
				return "Any value";
			case ValidationType.WholeNumber:
				return "Whole number";
			case ValidationType.TextLength:
				return "Text length";
			default:
				return value.ToString();
		}
	}

	internal static string[] GetValidationTypeNames(ValidationType[] values)
	{
		return Array.ConvertAll(values, GetValidationTypeName);
	}

	/// <summary>
	/// Unknown text gives InputOnly.
	/// </summary>
	internal static ValidationType ParseValidationType(string text)
	{
		foreach (ValidationType value in ValidationTypeList)
		{
			if (string.Equals(GetValidationTypeName(value), text))
			{
				return value;
			}
		}
		return ValidationType.InputOnly;
	}

	internal static string GetValidationOperatorName(ValidationOperator value)
	{
		switch (value)
		{
			case ValidationOperator.NotBetween:
				return "not between";
			case ValidationOperator.Equal:
				return "equal to";
			case ValidationOperator.NotEqual:
				return "not equal to";
			case ValidationOperator.Greater:
				return "greater than";
			case ValidationOperator.Less:
				return "less than";
			case ValidationOperator.GreaterEqual:
				return "greater than or equal to";
			case ValidationOperator.LessEqual:
				return "less than or equal to";
			default:
				return "between";
		}
	}

	internal static string[] GetValidationOperatorNames(ValidationOperator[] values)
	{
		return Array.ConvertAll(values, GetValidationOperatorName);
	}

	/// <summary>
	/// Unknown text gives Between.
	/// </summary>
	internal static ValidationOperator ParseValidationOperator(string text)
	{
		foreach (ValidationOperator value in ValidationOperatorList)
		{
			if (string.Equals(GetValidationOperatorName(value), text))
			{
				return value;
			}
		}
		return ValidationOperator.Between;
	}

	internal static string GetAlertStyleName(ValidationAlertStyle value)
	{
		return value.ToString();
	}

	internal static string[] GetAlertStyleNames(ValidationAlertStyle[] values)
	{
		return Array.ConvertAll(values, GetAlertStyleName);
	}

	/// <summary>
	/// Unknown text gives Stop.
	/// </summary>
	internal static ValidationAlertStyle ParseAlertStyle(string text)
	{
		foreach (ValidationAlertStyle value in ValidationAlertStyleList)
		{
			if (string.Equals(GetAlertStyleName(value), text))
			{
				return value;
			}
		}
		return ValidationAlertStyle.Stop;
	}

	internal static string GetFormatConditionTypeName(FormatConditionType value)
	{
		return value == FormatConditionType.Expression ? "Formula Is" : "Cell Value Is";
	}

	internal static string[] GetFormatConditionTypeNames(FormatConditionType[] values)
	{
		return Array.ConvertAll(values, GetFormatConditionTypeName);
	}

	/// <summary>
	/// Unknown text gives CellValue.
	/// </summary>
	internal static FormatConditionType ParseFormatConditionType(string text)
	{
		foreach (FormatConditionType value in FormatConditionTypeList)
		{
			if (string.Equals(GetFormatConditionTypeName(value), text))
			{
				return value;
			}
		}
		return FormatConditionType.CellValue;
	}

	internal static string GetFormatConditionOperatorName(FormatConditionOperator value)
	{
		switch (value)
		{
			case FormatConditionOperator.NotBetween:
				return "not between";
			case FormatConditionOperator.Equal:
				return "equal to";
			case FormatConditionOperator.NotEqual:
				return "not equal to";
			case FormatConditionOperator.Greater:
				return "greater than";
			case FormatConditionOperator.Less:
				return "less than";
			case FormatConditionOperator.GreaterEqual:
				return "greater than or equal to";
			case FormatConditionOperator.LessEqual:
				return "less than or equal to";
			default:
				return "between";
		}
	}

	internal static string[] GetFormatConditionOperatorNames(FormatConditionOperator[] values)
	{
		return Array.ConvertAll(values, GetFormatConditionOperatorName);
	}

	/// <summary>
	/// Unknown text gives Between.
	/// </summary>
	internal static FormatConditionOperator ParseFormatConditionOperator(string text)
	{
		foreach (FormatConditionOperator value in FormatConditionOperatorList)
		{
			if (string.Equals(GetFormatConditionOperatorName(value), text))
			{
				return value;
			}
		}
		return FormatConditionOperator.Between;
	}

	internal static string GetGradientTypeName(FillFormat2.PathKind value)
	{
		switch (value)
		{
			case FillFormat2.PathKind.Circle:
				return "Radial";
			case FillFormat2.PathKind.Rect:
				return "Rectangular";
			case FillFormat2.PathKind.Shape:
				return "Path";
			default:
				return "Linear";
		}
	}

	internal static string[] GetGradientTypeNames(FillFormat2.PathKind[] values)
	{
		return Array.ConvertAll(values, GetGradientTypeName);
	}

	/// <summary>
	/// Unknown text gives Linear.
	/// </summary>
	internal static FillFormat2.PathKind ParseGradientType(string text)
	{
		foreach (FillFormat2.PathKind value in GradientTypeList)
		{
			if (string.Equals(GetGradientTypeName(value), text))
			{
				return value;
			}
		}
		return FillFormat2.PathKind.Linear;
	}

	internal static string GetPresetName(PresetGradientType value)
	{
		return SplitWords(value.ToString());
	}

	internal static string GetAngleName(double angle)
	{
		return "Linear " + angle.ToString(CultureInfo.CurrentCulture) + "\u00B0";
	}

	internal static string GetPositionName(FillFormat2.PresetPosition position)
	{
		return SplitWords(position.ToString());
	}

	/// <summary>
	/// The category whose picker page shows the chart type; types that no page shows give Other.
	/// </summary>
	internal static ChartCategory GetChartCategory(ChartType chartType)
	{
		switch (chartType)
		{
			case ChartType.ColumnClustered:
			case ChartType.ColumnStacked:
			case ChartType.ColumnStacked100:
				return ChartCategory.Column;
			case ChartType.BarClustered:
			case ChartType.BarStacked:
			case ChartType.BarStacked100:
				return ChartCategory.Bar;
			case ChartType.Line:
			case ChartType.LineStacked:
			case ChartType.LineStacked100:
			case ChartType.LineMarkers:
			case ChartType.LineMarkersStacked:
			case ChartType.LineMarkersStacked100:
				return ChartCategory.Line;
			case ChartType.Pie:
			case ChartType.PieExploded:
				return ChartCategory.Pie;
			case ChartType.XYScatter:
			case ChartType.XYScatterLines:
			case ChartType.XYScatterLinesNoMarkers:
			case ChartType.XYScatterSmooth:
			case ChartType.XYScatterSmoothNoMarkers:
				return ChartCategory.XYScatter;
			case ChartType.Area:
			case ChartType.AreaStacked:
			case ChartType.AreaStacked100:
				return ChartCategory.Area;
			case ChartType.Radar:
			case ChartType.RadarMarkers:
			case ChartType.RadarFilled:
				return ChartCategory.Radar;
			case ChartType.Bubble:
				return ChartCategory.Bubble;
			case ChartType.StockHLC:
			case ChartType.StockOHLC:
			case ChartType.StockVHLC:
			case ChartType.StockVOHLC:
				return ChartCategory.Stock;
			default:
				return ChartCategory.Other;
		}
	}

	/// <summary>
	/// Other has no name, so it gives an empty string.
	/// </summary>
	internal static string GetChartCategoryName(ChartCategory category)
	{
		switch (category)
		{
			case ChartCategory.Other:
				return "";
			case ChartCategory.XYScatter:
				return "XY (Scatter)";
			default:
				return category.ToString();
		}
	}

	internal static string[] GetCategoryNames(ChartCategory[] categories)
	{
		return Array.ConvertAll(categories, GetChartCategoryName);
	}

	/// <summary>
	/// Unknown text gives Column.
	/// </summary>
	internal static ChartCategory ParseChartCategory(string text)
	{
		foreach (ChartCategory category in ChartTypeCategoryList)
		{
			if (string.Equals(GetChartCategoryName(category), text))
			{
				return category;
			}
		}
		return ChartCategory.Column;
	}

	internal static string GetChartTypeName(ChartType chartType)
	{
		return SplitWords(chartType.ToString());
	}

	#endregion

	#region Charts

	/// <summary>
	/// Null when the chart has no such axis.
	/// </summary>
	internal static IAxis GetAxis(IChart chart, int axisGroup, AxisType axisType)
	{
		AxisGroup group = (AxisGroup)axisGroup;
		if (chart == null || !chart.HasAxis[axisType, group])
		{
			return null;
		}
		return chart.Axes[axisType, group];
	}

	/// <summary>
	/// The name of an axis slot, for example "Secondary Value Axis"; it does not need the axis
	/// to exist.
	/// </summary>
	internal static string GetAxisTitle(IAxis axis, int axisGroup, AxisType axisType)
	{
		string group = (AxisGroup)axisGroup == AxisGroup.Secondary ? "Secondary" : "Primary";
		return group + " " + axisType.ToString() + " Axis";
	}

	internal static string GetAxisName(IAxis axis)
	{
		return GetAxisTitle(axis, (int)axis.AxisGroup, axis.Type);
	}

	/// <summary>
	/// The chart's axes: the primary group first, each group in category, value, series order.
	/// </summary>
	internal static List<IAxis> GetAxes(IChart chart)
	{
		List<IAxis> axes = new List<IAxis>();
		for (int group = 0; group < 2; group++)
		{
			for (int type = 0; type < 3; type++)
			{
				IAxis axis = GetAxis(chart, group, (AxisType)type);
				if (axis != null)
				{
					axes.Add(axis);
				}
			}
		}
		return axes;
	}

	/// <summary>
	/// The chart-group elements and the series elements that the series' chart group type allows.
	/// </summary>
	internal static void GetSeriesFlags(ISeries series, out SeriesFlags flags, out ErrorBarFlags errorFlags)
	{
		ChartRecords records = (ChartRecords)series;
		ChartContext group = records.GetSeriesGroup();
		ChartElementType element = group.GetChartKindFromModel();
		flags = group.GetChartAttributes(element);
		errorFlags = records.GetSeriesFlags(group, group.GetAxisKind(element));
	}

	internal static string GetTrendlineName(ITrendline trendline)
	{
		return trendline.Name;
	}

	#endregion

	#region Units

	/// <summary>
	/// Lengths are shown in centimetres where the region is metric and in inches elsewhere.
	/// </summary>
	private static bool IsMetric()
	{
		return RegionInfo.CurrentRegion.IsMetric;
	}

	/// <summary>
	/// Points to inches or centimetres.
	/// </summary>
	internal static double ToDisplayUnits(double points)
	{
		double inches = points / 72.0;
		return IsMetric() ? inches * 2.54 : inches;
	}

	/// <summary>
	/// Inches or centimetres to points.
	/// </summary>
	internal static double FromDisplayUnits(double value)
	{
		double inches = IsMetric() ? value / 2.54 : value;
		return inches * 72.0;
	}

	internal static string FormatLength(double points)
	{
		return Math.Round(ToDisplayUnits(points), 2).ToString(CultureInfo.CurrentCulture);
	}

	internal static double LengthToPoints(double value)
	{
		return FromDisplayUnits(value);
	}

	#endregion

	#region Drawing

	internal static Brush CreateSolidBrush(Color color)
	{
		return new SolidBrush(color);
	}

	internal static Brush CreateFillBrush(PatternFill fill)
	{
		return ShapeGeometry.CreateFillBrush(fill.get_Pattern(), SpreadsheetGear.Drawing.Color.GetDrawingColor(fill.get_Color()), SpreadsheetGear.Drawing.Color.GetDrawingColor(fill.get_SecondaryColor()));
	}

	/// <summary>
	/// The highlighted face of a pressed button or a checked item.
	/// </summary>
	internal static void DrawButtonFace(Graphics graphics, Rectangle bounds)
	{
		using (Brush brush = new SolidBrush(ProfessionalColors.ButtonPressedHighlight))
		{
			graphics.FillRectangle(brush, bounds);
		}
		using (Pen pen = new Pen(ProfessionalColors.ButtonPressedHighlightBorder))
		{
			graphics.DrawRectangle(pen, bounds);
		}
	}

	internal static void DrawSplitterBackground(Graphics graphics, Rectangle bounds, bool vertical)
	{
		if (bounds.Width <= 0 || bounds.Height <= 0)
		{
			return;
		}
		LinearGradientMode mode = vertical ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical;
		using (LinearGradientBrush brush = new LinearGradientBrush(bounds, ProfessionalColors.ToolStripGradientBegin, ProfessionalColors.ToolStripGradientEnd, mode))
		{
			graphics.FillRectangle(brush, bounds);
		}
	}

	/// <summary>
	/// One line of text centred in bounds, grey when disabled.
	/// </summary>
	internal static void DrawCenteredText(Graphics graphics, FontStyle style, Rectangle bounds, string text, bool enabled)
	{
		using (Font font = new Font(Control.DefaultFont, style))
		{
			TextRenderer.DrawText(graphics, text, font, bounds, enabled ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
		}
	}

	/// <summary>
	/// One line of text from x, centred vertically in bounds; returns the size the text took.
	/// </summary>
	internal static Size DrawLabelText(Graphics graphics, FontStyle style, Rectangle bounds, string text, bool enabled, int x)
	{
		using (Font font = new Font(Control.DefaultFont, style))
		{
			TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine;
			Size size = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, bounds.Height), flags);
			Rectangle textBounds = new Rectangle(x, bounds.Y, size.Width, bounds.Height);
			TextRenderer.DrawText(graphics, text, font, textBounds, enabled ? SystemColors.ControlText : SystemColors.GrayText, flags);
			return size;
		}
	}

	/// <summary>
	/// Draws or, drawn a second time, erases the track line of a header resize, in view client
	/// coordinates.
	/// </summary>
	internal static void DrawTrackLine(Control view, GridPoint start, GridPoint end)
	{
		Point screenStart = view.PointToScreen(new Point(start.GetX(), start.GetY()));
		Point screenEnd = view.PointToScreen(new Point(end.GetX(), end.GetY()));
		ControlPaint.DrawReversibleLine(screenStart, screenEnd, view.BackColor);
	}

	#endregion

	#region Picker grids

	/// <summary>
	/// Moves one cell in a grid of rows by columns, wrapping around: across moves through the
	/// cells in reading order, vertically stays in the column.
	/// </summary>
	internal static int NavigateGrid(int index, int rows, int columns, bool vertical, bool forward)
	{
		int count = rows * columns;
		if (count <= 0)
		{
			return index;
		}
		if (!vertical)
		{
			return forward ? (index + 1) % count : (index - 1 + count) % count;
		}
		int row = index / columns;
		int column = index % columns;
		row = forward ? (row + 1) % rows : (row - 1 + rows) % rows;
		return row * columns + column;
	}

	internal static bool StopsEqual(List<FillFormat2.GradientStop> stops, List<FillFormat2.GradientStop> other)
	{
		if (stops == null || other == null)
		{
			return stops == other;
		}
		if (stops.Count != other.Count)
		{
			return false;
		}
		for (int i = 0; i < stops.Count; i++)
		{
			if (!object.Equals(stops[i], other[i]))
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Page setup

	/// <summary>
	/// The page setup that prints the printable: a worksheet's, the worksheet's of a range, a
	/// chart's or a chart sheet's, and the active worksheet's of a workbook.
	/// </summary>
	internal static IPageSetup GetPageSetup(IPrintable printable)
	{
		IWorksheet worksheet = printable as IWorksheet;
		if (worksheet != null)
		{
			return worksheet.PageSetup;
		}
		IRange range = printable as IRange;
		if (range != null)
		{
			return range.Worksheet.PageSetup;
		}
		IChart chart = printable as IChart;
		if (chart != null)
		{
			return chart.PageSetup;
		}
		IChartSheet chartSheet = printable as IChartSheet;
		if (chartSheet != null)
		{
			return chartSheet.Chart.PageSetup;
		}
		IWorkbook workbook = printable as IWorkbook;
		if (workbook != null && workbook.ActiveWorksheet != null)
		{
			return workbook.ActiveWorksheet.PageSetup;
		}
		return null;
	}

	#endregion

	#region Windows and dialogs

	/// <summary>
	/// Shows a dialog modally over the window that the context resolves for ownerWindow.
	/// </summary>
	internal static DialogResult ShowModal(WorkbookSetContext context, object ownerWindow, Form dialog)
	{
		IWin32Window owner = null;
		if (context != null)
		{
			owner = context.GetDataStoreHolder().GetOwnerWindow(ownerWindow) as IWin32Window;
		}
		else
		{
			owner = ownerWindow as IWin32Window;
		}
		if (owner == null)
		{
			return dialog.ShowDialog();
		}
		return dialog.ShowDialog(owner);
	}

	/// <summary>
	/// Shows a modeless window over the window the context resolves for owner, or brings it to
	/// the front when it is already shown.
	/// </summary>
	internal static void NavigateWindow(WorkbookSetContext context, object owner, Form form, DialogArgs args)
	{
		if (form.Visible)
		{
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.WindowState = FormWindowState.Normal;
			}
			form.Activate();
			return;
		}
		IWin32Window ownerWindow = context.GetDataStoreHolder().GetOwnerWindow(owner) as IWin32Window;
		if (ownerWindow == null)
		{
			form.Show();
		}
		else
		{
			form.Show(ownerWindow);
		}
	}

	/// <summary>
	/// Moves a window whose restored bounds lie on no screen back onto the primary screen.
	/// </summary>
	internal static void OnWindowLoad(object sender, EventArgs e)
	{
		Form form = sender as Form;
		if (form != null && !IsOnScreen(form.Bounds))
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			form.Location = new Point(area.X + Math.Max(0, (area.Width - form.Width) / 2), area.Y + Math.Max(0, (area.Height - form.Height) / 2));
		}
	}

	/// <summary>
	/// A closed window saves its settings and no longer receives the context's events.
	/// </summary>
	internal static void OnWindowClosed(WorkbookSetContext context, object sender, FormClosedEventArgs e)
	{
		IWindowBounds window = sender as IWindowBounds;
		if (context != null && window != null)
		{
			window.SaveSettings();
			context.GetExplorers().Unregister(window);
		}
	}

	/// <summary>
	/// Hands the activation back to the window that owned the closed one.
	/// </summary>
	internal static void ReleaseWindow(Form form)
	{
		Form owner = form.Owner;
		if (owner != null && !owner.IsDisposed && owner.Visible)
		{
			owner.Activate();
		}
	}

	/// <summary>
	/// Grows a window to at least the given size.
	/// </summary>
	internal static void SetSize(Form form, Size minimumSize)
	{
		Size size = new Size(Math.Max(form.Width, minimumSize.Width), Math.Max(form.Height, minimumSize.Height));
		if (size != form.Size)
		{
			form.Size = size;
		}
	}

	/// <summary>
	/// Restores a window's saved placement. An empty size gives defaultSize, a location that lies
	/// on no screen is left to the window, and a saved minimized state restores as normal.
	/// </summary>
	internal static void RestoreWindowPlacement(Form form, Point location, Size size, Size defaultSize, FormWindowState state)
	{
		if (size.Width <= 0 || size.Height <= 0)
		{
			size = defaultSize;
		}
		if (IsOnScreen(new Rectangle(location, size)))
		{
			form.StartPosition = FormStartPosition.Manual;
			form.Location = location;
		}
		form.Size = size;
		form.WindowState = state == FormWindowState.Minimized ? FormWindowState.Normal : state;
	}

	private static bool IsOnScreen(Rectangle bounds)
	{
		foreach (Screen screen in Screen.AllScreens)
		{
			if (screen.WorkingArea.IntersectsWith(bounds))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Asks for a workbook to open; null when the user cancels.
	/// </summary>
	internal static string ShowOpenFileDialog()
	{
		using (OpenFileDialog dialog = new OpenFileDialog())
		{
			dialog.Filter = CommonHelpers.OpenFileFilter;
			dialog.FilterIndex = 2;
			dialog.CheckFileExists = true;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				return dialog.FileName;
			}
			return null;
		}
	}

	/// <summary>
	/// Asks where to save a workbook. The filter starts at the workbook's format, the tag rides on
	/// the dialog, and fileOk runs when the user confirms a name.
	/// </summary>
	internal static DialogResult ShowSaveFileDialog(CancelEventHandler fileOk, string name, FileFormat fileFormat, object tag)
	{
		using (SaveFileDialog dialog = new SaveFileDialog())
		{
			dialog.Filter = CommonHelpers.SaveFileFilter;
			dialog.FilterIndex = CommonHelpers.ToFormatCode(fileFormat);
			dialog.FileName = CommonHelpers.StripWorkbookExtension(name);
			dialog.AddExtension = true;
			dialog.OverwritePrompt = true;
			dialog.Tag = tag;
			dialog.FileOk += fileOk;
			return dialog.ShowDialog();
		}
	}

	#endregion
}
