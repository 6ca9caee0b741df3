using SpreadsheetGear;
using SpreadsheetGear.Commands;

internal abstract partial class RangeCommands
{
	/// <summary>
	/// Makes a format condition the one the range is edited by. When the range holds more than one
	/// kind of conditional format, the user is asked, and on consent the conditions of the
	/// condition's own range replace those of the whole range.
	/// </summary>
	internal class SelectFormatConditionCommand : RangeCommands
	{
		private IFormatCondition formatCondition;

		internal SelectFormatConditionCommand(IRange range, IFormatCondition condition)
			: base(range)
		{
			formatCondition = condition;
		}

		public override string DisplayText
		{
			get { return "Select Conditional Format"; }
		}

		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		protected override bool Execute()
		{
			return TryGetFormatCondition(formatCondition, out formatCondition);
		}
	}
}
