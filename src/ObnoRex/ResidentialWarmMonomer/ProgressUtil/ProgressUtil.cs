/*
 * Launches a separate progress-window program and drives it from this process through Win32
 * messages. OpenProcess starts the executable, waits, finds its window by the title "DF-正在处理..."
 * and centres it over the calling form or WPF window. SendMsg passes text with WM_COPYDATA and
 * tags each message with a number in dwData; CloseProcess sends a user message to end the window.
 * Process_Object sends a single status text, while Process_Schedule also sends title, minimum,
 * maximum, value and count. The window must be opened first, and any call given no handle looks
 * the window up again by its title.
 */
using System.Windows.Forms;
using Process = System.Diagnostics.Process;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;

namespace ObnoRex.ResidentialWarmMonomer.ProgressUtil
{
    public class Message
    {
        /// <summary>
        /// Base of the application-defined message range (WM_USER); WM_TEST equals the message
        /// number that both CloseProcess methods send.
        /// </summary>
        public const int USER = 0x0400;
        //发送自定义消息
        public const int WM_TEST = USER + 101;
        public const int WM_MSG = USER + 102;
    }

    /// <summary>
    /// 单状态进度条
    /// </summary>
    public class Process_Object       
    {
        /// <summary>
        /// WM_COPYDATA carries a block of data, here the message string, to a window owned by
        /// another process.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        //发送消息 API
        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);
        //查找窗口 API
        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage2(int hWnd, int msg, int wParam, int lParam);

