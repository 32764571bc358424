using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Runs work on a background thread and hands its result to a callback on the UI thread.
    /// </summary>
    public static class ExtendedAsyncWorkerHelper
    {
        /// <summary>
        /// Starts work on its own background thread (the argument passed to it is null) and then
        /// queues onCompletedOnUiThread with the result on the UI dispatcher, or runs it on the
        /// worker where there is no dispatcher. If work throws, the exception is logged and the
        /// callback gets default(T), so it can still clear busy state.
        /// </summary>
        public static void CallAsyncUI<T>(Func<object, T> work, Action<T> onCompletedOnUiThread)
        {
            Task.Factory.StartNew(() =>
            {
                T result = default(T);
                try
                {
                    result = work(null);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }

                Dispatcher dispatcher = DispatcherHelper.UIDispatcher ?? (Application.Current != null ? Application.Current.Dispatcher : null);
                if (dispatcher == null || dispatcher.HasShutdownStarted)
                {
                    onCompletedOnUiThread(result);
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() => onCompletedOnUiThread(result)));
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
