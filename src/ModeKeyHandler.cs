/*
 * Minimal key handler: Tab and Enter stay marked true with no action, page and function keys go to
 * the base handlers, other keys are marked false, mouse moves are ignored and key-up is always
 * marked true.
 */
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

internal abstract class ModeKeyHandler : WorkbookCommandHandler
{
	internal ModeKeyHandler(KeyHandlerBase handler)
		: base(handler)
	{
	}

	internal override void ProcessKey(OptionsState args)
	{
		args.WriteTertiary(true);
		switch (args.ReadMode())
		{
		case Key.Tab:
		case Key.Enter:
			break;
		case Key.PageUp:
		case Key.PageDown:
			args.WriteTertiary(TryHandlePageKey(args));
			break;
		case Key.F2:
		case Key.F3:
		case Key.F6:
		case Key.F9:
		case Key.F12:
			args.WriteTertiary(TryHandleFunctionKey(args));
			break;
		default:
			args.WriteTertiary(false);
			break;
		}
	}

	internal override void ProcessMouseMove(TextState state)
	{
	}

	internal override void ProcessKeyUp(OptionsState args)
	{
		args.WriteTertiary(true);
	}
}
