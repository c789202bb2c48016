/*
 * Runs a hidden, single-instance window that stays alive only while a host window with a fixed
 * title exists. On load it creates the named shared memory block, opens HardwareMonitor with no
 * groups enabled and starts a worker thread. While the monitor is open, the worker writes sensor
 * text into that block through its own view about once a second. Messages posted to the window
 * either set a fan duty at once or set shifouguanbi and kaiqixiang, which the worker reads to
 * reopen the monitor with new groups. When the host disappears or the form closes, the monitor is
 * closed and the block is zeroed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.IO.MemoryMappedFiles;

namespace _472正式窗口
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created with initial ownership; if another process already holds this name, ownership is
        /// not granted and the WaitOne in the constructor fails.
        /// </summary>
        static Mutex myAppMutex = new Mutex(true, "MyAppMutexsez");

        /// <summary>
        /// 0x8001 is WM_APP + 1, in the private message range; WParam picks the action and LParam
        /// carries its argument.
        /// </summary>
        private const int WM_HOST_COMMAND = 0x8001;
        /// <summary>
        /// Set to 1 on the UI thread by WndProc, then read and cleared by the worker thread.
        /// </summary>
        private int shifouguanbi = 0;
        /// <summary>
        /// Group digits for the next OpenComputer call made by the worker.
        /// </summary>
        private int kaiqixiang = 0;
        int myMessageId = RegisterWindowMessage("MyMessage");

        Thread workerThread;
        /// <summary>
        /// Cleared by StopThread to end the worker loop after its current pass.
        /// </summary>
        bool isRunning = true;

        int 执行次数;//循环计数,每60次执行一次垃圾回收
        //下面这三段是用于写入共享内存的
        private const string SHARED_MEMORY_NAME = "MySharedMemory";
        /// <summary>
        /// The worker's zeroBuffer has this size, so zeroing clears the whole block.
        /// </summary>
        private const int SHARED_MEMORY_SIZE = 12240;
        /// <summary>
        /// The UI thread keeps its own mapping so the block lives as long as the form; the worker
        /// maps the same name separately.
        /// </summary>
        private MemoryMappedFile sharedMemory;
        private MemoryMappedViewAccessor buffer;


        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll")]
        private static extern int RegisterWindowMessage(string lpString);

        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public POINT pt;
        }

        public struct POINT
        {
            public int X;
            public int Y;
        }

        private const uint PM_REMOVE = 0x0001;//如果消息被处理了，则将消息从消息队列中移除。
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        protected override CreateParams CreateParams
        {
            get
            {
                //增加不显示在任务栏上
                CreateParams cp = base.CreateParams;
                // 0x80 is WS_EX_TOOLWINDOW, which keeps the window off the taskbar and out of
                // Alt+Tab.
                cp.ExStyle |= 0x80;
                return cp;
            }
        }

        public Form1()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            System.Diagnostics.Debug.WriteLine("初始化");
            // A zero timeout returns at once; false means another process owns the mutex, so this
            // one exits with code 1 before any setup.
            if (!myAppMutex.WaitOne(TimeSpan.Zero, true))
            {
                //说明有实例在运行
                System.Environment.Exit(1);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            Opacity = 0;
            System.Diagnostics.Debug.WriteLine("创建完成");
            // The host is found by title only; without it the process exits before shared memory
            // or the monitor exist.
            if (FindWindow(null, "草特码任务栏bin666") == IntPtr.Zero)
            {
                System.Environment.Exit(1);
            }
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            //创建共享内存
            sharedMemory = MemoryMappedFile.CreateOrOpen(SHARED_MEMORY_NAME, SHARED_MEMORY_SIZE);
            buffer = sharedMemory.CreateViewAccessor();
            // The text "0" holds no digit 1 to 7, so no group is enabled and each pass writes
            // empty text until a 100 command selects groups.
            HardwareMonitor.OpenComputer(0);
            StartThread();
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_HOST_COMMAND:
                    System.Diagnostics.Debug.WriteLine("接收到自定义消息");
                    // For example, WParam 10 with LParam 40 sets the CPU fan duty to 40, and
                    // WParam 20 does the same for the GPU fan; any LParam above 100 restores
                    // default control. WParam 100 with LParam 25 requests CPU and storage.
                    if (m.WParam.ToInt32() == 10 | m.WParam.ToInt32() == 20)
                    {
                        HardwareMonitor.SetFanDuty(m.WParam.ToInt32(), m.LParam.ToInt32());
                    }
                    else if (m.WParam.ToInt32() == 100)
                    {
                        // Only flags are set here, so the close and reopen run on the worker
                        // between its passes rather than during one.
                        shifouguanbi = 1;
                        kaiqixiang = m.LParam.ToInt32();
                    }
                    return;
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            //窗口退出时关闭线程
            System.Diagnostics.Debug.WriteLine("窗口退出");
            // The worker is stopped first, so its final close and zeroing finish before the
            // mappings below are disposed; CloseComputer then does nothing because the field is
            // already null.
            StopThread();
            HardwareMonitor.CloseComputer();
            buffer.Dispose();
            sharedMemory.Dispose();
        }

        private void StartThread()
        {
            System.Diagnostics.Debug.WriteLine("线程启动");
            workerThread = new Thread(ThreadProc);
            workerThread.Start();
            // 0 is SW_HIDE.
            ShowWindowAsync(this.Handle, 0);
        }

        private void ThreadProc()
        {
            //开始写入数据
            MemoryMappedFile workerSharedMemory = MemoryMappedFile.CreateOrOpen(SHARED_MEMORY_NAME, SHARED_MEMORY_SIZE);
            MemoryMappedViewAccessor workerView = workerSharedMemory.CreateViewAccessor();
            byte[] zeroBuffer = new byte[SHARED_MEMORY_SIZE];

            while (isRunning)
            {
                HardwareMonitor.GetMonitoringData(workerView);
                Thread.Sleep(500);
                执行次数++;
                // At about one second per pass, this collects roughly once a minute.
                if (执行次数 % 60 == 0)
                {
                    //每60次循环清理一次垃圾
                    执行次数 = 0;
                    System.Diagnostics.Debug.WriteLine("清理垃圾");
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                //每次循环查找宿主窗口,看是否关闭,已关闭则退出
                if (FindWindow(null, "草特码任务栏bin666") == IntPtr.Zero)
                {
                    // The block is zeroed before exit so readers do not keep the last values; Exit
                    // ends the process, so the return is never reached.
                    HardwareMonitor.CloseComputer();
                    workerView.WriteArray(0, zeroBuffer, 0, zeroBuffer.Length);
                    System.Environment.Exit(1);
                    return;
                }
                if (shifouguanbi == 1)
                {
                    // The flag is cleared before the reopen, so a 100 command arriving during it
                    // is still handled on the next pass.
                    shifouguanbi = 0;
                    HardwareMonitor.CloseComputer();
                    HardwareMonitor.OpenComputer(kaiqixiang);
                    workerView.WriteArray(0, zeroBuffer, 0, zeroBuffer.Length);
                }
            }
            HardwareMonitor.CloseComputer();
            workerView.WriteArray(0, zeroBuffer, 0, zeroBuffer.Length);
        }

        private void StopThread()
        {
            isRunning = false;
            // Join blocks the UI thread until the worker's current pass ends, up to about a second
            // of sleeps.
            workerThread.Join();
        }
    }
}
