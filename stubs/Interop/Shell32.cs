// Stand-in for Interop.Shell32 (the Windows shell): Open hands the program or file to the desktop
// shell, as Explorer does.
using System.Diagnostics;

namespace Shell32
{
    public class ShellClass
    {
        public void Open(object vDir)
        {
            Process.Start(new ProcessStartInfo(vDir.ToString()) { UseShellExecute = true });
        }
    }
}
