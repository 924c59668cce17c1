using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor {
	/// <summary>
	/// Makes the windows that hold floating panes.
	/// </summary>
	class CustomFloatWindowFactory : DockPanelExtender.IFloatWindowFactory
	{
		public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane)
		{
			return new CustomFloatWindow(dockPanel, pane);
		}

		public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds)
		{
			return new CustomFloatWindow(dockPanel, pane, bounds);
		}
	}

	/// <summary>
	/// A floating pane's window, with a resizable frame of its own.
	/// </summary>
	class CustomFloatWindow : FloatWindow
	{
		public CustomFloatWindow(DockPanel dockPanel, DockPane pane)
			: base(dockPanel, pane)
		{
			FormBorderStyle = FormBorderStyle.Sizable;
		}

		public CustomFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds)
			: base(dockPanel, pane, bounds)
		{
			FormBorderStyle = FormBorderStyle.Sizable;
		}
	}
}
