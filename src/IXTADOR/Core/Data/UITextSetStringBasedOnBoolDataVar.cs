/*
 * Sets the text and, if chosen, the colour of a sibling TextMeshPro or legacy UI Text from a bool
 * data var, picking StringForTrue or StringForFalse and ColorForTrue or ColorForFalse. The
 * component is found on Awake, and values are applied on Awake or on enable. OnEnable subscribes
 * to changes and OnDisable unsubscribes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXTADOR.Core.Data {

	public class UITextSetStringBasedOnBoolDataVar : UIDataTableGetBase {
		public bool SetValueOnAwake;
		public bool SetValueOnEnable;
		public bool ListenForChangesOnDataVar = true;
		public bool ChangeTextOnValueChanged;
		public string StringForTrue;
		public string StringForFalse;
		public bool ChangeColorOnValueChanged;
		public Color ColorForTrue;
		public Color ColorForFalse;
		
		private static System.Type TMPTextType = typeof(TextMeshProUGUI);
		private static System.Type UnityUITextType = typeof(Text);

		private object Target;
		private System.Type Type;

		private DataVar<bool> dataVar;

		private void Awake() {
			GetTargetComponentFromSiblings();
			if (SetValueOnAwake) {
				SetTargetProperties(GetVar());
			}
		}

		private void OnEnable() {
			if (SetValueOnEnable) {
				SetTargetProperties(GetVar());
			}

			// dataVar is fetched only through GetVar, so listening starts only after
			// SetValueOnAwake or SetValueOnEnable has run a lookup.
			if(ListenForChangesOnDataVar && dataVar != null) {
				dataVar.OnChanged += OnDataVarValueChanged;
			}
		}

		private void OnDisable() {
			if (ListenForChangesOnDataVar && dataVar != null) {
				dataVar.OnChanged -= OnDataVarValueChanged;
			}
		}

		private void OnDataVarValueChanged(DataVar<bool> dv) {
			SetTargetProperties(dv.Value);
		}

		private void SetTargetProperties(bool paramValue) {
			// With neither text component found, nothing is set.
			if (Target == null)
				return;

			string targetString = paramValue ? StringForTrue : StringForFalse;
			Color targetColor = paramValue ? ColorForTrue : ColorForFalse;
			
			// Type holds the exact component type found, so each branch casts only the component
			// it matched.
			if (Type == TMPTextType) {
				Debug.Log("Setting TMPText to: " + targetString);
				TextMeshProUGUI tmpText = (TextMeshProUGUI)Target;

				if (ChangeTextOnValueChanged) {
					tmpText.text = targetString;
				}

				if (ChangeColorOnValueChanged) {
					tmpText.color = targetColor;
				}
			}

			if (Type == UnityUITextType) {
				Text uiText = (Text)Target;

				if (ChangeTextOnValueChanged) {
					uiText.text = targetString;
				}

				if (ChangeColorOnValueChanged) {
					uiText.color = targetColor;
				}
			}
		}

		private void GetTargetComponentFromSiblings() {
			// TextMeshPro is checked first, so it wins when both components are present. Target is
			// compared as a Component: the editor hands back a placeholder for a missing one that
			// only Unity's comparison sees as null.
			Target = GetComponent<TextMeshProUGUI>();

			if ((Component)Target != null) {
				Type = TMPTextType;
				return;
			}

			Target = GetComponent<UnityEngine.UI.Text>();

			if ((Component)Target != null) {
				Type = UnityUITextType;
				return;
			}
		}

		protected void GetDataVar() {
			// Looked up once and cached, preferring refTable over the global table.
			if(dataVar == null && !string.IsNullOrEmpty(refId)) {
				DataTable table = DataManager.Instance.gameGlobals;
				if(table != null || refTable != null) {
					if(refTable != null) {
						dataVar = refTable.GetBool(new DVarId(refId));
					} else {
						dataVar = table.GetBool(new DVarId(refId));	
					}
				}
			}
		}

		/// <summary>
		/// With no data var the value reads as false, so StringForFalse is shown.
		/// </summary>
		protected bool GetVar() {
			GetDataVar();
			if(dataVar != null) {
				return dataVar.Value;
			}
			return false;
		}
	}
}
