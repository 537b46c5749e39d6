namespace Oblebex.UnityComponents
{
	/// <summary>
	/// What a SimpleTimer's text shows: the time left or the time run.
	/// </summary>
	public enum TimerTextMode
	{
		Countdown,
		Stopwatch
	}

	public delegate void TimerAction();
}
