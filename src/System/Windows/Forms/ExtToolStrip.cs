/*
 * A ToolStrip that rewrites its answer to WM_MOUSEACTIVATE, so a click that activates the window
 * is also processed by the strip.
 */
using System;

namespace System.Windows.Forms
{
    /// <summary>
    /// Projectで読み込める拡張ToolStrip
    /// </summary>
    public class ExtToolStrip : ToolStrip
    {
        public const uint WM_MOUSEACTIVATE = 0x0021;

        public const uint MA_ACTIVATE = 0x00000001;
        public const uint MA_ACTIVATEANDEAT = 0x00000002;

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler must run first so its result exists to rewrite.
            base.WndProc(ref m);
            //MA_ACTIVATEANDEATで動作するとisDropDownProcessLockが稀に解除されないので変更
            if (m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)MA_ACTIVATE;
        }
    }
}
