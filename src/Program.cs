/*
 * Runs the Windows Forms application and provides a helper that runs a job on a thread-pool
 * thread. AsyncTemplate takes a begin step, an end step and an error handler. Both steps run in
 * order on the pool thread, and an exception from either is passed to the handler. The static
 * OnInvokeEnding hook then fires in every case, while OnInvokeStarting fires on the calling thread
 * right after the job is queued.
 */
using System;
using System.Windows.Forms;

namespace NewDiagTool
{
    public class AsyncTemplate
    {
        /// <summary>
        /// Invoked on the caller's thread after the job is queued, so the job may already have
        /// started, or even finished, by the time it runs.
        /// </summary>
        public static Action OnInvokeStarting { get; set; }
        public static Action OnInvokeEnding { get; set; }

        public static void DoWorkAsync(Action beginAction, Action endAction, Action<Exception> errorAction)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    beginAction();
                    // endAction runs on the pool thread, not the UI thread, so any code in it that
                    // touches controls has to marshal back to the UI thread itself.
                    endAction();
                }
                catch (Exception e)
                {
                    errorAction(e);
                }
                finally
                {
                    if (OnInvokeEnding != null)
                        OnInvokeEnding();
                }
            });

            if (OnInvokeStarting != null)
                OnInvokeStarting();
        }

        public static void DoWorkAsync<TResult>(Func<TResult> beginAction, Action<TResult> endAction, Action<Exception> errorAction)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                // The default value is only a placeholder; if beginAction throws, endAction is
                // never called with it.
                TResult result = default(TResult);
                try
                {
                    result = beginAction();
                    endAction(result);
                }
                catch (Exception e)
                {
                    errorAction(e);
                }
                finally
                {
                    if (OnInvokeEnding != null)
                        OnInvokeEnding();
                }
            });

            if (OnInvokeStarting != null)
                OnInvokeStarting();
        }
    }

    static class Program
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
