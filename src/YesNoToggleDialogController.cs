/*
 * Adds a toggle to the yes/no dialog and passes its on state to a confirm action that takes a
 * bool.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Jigsaw.UI;
using System;

public class YesNoToggleDialogController : YesNoDialogController
{
    public Toggle ToggleOption;
    public TextMeshProUGUI ToggleTMPro;
    /// <summary>
    /// Hides the base ConfirmAction; only this field is called on confirm, so an action assigned
    /// through a base-type reference never runs.
    /// </summary>
    public new Action<bool> ConfirmAction;

    public override void PerformConfirmAction()
    {
        CloseDialog();

        if(ConfirmAction != null)
        {
            ConfirmAction(ToggleOption.isOn);
        }
    }

    public void SetToggleText(string text)
    {
        ToggleTMPro.text = text;
    }
}
