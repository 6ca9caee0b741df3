/// <summary>
/// Binds form controls to properties of the selected shapes: auto shape type, text and form control
/// values, placement and printing, lock flags, and size. The abstract base reads the shape range
/// and a ShapeFlags2 value from Validator, and enables the bound control only when shapes and
/// charts can be edited. Each nested binder's ApplyCore copies the selection's values into its
/// controls, falling back to blank or unchecked when nothing is selected. ApplySenderCore turns the
/// one control named by the sender into a command on the current shapes for ExecuteCommand, except
/// that edited shape text is written straight to the text frame. Some controls are filled or
/// enabled only when matching ShapeFlags2 bits are set.
/// </summary>
abstract class ShapeBinderBase : ValidatedControlBinder {
	internal ShapeBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control) : base(settings, control) {}
	internal ShapeBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ErrorProvider errorProvider) : base(settings, control, errorProvider) {}
	
	internal bool HasShapes() {
		return Validator.HasShapeSelection;
	}

	/// <summary>
	/// The returned flags tell the binders which properties the current selection supports; callers
	/// test single bits with a bitwise AND.
	/// </summary>
	internal ShapeFlags2 CurrentFlags() {
		return Validator.GetSelectionKind;
	}

	internal SpreadsheetGear.Shapes.IShapeRange CurrentShapes() {
		return Validator.ShapeSelection;
	}

	internal override void OnRefresh() {
		if (BoundControl != null) BoundControl.Enabled = Validator.CanEditShapesCharts;
	}

	internal class AutoShapeTypeBinder : ShapeBinderBase {
		ShapeTypePicker shapeTypePicker;

		internal AutoShapeTypeBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, ShapeTypePicker shapeTypePicker) : base(settings, control) {
			this.shapeTypePicker = shapeTypePicker;
			this.shapeTypePicker.AddSelectionChanged(new System.EventHandler(OnPickerValueChanged));
		}

		internal override void ApplyCore() {
			SpreadsheetGear.Shapes.AutoShapeType shapeType; bool defined;
			if (HasShapes()) {
				shapeType = CurrentShapes().AutoShapeType;
				defined = CurrentShapes().AutoShapeTypeDefined;
			} else {
				shapeType = SpreadsheetGear.Shapes.AutoShapeType.Mixed;
				defined = false;
			}
			
			// When the type is not defined, or nothing is selected, the picker is reset instead of
			// being set to Mixed.
			if (defined) {
				shapeTypePicker.SelectShapeType(shapeType);
			} else {
				shapeTypePicker.ResetSelection();
			}
		}

		internal override void ApplySenderCore(object sender) {
			if (HasShapes()) {
				ShapeRangeCommand.FormatAutoShapeCommand command = new ShapeRangeCommand.FormatAutoShapeCommand(CurrentShapes());
				if (sender == shapeTypePicker) {
					command.SetAutoShapeType(shapeTypePicker.GetSelectedShapeType());
				}
				ExecuteCommand(command);
			}
		}

		void OnPickerValueChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}
	}

	/// <summary>
	/// Edits the text of the selected shapes and the form control settings of the first shape:
	/// linked cell, list fill range, drop down lines, scroll limits and steps, and a checked value
	/// chosen through three radio buttons.
	/// </summary>
	internal class ShapeTextAndValueBinder : ShapeBinderBase {
		System.Windows.Forms.TextBox textTextBox;
		System.Windows.Forms.TextBox linkedCellTextBox;
		System.Windows.Forms.TextBox fillRangeTextBox;
		System.Windows.Forms.TextBox dropDownLinesTextBox;
		System.Windows.Forms.NumericUpDown minUpDown;
		System.Windows.Forms.NumericUpDown maxUpDown;
		System.Windows.Forms.NumericUpDown smallChangeUpDown;
		System.Windows.Forms.NumericUpDown largeChangeUpDown;
		TextBoxBinding textBinding;
		TextBoxBinding linkedCellBinding;
		TextBoxBinding fillRangeBinding;
		NumericInput dropDownLinesInput;
		NumericInput minInput;
		NumericInput maxInput;
		NumericInput smallChangeInput;
		NumericInput largeChangeInput;
		/// <summary>
		/// Holds the value buttons in the order of values 0, 1 and 2; indexes 0 to 2 are read, so
		/// the list needs at least three entries.
		/// </summary>
		System.Collections.Generic.List<System.Windows.Forms.RadioButton> styleButtons;

		internal ShapeTextAndValueBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ErrorProvider errorProvider, System.Windows.Forms.TextBox text, System.Windows.Forms.TextBox linkedCell, System.Windows.Forms.TextBox fillRange, System.Windows.Forms.TextBox dropDownLines, System.Windows.Forms.NumericUpDown min, System.Windows.Forms.NumericUpDown max, System.Windows.Forms.NumericUpDown smallChange, System.Windows.Forms.NumericUpDown largeChange, System.Collections.Generic.List<System.Windows.Forms.RadioButton> style) : base(settings, control, errorProvider) {
			textTextBox = text;
			linkedCellTextBox = linkedCell;
			fillRangeTextBox = fillRange;
			dropDownLinesTextBox = dropDownLines;
			
			textBinding = CreateTextBinder(textTextBox, true);
			linkedCellBinding = CreateTextBinder(linkedCellTextBox, true);
			fillRangeBinding = CreateTextBinder(fillRangeTextBox, true);

			dropDownLinesInput = CreateSliderBinder(dropDownLines, Tone.Five, 0.0, 30000.0);
			minUpDown = min;
			minInput = CreateSliderBinder(minUpDown, Tone.Four, 0.0, 0.0);

			maxUpDown = max;
			maxInput = CreateSliderBinder(maxUpDown, Tone.Four, 0.0, 0.0);

			smallChangeUpDown = smallChange;
			smallChangeInput = CreateSliderBinder(smallChangeUpDown, Tone.Four, 0.0, 0.0);

			largeChangeUpDown = largeChange;
			largeChangeInput = CreateSliderBinder(largeChangeUpDown, Tone.Four, 0.0, 0.0);

			styleButtons = style;

			for (int i = 0; i < style.Count; i ++) {
				styleButtons[i].CheckedChanged += new System.EventHandler(OnStyleCheckedChanged);
			}
		}

		internal override void ApplyCore() {
			// Every field starts empty and is filled only when the selection's flags include the
			// matching bit, so unsupported fields end up blank.
			string text = "", linkedCell = "", fillRange = "", dropDownLines = "", min = "", max = "", smallChange = "", largeChange = "";
			int style = 0;
			bool hasStyle = false;
			if (HasShapes()) {
				ShapeFlags2 flags = CurrentFlags();
				// Control format values come from the first shape only, even when several shapes
				// are selected.
				SpreadsheetGear.Shapes.IControlFormat format = CurrentControlFormat();
				if ((flags & ShapeFlags2.Text) != 0) {
					text = CurrentShapes().TextFrame.Characters.Text;
				}
				if ((flags & ShapeFlags2.LinkedCell) != 0) {
					linkedCell = format.LinkedCell;
				}
				if ((flags & ShapeFlags2.ListFillRange) != 0) {
					fillRange = format.ListFillRange;
				}
				if ((flags & ShapeFlags2.DropDownLines) != 0) {
					dropDownLines = System.Convert.ToString(format.DropDownLines);
				}
				if ((flags & ShapeFlags2.ScrollValues) != 0) {
					min = System.Convert.ToString(format.Min);
					max = System.Convert.ToString(format.Max);
					smallChange = System.Convert.ToString(format.SmallChange);
					// LargeChange is read only when both ScrollValues and ScrollLargeChange are
					// set; with ScrollValues alone, min, max and small change are filled but the
					// large change box is blanked.
					if ((flags & ShapeFlags2.ScrollLargeChange) != 0) {
						largeChange = System.Convert.ToString(format.LargeChange);
					}					
				}
				if ((flags & ShapeFlags2.CheckedValue) != 0) {
					// The value is cast to int, so a fractional value such as 1.5 becomes 1 before
					// a button is chosen.
					style = (int)format.Value;
					hasStyle = true;
				}
			}
			textBinding.SetText(text);
			linkedCellBinding.SetText(linkedCell);
			fillRangeBinding.SetText(fillRange);
			dropDownLinesInput.SetText(dropDownLines);
			minInput.SetText(min);
			maxInput.SetText(max);
			smallChangeInput.SetText(smallChange);
			largeChangeInput.SetText(largeChange);
			if (hasStyle) {
				switch(style) {
					case 0: {
						styleButtons[0].Checked = true;
						break;
					}
					// Value 1 and any value other than 0 or 2 both check the second button; for
					// example, a value of 5 checks styleButtons[1].
					case 1:
					default: {
						styleButtons[1].Checked = true;
						break;
					}
					case 2: {
						styleButtons[2].Checked = true;
						break;
					}
				}
			} else {
				// Without a checked value, every style button is cleared and none is left checked.
				for (int i = 0; i < styleButtons.Count; i ++) {
					styleButtons[i].Checked = false;
				}
			}
			// The error icons are cleared after all texts are set, so loaded values show no error.
			textBinding.ClearError();
			linkedCellBinding.ClearError();
			fillRangeBinding.ClearError();
			dropDownLinesInput.ClearError();
			minInput.ClearError();
			maxInput.ClearError();
			smallChangeInput.ClearError();
			largeChangeInput.ClearError();
		}

		internal override void ApplySenderCore(object sender) {
			if (HasShapes()) {
				// Text edits are written straight to the text frame of the whole shape range
				// without a command; every other control goes through one FormatControlCommand.
				if (sender == textTextBox) {
					CurrentShapes().TextFrame.Characters.Text = textBinding.GetText();
				} else {
					ShapeRangeCommand.FormatControlCommand command = new ShapeRangeCommand.FormatControlCommand(CurrentShapes());
					
					if (sender == linkedCellTextBox) {
						command.SetLinkedCell(linkedCellBinding.GetText());
					} else if (sender == fillRangeTextBox) {
						command.SetListFillRange(fillRangeBinding.GetText());
					} else if (sender == dropDownLinesTextBox) {
						// Drop down lines are parsed as an integer, while the scroll settings keep
						// their parsed value as it is.
						command.SetDropDownLines(dropDownLinesInput.GetParsedInteger());
					} else if (sender == minUpDown) {
						command.SetMin(minInput.GetParsedValue());
					} else if (sender == maxUpDown) {
						command.SetMax(maxInput.GetParsedValue());
					} else if (sender == smallChangeUpDown) {
						command.SetSmallChange(smallChangeInput.GetParsedValue());
					} else if (sender == largeChangeUpDown) {
						command.SetLargeChange(largeChangeInput.GetParsedValue());
					} else if (sender == styleButtons[0]) {
						command.SetValue(0.0);
					} else if (sender == styleButtons[1]) {
						command.SetValue(1.0);
					} else if (sender == styleButtons[2]) {
						command.SetValue(2.0);
					}
					ExecuteCommand(command);
				}
			}
		}

		/// <summary>
		/// Checks the linked cell and list fill range text by assigning it to the first shape's
		/// control format. Any exception raised while reading or assigning makes the method return
		/// false, and the main text box always passes.
		/// </summary>
		internal override bool Validate(object sender) {
			bool valid = true;
			try {
				System.Windows.Forms.TextBox textBox = sender as System.Windows.Forms.TextBox;
				string value = textBox.Text;
				if (textBox == textTextBox) {
					valid = true;
				} else if (textBox == linkedCellTextBox) {
					if (HasShapes()) {
						SpreadsheetGear.Shapes.IControlFormat format = CurrentControlFormat();
						// The value is assigned only when it differs from the current one, so an
						// unchanged entry causes no write.
						if (!string.Equals(format.LinkedCell, value)) format.LinkedCell = value;
					}
				} else if (textBox == fillRangeTextBox) {
					if (HasShapes()) {
						SpreadsheetGear.Shapes.IControlFormat format = CurrentControlFormat();
						if (!string.Equals(format.ListFillRange, value)) format.ListFillRange = value;
					}
				}
			} catch (System.Exception) {
				valid = false;
			}
			return valid;
		}

		void OnStyleCheckedChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}

		SpreadsheetGear.Shapes.IControlFormat CurrentControlFormat() {
			return FirstShape().ControlFormat;
		}

		/// <summary>
		/// Index 0 needs a non-empty shape range; callers reach this only after HasShapes returns
		/// true.
		/// </summary>
		SpreadsheetGear.Shapes.IShape FirstShape() {
			return CurrentShapes()[0];
		}
	}

	/// <summary>
	/// Maps three radio buttons to the Move, MoveAndSize and FreeFloating placements, and a check
	/// box to PrintObject.
	/// </summary>
	internal class PlacementBinder : ShapeBinderBase {
		System.Collections.Generic.List<System.Windows.Forms.RadioButton> placementButtons;
		System.Windows.Forms.CheckBox printObjectCheckBox;

		internal PlacementBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Collections.Generic.List<System.Windows.Forms.RadioButton> placement, System.Windows.Forms.CheckBox printObject) : base(settings, control) {
			placementButtons = placement;
			printObjectCheckBox = printObject;
			printObjectCheckBox.CheckStateChanged += new System.EventHandler(OnPrintObjectCheckStateChanged);

			for (int i = 0; i < placement.Count; i ++) {
				placementButtons[i].CheckedChanged += new System.EventHandler(OnPlacementCheckedChanged);
			}
		}

		internal override void ApplyCore() {
			SpreadsheetGear.Shapes.Placement placement = SpreadsheetGear.Shapes.Placement.Move;
			// With nothing selected, no placement button is checked, the MoveAndSize button is
			// disabled, and the print check box is unchecked and passed showPrintObject false.
			bool placementDefined = false, canMoveAndSize = false, printObject = false, printObjectDefined = true, showPrintObject = false;

			if (HasShapes()) {
				canMoveAndSize = (CurrentFlags() & ShapeFlags2.CanMoveAndSize) != 0;
				placement = CurrentShapes().Placement;
				placementDefined = CurrentShapes().PlacementDefined;
				// The comparison binds before the assignment, so showPrintObject receives the
				// result of the HasPrintObject bit test, and PrintObject is read only when that
				// bit is set.
				if (showPrintObject = (CurrentFlags() & ShapeFlags2.HasPrintObject) != 0) {
					printObject = CurrentShapes().PrintObject;
					printObjectDefined = CurrentShapes().PrintObjectDefined;
				}
			}

			if (placementDefined) {
				switch (placement) {
					case SpreadsheetGear.Shapes.Placement.Move:
						placementButtons[0].Checked = true;
						break;
					case SpreadsheetGear.Shapes.Placement.MoveAndSize:
					// Any placement other than Move or FreeFloating falls to the second button,
					// the same as MoveAndSize.
					default:
						placementButtons[1].Checked = true;
						break;
					case SpreadsheetGear.Shapes.Placement.FreeFloating:
						placementButtons[2].Checked = true;
						break;
				}
			} else {
				for (int i = 0; i < placementButtons.Count; i ++) {
					placementButtons[i].Checked = false;
				}
			}
			// The MoveAndSize button is enabled only when the selection's flags carry
			// CanMoveAndSize, even if that placement is the one checked.
			placementButtons[1].Enabled = canMoveAndSize;
			ControlHelper.SetCheckBox(printObjectCheckBox, printObject, printObjectDefined, showPrintObject);
		}

		internal override void ApplySenderCore(object sender) {
			if (HasShapes()) {
				// Only the sender's setting is placed on the command; a button's position in
				// placementButtons fixes which placement it sets.
				ShapeRangeCommand.FormatShapeCommand command = new ShapeRangeCommand.FormatShapeCommand(CurrentShapes());
				if (sender == placementButtons[0]) { // Move
					command.SetPlacement(SpreadsheetGear.Shapes.Placement.Move);
				} else if (sender == placementButtons[1]) { // MoveAndSize
					command.SetPlacement(SpreadsheetGear.Shapes.Placement.MoveAndSize);
				} else if (sender == placementButtons[2]) { // FreeFloating
					command.SetPlacement(SpreadsheetGear.Shapes.Placement.FreeFloating);
				} else if (sender == printObjectCheckBox) { // PrintObject
					command.SetPrintObject(printObjectCheckBox.Checked);
				}
				ExecuteCommand(command);
			}
		}

		void OnPlacementCheckedChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}

		void OnPrintObjectCheckStateChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}
	}

	/// <summary>
	/// Binds the Locked state of the selected shapes, and the LockText state of their text frame,
	/// to two check boxes.
	/// </summary>
	internal class ShapeLockBinder : ShapeBinderBase {
		System.Windows.Forms.CheckBox lockedCheckBox;
		System.Windows.Forms.CheckBox lockTextCheckBox;

		internal ShapeLockBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.CheckBox locked, System.Windows.Forms.CheckBox lockText) : base(settings, control) {
			lockedCheckBox = locked;
			lockTextCheckBox = lockText;
			lockedCheckBox.CheckStateChanged += new System.EventHandler(OnCheckStateChanged);
			lockTextCheckBox.CheckStateChanged += new System.EventHandler(OnCheckStateChanged);
		}

		internal override void ApplyCore() {
			// Both boxes default to unchecked, defined and not shown; the Protection and
			// HasLockText bits decide whether each box gets the shapes' values.
			bool locked = false, lockedDefined = true, showLocked = false, lockText = false, lockTextDefined = true, showLockText = false;
			if (HasShapes()) {
				ShapeFlags2 flags = CurrentFlags();
				
				if (showLocked = (flags & ShapeFlags2.Protection) != 0) {
					locked = CurrentShapes().Locked;
					lockedDefined = CurrentShapes().LockedDefined;
				}
				
				// As with Protection, the comparison runs first and its result is stored in
				// showLockText before the test.
				if (showLockText = (flags & ShapeFlags2.HasLockText) != 0) {
					SpreadsheetGear.Shapes.ITextFrame textFrame = CurrentShapes().TextFrame;
					lockText = textFrame.LockText;
					lockTextDefined = textFrame.LockTextDefined;
				}
			}
			ControlHelper.SetCheckBox(lockedCheckBox, locked, lockedDefined, showLocked);
			ControlHelper.SetCheckBox(lockTextCheckBox, lockText, lockTextDefined, showLockText);
		}

		internal override void ApplySenderCore(object sender) {
			if (HasShapes()) {
				ShapeRangeCommand.FormatProtectionCommand command = new ShapeRangeCommand.FormatProtectionCommand(CurrentShapes());
				if (sender == lockedCheckBox) {
					command.SetLocked(lockedCheckBox.Checked);
				} else if (sender == lockTextCheckBox) {
					command.SetLockText(lockTextCheckBox.Checked);
				}
				ExecuteCommand(command);
			}
		}

		void OnCheckStateChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}
	}

	/// <summary>
	/// Shows the width and height of the selected shapes in two numeric inputs. It converts with
	/// ControlHelper.FormatLength for display and with ControlHelper.LengthToPoints for the
	/// command.
	/// </summary>
	internal class ShapeSizeBinder : ShapeBinderBase {
		System.Windows.Forms.NumericUpDown widthUpDown;
		System.Windows.Forms.NumericUpDown heightUpDown;
		NumericInput widthInput;
		NumericInput heightInput;

		internal ShapeSizeBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ErrorProvider errorProvider, System.Windows.Forms.NumericUpDown size1, System.Windows.Forms.NumericUpDown size2) : base(settings, control, errorProvider) {
			widthUpDown = size1;
			heightUpDown = size2;
			widthInput = CreateSliderBinder(size1, Tone.Four, 0.0, 0.0);
			heightInput = CreateSliderBinder(size2, Tone.Four, 0.0, 0.0);
		}

		internal override void ApplyCore() {
			double size1;
			bool @w;
			double size2;
			bool @h;

			if (HasShapes()) {
				size1 = CurrentShapes().Width;
				@w = CurrentShapes().WidthDefined;
				size2 = CurrentShapes().Height;
				@h = CurrentShapes().HeightDefined;
			} else {
				size1 = 0.0;
				@w = false;
				size2 = 0.0;
				@h = false;
			}
		
			// A width or height that is not defined, as when nothing is selected, shows an empty
			// box rather than 0.
			if(@w) {
				widthInput.SetText(ControlHelper.FormatLength(size1));
			} else {
				widthInput.SetText("");
			}
			if(@h) {
				heightInput.SetText(ControlHelper.FormatLength(size2));
			} else {
				heightInput.SetText("");
			}
			// Errors are cleared after both texts are set, so freshly loaded values show no error
			// icon.
			widthInput.ClearError();
			heightInput.ClearError();
		}

		internal override void ApplySenderCore(object sender) {
			if(HasShapes()) {
				ShapeRangeCommand.FormatSizeCommand command = new ShapeRangeCommand.FormatSizeCommand(CurrentShapes());
				// The sender decides which dimension is set; each FormatSizeCommand gets only one
				// of width or height.
				if(sender == widthUpDown) {
					command.SetWidth(ControlHelper.LengthToPoints(widthInput.GetParsedValue()));
				}
				else if(sender == heightUpDown) {
					command.SetHeight(ControlHelper.LengthToPoints(heightInput.GetParsedValue()));
				}
				ExecuteCommand(command);
			}
		}

		void OnValueChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}
	}
}
