/*
 * Steps an int DataVar toward a second, target int DataVar a little at a time. Update resolves
 * both vars lazily, from their assigned tables or else DataManager's gameGlobals, and while the
 * two differ it starts AwardTickOnce. The bAwarding flag keeps only one step running at a time.
 * Each step waits tickTime, moves the value one unit toward the target, then may add a
 * power-of-ten chunk, so large gaps close in fewer steps. Only dataVar is written; the target is
 * only read.
 */
using IXTADOR.Core.Data;
using UnityEngine;

namespace IXTADOR.Core.Data
{
    public class UIDataTableTargetInt : MonoBehaviour
    {
        public string refId;
        public DataTable refTable;

        public string refIdTarget;
        public DataTable refTableTarget;

        protected DataVar<int> dataVar = null;
        protected DataVar<int> dataVarTarget = null;

        public float tickTime;

        /// <summary>
        /// Holds target minus current value and is recomputed after every write.
        /// </summary>
        private int delta;
        private bool bAwarding = false;


        protected virtual void Start()
        {
            // Resolution happens in Update instead, so tables that are not yet ready at Start are
            // picked up later.
            return;
        }

        protected void GetDataVar()
        {
            // Once found, the var is cached. With an empty refId it is never looked up.
            if (this.dataVar == null && !string.IsNullOrEmpty(this.refId))
            {
                DataTable dataTable = DataManager.Instance.gameGlobals;
                if (dataTable != null || this.refTable != null)
                {
                    // An assigned refTable takes priority over gameGlobals.
                    if (this.refTable != null)
                    {
                        this.dataVar = this.refTable.GetInt(new DVarId(this.refId), false);
                    }
                    else
                    {
                        this.dataVar = dataTable.GetInt(new DVarId(this.refId), false);
                    }
                }
            }
        }

        protected void GetDataVarTarget()
        {
            if (this.dataVarTarget == null && !string.IsNullOrEmpty(this.refIdTarget))
            {
                DataTable dataTable = DataManager.Instance.gameGlobals;
                if (dataTable != null || this.refTableTarget != null)
                {
                    if (this.refTableTarget != null)
                    {
                        this.dataVarTarget = this.refTableTarget.GetInt(new DVarId(this.refIdTarget), false);
                    }
                    else
                    {
                        this.dataVarTarget = dataTable.GetInt(new DVarId(this.refIdTarget), false);
                    }
                }
            }
        }

        protected int GetVar()
        {
            this.GetDataVar();
            if (this.dataVar != null)
            {
                return this.dataVar.Value;
            }
            // Returns -1 when the var cannot be resolved, which cannot be told apart from a stored
            // -1.
            return -1;
        }

        protected virtual void Update()
        {
            // A frame that resolves the vars starts no step; the comparison begins on the next
            // frame.
            if (this.dataVar != null && this.dataVarTarget != null)
            {
                this.delta = this.dataVarTarget.Value - this.dataVar.Value;
                if (!this.bAwarding && this.delta != 0)
                {
                    this.StartCoroutine(this.AwardTickOnce());
                }
            }
            else
            {
                if (this.dataVar == null)
                {
                    this.GetDataVar();
                }
                if (this.dataVarTarget == null)
                {
                    this.GetDataVarTarget();
                }
            }
        }

        private System.Collections.IEnumerator AwardTickOnce()
        {
            this.bAwarding = true;
            yield return new WaitForSeconds(this.tickTime);
            // delta is read after the wait, so the direction follows the target as it is then.
            int sign = (Mathf.Sign(this.delta) > 0f ? 1 : -1);
            this.AdjustIntUnconditional(sign);
            // Tries tens, then hundreds, then thousands, stopping at the first that returns true.
            // With delta 347, one unit leaves 346, then 46/10 = 4 adds 10, so one step moves 11.
            if (!this.AdjustIntConditional(10 * sign))
            {
                if (!this.AdjustIntConditional(100 * sign))
                {
                    this.AdjustIntConditional(1000 * sign);
                }
            }
            this.bAwarding = false;
            yield return null;
        }

        private bool AdjustIntUnconditional(int sign)
        {
            if (this.delta != 0)
            {
                this.dataVar.Value += sign;
                this.delta = this.dataVarTarget.Value - this.dataVar.Value;
                return true;
            }
            return false;
        }

        private bool AdjustIntConditional(int div)
        {
            // This is delta modulo div*10, keeping delta's sign. With delta 346 and div 10 it
            // gives 46. With delta -346 and div -10 it gives -46, and -46 / -10 = 4.
            int remainder = this.delta - this.delta / (div * 10) * (div * 10);
            if (remainder / div > 1)
            {
                this.dataVar.Value += div;
                this.delta = this.dataVarTarget.Value - this.dataVar.Value;
                return true;
            }
            // With exactly one chunk, the method adds it but returns false, so the next larger
            // size is tried. With delta 15 it adds 10, and the hundreds check on 5 adds nothing.
            if (remainder / div == 1)
            {
                this.dataVar.Value += div;
                this.delta = this.dataVarTarget.Value - this.dataVar.Value;
            }
            return false;
        }
    }
}
