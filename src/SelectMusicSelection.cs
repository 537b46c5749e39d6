/*
 * Hides the lock image on a premium music entry once the store reports premium unlocked. It checks
 * on each enable until the check succeeds, and after that the cached flag skips the check.
 */
using Jigsaw.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PrideDex.LazyLayout;

public class SelectMusicSelection : MonoBehaviour {
	public bool Premium;

	public Image PremiumLock;
	public Image PlayButton;
	public TextMeshProUGUI MusicTitle;

	private bool premiumUser;

	// Use this for initialization
	void Start() {
	}

	// Update is called once per frame
	void Update() {
	}

	void OnEnable() {
		if (Premium && premiumUser == false) {
			premiumUser = StoreManager.IsPremiumUnlocked();

			if (!premiumUser) {
				return;
			}

			PremiumLock.gameObject.SetActive(false);

			RectTransform mtrans = PremiumLock.GetComponent<RectTransform>();
		}
	}
}
