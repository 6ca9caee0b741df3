/*
 * Drives a WorkbookView's cursor and two timers. The 50 ms timer is enabled by CompleteDrag and
 * disabled by DetachCurrent, and both calls reset the version to 0. OnAttach disposes and nulls
 * both timers, after which every timer step is skipped.
 */
using System.Windows.Forms;
using SpreadsheetGear.Windows.Forms;

internal class TimedCursorMode : SheetInputHandler
{
	private System.Windows.Forms.Timer timer_0;

	private System.Windows.Forms.Timer timer_1;

	internal TimedCursorMode(IApplicationWindow window) : base(window)
	{
		timer_0 = new System.Windows.Forms.Timer();
		timer_0.Interval = 50;
		timer_0.Tick += this.OnChildChanged;
		timer_1 = new System.Windows.Forms.Timer();
		timer_1.Interval = 250;
		timer_1.Tick += this.OnHostDetached;
	}

	internal override void ApplyCommand(CursorKind value)
	{
		Cursor cursor = ControlHelper.GetCursor(value);
		// Skipping the assignment when the cursor is already set avoids resetting it on every
		// call.
		if (cursor != null && cursor != this.GetWorkbookView().Cursor)
		{
			this.GetWorkbookView().Cursor = cursor;
		}
	}

	internal override void OnAttach()
	{
		if (timer_0 != null)
		{
			timer_0.Enabled = false;
			timer_0.Dispose();
			timer_0 = null;
		}
		if (timer_1 != null)
		{
			timer_1.Enabled = false;
			timer_1.Dispose();
			timer_1 = null;
		}
	}

	internal override void RefreshLayout()
	{
		if (timer_1 != null)
		{
			if (!timer_1.Enabled)
			{
				timer_1.Enabled = true;
			}
			// Stop then Start restarts the 250 ms countdown, so calls at 0 and 200 ms give one
			// tick at 450 ms.
			timer_1.Stop();
			timer_1.Start();
		}
	}

	internal override void CompleteDrag()
	{
		this.SetVersion(0);
		if (timer_0 != null)
		{
			timer_0.Enabled = true;
		}
	}

	internal override void DetachCurrent()
	{
		if (timer_0 != null)
		{
			timer_0.Enabled = false;
		}
		this.SetVersion(0);
	}

	internal override void ResetPending()
	{
		if (timer_1 != null)
		{
			timer_1.Enabled = false;
		}
	}

	private WorkbookView GetWorkbookView()
	{
		// The cast throws if the host is not a WorkbookView.
		return (WorkbookView)this.Host();
	}
}
