using TMPro;
using UnityEngine;

/// <summary>
/// The attribution panel of the new-game overlay: who made the picture.
/// </summary>
public class AttributionController : MonoBehaviour
{
	public TextMeshProUGUI AuthorText;

	public void SetMetaData(Puzzle puzzle)
	{
		AuthorText.text = puzzle.Author;
	}
}
