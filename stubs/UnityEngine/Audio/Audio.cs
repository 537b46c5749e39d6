// Stand-in for the Unity engine's audio clip: a name only; nothing plays.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }
}
