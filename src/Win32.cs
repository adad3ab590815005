/*
 * Declares the user32 functions for window style, menu, position and mouse capture, with handles
 * as raw pointers; CWindowControl changes style, menu and position through them, and CMouseInput
 * takes and releases capture.
 */
using System;
using System.Runtime.InteropServices;

namespace ab2
{
  internal static unsafe class Win32
  {
    [DllImport("user32.dll")]
    public static extern void* GetMenu(void* hWnd);

    [DllImport("user32.dll")]
    public static extern int SetWindowLongA(void* hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(void* hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetMenu(void* hWnd, void* hMenu);

    [DllImport("user32.dll")]
    public static extern void* SetCapture(void* hWnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ReleaseCapture();
  }
}
