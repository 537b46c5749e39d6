using IXTADOR.Core.Data;
using UnityEngine;

/// <summary>
/// The play clock: counts only while started and shows the running time on the HUD while the
/// settings' game-clock row is on.
/// </summary>
public class PuzzleTimer : MonoBehaviour
{
	public TMPro.TextMeshProUGUI TimerText;

	private float timeElapsed;
	private bool running;

	public void StartTimer()
	{
		running = true;
	}

	public void StopTimer()
	{
		running = false;
	}

	public void SetTimeElapsed(float seconds)
	{
		timeElapsed = seconds;
		updateText();
	}

	public float GetTimeElapsed()
	{
		return timeElapsed;
	}

	/// <summary>
	/// Minutes and seconds, with hours in front once the first hour is over: 4:05, 1:02:03.
	/// </summary>
	public string GetTimeElapsedString()
	{
		int seconds = (int)timeElapsed;
		if (seconds >= 3600)
		{
			return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
		}
		return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}

	void Start()
	{
		TimerText.gameObject.SetActive(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SHOW_GAME_CLOCK).Value);
	}

	void Update()
	{
		if (running)
		{
			timeElapsed += Time.deltaTime;
			updateText();
		}
	}

	void updateText()
	{
		if (TimerText != null)
		{
			TimerText.text = GetTimeElapsedString();
		}
	}
}
