/*
 * Keeps groups of formatting dialog controls in step with a formatting source and turns user edits
 * into commands. Each subclass receives its source through SetSource, which calls Apply. Apply
 * holds the owner's lock, runs ApplyCore to push the source's values into the controls, then runs
 * OnRefresh to enable or disable them. Control events go through ApplySender, which holds the lock
 * and runs ApplySenderCore to build and execute a command for the changed control. If that command
 * fails, the subclasses re-run Apply. The shared applying, updating, validating and event flags
 * stop values pushed into controls from coming back as commands, and stop a reload from
 * interrupting validation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Binds a group of dialog controls to the formatting of the current selection and
/// turns user edits into commands.
/// </summary>
internal abstract class ValidatedControlBinder
{
	#region Private Fields
	/// <summary>
	/// Container whose Enabled state each subclass's OnRefresh sets. It may be null, and every
	/// OnRefresh checks for that before using it.
	/// </summary>
	private Control boundControl;
	/// <summary>
	/// May be null when the two-argument constructor is used. It is handed to every text and slider
	/// binding that this instance creates.
	/// </summary>
	private ErrorProvider errorProvider;
	private WorkbookSetContext owner;
	/// <summary>
	/// True only while Apply runs. ApplySender checks it, so change events raised by ApplyCore
	/// writing into controls do not turn into commands.
	/// </summary>
	private bool isApplying;
	/// <summary>
	/// True while a control's Validating event is handled. Apply returns at once while it is set,
	/// so a panel refresh triggered by the lock release cannot overwrite the text being validated.
	/// </summary>
	private bool isValidating;
	/// <summary>
	/// True while ApplySender runs. NumberFormatBinder reads it to skip re-selecting a category
	/// when Apply is re-entered after a failed command.
	/// </summary>
	private bool isUpdating;
	/// <summary>
	/// Set only by OnControlEvent, the handler wired into the text and slider bindings. It tells
	/// code running under ApplySender that the edit came from one of those bindings.
	/// </summary>
	private bool isHandlingEvent;
	/// <summary>
	/// Set by ExecuteCommand when Execute returns false, and cleared at the end of Apply. It
	/// therefore only lasts until the reload that follows a failed command, which AlignmentBinder
	/// uses to force its controls back to the source values.
	/// </summary>
	private bool commandFailed;
	#endregion

	#region Constructors
	internal ValidatedControlBinder(WorkbookSetContext owner, Control boundControl)
	{
		this.boundControl = boundControl;
		this.owner = owner;
	}

	internal ValidatedControlBinder(WorkbookSetContext owner, Control boundControl, ErrorProvider errorProvider)
		: this(owner, boundControl)
	{
		this.errorProvider = errorProvider;
	}
	#endregion

	#region Properties
	/// <summary>
	/// Resolved again on each read through the owner's command manager, so it follows whatever
	/// validator is currently active.
	/// </summary>
	internal SelectionState Validator
	{
		get { return Commands.ActiveValidator; }
	}

	internal SpreadsheetGear.Commands.CommandManager Commands
	{
		get { return Owner.GetCommandManager(); }
	}

	internal bool CommandFailed
	{
		get { return commandFailed; }
	}

	internal bool IsUpdating
	{
		get { return isUpdating; }
	}

	internal bool IsHandlingEvent
	{
		get { return isHandlingEvent; }
	}

	internal bool IsApplying
	{
		get { return isApplying; }
	}

	internal Control BoundControl
	{
		get { return boundControl; }
	}

	internal WorkbookSetContext Owner
	{
		get { return owner; }
	}

	internal bool IsValidating
	{
		get { return isValidating; }
	}

	internal SpreadsheetGear.IWorkbook Workbook
	{
		// Every call goes through Validator and the owner, so the result can change as the active
		// workbook changes. It may be null, and the binders check for null before resolving
		// colours.
		get { return Validator.Workbook; }
	}

	/// <summary>
	/// Null when there is no workbook or the workbook is not a Workbook2. Callers pass it on to the
	/// colour pickers and NumberFormats.
	/// </summary>
	internal Workbook2 ActiveSheet
	{
		get { return Workbook as Workbook2; }
	}

	internal SpreadsheetGear.IColors Colors
	{
		get { return Validator.WorkbookColors; }
	}
	#endregion

	#region Methods
	internal void OnValueChanged(object sender, ChangeEventArgs e)
	{
	}

	/// <summary>
	/// The same control is passed as both arguments. Validation is routed to OnValidating and edits
	/// to OnControlEvent, so text edits follow the same command path as list and check box changes.
	/// </summary>
	internal TextBoxBinding CreateTextBinder(Control control, bool trackChanges)
	{
		return new TextBoxBinding(Owner, errorProvider, control, control, new System.ComponentModel.CancelEventHandler(OnValidating), new ActionHandler(OnControlEvent), trackChanges);
	}

	/// <summary>
	/// Value changes go to OnValueChanged, which does nothing. Committed edits reach ApplySender
	/// through OnControlEvent, and the input is constrained to the minimum to maximum range.
	/// </summary>
	internal NumericInput CreateSliderBinder(Control control, Tone tone, double minimum, double maximum)
	{
		return new NumericInput(Owner, errorProvider, control, control, new ChangeHandler(OnValueChanged), new ActionHandler(OnControlEvent), tone, minimum, maximum);
	}

	internal virtual void OnDropDown(object sender, EventArgs e)
	{
		// The 320 limit and the null item list are passed on to ControlHelper. FontBinder
		// overrides this to size its font list from the font names.
		ControlHelper.AdjustDropDownWidth(sender as ComboBox, null, 320);
	}

	internal virtual void OnRefresh()
	{
	}

	/// <summary>
	/// The result is stored as well as returned, so a later Apply in the same ApplySender call can
	/// see that the command was rejected.
	/// </summary>
	internal bool ExecuteCommand(SpreadsheetGear.Commands.Command command)
	{
		bool executed = Commands.Execute(command);
		commandFailed = !executed;
		return executed;
	}

	/// <summary>
	/// Only combo boxes are configured. For any other list control the requested item count is
	/// ignored and no drop-down handler is attached.
	/// </summary>
	internal void ConfigureListControl(ListControl listControl, int maxDropDownItems)
	{
		ComboBox comboBox = listControl as ComboBox;
		if (comboBox != null)
		{
			comboBox.MaxDropDownItems = maxDropDownItems;
			comboBox.DropDown += new EventHandler(OnDropDown);
		}
	}

	/// <summary>
	/// Returns before any work while validation is running. Exceptions from ApplyCore or OnRefresh
	/// are shown through the owner instead of escaping into the WinForms event that triggered the
	/// reload.
	/// </summary>
	internal void Apply()
	{
		if (IsValidating)
			return;
		isApplying = true;
		BeginLock();
		try
		{
			ApplyCore();
			OnRefresh();
		}
		catch (Exception ex)
		{
			Owner.ShowException(ex);
		}
		finally
		{
			// These flags are reset in finally so they do not stay set after an exception.
			// Clearing commandFailed here limits the forced reload to this single Apply.
			isApplying = false;
			commandFailed = false;
			EndLock();
		}
	}

	internal virtual void ApplyCore()
	{
	}

	/// <summary>
	/// Ignores events raised while Apply is pushing values, because they reflect the source rather
	/// than the user. When ApplySenderCore calls Apply after a failed command, Apply still runs,
	/// because isApplying is false at that point.
	/// </summary>
	internal void ApplySender(object sender)
	{
		if (IsApplying)
			return;
		isUpdating = true;
		BeginLock();
		try
		{
			ApplySenderCore(sender);
			OnRefresh();
		}
		catch (Exception ex)
		{
			Owner.ShowException(ex);
		}
		finally
		{
			isUpdating = false;
			// EndLock is always paired with the BeginLock above, even when ApplySenderCore throws.
			EndLock();
		}
	}

	internal virtual void ApplySenderCore(object sender)
	{
	}

	/// <summary>
	/// Bindings call this instead of ApplySender directly. The isHandlingEvent mark lets
	/// NumberFormatBinder.SelectCategory run during the update, so a typed format moves the
	/// category selection to match.
	/// </summary>
	internal void OnControlEvent(object sender, EventArgs e)
	{
		isHandlingEvent = true;
		try
		{
			ApplySender(sender);
		}
		finally
		{
			isHandlingEvent = false;
		}
	}

	/// <summary>
	/// Holds the owner's lock for the duration of Validate. The flag is raised before the lock, so
	/// any Apply triggered meanwhile returns early.
	/// </summary>
	internal void OnValidating(object sender, System.ComponentModel.CancelEventArgs e)
	{
		isValidating = true;
		BeginLock();
		try
		{
			// A false result from Validate cancels the focus change and keeps the user in the
			// control. If Validate throws, Cancel is left unchanged and the exception is shown.
			e.Cancel = !Validate(sender);
		}
		catch (Exception ex)
		{
			Owner.ShowException(ex);
		}
		finally
		{
			// The release refreshes the panels, and Apply must still see the validation running.
			EndLock();
			isValidating = false;
		}
	}

	/// <summary>
	/// Accepts every input by default. NumberFormatBinder overrides it to check the format text.
	/// </summary>
	internal virtual bool Validate(object sender)
	{
		return true;
	}

	private void BeginLock()
	{
		Owner.AcquireLock();
	}

	private void EndLock()
	{
		Owner.ReleaseLock5();
	}
	#endregion

	#region Class AlignmentBinder
	/// <summary>
	/// Binds the horizontal and vertical alignment lists, two option check boxes, four orientation
	/// radio buttons and an orientation number box to an alignment source. Each user change becomes
	/// a command that sets a single attribute.
	/// </summary>
	internal class AlignmentBinder : ValidatedControlBinder
	{
		private AlignmentFormatting.AlignmentSource source;
		private ListControl horizontalList;
		private ListControl verticalList;
		private CheckBox firstOptionCheckBox;
		private CheckBox secondOptionCheckBox;
		private RadioButton horizontalTextRadio;
		private RadioButton rotateUpRadio;
		private RadioButton rotateDownRadio;
		private RadioButton stackedTextRadio;
		private NumericUpDown orientationUpDown;
		private NumericInput orientationInput;
		/// <summary>
		/// The last values written to the controls, each paired with a flag saying whether it was
		/// defined. ApplyCore compares against these and rewrites the controls only when something
		/// differs or a command has just failed.
		/// </summary>
		private SpreadsheetGear.HAlign lastHorizontal;
		private bool lastHorizontalDefined;
		private SpreadsheetGear.VAlign lastVertical;
		private bool lastVerticalDefined;
		private bool lastWrapText;
		private bool lastWrapTextDefined;
		private bool lastMergeCells;
		private bool lastMergeCellsDefined;
		private int lastOrientation;
		private bool lastOrientationDefined;

		internal AlignmentBinder(WorkbookSetContext owner, Control boundControl, ErrorProvider errorProvider, ListControl horizontalList, ListControl verticalList, RadioButton horizontalTextRadio, RadioButton rotateUpRadio, RadioButton rotateDownRadio, RadioButton stackedTextRadio, NumericUpDown orientationUpDown, CheckBox firstOptionCheckBox, CheckBox secondOptionCheckBox)
			: base(owner, boundControl, errorProvider)
		{
			this.horizontalList = horizontalList;
			this.verticalList = verticalList;
			this.firstOptionCheckBox = firstOptionCheckBox;
			this.secondOptionCheckBox = secondOptionCheckBox;
			this.horizontalTextRadio = horizontalTextRadio;
			this.rotateUpRadio = rotateUpRadio;
			this.rotateDownRadio = rotateDownRadio;
			this.stackedTextRadio = stackedTextRadio;
			this.orientationUpDown = orientationUpDown;
			ConfigureListControl(this.horizontalList, 8);
			ConfigureListControl(this.verticalList, 8);
			// Events are wired after ConfigureListControl. Values set into the lists later reach
			// ApplySender, which ignores them while Apply runs.
			this.horizontalList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.verticalList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.firstOptionCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
			this.secondOptionCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
			this.horizontalTextRadio.CheckedChanged += new EventHandler(OnRadioCheckedChanged);
			this.rotateUpRadio.CheckedChanged += new EventHandler(OnRadioCheckedChanged);
			this.rotateDownRadio.CheckedChanged += new EventHandler(OnRadioCheckedChanged);
			this.stackedTextRadio.CheckedChanged += new EventHandler(OnRadioCheckedChanged);
			// The number box is limited to -90 through 90. Its edits reach ApplySenderCore through
			// OnControlEvent with orientationUpDown as the sender.
			orientationInput = CreateSliderBinder(orientationUpDown, Tone.Five, -90d, 90d);
		}

		internal override void OnRefresh()
		{
			if (BoundControl != null)
				BoundControl.Enabled = source.IsEnabled();
		}

		/// <summary>
		/// Assigning a new source reloads the controls at once. There is no separate refresh call.
		/// </summary>
		internal void SetSource(AlignmentFormatting.AlignmentSource source)
		{
			this.source = source;
			Apply();
		}

		internal override void ApplyCore()
		{
			// The option lists are rebuilt on every Apply, before the change check, so they follow
			// the source even when the values have not changed.
			SpreadsheetGear.HAlign[] horizontalOptions = source.GetHorizontalOptions();
			ControlHelper.SetItems(horizontalList, ControlHelper.GetHAlignNames(horizontalOptions));
			SpreadsheetGear.VAlign[] verticalOptions = source.GetVerticalOptions();
			ControlHelper.SetItems(verticalList, ControlHelper.GetVAlignNames(verticalOptions));

			SpreadsheetGear.HAlign horizontal;
			bool horizontalDefined;
			SpreadsheetGear.VAlign vertical;
			bool verticalDefined, wrapText, wrapTextDefined, mergeCells, mergeCellsDefined;
			int orientation;
			bool orientationDefined;
			// When the source is not formatted, fixed defaults are shown as defined values:
			// centred both ways, no wrap, no merge and orientation 0.
			if (source.IsFormatted())
			{
				horizontal = source.GetHorizontalAlignment();
				horizontalDefined = source.IsHorizontalAlignmentDefined();
				vertical = source.GetVerticalAlignment();
				verticalDefined = source.IsVerticalAlignmentDefined();
				wrapText = source.GetWrapText();
				wrapTextDefined = source.IsWrapTextDefined();
				mergeCells = source.GetMergeCells();
				mergeCellsDefined = source.IsMergeCellsDefined();
				orientation = source.GetOrientation();
				orientationDefined = source.IsOrientationDefined();
			}
			else
			{
				horizontal = SpreadsheetGear.HAlign.Center;
				horizontalDefined = true;
				vertical = SpreadsheetGear.VAlign.Center;
				verticalDefined = true;
				wrapText = false;
				wrapTextDefined = true;
				mergeCells = false;
				mergeCellsDefined = true;
				orientation = 0;
				orientationDefined = true;
			}

			// CommandFailed forces a rewrite. After a rejected command the cached values still
			// match the source, but the controls show the user's rejected choice and must be put
			// back.
			if (CommandFailed || lastHorizontal != horizontal || lastHorizontalDefined != horizontalDefined || lastVertical != vertical || lastVerticalDefined != verticalDefined || lastWrapText != wrapText || lastWrapTextDefined != wrapTextDefined || lastMergeCells != mergeCells || lastMergeCellsDefined != mergeCellsDefined || lastOrientation != orientation || lastOrientationDefined != orientationDefined)
			{
				lastHorizontal = horizontal;
				lastHorizontalDefined = horizontalDefined;
				lastVertical = vertical;
				lastVerticalDefined = verticalDefined;
				lastWrapText = wrapText;
				lastWrapTextDefined = wrapTextDefined;
				lastMergeCells = mergeCells;
				lastMergeCellsDefined = mergeCellsDefined;
				lastOrientation = orientation;
				lastOrientationDefined = orientationDefined;
				ControlHelper.SetListValue(horizontalList, ControlHelper.GetHAlignName(horizontal), horizontalDefined);
				ControlHelper.SetListValue(verticalList, ControlHelper.GetVAlignName(vertical), verticalDefined);
				ControlHelper.SetCheckBox(firstOptionCheckBox, wrapText, wrapTextDefined, true);
				ControlHelper.SetCheckBox(secondOptionCheckBox, mergeCells, mergeCellsDefined, true);
				ControlHelper.SetRadioState(horizontalTextRadio, orientation == 0, orientationDefined);
				ControlHelper.SetRadioState(rotateUpRadio, orientation == 90, orientationDefined);
				ControlHelper.SetRadioState(rotateDownRadio, orientation == -90, orientationDefined);
				// Orientation 255 checks only the stacked radio. Any other value outside 0, 90 and
				// -90, such as 45, leaves all four radios unchecked while the number box shows 45.
				ControlHelper.SetRadioState(stackedTextRadio, orientation == 255, orientationDefined);
				string orientationText = "";
				// An undefined orientation, or int.MinValue, leaves the box empty. A value of 255
				// is shown as 0, so the box stays within its -90 to 90 range.
				if (orientationDefined && orientation != int.MinValue)
				{
					if (orientation == 255)
						orientation = 0;
					orientationText = orientation.ToString();
				}
				orientationInput.SetText(orientationText);
				// The box is re-validated after its text is set, so any error state from an
				// earlier invalid entry is recomputed for the loaded value.
				orientationInput.ValidateInput();
			}
		}

		/// <summary>
		/// Unformatted sources produce no command. Otherwise only the attribute that belongs to the
		/// sender is written to the state, so the command changes that one setting.
		/// </summary>
		internal override void ApplySenderCore(object sender)
		{
			if (source.IsFormatted())
			{
				SpreadsheetGear.Commands.Command command;
				AlignmentFormatting.AlignmentState state;
				source.CreateCommand(out command, out state);
				if (sender == horizontalList)
					state.SetHorizontalAlignment(ControlHelper.ParseHAlign(horizontalList.Text));
				else if (sender == verticalList)
					state.SetVerticalAlignment(ControlHelper.ParseVAlign(verticalList.Text));
				else if (sender == firstOptionCheckBox)
					state.SetWrapText(firstOptionCheckBox.Checked);
				else if (sender == secondOptionCheckBox)
					state.SetMergeCells(secondOptionCheckBox.Checked);
				else if (sender == horizontalTextRadio)
					state.SetOrientation(0);
				else if (sender == rotateUpRadio)
					state.SetOrientation(90);
				else if (sender == rotateDownRadio)
					state.SetOrientation(-90);
				else if (sender == stackedTextRadio)
					state.SetOrientation(255);
				else if (sender == orientationUpDown)
					state.SetOrientation(orientationInput.GetParsedInteger());
				// If the command is rejected, Apply re-reads the source. CommandFailed is true at
				// that point, so the controls are forced back to the stored values.
				if (!ExecuteCommand(command))
					Apply();
			}
		}

		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		private void OnCheckStateChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		/// <summary>
		/// Checking one radio also raises CheckedChanged on the radio being unchecked. Only the
		/// newly checked one is passed on, so one click issues one command.
		/// </summary>
		private void OnRadioCheckedChanged(object sender, EventArgs e)
		{
			if (((RadioButton)sender).Checked)
				ApplySender(sender);
		}
	}
	#endregion

	#region Class BorderBinder
	/// <summary>
	/// Binds a line style picker and a colour picker to a border source for a chosen set of edges.
	/// The pickers show a value only when every selected edge agrees on it.
	/// </summary>
	internal class BorderBinder : ValidatedControlBinder
	{
		private BorderFormatting.BorderSource source;
		/// <summary>
		/// Scratch state shared by ApplyCore and ApplySenderCore. It holds the loaded style and
		/// colour and whether each was the same on every selected edge.
		/// </summary>
		private BorderState state;
		private BorderStylePicker lineStylePicker;
		private ColorSwatchControl colorPicker;
		/// <summary>
		/// The edges chosen by the caller, before any inside edges the source lacks are removed. It
		/// starts as All.
		/// </summary>
		private BorderEdges edges;

		internal BorderBinder(WorkbookSetContext owner, Control boundControl, BorderStylePicker lineStylePicker, ColorSwatchControl colorPicker)
			: base(owner, boundControl)
		{
			state = new BorderState();
			this.lineStylePicker = lineStylePicker;
			this.lineStylePicker.AddSelectionChanged(new EventHandler(OnPickerChanged));
			this.colorPicker = colorPicker;
			// Until the first load, the colour picker shows the palette's default fore colour.
			this.colorPicker.SetColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultForeColor));
			this.colorPicker.SetUseShade(false);
			this.colorPicker.SetUseOutline(true);
			this.colorPicker.AddSelectionChanged(new EventHandler(OnPickerChanged));
			edges = BorderEdges.All;
		}

		internal override void OnRefresh()
		{
			if (BoundControl != null)
				BoundControl.Enabled = source.IsEnabled();
		}

		internal void SetSource(BorderFormatting.BorderSource source, BorderEdges edges)
		{
			this.source = source;
			this.edges = edges;
			// The colour picker is pointed at the current workbook before Apply, so colours
			// resolve against it during the reload.
			colorPicker.SetSelection(ActiveSheet, true);
			Apply();
		}

		internal override void ApplyCore()
		{
			// A source that does not apply loads with no edges. Both uniform flags then end false
			// and both pickers are reset.
			if (source.IsApplicable())
			{
				SpreadsheetGear.IBorders borders = source.GetBorders();
				// Only edges that exist in the source are read. For example, All with no inside
				// horizontal border reads the outer four edges and inside vertical.
				BorderEdges selectedEdges = GetEdges(true);
				state.LoadBorders(borders, selectedEdges);
			}
			else
			{
				state.LoadBorders(null, BorderEdges.None);
			}

			if (state.colorUniform)
			{
				// A uniform but empty colour is shown as Automatic rather than as no selection.
				if (state.color.IsEmpty())
					colorPicker.SetSelectedStyle(ColorValue2.Automatic);
				else
					colorPicker.SetSelectedStyle(state.color);
			}
			else
			{
				colorPicker.ResetSelection();
			}

			if (state.lineStyleUniform)
				lineStylePicker.SetBorderStyle(state.style);
			else
				lineStylePicker.ResetSelection();

			RefreshPickers();
		}

		/// <summary>
		/// Reads both pickers, then marks whichever one was used as uniform. Only properties that
		/// are uniform are written to the command, so a property whose edges disagree is left
		/// unchanged.
		/// </summary>
		internal override void ApplySenderCore(object sender)
		{
			if (source.IsApplicable())
			{
				state.color = colorPicker.GetSelectedStyle();
				state.style = lineStylePicker.GetBorderStyle();
				if (sender == colorPicker)
				{
					state.colorUniform = true;
					// Choosing a colour while every edge has no line also sets the style to Thin,
					// so the chosen colour has a visible line to appear on.
					if (state.lineStyleUniform && state.style == BorderStyle3.None)
						state.style = BorderStyle3.Thin;
				}
				else if (sender == lineStylePicker)
				{
					state.lineStyleUniform = true;
				}

				SpreadsheetGear.Commands.Command command;
				BorderFormatting.BorderState borderState;
				source.CreateCommand(out command, out borderState);
				// The edge set is filtered to the edges available in the source, so the command
				// never addresses an inside edge that the source lacks.
				borderState.SetEdges(GetEdges(true));
				if (state.colorUniform)
					borderState.SetColor(state.color);
				if (state.lineStyleUniform)
				{
					borderState.SetLineStyle(BorderEdge.ToLineStyle(state.style));
					borderState.SetWeight(BorderEdge.ToWeight(state.style));
				}
				if (!ExecuteCommand(command))
					Apply();
			}
		}

		private void OnPickerChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		/// <summary>
		/// Tints the line style samples with the chosen colour resolved against the workbook. When
		/// there is no workbook, or the colour is empty or transparent, the default fore colour is
		/// used.
		/// </summary>
		private void RefreshPickers()
		{
			SpreadsheetGear.Color lineColor = Workbook != null ? colorPicker.GetSelectedStyle().ToColor(ActiveSheet, true) : SpreadsheetGear.Colors.Transparent;
			if (lineColor.IsEmptyOrTransparent)
				lineColor = ColorPalette.DefaultForeColor;
			lineStylePicker.SetLineColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(lineColor));

			bool enabled = source.IsEnabled();
			// Uses the unfiltered edge set. When the caller asked only for inside edges that the
			// source does not have, both pickers are disabled even if the source itself is
			// enabled.
			BorderEdges currentEdges = GetEdges(false);
			if (currentEdges != BorderEdges.All)
			{
				if (currentEdges == BorderEdges.Inside)
				{
					if (!source.HasInsideHorizontal() && !source.HasInsideVertical())
						enabled = false;
				}
				else if (currentEdges == BorderEdges.InsideVertical)
				{
					if (!source.HasInsideVertical())
						enabled = false;
				}
				else if (currentEdges == BorderEdges.InsideHorizontal && !source.HasInsideHorizontal())
				{
					enabled = false;
				}
			}
			colorPicker.Enabled = enabled;
			lineStylePicker.Enabled = enabled;
		}

		/// <summary>
		/// With removeUnavailable set, inside horizontal or inside vertical is cleared when the
		/// source lacks it. Otherwise the caller's set is returned as is.
		/// </summary>
		private BorderEdges GetEdges(bool removeUnavailable)
		{
			BorderEdges result = edges;
			if (removeUnavailable)
			{
				if (!source.HasInsideHorizontal())
					result &= ~BorderEdges.InsideHorizontal;
				if (!source.HasInsideVertical())
					result &= ~BorderEdges.InsideVertical;
			}
			return result;
		}

		/// <summary>
		/// Folds the borders of several edges into one style and one colour, each with a flag
		/// saying whether all the edges agreed.
		/// </summary>
		private class BorderState
		{
			internal BorderStyle3 style;
			internal ColorValue2 color;
			internal bool colorUniform;
			internal bool lineStyleUniform;
			private bool isFirst;

			internal void LoadBorders(SpreadsheetGear.IBorders borders, BorderEdges edges)
			{
				color = ColorValue2.Automatic;
				style = BorderStyle3.None;
				// Both flags start true only when at least one edge is selected. With no edges, no
				// border is read, so a null collection is not indexed.
				colorUniform = lineStyleUniform = edges != BorderEdges.None;
				isFirst = true;
				if ((edges & BorderEdges.Left) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.EdgeLeft]);
				if ((edges & BorderEdges.Top) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.EdgeTop]);
				if ((edges & BorderEdges.Bottom) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.EdgeBottom]);
				if ((edges & BorderEdges.Right) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.EdgeRight]);
				if ((edges & BorderEdges.InsideVertical) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.InsideVertical]);
				if ((edges & BorderEdges.InsideHorizontal) != 0)
					LoadBorder(borders[SpreadsheetGear.BordersIndex.InsideHorizontal]);
			}

			private void LoadBorder(SpreadsheetGear.IBorder border)
			{
				LoadStyle((IBorderStyle)border);
			}

			/// <summary>
			/// The first edge sets the values, and each later edge can only clear a flag. For
			/// example, thin black on the left and thin red on top leaves the style uniform and the
			/// colour not uniform. Once a flag is cleared, the later edges store Automatic or None.
			/// </summary>
			private void LoadStyle(IBorderStyle border)
			{
				if (colorUniform)
				{
					ColorValue2 borderColor = border.GetColor();
					// An edge whose colour is undefined ends uniformity, even when it is the first
					// edge.
					colorUniform = border.ColorDefined;
					if (!isFirst && colorUniform)
						colorUniform = ColorValue2.AreEqual(color, borderColor);
					color = borderColor;
				}
				else
				{
					color = ColorValue2.Automatic;
				}

				if (lineStyleUniform)
				{
					BorderStyle3 borderStyle = BorderEdge.FromLineStyle(border.LineStyle, border.Weight);
					// Style and weight must both be defined for the edge to count as uniform. The
					// combined style is computed from the two together.
					lineStyleUniform = border.LineStyleDefined && border.WeightDefined;
					if (!isFirst && lineStyleUniform)
						lineStyleUniform = style == borderStyle;
					style = borderStyle;
				}
				else
				{
					style = BorderStyle3.None;
				}
				isFirst = false;
			}
		}
	}
	#endregion

	#region Class FontBinder
	/// <summary>
	/// Binds the font name, style, size and underline lists, a colour drop-down and a strikethrough
	/// check box to a font target. Each user change becomes a command that sets the matching font
	/// attribute.
	/// </summary>
	internal class FontBinder : ValidatedControlBinder
	{
		private FontFormatCommands.FontFormatTarget source;
		private Label fontNameLabel;
		private Label fontSizeLabel;
		private ListControl fontNameList;
		private ListControl fontStyleList;
		private ListControl fontSizeList;
		private ListControl underlineList;
		private ColorDropDownControl colorPicker;
		private CheckBox strikethroughCheckBox;
		private CheckBox secondEffectCheckBox;
		private CheckBox thirdEffectCheckBox;
		/// <summary>
		/// The last values written to the controls, compared in ApplyCore so that unchanged values
		/// do not reset the controls.
		/// </summary>
		private string lastName;
		private bool lastNameDefined;
		private double lastSize;
		private bool lastSizeDefined;
		private bool lastBold;
		private bool lastBoldDefined;
		private bool lastItalic;
		private bool lastItalicDefined;
		private SpreadsheetGear.UnderlineStyle lastUnderline;
		private bool lastUnderlineDefined;
		private ColorValue2 lastColor;
		private bool lastColorDefined;
		private bool lastStrikethrough;
		private bool lastStrikethroughDefined;

		internal FontBinder(WorkbookSetContext owner, Control boundControl, Label fontNameLabel, Label fontSizeLabel, ListControl fontNameList, ListControl fontStyleList, ListControl fontSizeList, ListControl underlineList, ColorDropDownControl colorPicker, CheckBox strikethroughCheckBox, CheckBox secondEffectCheckBox, CheckBox thirdEffectCheckBox)
			: base(owner, boundControl)
		{
			this.fontNameLabel = fontNameLabel;
			this.fontSizeLabel = fontSizeLabel;
			this.fontNameList = fontNameList;
			this.fontStyleList = fontStyleList;
			this.fontSizeList = fontSizeList;
			this.underlineList = underlineList;
			this.colorPicker = colorPicker;
			this.strikethroughCheckBox = strikethroughCheckBox;
			this.secondEffectCheckBox = secondEffectCheckBox;
			this.thirdEffectCheckBox = thirdEffectCheckBox;
			// Data sources and item counts are set before the change handlers are attached, so
			// filling the lists does not issue commands.
			ControlHelper.SetDataSource(this.fontNameList, ControlHelper.FontNames);
			ConfigureListControl(this.fontNameList, 12);
			ControlHelper.SetDataSource(this.fontStyleList, ControlHelper.FontStyles);
			ConfigureListControl(this.fontStyleList, ControlHelper.FontStyles.Count);
			ControlHelper.SetDataSource(this.fontSizeList, ControlHelper.FontSizes);
			ConfigureListControl(this.fontSizeList, 8);
			ConfigureListControl(this.underlineList, 8);
			this.colorPicker.SetDrawColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultFontColor));
			this.colorPicker.SetUseShade(false);
			this.fontNameList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.fontStyleList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.fontSizeList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.underlineList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.colorPicker.AddSelectionChanged(new EventHandler(OnColorChanged));
			this.strikethroughCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
			this.secondEffectCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
			this.thirdEffectCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
		}

		internal override void OnRefresh()
		{
			if (BoundControl != null)
			{
				// Name and size controls are enabled only while the whole group is enabled. Name
				// follows SupportsFontStyle and size follows SupportsFontEffects.
				BoundControl.Enabled = source.CanSetFont;
				if (BoundControl.Enabled)
				{
					fontNameLabel.Enabled = source.SupportsFontStyle;
					fontNameList.Enabled = source.SupportsFontStyle;
					fontSizeLabel.Enabled = source.SupportsFontEffects;
					fontSizeList.Enabled = source.SupportsFontEffects;
				}
			}
		}

		internal void SetSource(FontFormatCommands.FontFormatTarget source)
		{
			this.source = source;
			colorPicker.SetSelection(ActiveSheet, true);
			Apply();
		}

		internal override void ApplyCore()
		{
			// The underline choices are rebuilt on every Apply, before the change check.
			SpreadsheetGear.UnderlineStyle[] underlineStyles = source.GetUnderlineStyles();
			ControlHelper.SetItems(underlineList, ControlHelper.GetUnderlineNames(underlineStyles));

			string name;
			bool nameDefined;
			double size;
			bool sizeDefined, bold, boldDefined, italic, italicDefined;
			SpreadsheetGear.UnderlineStyle underline;
			bool underlineDefined;
			ColorValue2 color;
			bool colorDefined, strikethrough, strikethroughDefined;
			if (source.HasFont)
			{
				SpreadsheetGear.IFont font = source.GetFont();
				IFontWithStyle styledFont = font as IFontWithStyle;
				// When the target lacks a capability, the related value is loaded as undefined,
				// with name null or size 0, and its list shows no value.
				if (source.SupportsFontStyle)
				{
					name = font.Name;
					nameDefined = font.NameDefined;
				}
				else
				{
					name = null;
					nameDefined = false;
				}
				if (source.SupportsFontEffects)
				{
					size = font.Size;
					sizeDefined = font.SizeDefined;
				}
				else
				{
					size = 0d;
					sizeDefined = false;
				}
				bold = font.Bold;
				boldDefined = font.BoldDefined;
				italic = font.Italic;
				italicDefined = font.ItalicDefined;
				underline = font.Underline;
				underlineDefined = font.UnderlineDefined;
				color = styledFont.ColorValue();
				colorDefined = font.ColorDefined;
				strikethrough = font.Strikethrough;
				strikethroughDefined = font.StrikethroughDefined;
			}
			else
			{
				// A target without a font shows fixed defaults, all of them defined: Calibri, size
				// 10, regular, no underline, Automatic colour and no strikethrough.
				name = "Calibri";
				nameDefined = true;
				size = 10d;
				sizeDefined = true;
				bold = false;
				boldDefined = true;
				italic = false;
				italicDefined = true;
				underline = SpreadsheetGear.UnderlineStyle.None;
				underlineDefined = true;
				color = ColorValue2.Automatic;
				colorDefined = true;
				strikethrough = false;
				strikethroughDefined = true;
			}

			if (name != lastName || nameDefined != lastNameDefined || size != lastSize || sizeDefined != lastSizeDefined || bold != lastBold || boldDefined != lastBoldDefined || italic != lastItalic || italicDefined != lastItalicDefined || underline != lastUnderline || underlineDefined != lastUnderlineDefined || ColorValue2.AreDifferent(color, lastColor) || colorDefined != lastColorDefined || strikethrough != lastStrikethrough || strikethroughDefined != lastStrikethroughDefined)
			{
				lastName = name;
				lastNameDefined = nameDefined;
				lastSize = size;
				lastSizeDefined = sizeDefined;
				lastBold = bold;
				lastBoldDefined = boldDefined;
				lastItalic = italic;
				lastItalicDefined = italicDefined;
				lastUnderline = underline;
				lastUnderlineDefined = underlineDefined;
				lastColor = color;
				lastColorDefined = colorDefined;
				lastStrikethrough = strikethrough;
				lastStrikethroughDefined = strikethroughDefined;
				ControlHelper.SetListValue(fontNameList, name, nameDefined);
				ControlHelper.SetListValue(fontSizeList, size.ToString(), sizeDefined);
				// The style list shows a value only when both bold and italic are defined, because
				// it names their combination.
				ControlHelper.SetListValue(fontStyleList, ControlHelper.GetFontStyleName(bold, italic), boldDefined & italicDefined);
				ControlHelper.SetListValue(underlineList, ControlHelper.GetUnderlineName(underline), underlineDefined);
				if (colorDefined)
					colorPicker.SetStyle(color);
				else
					colorPicker.ResetSelection();
				ControlHelper.SetCheckBox(strikethroughCheckBox, strikethrough, strikethroughDefined, true);
			}
		}

		/// <summary>
		/// Targets without a font produce no command. A font size that does not parse as a double
		/// sets no property, but the command is still executed.
		/// </summary>
		internal override void ApplySenderCore(object sender)
		{
			if (source.HasFont)
			{
				SpreadsheetGear.Commands.Command command;
				FontFormatCommands.FontFormatState state;
				source.CreateFontCommand(out command, out state);
				if (sender == fontNameList)
				{
					state.SetFontName(fontNameList.Text);
				}
				else if (sender == fontStyleList)
				{
					bool bold, italic;
					// One style entry sets both bold and italic, so choosing a style can turn
					// either one off.
					ControlHelper.ParseFontStyle(fontStyleList.Text, out bold, out italic);
					state.SetBold(bold);
					state.SetItalic(italic);
				}
				else if (sender == fontSizeList)
				{
					double size;
					if (double.TryParse(fontSizeList.Text, out size))
						state.SetFontSize(size);
				}
				else if (sender == underlineList)
				{
					state.SetUnderline(ControlHelper.ParseUnderline(underlineList.Text));
				}
				else if (sender == colorPicker)
				{
					state.SetColor(colorPicker.GetStyle());
				}
				else if (sender == strikethroughCheckBox)
				{
					state.SetStrikethrough(strikethroughCheckBox.Checked);
				}
				// On rejection the target is re-read. This class does not consult CommandFailed,
				// so the controls are rewritten only if the read values differ from the cached
				// ones.
				if (!ExecuteCommand(command))
					Apply();
			}
		}

		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		private void OnColorChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		private void OnCheckStateChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		internal override void OnDropDown(object sender, EventArgs e)
		{
			// The font name list is widened to fit the font names. Every other list uses the base
			// sizing.
			if (sender == fontNameList)
			{
				ControlHelper.AdjustDropDownWidth(fontNameList as ComboBox, ControlHelper.FontNames, 320);
				return;
			}
			base.OnDropDown(sender, e);
		}
	}
	#endregion

	#region Class FillBinder
	/// <summary>
	/// Binds the fill colour, pattern colour and pattern pickers to an interior target. It keeps
	/// per-property defined flags that decide which of the three values a command writes.
	/// </summary>
	internal class FillBinder : ValidatedControlBinder
	{
		private InteriorFormatCommands.InteriorFormatTarget source;
		private ColorSwatchControl foreColorPicker;
		private ColorSwatchControl patternColorPicker;
		private PatternPicker patternPicker;
		/// <summary>
		/// Set by ApplyCore from the source and raised by ApplySenderCore when the user touches a
		/// picker. Each one controls whether its value goes into the next command.
		/// </summary>
		private bool colorDefined;
		private bool patternColorDefined;
		private bool patternDefined;

		internal FillBinder(WorkbookSetContext owner, Control boundControl, ColorSwatchControl foreColorPicker, ColorSwatchControl patternColorPicker, PatternPicker patternPicker)
			: base(owner, boundControl)
		{
			this.foreColorPicker = foreColorPicker;
			this.patternColorPicker = patternColorPicker;
			this.patternPicker = patternPicker;
			this.foreColorPicker.SetColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultInteriorColor));
			this.patternColorPicker.SetUseShade(false);
			this.patternColorPicker.SetColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultPatternColor));
			this.foreColorPicker.AddSelectionChanged(new EventHandler(OnPickerChanged));
			this.patternColorPicker.AddSelectionChanged(new EventHandler(OnPickerChanged));
			this.patternPicker.AddSelectionChanged(new EventHandler(OnPickerChanged));
		}

		internal override void OnRefresh()
		{
			if (BoundControl != null)
				BoundControl.Enabled = source.CanSetInterior;
		}

		internal void SetSource(InteriorFormatCommands.InteriorFormatTarget source)
		{
			this.source = source;
			// The fill colour is resolved with false and the pattern colour with true.
			// RefreshPatternColors passes the same flags when it resolves the colours.
			foreColorPicker.SetSelection(ActiveSheet, false);
			patternColorPicker.SetSelection(ActiveSheet, true);
			Apply();
		}

		internal override void ApplyCore()
		{
			ColorValue2 foreColor, patternColor;
			SpreadsheetGear.Pattern pattern;
			if (source.HasInterior)
			{
				SpreadsheetGear.IInterior interior = source.GetInterior();
				colorDefined = interior.ColorDefined;
				patternColorDefined = interior.PatternColorDefined;
				patternDefined = interior.PatternDefined;
				foreColor = ((IInteriorStyle)interior).ColorSpec();
				patternColor = ((IInteriorStyle)interior).PatternColorSpec();
				pattern = interior.Pattern;
			}
			else
			{
				// With no interior, all three flags are false. All pickers are reset and later
				// commands would write nothing.
				patternDefined = false;
				patternColorDefined = false;
				colorDefined = false;
				foreColor = patternColor = ColorValue2.Empty;
				pattern = SpreadsheetGear.Pattern.None;
			}

			// A defined pattern of None means there is no fill, so the fill colour picker shows
			// empty whatever colour is stored.
			if (patternDefined && pattern == SpreadsheetGear.Pattern.None)
				foreColor = ColorValue2.Empty;

			if (colorDefined)
				foreColorPicker.SetSelectedStyle(foreColor);
			else
				foreColorPicker.ResetSelection();

			if (patternColorDefined)
			{
				// A defined but empty pattern colour is shown as Automatic.
				if (patternColor.IsEmpty())
					patternColor = ColorValue2.Automatic;
				patternColorPicker.SetSelectedStyle(patternColor);
			}
			else
			{
				patternColorPicker.ResetSelection();
			}

			if (patternDefined)
				patternPicker.set_SelectedPattern(pattern);
			else
				patternPicker.ResetSelection();

			RefreshPatternColors();
		}

		internal override void ApplySenderCore(object sender)
		{
			if (source.HasInterior)
			{
				ColorValue2 foreColor = foreColorPicker.GetSelectedStyle();
				ColorValue2 patternColor = patternColorPicker.GetSelectedStyle();
				SpreadsheetGear.Pattern pattern = patternPicker.get_SelectedPattern();
				// Choosing the empty fill colour is written as pattern None with an Automatic
				// colour. Choosing a real colour while the pattern is None switches the pattern to
				// Solid so the colour shows.
				if (sender == foreColorPicker)
				{
					colorDefined = true;
					if (foreColor.IsEmpty())
					{
						patternDefined = true;
						pattern = SpreadsheetGear.Pattern.None;
						foreColor = ColorValue2.Automatic;
					}
					else if (patternDefined && pattern == SpreadsheetGear.Pattern.None)
					{
						pattern = SpreadsheetGear.Pattern.Solid;
					}
				}
				else if (sender == patternColorPicker)
				{
					patternColorDefined = true;
				}
				else if (sender == patternPicker)
				{
					patternDefined = true;
					// Picking a pattern when the fill colour is defined but empty substitutes
					// Automatic, so the command does not carry an empty colour.
					if (colorDefined && foreColor.IsEmpty())
						foreColor = ColorValue2.Automatic;
				}

				SpreadsheetGear.Commands.Command command;
				InteriorFormatCommands.InteriorFormatState state;
				source.CreateInteriorCommand(out command, out state);
				// Only properties marked defined are written, so values that differ across the
				// selection are left alone unless the user set them.
				if (colorDefined)
					state.SetForeColor(foreColor);
				if (patternColorDefined)
					state.SetBackColor(patternColor);
				if (patternDefined)
					state.SetPattern(pattern);
				if (!ExecuteCommand(command))
					Apply();
			}
		}

		private void OnPickerChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		/// <summary>
		/// Gives the pattern swatches the current fill and pattern colours. Palette defaults are
		/// used when there is no workbook or a colour resolves to empty.
		/// </summary>
		private void RefreshPatternColors()
		{
			System.Drawing.Color foreColor = Workbook == null ? System.Drawing.Color.Empty : SpreadsheetGear.Drawing.Color.GetDrawingColor(foreColorPicker.GetSelectedStyle().ToColor(ActiveSheet, false));
			if (foreColor.IsEmpty)
				foreColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultInteriorColor);
			System.Drawing.Color patternColor = Workbook == null ? System.Drawing.Color.Empty : SpreadsheetGear.Drawing.Color.GetDrawingColor(patternColorPicker.GetSelectedStyle().ToColor(ActiveSheet, true));
			if (patternColor.IsEmpty)
				patternColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultPatternColor);

			// When the picker sits in a drop-down button, the button takes the colours and passes
			// them on, so that it repaints as well.
			if (patternPicker.HasOverlay())
			{
				PatternPickerButton dropDown = (PatternPickerButton)patternPicker.GetOverlay();
				dropDown.set_PatternBackColor(foreColor);
				dropDown.set_PatternForeColor(patternColor);
				dropDown.set_IsHighlighted(patternDefined);
				return;
			}
			patternPicker.set_PatternBackColor(foreColor);
			patternPicker.set_PatternForeColor(patternColor);
		}
	}
	#endregion

	#region Class NumberFormatBinder
	/// <summary>
	/// Binds a category list, a format list, a format text box and a linked check box to a number
	/// format source. The lists are filled from the workbook's built-in formats, grouped by section
	/// kind.
	/// </summary>
	internal class NumberFormatBinder : ValidatedControlBinder
	{
		private NumberFormatting.NumberFormatSource source;
		private ListControl categoryList;
		private ListControl formatList;
		private TextBox formatTextBox;
		private CheckBox linkedCheckBox;
		private TextBoxBinding formatTextBinding;
		/// <summary>
		/// The number of cache entries last scanned. RebuildCategories rescans only when the count
		/// changes, and it starts at 0.
		/// </summary>
		private int loadedCount;
		private string lastFormat;
		private bool lastLinked;
		private bool lastDefined;
		private List<CategoryItem> categories;

		internal NumberFormatBinder(WorkbookSetContext owner, Control boundControl, ErrorProvider errorProvider, ListControl categoryList, ListControl formatList, TextBox formatTextBox, CheckBox linkedCheckBox)
			: base(owner, boundControl, errorProvider)
		{
			this.categoryList = categoryList;
			// Assigning the data source runs CreateCategories, which sets the categories field.
			// The next line depends on that field already being set.
			this.categoryList.DataSource = CreateCategories();
			this.categoryList.DisplayMember = "Text";
			ConfigureListControl(this.categoryList, categories.Count);
			this.formatList = formatList;
			ConfigureListControl(this.formatList, 12);
			// Called after formatList is assigned and before the handlers are attached, so
			// clearing the initial selection raises no command.
			ClearSelection();
			this.categoryList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.formatList.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
			this.formatTextBox = formatTextBox;
			this.linkedCheckBox = linkedCheckBox;
			this.linkedCheckBox.CheckStateChanged += new EventHandler(OnCheckStateChanged);
			// Text edits are validated by Validate and committed through OnControlEvent. An
			// invalid format keeps focus in the box.
			formatTextBinding = CreateTextBinder(this.formatTextBox, true);
			formatTextBinding.SetCancelOnInvalid(true);
			formatTextBinding.SetErrorIconAlignment(ErrorIconAlignment.MiddleLeft);
		}

		internal override void OnRefresh()
		{
			if (BoundControl != null)
				BoundControl.Enabled = source.IsApplicable();
		}

		internal void SetSource(NumberFormatting.NumberFormatSource source)
		{
			this.source = source;
			Apply();
		}

		internal override void ApplyCore()
		{
			string format;
			bool linked, defined;
			if (source.HasNumberFormat())
			{
				source.ReadNumberFormat(out format, out linked, out defined);
			}
			else
			{
				// A source without a number format shows General, linked and defined.
				format = "General";
				linked = true;
				defined = true;
			}

			if (format != lastFormat || linked != lastLinked || defined != lastDefined)
			{
				lastFormat = format;
				lastLinked = linked;
				lastDefined = defined;
				// The lists are rebuilt before the category is chosen, so SelectCategory searches
				// formats that include any newly added cache entries.
				RebuildCategories();
				if (defined)
				{
					FormatText = format;
					SelectCategory();
				}
				else
				{
					// An undefined format clears the text and both list selections. The linked box
					// is then shown as undefined.
					FormatText = null;
					ClearSelection();
				}
				ControlHelper.SetCheckBox(linkedCheckBox, linked, defined, true);
			}
		}

		/// <summary>
		/// The category list never reaches this method, because its handler only refills the format
		/// list. Only the linked box, the format list and the text box produce commands.
		/// </summary>
		internal override void ApplySenderCore(object sender)
		{
			if (source.HasNumberFormat())
			{
				SpreadsheetGear.Commands.Command command;
				NumberFormatting.NumberFormatSettings settings;
				source.CreateCommand(out command, out settings);
				if (sender == linkedCheckBox)
					settings.SetSourceLinked(linkedCheckBox.Checked);
				else if (sender == formatList || sender == formatTextBox)
					settings.SetFormatText(FormatText);
				if (!ExecuteCommand(command))
					Apply();
			}
		}

		/// <summary>
		/// With no cache, every text is accepted. Otherwise the text must be accepted by
		/// TryAddFormat, and the result decides whether focus may leave the box.
		/// </summary>
		internal override bool Validate(object sender)
		{
			NumberFormat2.NumberFormatCache cache = NumberFormats;
			return cache == null || cache.TryAddFormat(FormatText);
		}

		private void OnCheckStateChanged(object sender, EventArgs e)
		{
			ApplySender(sender);
		}

		/// <summary>
		/// Ignored while Apply runs, because ApplyCore changes these selections in code. Picking a
		/// category only refills the format list, while picking a format copies it into the text
		/// box and applies it.
		/// </summary>
		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			if (!IsApplying)
			{
				if (sender == categoryList)
				{
					FillFormatList();
					return;
				}
				if (sender == formatList)
				{
					FormatText = formatList.Text;
					ApplySender(sender);
				}
			}
		}

		private void RebuildCategories()
		{
			NumberFormat2.NumberFormatCache cache = NumberFormats;
			// With no cache the count is 0, so no entry is read. Otherwise at least 164 indexes
			// are scanned; for example, a cache with 170 entries scans 170.
			int count = cache == null ? 0 : Math.Max(164, cache.EntryCount());
			if (count != loadedCount)
			{
				loadedCount = count;
				// Every category is emptied before the rescan, so formats are not duplicated when
				// the count grows.
				for (int i = 0; i < categories.Count; i++)
					categories[i].ClearFormats();
				for (int index = 0; index < count; index++)
				{
					// Indexes without a built-in entry return null and are skipped.
					NumberFormat2 format = cache.GetEntryIfBuiltin(index);
					if (format != null)
					{
						NumberFormat2.SectionKind kind = format.FirstKind();
						string text = format.FormatToString(false);
						if (text != null && text.Length > 0)
						{
							for (int i = 0; i < categories.Count; i++)
								categories[i].AddIfMatch(text, kind);
						}
					}
				}
			}
		}

		private NumberFormat2.NumberFormatCache NumberFormats
		{
			get
			{
				Workbook2 workbook = ActiveSheet;
				if (workbook != null)
					return workbook.GetFontCollectionState();
				return null;
			}
		}

		private void ClearSelection()
		{
			categoryList.SelectedIndex = -1;
			formatList.SelectedIndex = -1;
		}

		/// <summary>
		/// Skipped during a plain ApplySender, where the user's own list choice must stay. It runs
		/// during Apply and during events from the text binding.
		/// </summary>
		private void SelectCategory()
		{
			if (!IsUpdating || IsHandlingEvent)
			{
				int index = -1;
				CategoryItem selected = SelectedCategory;
				// The current category is kept if it already holds the format. Otherwise the
				// search starts at index 1, skipping All, so a specific category is preferred. A
				// format found in no other category leaves nothing selected.
				if (selected != null && selected.ContainsFormat(FormatText))
				{
					index = SelectedCategoryIndex;
				}
				else
				{
					for (int i = 1; i < categories.Count; i++)
					{
						if (categories[i].ContainsFormat(FormatText))
						{
							index = i;
							break;
						}
					}
				}
				categoryList.SelectedIndex = index;
				FillFormatList();
			}
		}

		private CategoryItem SelectedCategory
		{
			get { return (CategoryItem)categoryList.SelectedValue; }
		}

		private int SelectedCategoryIndex
		{
			get { return categoryList.SelectedIndex; }
		}

		private List<string> CategoryFormats
		{
			get
			{
				if (SelectedCategory == null)
					return null;
				return SelectedCategory.Formats;
			}
		}

		/// <summary>
		/// Only a ListBox is refilled. Setting Text after the items are added selects the entry
		/// that matches the current format, and BeginUpdate and EndUpdate hold back repainting
		/// while the list changes.
		/// </summary>
		private void FillFormatList()
		{
			List<string> formats = CategoryFormats;
			ListBox listBox = formatList as ListBox;
			if (listBox != null)
			{
				listBox.BeginUpdate();
				listBox.Items.Clear();
				if (formats != null)
				{
					listBox.Items.AddRange(formats.ToArray());
					listBox.Text = FormatText;
				}
				listBox.EndUpdate();
			}
		}

		/// <summary>
		/// Every assignment re-validates the text box, so selecting a format from the list also
		/// refreshes its error state.
		/// </summary>
		private string FormatText
		{
			get { return formatTextBox.Text; }
			set
			{
				formatTextBox.Text = value;
				formatTextBinding.ValidateInput();
			}
		}

		/// <summary>
		/// Builds the ten categories and stores them in the field as well as returning them. The
		/// first entry, All, uses kind None.
		/// </summary>
		private List<CategoryItem> CreateCategories()
		{
			categories = new List<CategoryItem>(10);
			categories.Add(new CategoryItem("All", NumberFormat2.SectionKind.None));
			categories.Add(new CategoryItem("General", NumberFormat2.SectionKind.Literal));
			categories.Add(new CategoryItem("Number", NumberFormat2.SectionKind.Number));
			categories.Add(new CategoryItem("Currency", NumberFormat2.SectionKind.Date));
			categories.Add(new CategoryItem("Date", NumberFormat2.SectionKind.Decimal));
			categories.Add(new CategoryItem("Time", NumberFormat2.SectionKind.Time));
			categories.Add(new CategoryItem("Percentage", NumberFormat2.SectionKind.Percent));
			categories.Add(new CategoryItem("Fraction", NumberFormat2.SectionKind.Scientific));
			categories.Add(new CategoryItem("Scientific", NumberFormat2.SectionKind.Fraction));
			categories.Add(new CategoryItem("Text", NumberFormat2.SectionKind.Text));
			return categories;
		}

		private class CategoryItem : RENNOTIA.Windows.Forms.EnumDetail<NumberFormat2.SectionKind>
		{
			private List<string> formats;

			internal CategoryItem(string text, NumberFormat2.SectionKind kind)
				: base(text, kind)
			{
				formats = new List<string>();
			}

			/// <summary>
			/// None accepts every format and Number requires an exact kind match. Any other
			/// category accepts a kind that shares at least one flag with its own value.
			/// </summary>
			internal void AddIfMatch(string format, NumberFormat2.SectionKind kind)
			{
				bool matches;
				if (Value == NumberFormat2.SectionKind.None)
					matches = true;
				else if (Value == NumberFormat2.SectionKind.Number)
					matches = kind == Value;
				else
					matches = (kind & Value) != 0;
				if (matches)
					Formats.Add(format);
			}

			internal void ClearFormats()
			{
				Formats.Clear();
			}

			internal bool ContainsFormat(string format)
			{
				return Formats.Contains(format);
			}

			internal List<string> Formats
			{
				get { return formats; }
			}
		}
	}
	#endregion
}
