/*
 * Writes the inspector's Value into a string data var, found by refId in refTable or else in the
 * global table. It writes on Awake, on enable or on request.
 */
using UnityEngine;

namespace IXTADOR.Core.Data {
	public class UISetStringDataVar : UIDataTableGetBase {
		public string Value;			

		public bool SetValueOnAwake;
		public bool SetValueOnEnable;

		private DataVar<string> dataVar;
		
		private void Awake() {
			GetDataVar();
			if(SetValueOnAwake && dataVar != null) {
				dataVar.Value = Value;
			}
		}

		private void OnEnable() {
			if(SetValueOnEnable && dataVar != null) {
				dataVar.Value = Value;
			}
		}

		public void SetDataVarToStoredValue() {			
			if(dataVar != null) {
				dataVar.Value = Value;
			}
		}

		protected void GetDataVar() {
			// Looked up once and cached; an empty refId leaves dataVar null, and every setter then
			// does nothing.
			if(dataVar == null && !string.IsNullOrEmpty(refId)) {
				DataTable table = DataManager.Instance.gameGlobals;
				if(table != null || refTable != null) {
					if(refTable != null) {
						dataVar = refTable.GetString(new DVarId(refId));
					} else {
						dataVar = table.GetString(new DVarId(refId));	
					}
				}
			}
		}

		protected string GetVar() {
			GetDataVar();
			if(dataVar != null) {
				return dataVar.Value;
			}
			return null;
		}
	}
}
