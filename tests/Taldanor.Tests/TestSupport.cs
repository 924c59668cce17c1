using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Taldanor.Tests
{
	static class TestSupport
	{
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
