namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Ensures the Windows App SDK runtime DLL is loaded before its WinRT types are activated;
        /// returns an HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("Microsoft.WindowsAppRuntime.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
