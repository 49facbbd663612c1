using System;
using System.Windows.Forms;

namespace QuickSMS.Error
{
    /// <summary>
    /// Provides a wrapper class for a window handle.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Store the handle
        /// </summary>
        private IntPtr _handle;

        /// <summary>
        /// Initializes a new instance of the WindowWrapper
        /// </summary>
        /// <param name="handle">The handle to wrap</param>
        public WindowWrapper(IntPtr handle)
        {
            // The handle is stored as given and is not checked, so a zero handle is kept as is.
            _handle = handle;
        }

        /// <summary>
        /// Get the wrapped window handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
            // Replacing the handle changes the owner that any dialog shown with this wrapper
            // afterwards will use.
            set
            {
                _handle = value;
            }
        }
    }
}
