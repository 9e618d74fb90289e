using UnityEngine;

namespace UI.Dialogs
{
    /// <summary>
    /// A modal that lists entries for the user to pick from, used for debugging.
    /// </summary>
    public class ModalListDialog : MonoBehaviour
    {
        /// <summary>
        /// Called once at start-up; the dialog stays hidden until shown.
        /// </summary>
        public void Initialize()
        {
            gameObject.SetActive(false);
        }
    }
}
