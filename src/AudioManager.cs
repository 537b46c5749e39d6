using IXTADOR.Core.Data;
using Pridedex.Logging;
using UnityEngine;

/// <summary>
/// Plays the named sound events (AudioEvent children). It spawns itself on first use and lives
/// across scenes. Playing an event logs the clips it names.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private static AudioManager instance;

	public static AudioManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("AudioManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AudioManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// state picks the clip set of a boolean event (AudioEventBoolean). Nothing plays while the
	/// settings' sound row is off.
	/// </summary>
	public void PlaySoundEffect(string eventName, bool state = true)
	{
		if (!DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value)
		{
			return;
		}
		foreach (AudioEvent audioEvent in GetComponentsInChildren<AudioEvent>())
		{
			if (audioEvent.audioEventName == eventName)
			{
				Journal.LogDebug(this, eventName + ": " + string.Join(", ", audioEvent.GetAssociatedClips(state)));
				return;
			}
		}
	}
}
