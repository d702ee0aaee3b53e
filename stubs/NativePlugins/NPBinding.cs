// Stand-in for the VoxelBusters NativePlugins plug-in (not available here): the native alert dialog is printed
// and stays open until the stand-in-only Answer presses one of its buttons, which calls its completion with that
// button's text. Dialogs shown while one is open wait behind it. OpenDialogTitle: the open dialog's title or null.
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public delegate void AlertDialogCompletion(string buttonPressed);

    public static class NPBinding
    {
        static readonly UI s_ui = new UI();

        static NPBinding()
        {
            EngineLoop.OnReset += s_ui.Clear;
        }

        public static UI UI { get { return s_ui; } }
    }

    public class UI
    {
        class Dialog
        {
            public string Title, Message;
            public string[] Buttons;
            public AlertDialogCompletion OnCompletion;
        }

        readonly List<Dialog> m_dialogs = new List<Dialog>();

        internal UI() { }

        internal void Clear() { m_dialogs.Clear(); }

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, AlertDialogCompletion onCompletion)
        {
            Dialog dialog = new Dialog { Title = title, Message = message, Buttons = buttons ?? new string[0], OnCompletion = onCompletion };
            m_dialogs.Add(dialog);
            if (m_dialogs.Count == 1) Print(dialog);
        }

        /// <summary>Stand-in-only: the title of the open dialog, or null when none is open.</summary>
        public string OpenDialogTitle { get { return m_dialogs.Count > 0 ? m_dialogs[0].Title : null; } }

        /// <summary>Stand-in-only: presses that button of the open dialog; false when none is open or no such button.</summary>
        public bool Answer(string button)
        {
            if (m_dialogs.Count == 0 || System.Array.IndexOf(m_dialogs[0].Buttons, button) < 0) return false;
            Dialog dialog = m_dialogs[0];
            m_dialogs.RemoveAt(0);
            Debug.Log("Dialog: pressed " + button);
            if (m_dialogs.Count > 0) Print(m_dialogs[0]);
            if (dialog.OnCompletion != null) dialog.OnCompletion(button);
            return true;
        }

        static void Print(Dialog dialog)
        {
            Debug.Log("Dialog: " + dialog.Title + " - " + dialog.Message + " [" + string.Join("|", dialog.Buttons) + "]");
        }
    }
}
