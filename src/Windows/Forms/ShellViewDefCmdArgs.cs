/*
 * Event data holding a CIDAShellItems reference, null at first, and a doDefaultAction flag, false
 * at first.
 */
using System;
using Torridex.Win32Lib;

namespace Torridex.Windows.Forms {
    public class ShellViewDefCmdArgs : EventArgs {
        public CIDAShellItems shellItems;
        public bool doDefaultAction;
        public ShellViewDefCmdArgs() {
            shellItems = null;
            doDefaultAction = false;
        }
    }
}
