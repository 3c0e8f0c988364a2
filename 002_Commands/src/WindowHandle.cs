/*
 * Wraps a raw native window handle as an IWin32Window, so Windows Forms can use it as an owner
 * window.
 */
using System;
using System.Windows.Forms;

namespace SOLMEREN
{
    #region Class WindowHandle
    /// <summary>
    /// Wrapper around a native window handle
    /// </summary>
    class WindowHandle : IWin32Window
    {
        IntPtr _hwnd;

        public WindowHandle(IntPtr h)
        {
            // Only debug builds check for a zero handle; release builds store it unchecked.
            System.Diagnostics.Debug.Assert(IntPtr.Zero != h,
              "expected non-null window handle");

            _hwnd = h;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
    #endregion
}
