/// <summary>
/// Receives a press of the back button.
/// </summary>
public interface IBackButtonHandler
{
    void OnBackButtonPressed();
}
