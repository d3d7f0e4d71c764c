/*
 * Declares user32.dll entry points for bringing a window to the foreground, setting keyboard
 * focus, synthesising key strokes, and sending or posting window messages. It also declares the
 * key-down and key-up message codes and the Enter virtual-key code. SendMessage waits until the
 * target window has handled the message, while PostMessage queues it and returns at once.
 */
using System;

using System.Runtime.InteropServices;

namespace PMDEditor
{
    public static class Win32
    {

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Only this import sets SetLastError, so Marshal.GetLastWin32Error gives a failure code
        /// only after SetFocus.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern UInt32 keybd_event(byte bVk, byte bScan, UInt32 dwFlags, UIntPtr dwExtraInfo);

        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(
            IntPtr hWnd, // handle to destination window 
            Int32 Msg, // message 
            Int32 wParam, // first message parameter 
            Int32 lParam // second message parameter 
            );

        [DllImport("User32.dll")]
        public static extern Int32 PostMessage(
            IntPtr hWnd, // handle to destination window 
            Int32 Msg, // message 
            IntPtr wParam, // first message parameter 
            IntPtr lParam // second message parameter 
            );

        public const int WM_KEYDOWN = 0x100;
        public const int WM_KEYUP = 0x101;

        public const int VK_RETURN = 0x0D;


    }
}
