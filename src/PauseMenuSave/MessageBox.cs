using System;
using UnityEngine;

namespace PauseMenuSave
{
    /// <summary>
    /// One line of text in a box, centred across the screen at the MessageTop
    /// distance, for the seconds given. Used where the game's HUD message is
    /// not, such as while the pause menu is up.
    /// </summary>
    public class MessageBox : MonoBehaviour
    {
        internal string Message;
        internal float Until;

        /// <summary>
        /// Il2CppInterop builds injected components through this pointer constructor.
        /// </summary>
        public MessageBox(IntPtr ptr) : base(ptr) { }

        private void OnGUI()
        {
            // Unscaled time keeps running at time scale zero, so the box still expires.
            if (Time.unscaledTime > Until || string.IsNullOrEmpty(Message))
            {
                // This stops the OnGUI calls until the component is enabled again.
                enabled = false;
                return;
            }
            var content = new GUIContent(Message);
            var size = GUI.skin.box.CalcSize(content);
            GUI.Box(new Rect((Screen.width - size.x) / 2f, Plugin.MessageTop.Value,
                size.x, size.y), content);
        }
    }
}
