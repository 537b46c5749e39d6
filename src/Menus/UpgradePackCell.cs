using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pack of the premium upgrade screen: its image, name and puzzle count (filled by
/// UpgradeController).
/// </summary>
public class UpgradePackCell : MonoBehaviour
{
	public RawImage FeaturedPack;

	public TextMeshProUGUI PackName;

	public TextMeshProUGUI NumPuzzles;

	public PuzzlePack puzzlePack;
}
