/*
 * Shows the in-task HUD for a PrincessTask: the task's instruction text, its search icon and a
 * Cancel button. Cancel opens a yes/no quit popup, pauses the task and hides itself. No restores
 * the button and unpauses the task, and Yes cancels the task. mQuitPopup holds the open popup so
 * that DisableCancelButton and CloseMenu can shut it.
 */
using UnityEngine;

public class PrincessTaskHUD : BaseMenu
{
    private PrincessTask mPrincessTask;
    private Popup mQuitPopup;

    public PrincessTaskHUD(PrincessTask task)
        : base(UIHelper.MenuPrefab.PrincessTaskHUD)
    {
        this.mPrincessTask = task;
        // Every button named "Cancel" gets the handler, and every text named "Instruction" gets
        // the task's HUD text. Other entries are left as the prefab has them.
        foreach (UIButton button in this.mPrefabSprite.mButtons)
        {
            if (button.name == "Cancel")
            {
                button.SetInputDelegate(new EZInputDelegate(this.InputDelegate_Cancel));
            }
        }
        foreach (SpriteText spriteText in this.mPrefabSprite.mSpriteText)
        {
            if (spriteText.name == "Instruction")
            {
                spriteText.Text = this.mPrincessTask.GetHUDInstructionText();
            }
        }
        // Uses the first SimpleSprite found under the prefab object as the search icon.
        SimpleSprite searchIcon = this.mPrefabSprite.mGob.GetComponentInChildren<SimpleSprite>();
        SpriteAtlasManager.SetSpriteFrame(searchIcon, SpriteAtlasManager.Atlas.Main, this.mPrincessTask.SearchIcon);
    }

    public void DisableCancelButton()
    {
        foreach (UIButton button in this.mPrefabSprite.mButtons)
        {
            if (button.name == "Cancel")
            {
                button.Hide(true);
            }
        }
        // Closing an open popup here also lifts the pause that HandleDelegateCancel set, so the
        // task is not left frozen with no popup to answer.
        if (this.mQuitPopup != null)
        {
            this.mQuitPopup.Close();
            this.mQuitPopup = null;
            this.mPrincessTask.Pause = false;
        }
    }

    private void InputDelegate_Cancel(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mPrincessTask != null)
        {
            this.HandleDelegateCancel();
        }
    }

    public void HandleDelegateCancel()
    {
        // The task stays paused until a popup callback runs, and only OnPopupQuit_No unpauses it
        // and shows Cancel again.
        this.mQuitPopup = Popup.CreateYesNo(GameText.GetString(GameText.ID.TaskQuit), new Popup.PopupDelegate(this.OnPopupQuit_Yes), new Popup.PopupDelegate(this.OnPopupQuit_No), false);
        this.Visible = true;
        UIButton cancelButton = this.mPrefabSprite.ButtonEntry("Cancel");
        cancelButton.Hide(true);
        this.mPrincessTask.Pause = true;
    }

    private void OnPopupQuit_Yes(Popup popup)
    {
        this.mPrincessTask.CancelTask();
    }

    private void OnPopupQuit_No(Popup popup)
    {
        UIButton cancelButton = this.mPrefabSprite.ButtonEntry("Cancel");
        cancelButton.Hide(false);
        this.mPrincessTask.Pause = false;
    }

    public override void CloseMenu()
    {
        // Closes a quit popup that is still open so it does not stay on screen after the HUD is
        // gone.
        if (this.mQuitPopup != null)
        {
            this.mQuitPopup.Close();
            this.mQuitPopup = null;
        }
        base.CloseMenu();
    }
}
