using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Taldanor.Tests
{
	static class TestSupport
	{
		static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

		static TestSupport()
		{
			var thread = new Thread(() => {
				// As Application.Run does, so that the forms' awaits come back to this thread.
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
				foreach (var action in uiWork.GetConsumingEnumerable())
					action();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>
		/// Runs a test's windows on one thread for all tests: Mono's WinForms posts every await's
		/// continuation to the thread that made the first window.
		/// </summary>
		public static void OnUiThread(Action test)
		{
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim()) {
				uiWork.Add(() => {
					try {
						test();
					} catch (Exception x) {
						error = ExceptionDispatchInfo.Capture(x);
					} finally {
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
				error.Throw();
		}

		/// <summary>Runs a program and expects it to succeed.</summary>
		public static void Run(string file, string args)
		{
			using (var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })) {
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>Speaks the text into a WAV file with espeak-ng.</summary>
		public static string Speak(string path, string text)
		{
			Run("espeak-ng", string.Format("-w \"{0}\" \"{1}\"", path, text));
			return path;
		}

		/// <summary>Runs the message loop until done, for at most the given seconds.</summary>
		public static void Pump(Func<bool> done, double seconds)
		{
			var watch = Stopwatch.StartNew();
			while (!done()) {
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>A private field, as the form joins its parts.</summary>
		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>Calls a private event handler, as the control's events do.</summary>
		public static void Raise(object target, string handler, EventArgs e)
		{
			target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { target, e });
		}
	}
}
