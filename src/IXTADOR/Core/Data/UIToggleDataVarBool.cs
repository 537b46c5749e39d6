namespace IXTADOR.Core.Data
{
	/// <summary>
	/// Flips the bool named by refId and saves, so a settings toggle holds after a restart.
	/// </summary>
	public class UIToggleDataVarBool : UIDataTableGetBase
	{
		public void ToggleValueOfDataVar()
		{
			DataTable table = refTable != null ? refTable : DataManager.Instance.gameGlobals;
			DataVar<bool> dataVar = table.GetBool(new DVarId(refId));
			dataVar.Value = !dataVar.Value;
			DataManager.Instance.Save();
		}
	}
}
