using BGC.UI.Dialogs;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive
{
    /// <summary>
    /// The panel of a cognitive game stage. The games' items, rules and art are not part of the app, so the panel
    /// shows the stage's preparation; Done ends the stage, Quit (once confirmed) aborts the battery.
    /// </summary>
    public abstract class GamePanel : ModePanel
    {
        [SerializeField] private MenuManager menuManager = null;
        [SerializeField] private Text settingsText = null;
        [SerializeField] private Button doneButton = null;
        [SerializeField] private Button quitButton = null;

        private void Awake()
        {
            doneButton.onClick.AddListener(() => menuManager.PopWindowState());
            quitButton.onClick.AddListener(QuitButtonPressed);
        }

        protected void ShowPreparation(string text) => settingsText.text = text;

        protected static string Shown(bool shown) => shown ? "Shown" : "Hidden";

        private void QuitButtonPressed()
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?",
                response =>
                {
                    if (response == ModalDialog.Response.Yes)
                    {
                        menuManager.PopWindowState(true);
                    }
                });
        }

        public override void FocusAcquired()
        {
        }

        public override void FocusLost()
        {
        }
    }
}
