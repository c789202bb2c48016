// Stand-in for the taskbar host program that 007 (472.exe) is started by and reports to. Only what 007 needs from it:
// a window titled "草特码任务栏bin666", the shared memory "MySharedMemory" read back (printed each second), and the
// WM_APP+1 commands, typed on stdin as "wParam lParam" (e.g. "10 40", "20 101", "100 24"). Mono shares named memory
// maps only inside one process, so 007's Form1 runs here, on its own UI thread as in its own process; the commands
// reach its WndProc on that thread. Closing the window (or the end of stdin) ends Form1 as the real host does: its
// worker finds the host window gone and exits the process.
using System;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using _472正式窗口;

internal static class Program
{
    private const int WM_APP_1 = 0x8001;

    [STAThread]
    private static void Main()
    {
        var host = new Form { Text = "草特码任务栏bin666" };
        MemoryMappedViewAccessor view = MemoryMappedFile.CreateOrOpen("MySharedMemory", 12240).CreateViewAccessor();
        var timer = new System.Windows.Forms.Timer { Interval = 1000 };
        timer.Tick += (s, e) => Console.WriteLine(ReadText(view) + "----");
        host.Shown += (s, e) =>
        {
            var ui = new Thread(() =>
            {
                var helper = new Form1();
                helper.Shown += (s2, e2) => new Thread(() => ReadCommands(host, helper)) { IsBackground = true }.Start();
                Application.Run(helper);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            timer.Start();
        };
        Application.Run(host);
    }

    /// <summary>The UTF-8 text up to the first NUL.</summary>
    private static string ReadText(MemoryMappedViewAccessor view)
    {
        var bytes = new byte[view.Capacity];
        view.ReadArray(0, bytes, 0, bytes.Length);
        int end = Array.IndexOf(bytes, (byte)0);
        return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
    }

    private static void ReadCommands(Form host, Form1 helper)
    {
        MethodInfo wndProc = typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || !int.TryParse(words[0], out int w) || !int.TryParse(words[1], out int l))
            {
                Console.WriteLine("type: wParam lParam");
                continue;
            }
            helper.BeginInvoke((Action)(() =>
                wndProc.Invoke(helper, new object[] { Message.Create(helper.Handle, WM_APP_1, (IntPtr)w, (IntPtr)l) })));
        }
        host.BeginInvoke((Action)host.Close);
    }
}
