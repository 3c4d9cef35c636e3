using System;

/// <summary>
/// Event arguments for an event that passes on a new count value
/// </summary>
internal sealed class CountChangedEventArgs : EventArgs
{
	/// <summary>
	/// Readonly, so a handler cannot change the value that later handlers of the same event see.
	/// </summary>
	public readonly int NewCount;

	/// <summary>
	/// Create a new CountChangedEventArgs object with the new count value
	/// </summary>
	/// <param name="newCount">The new count value</param>
	public CountChangedEventArgs(int newCount)
	{
		NewCount = newCount;
	}
}
