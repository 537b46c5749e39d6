/*
 * Backs a two-button dialog overlay. Callers set the title, body and button texts and may assign
 * confirm and cancel actions. Either button first pops the overlay through the menu manager and
 * then runs its action if one is set, so the action runs after PopOverlay has been called.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Jigsaw.UI;

public class YesNoDialogController : OverlayController
{
    public TextMeshProUGUI TitleTMPro;
    public TextMeshProUGUI BodyTMPro;
    public TextMeshProUGUI CancelButtonTMPro;
    public TextMeshProUGUI ConfirmButtonTMPro;
    
    public Action ConfirmAction;
    public Action CancelAction;

    public void SetTitleText(string text)
    {
        TitleTMPro.text = text;
    }

    public void SetBodyText(string text)
    {
        BodyTMPro.text = text;
    }

    public void SetCancelButtonText(string text)
    {
        CancelButtonTMPro.text = text;
    }

    public void SetConfirmButtonText(string text)
    {
        ConfirmButtonTMPro.text = text;
    }

    /// <summary>
    /// Virtual so a subclass can hand extra state to its own confirm callback.
    /// </summary>
    public virtual void PerformConfirmAction()
    {
        this.CloseDialog();
        
        if (this.ConfirmAction != null)
        {
            this.ConfirmAction();
        }
    }

    public void PerformCancelAction()
    {
        CloseDialog();
        
        if (this.CancelAction != null)
        {
            this.CancelAction();
        }
    }

    protected void CloseDialog()
    {
        JigsawMenuManager.Instance.PopOverlay();
    }
}
