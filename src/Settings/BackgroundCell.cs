using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the background picker: the preview, its border, the check mark of the chosen one and
/// the lock of a premium colour. The index is the background's value in BACKGROUND_INDEX.
/// </summary>
public class BackgroundCell : MonoBehaviour
{
    public Image bgPreview;
    public Image border;
    public Image checkmark;
    public Image imageLock;

    private int backgroundIndex;

    public void SetBackgroundIndex(int index)
    {
        backgroundIndex = index;
    }

    public int GetBackgroundIndex()
    {
        return backgroundIndex;
    }
}
