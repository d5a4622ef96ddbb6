// Stand-in for the OpenNETCF library (Smart Device Framework): the named mutex and the message
// filter and message loop of its Application2, on the desktop's Windows Forms under Mono.
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace OpenNETCF.Threading
{
    /// <summary>
    /// System wide through a lock file named after the mutex in the temp folder: Mono keeps a
    /// FileStream lock across processes, which it does not for FileShare or a named Mutex.
    /// </summary>
    public class NamedMutex
    {
        private readonly FileStream _lockFile;

        public NamedMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            var lockFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                lockFile.Lock(0, 1);
                _lockFile = lockFile;
                createdNew = true;
            }
            catch (IOException)
            {
                lockFile.Dispose();
                createdNew = false;
            }
        }
    }
}

namespace OpenNETCF.Windows.Forms
{
    public interface IMessageFilter
    {
        bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
    }

    public static class Application2
    {
        private static Exception _uiThreadException;

        public static void AddMessageFilter(IMessageFilter filter)
        {
            System.Windows.Forms.Application.AddMessageFilter(new FilterAdapter(filter));
        }

        /// <summary>
        /// As on the Compact Framework, an exception on the UI thread ends the loop and is thrown
        /// out of Run.
        /// </summary>
        public static void Run(Form form)
        {
            System.Windows.Forms.Application.ThreadException += (sender, e) =>
                {
                    _uiThreadException = e.Exception;
                    System.Windows.Forms.Application.ExitThread();
                };
            System.Windows.Forms.Application.Run(form);
            if (_uiThreadException != null)
                ExceptionDispatchInfo.Capture(_uiThreadException).Throw();
        }

        private class FilterAdapter : System.Windows.Forms.IMessageFilter
        {
            private readonly IMessageFilter _filter;

            public FilterAdapter(IMessageFilter filter)
            {
                _filter = filter;
            }

            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                var message = new Microsoft.WindowsCE.Forms.Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam };
                return _filter.PreFilterMessage(ref message);
            }
        }
    }
}
