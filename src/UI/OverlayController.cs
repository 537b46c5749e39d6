/// <summary>
/// An overlay pushed by MenuManager; its flags set up the shared dimmer behind it.
/// </summary>
public class OverlayController : UIView
{
    public bool NoDimmer = false;
    public bool DimmerVisible = true;
    public bool DimmerPopOverlay = false;
}
