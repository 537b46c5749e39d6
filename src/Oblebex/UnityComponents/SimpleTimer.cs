/*
 * Counts time while Active, optionally mirrors it into a UI Text as a countdown or stopwatch, and
 * runs Action once when Interval is reached. After firing, it deactivates and pins ElapsedTime to
 * Interval. An Interval of 0 never fires, which gives a stopwatch. StopTimer pauses without
 * clearing, and ResetTimer clears without stopping.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblebex.UnityComponents
{
	public class SimpleTimer : MonoBehaviour
	{
		[Tooltip ("Whether or not the timer is running")]
		public bool Active;

		[Tooltip ("The time at which Action() will be called.\nIf Interval is 0, the Timer will not stop until told to (useful for stopwatches)")]
		public float Interval;

		[Tooltip ("UI.Text element to update with the current time.")]
		public Text Text;

		[Tooltip ("How the timer should render text if Text is specified")]
		public TimerTextMode TextMode;

		[Tooltip ("What format the timer should render text in if Text is specified")]
		public TimeStringFormat TextFormat;

		[Tooltip ("The action to take when the time is up")]
		public TimerAction Action;

		public float ElapsedTime { get; private set; }

		private void Start ()
		{

		}

		public float SecondsPrecision = 0.001f;

		public void StartTimer ()
		{
			Active = true;

			if (Text != null)
			{
				UpdateText ();
			}
		}

		public void StopTimer ()
		{
			Active = false;
		}

		public void ResetTimer ()
		{
			ElapsedTime = 0;

			if (Text != null)
			{
				UpdateText ();
			}
		}
	
		private void Update ()
		{
			if (Active)
			{
				ElapsedTime += Time.deltaTime;

				// Firing also counts a near-hit within SecondsPrecision, as judged by GeneralUtil,
				// so a frame landing just short of Interval still triggers.
				bool approxInterval = GeneralUtil.IsApproximatelyEqual (ElapsedTime, Interval, SecondsPrecision);
				bool timeToFire = approxInterval || ElapsedTime >= Interval;
				// With a null Action the timer keeps running past Interval instead of stopping.
				if (Interval != 0 && timeToFire && Action != null)
				{
					Action ();

					Active = false;

					// Pinning to Interval keeps a countdown at 0 and a stopwatch at exactly
					// Interval after overshoot, e.g. 5.03 becomes 5.
					ElapsedTime = Interval;
				}

				if (Text != null)
				{
					UpdateText ();
				}
			}
		}

		private void UpdateText ()
		{
			float time = 0;
			switch (TextMode)
			{
				case TimerTextMode.Countdown:
					{
						float timeRemaining = Interval - ElapsedTime;
						// Clamped so a countdown never shows negative time.
						time = timeRemaining < 0 ? 0 : timeRemaining;
						break;
					}

				case TimerTextMode.Stopwatch:
					time = ElapsedTime;
					break;
			}

			Text.text = TimeUtil.TimeToString (time, TextFormat);
		}
	}
}
