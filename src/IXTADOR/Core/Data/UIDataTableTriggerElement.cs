/*
 * Shows a GameObject when a bool DataVar turns true, then clears the flag, so each true value
 * shows the object once. Start hides m_pUIObjRef, or uses this object when none is assigned.
 * Update reads the var every frame, resolving it lazily from refTable or gameGlobals. When the
 * value is true, Update writes false back and activates the object. Nothing here deactivates the
 * object again.
 */
using IXTADOR.Core.Data;
using UnityEngine;

namespace IXTADOR.Core.Data
{
    public class UIDataTableTriggerElement : MonoBehaviour
    {
        public GameObject m_pUIObjRef;
        public string refId;
        public DataTable refTable;

        private DataVar<bool> dataVar;

        void Start()
        {
            // This object itself is not hidden: Unity does not call Update on inactive objects, so
            // hiding it would stop the check.
            if (m_pUIObjRef == null)
                m_pUIObjRef = gameObject;
            else
                m_pUIObjRef.SetActive(false);
        }

        private void GetDataVar()
        {
            if (this.dataVar == null && !string.IsNullOrEmpty(this.refId))
            {
                DataTable dataTable = DataManager.Instance.gameGlobals;
                // An assigned refTable takes priority over gameGlobals.
                if (dataTable != null || this.refTable != null)
                {
                    if (this.refTable != null)
                    {
                        this.dataVar = this.refTable.GetBool(new DVarId(this.refId), false);
                    }
                    else
                    {
                        this.dataVar = dataTable.GetBool(new DVarId(this.refId), false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without writing when the var cannot be resolved.
        /// </summary>
        private bool SetVar(bool val)
        {
            this.GetDataVar();
            if (this.dataVar != null)
            {
                this.dataVar.Value = val;
                return true;
            }
            return false;
        }

        private bool GetVar(bool bDefault)
        {
            this.GetDataVar();
            if (this.dataVar != null)
            {
                return this.dataVar.Value;
            }
            return bDefault;
        }

        void Update()
        {
            bool bShow = false;
            bShow = GetVar(bShow);
            if (bShow)
            {
                // The flag is cleared right after it reads true, so the next frame sees false.
                dataVar.Set(false, false);
                if(m_pUIObjRef != null)
                    m_pUIObjRef.SetActive(bShow);
            }
        }
    }
}
