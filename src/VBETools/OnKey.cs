using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VBETools
{
    /// <summary>
    /// Uses .NET code to provide windows message hooks.
    /// See possible codes at
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/dd375731.aspx
    /// </summary>
    internal class OnKey : NativeWindow
    {
        // Define the Windows API needed for the hook class
        #region "WIN32 API"

        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Value of wParam in a WM_HOTKEY message, compared in WndProc against the hookId of each
        /// entry in mKeyHooks.
        /// </summary>
        private const int WM_HOTKEY = 0x312;
        private const int WM_ACTIVATEAPP = 0x1C;
        private const int WM_ACTIVATE = 0x6;
        private const int WA_INACTIVE = 0;
        private const int WA_ACTIVE = 1;
        private const int WA_CLICKACTIVE = 2;

        [DllImport("user32", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32", SetLastError = true)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt16 GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt16 GlobalDeleteAtom(UInt16 atom);

        // Shift/Control/Alt Modifiers (cumulative)
        public const uint MOD_ALT = 0x1;
        public const uint MOD_CONTROL = 0x2;
        public const uint MOD_SHIFT = 0x4;

        // Key codes for keys that are probably not registered elsewhere in Excel
        // or the MS Office VBE programming environments
        public const uint KEY_LEFT = 0x25;
        public const uint KEY_UP = 0x26;
        public const uint KEY_RIGHT = 0x27;
        public const uint KEY_DOWN = 0x28;

        #endregion

        /// <summary>
        /// Hotkeys are registered against this window handle, and incoming hotkey messages are only
        /// acted on while it is the foreground window.
        /// </summary>
        private readonly IntPtr mhWndVBE;
        /// <summary>
        /// Records whether the hooks in mKeyHooks are currently registered with Windows; the
        /// entries themselves stay in the list either way.
        /// </summary>
        private bool mbRegistered;
        private readonly List<KeyHookInfo> mKeyHooks = new List<KeyHookInfo>();
        private readonly Random mRnd = new Random();

        // Information about the hook, which is returned when
        // the hot key is pressed
        public class KeyHookInfo
        {
            public uint keyId;
            public uint shift;
            public UInt16 hookId;
            public HotKeyClick procedure;
        }

        // hotkey event-handler definition
        public delegate void HotKeyClick(KeyHookInfo keyInfo);

        // Hook a KeyCode Event
        public OnKey(IntPtr hWnd)
        {
            mhWndVBE = hWnd;            // Get handle to current VBE
            AssignHandle(mhWndVBE);     // Sink window messages
        }

        ~OnKey()
        {
            // Make sure we unhook
            UnHookAll();
            ReleaseHandle();
        }

        // Hook a key that needs to be processed based on a given key
        // and which of the things are pressed (up to two of Alt/Control/Shift)
        // (always pass in upper case for the key)
        // old-fashioned method doesn't work for numpad keys!
        public void RegisterOnKey(string Key, HotKeyClick Procedure)
        {
            uint lShift = 0;

            // Convert modifiers into bit flags ...
            for (int i = 0; i < 2; i++)
                switch (Key.Substring(0, 1))
                {
                    case "+": lShift |= MOD_SHIFT; Key = Key.Substring(1); break;
                    case "%": lShift |= MOD_ALT; Key = Key.Substring(1); break;
                    case "^": lShift |= MOD_CONTROL; Key = Key.Substring(1); break;
                }

            if (Key.Length > 0)
            {
                // Convert Unicode key name to a VK code and hook that ...
                uint lKeyCode = Key[0];
                if (lKeyCode > 0)
                    RegisterOnKey(lKeyCode, lShift, Procedure);
            }
        }

        // Hook a specified key code with the specified shift bit-mask
        public void RegisterOnKey(uint lKey, uint lShift, HotKeyClick Procedure)
        {
            // unhook previous procedure with this key value 
            UnHookKey(lKey, lShift);

            // register hotkey to call procedure
            if (Procedure != null)
            {
                // The hotKey ID should be unique for each application and hotkey
                // so we'll use the current time plus a random number.
                // If it isn't unique, the RegisterHotKey() call will fail.
                var hotKeyId = GlobalAddAtom(System.DateTime.Now.ToString() + mRnd.Next().ToString());

                // The return value is not checked, so a failed registration still adds the entry
                // and sets mbRegistered.
                RegisterHotKey(Handle, hotKeyId, lShift, lKey);

                mKeyHooks.Add(new KeyHookInfo() { keyId = lKey, shift = lShift, hookId = hotKeyId, procedure = Procedure });
                mbRegistered = true;
            }
        }

        // unhook hotkey that calls a specific procedure 
        private void UnHookKey(uint lKeyCode, uint lShift)
        {
            // The loop breaks right after Remove, because continuing to enumerate a modified List
            // would throw.
            foreach (var hook in mKeyHooks)
            {
                if (hook.keyId == lKeyCode && hook.shift == lShift)
                {
                    UnregisterHotKey(Handle, hook.hookId); // unregister procedure with window
                    GlobalDeleteAtom(hook.hookId);
                    mKeyHooks.Remove(hook);
                    break;
                }
            }
        }

        // unhook all hotkeys
        private void UnHookAll()
        {
            // The atoms are deleted as well as unregistered, so the ids cannot be reused after
            // this call.
            foreach (var hook in mKeyHooks)
            {
                UnregisterHotKey(Handle, hook.hookId);
                GlobalDeleteAtom(hook.hookId);
            }
            mKeyHooks.Clear();
            mbRegistered = false;
        }

        protected override void WndProc(ref Message m)
        {
            var found = false;

            try
            {
                if (m.Msg == WM_ACTIVATE || m.Msg == WM_ACTIVATEAPP)
                {
                    // For WM_ACTIVATE the low word is the activation state. For WM_ACTIVATEAPP,
                    // wParam is a bool where 1 equals WA_ACTIVE and 0 equals WA_INACTIVE.
                    int wActive = LoWord((int)m.WParam);
                    switch (wActive)
                    {
                        case WA_ACTIVE:
                        case WA_CLICKACTIVE:
                            // Hotkeys are global, so they are only registered while the editor
                            // window itself is in front. This keeps them from taking the keys away
                            // from other applications.
                            if (GetForegroundWindow() == mhWndVBE)
                                RegisterAllHooks();
                            break;
                        case WA_INACTIVE:
                            UnregisterAllHooks();
                            break;
                    }
                }
                else if (m.Msg == WM_HOTKEY && GetForegroundWindow() == mhWndVBE)
                {
                    // The handler runs on the message thread, and any exception it throws is
                    // swallowed by the empty catch below.
                    foreach (var hook in mKeyHooks)
                    {
                        if (hook.hookId == (int)m.WParam)
                        {
                            hook.procedure(hook);
                            found = true;
                            break;
                        }
                    }
                }
            }

            catch { }

            // A handled hotkey is not passed on. Every other message, including activation
            // messages, still reaches the default window procedure.
            if(!found) base.WndProc(ref m);
        }

        private void RegisterAllHooks()
        {
            // The flag keeps repeated activation messages from registering the same ids twice.
            if (!mbRegistered)
            {
                foreach (var hook in mKeyHooks)
                    RegisterHotKey(Handle, hook.hookId, hook.shift, hook.keyId);
                mbRegistered = true;
            }
        }

        private void UnregisterAllHooks()
        {
            if (mbRegistered)
            {
                foreach (var hook in mKeyHooks)
                    UnregisterHotKey(Handle, hook.hookId);
                mbRegistered = false;
            }
        }

        private int LoWord(int dw)
        {
            // If bit 15 is set, only the low 15 bits plus bit 15 are kept, giving the same result
            // as masking with 0xFFFF.
            if ((dw & 0x8000) > 0)
            {
                return 0x8000 | (dw & 0x7FFF);
            }
            else
            {
                return dw & 0xFFFF;
            }
        }
    }
}
