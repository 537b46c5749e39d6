using UnityEngine;

public class AudioEventBoolean : AudioEvent
{
    // Use this for initialization
    new void Start ()
    {

    }

    // Update is called once per frame
    new void Update ()
    {

    }

    /// <summary>
    /// returns all clips to preload
    /// </summary>
    public override string[] GetAssociatedClips(bool state)
    {
        // True selects associatedClips, false selects associatedClipsFalse. Calls through an
        // AudioEvent reference get the base default of true.
        return state ? associatedClips : associatedClipsFalse;
    }

    [AssetPath.Attribute(typeof(AudioClip))]
    public string[] associatedClipsFalse;
}
