using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace RegistryUtils
{
	/// <summary>
	/// Watches an open registry key on a background thread and raises RegChanged, on that
	/// thread, each time a value under the key changes, until Stop.
	/// </summary>
	public class RegistryMonitor
	{
		[DllImport("advapi32.dll")]
		private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree,
			RegChangeNotifyFilter dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

		public event EventHandler RegChanged;

		private RegistryKey key;
		private RegChangeNotifyFilter filter = RegChangeNotifyFilter.Value;
		private ManualResetEvent terminate = new ManualResetEvent(false);
		private Thread thread;

		/// <summary>
		/// The key must stay open while the monitor runs and needs notify access, which a
		/// read-only key has.
		/// </summary>
		public RegistryMonitor(RegistryKey key)
		{
			this.key = key;
		}

		/// <summary>
		/// Does nothing if the monitor is already running.
		/// </summary>
		public void Start()
		{
			if (thread != null)
			{
				return;
			}
			terminate.Reset();
			thread = new Thread(Monitor);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Waits for the watching thread to end, so no RegChanged is raised after this returns.
		/// </summary>
		public void Stop()
		{
			if (thread == null)
			{
				return;
			}
			terminate.Set();
			thread.Join();
			thread = null;
		}

		/// <summary>
		/// Each RegNotifyChangeKeyValue call signals the event once, so it is asked again after
		/// every change. A failing call ends the watch.
		/// </summary>
		private void Monitor()
		{
			using (AutoResetEvent changed = new AutoResetEvent(false))
			{
				WaitHandle[] handles = new WaitHandle[] { changed, terminate };
				while (true)
				{
					int result = RegNotifyChangeKeyValue(key.Handle, true, filter, changed.SafeWaitHandle.DangerousGetHandle(), true);
					if (result != 0)
					{
						break;
					}
					if (WaitHandle.WaitAny(handles) != 0)
					{
						break;
					}
					EventHandler handler = RegChanged;
					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				}
			}
		}
	}
}
