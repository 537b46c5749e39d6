/*
 * Reusable popup that fills its title, description and button labels, and routes button clicks to
 * caller-supplied actions. SetupAlert shows only the accept button, and SetupDecision shows both.
 * The popup never hides itself, so the supplied actions must close it if needed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Oblebex.UnityComponents
{
	public class SimplePopUp : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI Title;
		public TMPro.TextMeshProUGUI Description;

		public Button AcceptButton;
		public TMPro.TextMeshProUGUI AcceptButtonText;

		public Button RejectButton;
		public TMPro.TextMeshProUGUI RejectButtonText;

		[HideInInspector]
		public Action AcceptAction;
		[HideInInspector]
		public Action RejectAction;

		public void SetupAlert (string title, Action acceptAction, string description = "", string acceptText = "Ok")
		{
			AcceptButton.gameObject.SetActive (true);
			RejectButton.gameObject.SetActive (false);

			Title.text = title;
			Description.text = description;
			AcceptButtonText.text = acceptText;
			AcceptAction = acceptAction;
			// Clearing listeners first keeps repeated setups from stacking, so one click does not
			// run several callbacks.
			AcceptButton.onClick.RemoveAllListeners ();
			// The listener reads AcceptAction when clicked, so reassigning the field later changes
			// what a click does.
			AcceptButton.onClick.AddListener (delegate () {
				OnAcceptPressed ();
			});
		}

		public void SetupDecision (string title, Action acceptAction, Action rejectAction, string description = "", string acceptText = "Yes", string rejectText = "No")
		{
			AcceptButton.gameObject.SetActive (true);
			RejectButton.gameObject.SetActive (true);

			Title.text = title;
			Description.text = description;
			AcceptButtonText.text = acceptText;
			RejectButtonText.text = rejectText;
			AcceptAction = acceptAction;
			AcceptButton.onClick.RemoveAllListeners ();
			AcceptButton.onClick.AddListener (delegate () {
				OnAcceptPressed ();
			});
			RejectAction = rejectAction;
			RejectButton.onClick.RemoveAllListeners ();
			RejectButton.onClick.AddListener (delegate () {
				OnRejectPressed ();
			});
		}

		void OnAcceptPressed ()
		{
			// A null action is allowed; the button press then does nothing.
			if (AcceptAction != null)
			{
				AcceptAction ();
			}
		}

		void OnRejectPressed ()
		{
			if (RejectAction != null)
			{
				RejectAction ();
			}
		}
	}
}
