/// <summary>
/// A panel transition whose fade-out takes its own time.
/// </summary>
public class PanelFadeOutTransition : PanelTransitionController
{
    public float fadeOutTimeInSeconds = 0.5f;

    protected override float TransitionTime(bool show)
    {
        return show ? transitionTimeInSeconds : fadeOutTimeInSeconds;
    }
}
