/// <summary>
/// A thread-safe counter that raises an event each time it is incremented to a positive value
/// and an event each time it is decremented or set to zero or below
/// </summary>
internal sealed class Counter
{
	/// <summary>Used to lock the object while the count is being changed</summary>
	private object lockTarget = new object();
	/// <summary>The ongoing count</summary>
	private int count = 0;

	/// <summary>
	/// Creates a counter starting at zero
	/// </summary>
	public Counter()
	{
	}

	/// <summary>
	/// Creates a counter starting at the given value
	/// </summary>
	/// <param name="initialCount">The starting count</param>
	public Counter(int initialCount)
	{
		// Setting the starting count raises no events.
		count = initialCount;
	}

	/// <summary>
	/// Increments the count
	/// </summary>
	public void Increment()
	{
		int newCount;
		lock (lockTarget)
			newCount = ++count;

		// Handlers run outside the lock, so a slow handler does not hold up other threads that
		// change the count.
		if (newCount > 0 && Incremented != null)
			Incremented(this, new CountChangedEventArgs(newCount));
	}

	/// <summary>
	/// Decrements the count
	/// </summary>
	public void Decrement()
	{
		int newCount;
		lock (lockTarget)
		{
			count--;
			// Read inside the lock, so the event reports the value this call produced.
			newCount = count;
		}

		// Fires on every decrement ending at zero or below; both 1→0 and 0→-1 raise it.
		if (newCount <= 0 && ZeroReached != null)
			ZeroReached(this, new CountChangedEventArgs(newCount));
	}

	/// <summary>
	/// Count accessor method
	/// </summary>
	public int Value
	{
		get { return count; }
		set
		{
			int newCount;

			lock (lockTarget)
				newCount = count = value;

			// Setting zero or below raises ZeroReached even when the count was already there.
			if (newCount <= 0 && ZeroReached != null)
				ZeroReached(this, new CountChangedEventArgs(newCount));
		}
	}

	/// <summary>Fired when the count is decremented or set to zero or below</summary>
	public event CountChangedHandler ZeroReached;

	/// <summary>Fired when the count is incremented to a positive value</summary>
	public event CountChangedHandler Incremented;

	/// <summary>
	/// A delegate type that defines an event that passes a new count value to an event
	/// </summary>
	/// <param name="sender">The counter object that has changed</param>
	/// <param name="args">Event arguments that include the new count</param>
	public delegate void CountChangedHandler(object sender, CountChangedEventArgs args);
}
