using System.Threading.Tasks;
using System.Timers;

namespace ObdaDor.OutlookAddin.Util
{
	/// <summary>
	/// Timer-based delay. The task completes on a thread-pool timer thread, so continuations may
	/// run off the UI thread.
	/// </summary>
	public static class Delay
	{
		/// <summary>
		/// Pause for a period of time without blocking the current thread
		/// </summary>
		public static Task For(double milliseconds)
		{
			var tcs = new TaskCompletionSource<bool>();
			var timer = new Timer();
			timer.Elapsed += (obj, args) => tcs.TrySetResult(true);
			timer.Interval = milliseconds;
			// With AutoReset off the timer fires once. It is not disposed here.
			timer.AutoReset = false;
			timer.Start();
			return tcs.Task;
		}
	}
}
