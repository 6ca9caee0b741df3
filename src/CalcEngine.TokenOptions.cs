using System;

internal sealed partial class CalcEngine : CalcBase
{
	/// <summary>
	/// In the compact form a reference operator is written without its memory-function header and
	/// length. Off unless set.
	/// </summary>
	internal struct TokenOptions
	{
		internal bool Compact;

		internal bool IsCompact()
		{
			return Compact;
		}
	}

	internal struct PositionCounter
	{
		private int position;

		internal int GetPosition()
		{
			return position;
		}

		internal void SetPosition(int value)
		{
			position = value;
		}

		internal void Restore(int value)
		{
			position = value;
		}

		internal void Reset()
		{
			position = 0;
		}

		internal void MoveNext()
		{
			position++;
		}
	}
}
