/// <summary>
/// Supplies int.MaxValue minus 0x400 as the limit through ICountable.GetLimit.
/// </summary>
internal struct StringEntry : ICountable
{
	#region Public Methods

	int ICountable.GetLimit()
	{
		return int.MaxValue - 0x400;
	}

	#endregion
}
