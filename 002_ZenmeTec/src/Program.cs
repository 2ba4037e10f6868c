/*
 * Starts the Windows Forms app only if the named mutex can be taken without waiting, so a second
 * launch exits silently. It then runs the AutoGateway form and shows any exception's message in a
 * message box.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ZenmeTec
{
    class Program
    {
        private static Mutex mutex = new Mutex(true, "e943a787-14ea-4b64-ba45-cf00a56b9023");

        [STAThread]
        static void Main()
        {
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    if (System.Diagnostics.Process.GetProcessesByName("MiriRen").Length > 1)
                        return; //app is already running! Exiting the application  

                    Application.Run(new AutoGateway());
                    // Released only after Application.Run returns, so the mutex is held for as
                    // long as the main form is open.
                    mutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
