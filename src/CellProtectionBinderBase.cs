/// <summary>
/// Binds two check boxes to the Locked and FormulaHidden protection of the selected cell range. The
/// abstract base gets the range through Validator, and OnRefresh enables the bound control only
/// when the selection's contents can be edited. The nested binder fills both boxes from the range
/// in ApplyCore. When either box changes, it builds one RangeProtectionCommand that carries only
/// that box's value and runs it through ExecuteCommand.
/// </summary>
abstract class CellProtectionBinderBase : ValidatedControlBinder {
	internal CellProtectionBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control) : base(settings, control) {}
	internal CellProtectionBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ErrorProvider errorProvider) : base(settings, control, errorProvider) {}

	internal bool HasRange() {
		return Validator.HasSelectionRange;
	}

	internal SpreadsheetGear.IRange CurrentRange() {
		return Validator.SelectionRange;
	}

	internal override void OnRefresh() {
		if (BoundControl != null) BoundControl.Enabled = Validator.CanEditSelectionContents;
	}

	internal class CellProtectionBinder : CellProtectionBinderBase {
		System.Windows.Forms.CheckBox lockedCheckBox;
		System.Windows.Forms.CheckBox formulaHiddenCheckBox;

		internal CellProtectionBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.CheckBox locked, System.Windows.Forms.CheckBox formulaHidden) : base(settings, control) {
			lockedCheckBox = locked;
			formulaHiddenCheckBox = formulaHidden;
			lockedCheckBox.CheckStateChanged += new System.EventHandler(OnCheckStateChanged);
			formulaHiddenCheckBox.CheckStateChanged += new System.EventHandler(OnCheckStateChanged);
		}

		internal override void ApplyCore() {
			bool locked, lockedDefined, formulaHidden, formulaHiddenDefined;
			if(HasRange()) {
				locked = CurrentRange().Locked;
				lockedDefined = CurrentRange().LockedDefined;
				formulaHidden = CurrentRange().FormulaHidden;
				formulaHiddenDefined = CurrentRange().FormulaHiddenDefined;
			} else {
				locked = false;
				lockedDefined = true;
				formulaHidden = false;
				formulaHiddenDefined = true;
			}
			ControlHelper.SetCheckBox(lockedCheckBox, locked, lockedDefined, true);
			ControlHelper.SetCheckBox(formulaHiddenCheckBox, formulaHidden, formulaHiddenDefined, true);
		}

		internal override void ApplySenderCore(object sender) {
			if(HasRange()) {
				RangeCommands.RangeProtectionCommand command = new RangeCommands.RangeProtectionCommand(CurrentRange());
				// Only the property of the box that raised the event is set on the command; the
				// other protection setting is not touched.
				if (sender == lockedCheckBox) {
					command.SetLocked(lockedCheckBox.Checked);
				} else if(sender == formulaHiddenCheckBox) {
					command.SetFormulaHidden(formulaHiddenCheckBox.Checked);
				}
				ExecuteCommand(command);
			}
		}

		void OnCheckStateChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}
	}
}
