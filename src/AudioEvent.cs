using UnityEngine;

public class AudioEvent : MonoBehaviour
{

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {

    }

    /// <summary>
    /// returns all clips to preload
    /// </summary>
    public virtual string[] GetAssociatedClips(bool state = true)
    {
        // Ignores state and always returns associatedClips; subclasses such as AudioEventBoolean
        // choose a clip set by state.
        return associatedClips;
    }

    public string audioEventName;

    [AssetPath.Attribute(typeof(AudioClip))]
    public string[] associatedClips;

    [Range(0.0f, 1.0f)]
    public float volume = 1.0f;

    /// <summary>
    /// unload from memory after play?
    /// </summary>
    public bool unloadAfterPlay = false;
}
