/*
 * Changes how the menu strip reacts when it is clicked while its window is inactive, so that the
 * first click is handled by the menu.
 */
using System;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    // 拡張メニュースクリプト
    public class ExtMenuStrip:MenuStrip
    {
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_MOUSEACTIVATE)
            {// 非アクティブで、マウスが入ってきた
                // A result of 2 is MA_ACTIVATEANDEAT; it is replaced by MA_ACTIVATE, which
                // activates the window and passes the click on.
                if (m.Result == (IntPtr)2)
                {// マウスイベントを食う
                    m.Result = (IntPtr)1;	// マウスイベントを食わないに 変更
                }

            }
        }
        public const uint WM_MOUSEACTIVATE = 0x0021;
        public const uint MA_ACTIVATE = 0x0001;
        public const uint MA_ACTIVATEANDEAT = 0x0002;
    }
}
