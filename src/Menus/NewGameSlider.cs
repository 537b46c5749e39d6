using IXTADOR.Core.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The piece-count slider of the new-game overlay. Its value is the number of pieces per side;
/// the stored piece count (PUZZLE_SIZE) is its square.
/// </summary>
[RequireComponent(typeof(Slider))]
public class NewGameSlider : MonoBehaviour
{
	private void Awake()
	{
		GetComponent<Slider>().onValueChanged.AddListener(OnValueChanged);
	}

	private void OnEnable()
	{
		SyncState();
	}

	/// <summary>
	/// Puts the slider where the stored piece count is.
	/// </summary>
	public void SyncState()
	{
		int pieces = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE).Value;
		GetComponent<Slider>().value = Mathf.Round(Mathf.Sqrt(pieces));
	}

	private void OnValueChanged(float piecesPerSide)
	{
		int side = Mathf.RoundToInt(piecesPerSide);
		DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE).Value = side * side;
	}
}