        //移动窗口
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(System.IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(Form form)
        {
            // Uses the form's screen location and outer size, so the progress window is centred
            // over the form.
            return OpenProcess(form.Location, form.Width, form.Height);
        }
        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(System.Windows.Window window)
        {
            // WPF Left, Top, Width and Height are doubles and are truncated to whole units here
            // before centring.
            System.Drawing.Point point=new System.Drawing.Point((int)window.Left, (int)window.Top);
            return OpenProcess(point, (int)window.Width, (int)window.Height);
        }
        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="point"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(System.Drawing.Point point,int width,int height)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The executable path is fixed under the program folder, whereas Process_Schedule
            // takes the folder as an argument.
            startInfo.FileName = ResidentialWaterMonomer.BuildPath.BPath.ProgramPath + "\\" +@"ProgressUtil\app\YJMsgApp.exe";
            startInfo.Arguments = " process";

            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();

            System.IntPtr hwnd = process.MainWindowHandle;

            // The new process needs time to create its window; the 800 ms pause lets the title
            // lookup below find it, and if the window is still missing, FindWindow returns zero.
            System.Threading.Thread.Sleep(800);

            hwnd = new System.IntPtr(FindWindow(null, "DF-正在处理..."));

            // Centres the 444 by 109 window: for a form at (100, 50) sized 800 by 600, x = 100 +
            // 400 - 222 = 278 and y = 50 + 300 - 54 = 296.
            int x=point.X + (width / 2) - 222;
            int y=point.Y + (height / 2) - 54;
            MoveWindow(hwnd, x, y, 444, 109, true);
            return hwnd;

        }


        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message"></param>
        public static void SendMsg(string message,int hWnd=-1)//hWnd:对话框内存地址
        {
            
            // A handle of -1 means the caller kept none from OpenProcess, so the window is found
            // again by its title.
            if (hWnd == -1) hWnd = FindWindow(null, "DF-正在处理...");
            // The byte length of the text in the default encoding sets cbData, with one extra byte
            // beyond the encoded text.
            byte[] sarr = System.Text.Encoding.Default.GetBytes(message);
            COPYDATASTRUCT copyData;
            // Tag 100 marks plain status text; the two-state window uses tags 101 to 105 instead.
            copyData.dwData = (System.IntPtr)100;
            copyData.lpData = message;
            copyData.cbData = sarr.Length + 1;
            SendMessage(hWnd, WM_COPYDATA, 0, ref copyData);

        }


        
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public static void CloseProcess(int hWnd = -1)
        {
            if (hWnd == -1) hWnd = FindWindow(null, "DF-正在处理...");
            // Sends the message code 0x0400 + 101 (the same as Message.WM_TEST) with wParam 99 and
            // lParam -1, so the window is closed by a message rather than by ending the process
            // from here.
            SendMessage2(hWnd, 0x0400 + 101, 99, -1);
        }
    }

    /// <summary>
    /// 双状态进度条
    /// </summary>
    public class Process_Schedule
    {

        private const int WM_COPYDATA = 0x4A;
        private const int PROC_MAXMIN = 106;//修改最大最小值时使用
        private const int PROC_VALUE = 122;//修改进度值时使用
        #region API

        //发送消息 API
        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);
        //查找窗口 API
        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage2(int hWnd, int msg, int wParam, int lParam);


        //移动窗口
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(System.IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
        #endregion
        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(Form form, string pathFile=null)
        {
            // A null folder falls back to the program folder, where MsgApp.exe is then looked for.
            if (pathFile == null)
            {
                pathFile = ResidentialWaterMonomer.BuildPath.BPath.ProgramPath;
            }
            return OpenProcess(form.Location, form.Width, form.Height, pathFile);
        }
        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(System.Windows.Window window, string pathFile = null)
        {
            if (pathFile == null)
            {
                pathFile = ResidentialWaterMonomer.BuildPath.BPath.ProgramPath;
            }
            System.Drawing.Point point = new System.Drawing.Point((int)window.Left, (int)window.Top);
            return OpenProcess(point, (int)window.Width, (int)window.Height, pathFile);
        }


        
        /// <summary>
        /// 开启进度条进程
        /// </summary>
        /// <param name="point"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.IntPtr OpenProcess(System.Drawing.Point point, int width, int height, string pathFile)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Unlike Process_Object, the launched program here is MsgApp.exe taken directly from
            // the given folder.
            startInfo.FileName = pathFile + "\\" + @"MsgApp.exe";
            startInfo.Arguments = " process";

            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();

            System.IntPtr hwnd = process.MainWindowHandle;

            System.Threading.Thread.Sleep(800);

            hwnd = new System.IntPtr(FindWindow(null, "DF-正在处理..."));

            int x = point.X + (width / 2) - 222;
            int y = point.Y + (height / 2) - 54;
            MoveWindow(hwnd, x, y, 444, 109, true);
            return hwnd;

        }

        
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message"></param>
        public static void SendMsg(string message, DataType dataType, int hWnd = -1)//hWnd:对话框内存地址
        {

                    // The -1 default again means look the window up by its title.
                    if (hWnd == -1) hWnd = FindWindow(null, "DF-正在处理...");
                    byte[] sarr = System.Text.Encoding.Default.GetBytes(message);
                    COPYDATASTRUCT copyData;
                    // dwData tells the receiving window which field the text is for: title 101,
                    // max 102, min 103, value 104, count 105; any other DataType is sent as a
                    // title.
                    switch (dataType)
                    {
                        case DataType.title:
                            copyData.dwData = (System.IntPtr)101;
                            break;
                        case DataType.max:
                            copyData.dwData = (System.IntPtr)102;
                            break;
                        case DataType.min:
                            copyData.dwData = (System.IntPtr)103;
                            break;
                        case DataType.value:
                            copyData.dwData = (System.IntPtr)104;
                            break;
                        case DataType.count:
                            copyData.dwData = (System.IntPtr)105;
                            break;
                        default:
                            copyData.dwData = (System.IntPtr)101;
                            break;
                    }
                    copyData.lpData = message;
                    copyData.cbData = sarr.Length + 1;
                    SendMessage(hWnd, WM_COPYDATA, 0, ref copyData);

        }

        /// <summary>
        /// 设置进度条状态
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Minimum"></param>
        /// <param name="Maximum"></param>
        public static void SendTitleSetUp(string Title, int Minimum = 0, int Maximum = 0, int hWnd = -1)
        {
            // Resets the value to 0 and blanks the count text first, so a new stage starts empty
            // before its title, minimum and maximum arrive; both bounds default to 0 and are sent
            // as decimal text.
            SendValue(0, 0, -1);
            SendMsg(Title, DataType.title, hWnd);
            SendMsg(Minimum.ToString(), DataType.min, hWnd);
            SendMsg(Maximum.ToString(), DataType.max, hWnd);
        }

        /// <summary>
        /// 发送进度值
        /// </summary>
        /// <param name="Value"></param>
        public static void SendValue(int Value, int Count, int hWnd = -1)
        {
            // The value always goes out as text under the value tag; Count is only used to build
            // the count label.
            SendMsg(Value.ToString(), DataType.value, hWnd);
            // Both zero is treated as a reset and blanks the label; otherwise, for example, Value
            // 3 and Count 10 send "3" as the value and "3/10" as the label, and Value 0 with Count
            // 5 still sends "0/5".
            if (Value == 0 && Count == 0)
            {
                SendMsg("", DataType.count, hWnd);
            }
            else
            {
                SendMsg(Value.ToString() + "/" + Count.ToString(), DataType.count, hWnd);
            }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public static void CloseProcess(int hWnd = -1)
        {
            if (hWnd == -1) hWnd = FindWindow(null, "DF-正在处理...");
            SendMessage2(hWnd, 0x0400+ 101, 99, -1);
        }
    }
}
