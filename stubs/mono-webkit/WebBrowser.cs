// A stand-in for Mono's WebKit browser engine (mono-webkit), because no HTML engine can be had here.
// Mono's WinForms WebBrowser loads it when MONO_BROWSER_ENGINE=webkit. It keeps a DOM of the HTML
// the program writes and shows the body as plain text in a Label; there is no styling, no layout
// and no script. Members nothing calls throw NotSupportedException.
using System;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	public class WebBrowser : IWebBrowser
	{
		private readonly Window window;
		private readonly Navigation navigation;
		private Document document;
		private System.Windows.Forms.Label label;

		public WebBrowser()
		{
			this.window = new Window(this);
			this.navigation = new Navigation(this);
		}

		public IWindow Window
		{
			get { return this.window; }
		}

		public IDocument Document
		{
			get { return this.document; }
		}

		public INavigation Navigation
		{
			get { return this.navigation; }
		}

		// WinForms subscribes to these; the stand-in raises only LoadFinished.
#pragma warning disable 67
		public event NodeEventHandler MouseClick;
		public event EventHandler Focus;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event AlertEventHandler Alert;
		public event LoadStartedEventHandler LoadStarted;
		public event LoadCommitedEventHandler LoadCommited;
		public event ProgressChangedEventHandler ProgressChanged;
		public event LoadFinishedEventHandler LoadFinished;
		public event StatusChangedEventHandler StatusChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event ContextMenuEventHandler ContextMenuShown;
#pragma warning restore 67

		/// <summary>
		/// The handle is the WinForms WebBrowser's own; a Label filling it shows the page text.
		/// </summary>
		public bool Load(IntPtr handle, int width, int height)
		{
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(handle);
			this.label = new System.Windows.Forms.Label();
			this.label.Dock = System.Windows.Forms.DockStyle.Fill;
			control.Controls.Add(this.label);
			return true;
		}

		/// <summary>
		/// Any address gives a new empty page; loading finishes at once.
		/// </summary>
		internal void Go(string url)
		{
			Document old = this.document;
			this.document = new Document(url, this.ShowText);
			this.ShowText();
			if (old != null)
			{
				// Unload is raised after the new document has already replaced the old one, so
				// Unload handlers see the new page through Document. A browser raises unload while
				// the old page is still current.
				this.window.OnUnload();
			}
			this.window.OnLoad();
			if (this.LoadFinished != null)
			{
				this.LoadFinished(this, new LoadFinishedEventArgs(url));
			}
		}

		/// <summary>
		/// WinForms refreshes the browser whenever the control is enabled or disabled, and forgets
		/// the document until loading finishes again. The page lives only in memory, so it stays
		/// as it is and loading finishes at once.
		/// </summary>
		internal void Reload()
		{
			if (this.LoadFinished != null)
			{
				this.LoadFinished(this, new LoadFinishedEventArgs(this.document.Url));
			}
		}

		private void ShowText()
		{
			if (this.label != null && !this.label.IsDisposed)
			{
				this.label.Text = this.document.Body.InnerText;
			}
		}

		/// <summary>
		/// This body is empty. The Label is docked to fill the control, so it follows the control's
		/// size by itself, whereas a browser engine resizes its own view here.
		/// </summary>
		public void Resize(int width, int height)
		{
		}

		public void Activate()
		{
		}

		public void Deactivate()
		{
		}

		public void FocusIn(FocusOption focus)
		{
		}

		public void FocusOut()
		{
		}

		public void Shutdown()
		{
		}

		bool IWebBrowser.Initialized => throw new NotSupportedException();
		bool IWebBrowser.Offline { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.KeyDown { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.KeyPress { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.KeyUp { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseDoubleClick { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseDown { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseEnter { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseLeave { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseMove { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NodeEventHandler IWebBrowser.MouseUp { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event NavigationRequestedEventHandler IWebBrowser.NavigationRequested { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		void IWebBrowser.Render(byte[] data) => throw new NotSupportedException();
		void IWebBrowser.Render(string html) => throw new NotSupportedException();
		void IWebBrowser.Render(string html, string uri, string contentType) => throw new NotSupportedException();
		void IWebBrowser.ExecuteScript(string script) => throw new NotSupportedException();
	}

	class Window : IWindow
	{
		private readonly WebBrowser browser;

		public Window(WebBrowser browser)
		{
			this.browser = browser;
		}

		public IDocument Document
		{
			get { return this.browser.Document; }
		}

		public event EventHandler Load;
		public event EventHandler Unload;

		internal void OnLoad()
		{
			if (this.Load != null)
			{
				this.Load(this, EventArgs.Empty);
			}
		}

		internal void OnUnload()
		{
			if (this.Unload != null)
			{
				this.Unload(this, EventArgs.Empty);
			}
		}

		IWindowCollection IWindow.Frames => throw new NotSupportedException();
		string IWindow.Name { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		IWindow IWindow.Parent => throw new NotSupportedException();
		string IWindow.StatusText => throw new NotSupportedException();
		IWindow IWindow.Top => throw new NotSupportedException();
		IHistory IWindow.History => throw new NotSupportedException();
		event EventHandler IWindow.OnFocus { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event EventHandler IWindow.OnBlur { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event EventHandler IWindow.Error { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		event EventHandler IWindow.Scroll { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
		void IWindow.AttachEventHandler(string eventName, EventHandler handler) => throw new NotSupportedException();
		void IWindow.DetachEventHandler(string eventName, EventHandler handler) => throw new NotSupportedException();
		void IWindow.Focus() => throw new NotSupportedException();
		void IWindow.Open(string url) => throw new NotSupportedException();
		void IWindow.ScrollTo(int x, int y) => throw new NotSupportedException();
	}

	class Navigation : INavigation
	{
		private readonly WebBrowser browser;

		public Navigation(WebBrowser browser)
		{
			this.browser = browser;
		}

		public void Go(string url)
		{
			this.browser.Go(url);
		}

		bool INavigation.CanGoBack => throw new NotSupportedException();
		bool INavigation.CanGoForward => throw new NotSupportedException();
		int INavigation.HistoryCount => throw new NotSupportedException();
		bool INavigation.Back() => throw new NotSupportedException();
		bool INavigation.Forward() => throw new NotSupportedException();
		void INavigation.Home() => throw new NotSupportedException();
		void INavigation.Reload() => this.browser.Reload();
		/// <summary>
		/// The option is ignored, as the page lives only in memory and nothing is fetched again.
		/// </summary>
		void INavigation.Reload(ReloadOption option) => this.browser.Reload();
		void INavigation.Stop() => throw new NotSupportedException();
		void INavigation.Go(int index) => throw new NotSupportedException();
		void INavigation.Go(int index, bool relative) => throw new NotSupportedException();
		void INavigation.Go(string url, LoadFlags flags) => throw new NotSupportedException();
	}
}
