// A stand-in for DockPanelSuite's ThemeVS2005 package (WeifenLuo.WinFormsUI.Docking.VS2005Theme),
// which no package registry here serves; DockPanelSuite 3.1.1 itself is used as it is.
// It gives the dock panel every factory a theme must have and draws the parts plainly: pane
// captions with their text and a close and an auto-hide (pin) button, document and tool window
// tabs with each TabText, an auto-hide strip on the panel's edges only, and plain drag indicators.
// It imitates nothing of the real look beyond that.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
	public class VS2005Theme : ThemeBase
	{
		public VS2005Theme()
		{
			Skin = new DockPanelSkin();
			var factory = new Factory();
			Extender.DockPaneCaptionFactory = factory;
			Extender.DockPaneStripFactory = factory;
			Extender.AutoHideStripFactory = factory;
			Extender.AutoHideWindowFactory = factory;
			Extender.DockWindowFactory = factory;
			Extender.WindowSplitterControlFactory = factory;
			Extender.DockPaneSplitterControlFactory = factory;
			Extender.DockOutlineFactory = factory;
			Extender.DockIndicatorFactory = factory;
			Extender.PaneIndicatorFactory = factory;
			Extender.PanelIndicatorFactory = factory;
		}

		static StringFormat TextFormat(bool center)
		{
			var format = new StringFormat(StringFormatFlags.NoWrap);
			format.Alignment = center ? StringAlignment.Center : StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = StringTrimming.EllipsisCharacter;
			return format;
		}

		static Font StripFont(DockPanel panel)
		{
			return panel.Theme.Skin.DockPaneStripSkin.TextFont;
		}

		class Factory : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
			DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
			DockPanelExtender.IDockWindowFactory, DockPanelExtender.IWindowSplitterControlFactory,
			DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IDockOutlineFactory,
			DockPanelExtender.IDockIndicatorFactory, DockPanelExtender.IPaneIndicatorFactory,
			DockPanelExtender.IPanelIndicatorFactory
		{
			public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
			{
				return new Caption(pane);
			}

			public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
			{
				return new TabStrip(pane);
			}

			public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
			{
				return new AutoHideStrip(panel);
			}

			public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel)
			{
				return new AutoHideWindow(panel);
			}

			public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState)
			{
				return new PlainDockWindow(dockPanel, dockState);
			}

			public SplitterBase CreateSplitterControl(ISplitterHost host)
			{
				return new WindowSplitter(host);
			}

			public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane)
			{
				return new PaneSplitter(pane);
			}

			public DockOutlineBase CreateDockOutline()
			{
				return new Outline();
			}

			public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler)
			{
				return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler);
			}

			public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme)
			{
				return new PaneIndicator();
			}

			public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme)
			{
				return new PanelIndicator(style);
			}
		}

		class PlainDockWindow : DockWindow
		{
			public PlainDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState)
			{
			}
		}

		// The library drags a splitter through a Win32 message filter, which sees no mouse moves
		// under Mono; so a splitter follows the mouse itself and, on release, moves by the mouse's
		// travel, kept inside its source's drag limits.
		static class SplitterDrag
		{
			public static void Move(ISplitterDragSource source, Control splitter, Point down)
			{
				Point up = Control.MousePosition;
				Rectangle limit = source.DragLimitBounds;
				int offset = source.IsVertical
					? Math.Max(limit.Left, Math.Min(limit.Right, up.X)) - down.X
					: Math.Max(limit.Top, Math.Min(limit.Bottom, up.Y)) - down.Y;
				if (offset == 0)
					return;
				source.BeginDrag(splitter.RectangleToScreen(splitter.ClientRectangle));
				source.MoveSplitter(offset);
				source.EndDrag();
			}
		}

		// Between a dock window and the rest of the panel.
		class WindowSplitter : SplitterBase
		{
			readonly ISplitterHost host;
			Point down;
			bool dragging;

			public WindowSplitter(ISplitterHost host)
			{
				this.host = host;
			}

			protected override int SplitterSize
			{
				get { return host.DockPanel.Theme.Measures.SplitterSize; }
			}

			protected override void StartDrag()
			{
				down = MousePosition;
				dragging = true;
				Capture = true;
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				if (!dragging)
					return;
				dragging = false;
				Capture = false;
				SplitterDrag.Move(host, this, down);
			}
		}

		// Between two panes of one dock window.
		class PaneSplitter : DockPane.SplitterControlBase
		{
			Point down;
			bool dragging;

			public PaneSplitter(DockPane pane) : base(pane)
			{
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				if (e.Button != MouseButtons.Left)
					return;
				down = MousePosition;
				dragging = true;
				Capture = true;
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				if (!dragging)
					return;
				dragging = false;
				Capture = false;
				SplitterDrag.Move(this, this, down);
			}
		}

		// The window an auto-hidden pane slides out in: the active pane fills it beside the splitter
		// on its inner side, the others wait outside it.
		class AutoHideWindow : DockPanel.AutoHideWindowControl
		{
			public AutoHideWindow(DockPanel panel) : base(panel)
			{
			}

			protected override void OnLayout(LayoutEventArgs levent)
			{
				DockPadding.All = 0;
				if (DockState == DockState.DockLeftAutoHide)
					m_splitter.Dock = DockStyle.Right;
				else if (DockState == DockState.DockRightAutoHide)
					m_splitter.Dock = DockStyle.Left;
				else if (DockState == DockState.DockTopAutoHide)
					m_splitter.Dock = DockStyle.Bottom;
				else if (DockState == DockState.DockBottomAutoHide)
					m_splitter.Dock = DockStyle.Top;

				Rectangle shown = DisplayingRectangle;
				var hidden = new Rectangle(-shown.Width, shown.Y, shown.Width, shown.Height);
				foreach (Control control in Controls)
				{
					var pane = control as DockPane;
					if (pane != null)
						pane.Bounds = pane == ActivePane ? shown : hidden;
				}
				base.OnLayout(levent);
			}
		}

		// The caption of a tool window pane: the active content's text, a pin and a close button.
		class Caption : DockPaneCaptionBase
		{
			readonly CaptionButton closeButton;
			readonly CaptionButton autoHideButton;

			public Caption(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
				// The caption gets only a close and an auto-hide button here, while
				// DockPanelSuite's VS2005 caption also has an options button that opens the active
				// content's tab menu.
				closeButton = new CaptionButton(false);
				closeButton.Click += (sender, e) => DockPane.CloseActiveContent();
				autoHideButton = new CaptionButton(true);
				autoHideButton.Click += ToggleAutoHide;
				Controls.Add(closeButton);
				Controls.Add(autoHideButton);
			}

			void ToggleAutoHide(object sender, EventArgs e)
			{
				DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
				if (DockHelper.IsDockStateAutoHide(DockPane.DockState))
					DockPane.DockPanel.ActiveAutoHideContent = null;
			}

			protected override int MeasureHeight()
			{
				return StripFont(DockPane.DockPanel).Height + 6;
			}

			protected override void OnRefreshChanges()
			{
				IDockContent content = DockPane.ActiveContent;
				closeButton.Shown = content != null && content.DockHandler.CloseButtonVisible;
				closeButton.Enabled = content != null && content.DockHandler.CloseButton;
				autoHideButton.Shown = !DockPane.IsFloat;
				autoHideButton.Pinned = !DockHelper.IsDockStateAutoHide(DockPane.DockState);
				PlaceButtons();
				Invalidate(true);
			}

			protected override void OnLayout(LayoutEventArgs levent)
			{
				PlaceButtons();
				base.OnLayout(levent);
			}

			protected override void OnResize(EventArgs e)
			{
				PlaceButtons();
				base.OnResize(e);
			}

			void PlaceButtons()
			{
				int size = Math.Max(ClientSize.Height - 4, 1);
				int x = ClientSize.Width - 2;
				foreach (var button in new[] { closeButton, autoHideButton })
				{
					if (!button.Shown)
						continue;
					x -= size;
					button.Bounds = new Rectangle(x, 2, size, size);
					x -= 2;
				}
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				bool active = DockPane.IsActivated;
				Color back = active ? SystemColors.ActiveCaption : SystemColors.Control;
				Color fore = active ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
				e.Graphics.Clear(back);
				closeButton.BackColor = autoHideButton.BackColor = back;
				closeButton.ForeColor = autoHideButton.ForeColor = fore;
				int right = ClientSize.Width - 4;
				foreach (var button in new[] { closeButton, autoHideButton })
					if (button.Shown)
						right = Math.Min(right, button.Left - 2);
				var rect = new Rectangle(4, 0, Math.Max(right - 4, 0), ClientSize.Height);
				using (var brush = new SolidBrush(fore))
				using (var format = TextFormat(false))
					e.Graphics.DrawString(DockPane.CaptionText, StripFont(DockPane.DockPanel), brush, rect, format);
				using (var pen = new Pen(SystemColors.ControlDark))
					e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			}
		}

		// A flat button with a drawn glyph: a cross (close) or a pin, upright when docked.
		class CaptionButton : Control
		{
			readonly bool pin;
			bool pinned = true;

			public CaptionButton(bool pin)
			{
				this.pin = pin;
				SetStyle(ControlStyles.Selectable, false);
				SetStyle(ControlStyles.ResizeRedraw, true);
			}

			// Whether the caption shows it; Visible also turns false while the pane is hidden.
			public bool Shown
			{
				get { return shown; }
				set { shown = value; Visible = value; }
			}

			bool shown = true;

			public bool Pinned
			{
				get { return pinned; }
				set { pinned = value; Invalidate(); }
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				var g = e.Graphics;
				g.Clear(BackColor);
				Rectangle r = ClientRectangle;
				r.Inflate(-3, -3);
				using (var pen = new Pen(Enabled ? ForeColor : SystemColors.GrayText, 1))
				{
					if (!pin)
					{
						g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
						g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
					}
					else if (pinned)
					{
						int cx = r.Left + r.Width / 2;
						g.DrawRectangle(pen, cx - r.Width / 4, r.Top, r.Width / 2, r.Height / 2);
						g.DrawLine(pen, r.Left, r.Top + r.Height / 2, r.Right, r.Top + r.Height / 2);
						g.DrawLine(pen, cx, r.Top + r.Height / 2, cx, r.Bottom);
					}
					else
					{
						int cy = r.Top + r.Height / 2;
						g.DrawRectangle(pen, r.Left + r.Width / 2, cy - r.Height / 4, r.Width / 2, r.Height / 2);
						g.DrawLine(pen, r.Left + r.Width / 2, r.Top, r.Left + r.Width / 2, r.Bottom);
						g.DrawLine(pen, r.Left, cy, r.Left + r.Width / 2, cy);
					}
				}
				using (var pen = new Pen(SystemColors.ControlDark))
					g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
			}
		}

		// The tabs of a pane: on top for documents, at the bottom for tool windows (only with two
		// or more contents, one content is named by the caption). The base class switches the
		// active content on a click through HitTest.
		class TabStrip : DockPaneStripBase
		{
			public TabStrip(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			}

			bool IsDocument
			{
				get { return Appearance == DockPane.AppearanceStyle.Document; }
			}

			protected override int MeasureHeight()
			{
				if (!IsDocument && Tabs.Count < 2)
					return 0;
				return StripFont(DockPane.DockPanel).Height + 8;
			}

			void CalculateTabs(Graphics g)
			{
				Font font = StripFont(DockPane.DockPanel);
				int count = Tabs.Count;
				var widths = new int[count];
				int total = 0;
				for (int i = 0; i < count; i++)
				{
					widths[i] = (int)Math.Ceiling(g.MeasureString(Tabs[i].Content.DockHandler.TabText, font).Width) + 12;
					total += widths[i];
				}
				int available = ClientSize.Width - 4;
				int x = 2;
				for (int i = 0; i < count; i++)
				{
					// Tabs that together are wider than the strip are all shrunk in proportion,
					// document tabs too. For example, widths 100 and 200 with 150 available become
					// 100*150/300 = 50 and 200*150/300 = 100. DockPanelSuite's VS2005 document
					// strip keeps the tab widths instead, scrolls them and offers a window-list
					// button.
					int width = total > available ? Math.Max(widths[i] * available / total, 1) : widths[i];
					Tabs[i].Rectangle = new Rectangle(x, IsDocument ? 2 : 0, width, ClientSize.Height - 2);
					x += width;
				}
			}

			void CalculateTabs()
			{
				using (Graphics g = CreateGraphics())
					CalculateTabs(g);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				var g = e.Graphics;
				g.Clear(SystemColors.Control);
				CalculateTabs(g);
				Font font = StripFont(DockPane.DockPanel);
				using (var format = TextFormat(true))
				using (var border = new Pen(SystemColors.ControlDark))
				{
					foreach (Tab tab in Tabs)
					{
						Rectangle r = tab.Rectangle.Value;
						bool active = tab.Content == DockPane.ActiveContent;
						Color back = active ? (DockPane.IsActivated && IsDocument ? SystemColors.ActiveCaption : SystemColors.Window) : SystemColors.Control;
						Color fore = active && DockPane.IsActivated && IsDocument ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
						using (var brush = new SolidBrush(back))
							g.FillRectangle(brush, r);
						g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
						using (var brush = new SolidBrush(fore))
							g.DrawString(tab.Content.DockHandler.TabText, font, brush, r, format);
					}
				}
			}

			protected override int HitTest(Point point)
			{
				CalculateTabs();
				for (int i = 0; i < Tabs.Count; i++)
					if (Tabs[i].Rectangle.Value.Contains(point))
						return i;
				return -1;
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				CalculateTabs();
				return tab.Rectangle.Value;
			}

			protected override void EnsureTabVisible(IDockContent content)
			{
				// Only repaints, because every tab is already fitted into the strip and there is
				// nothing to scroll. DockPanelSuite's VS2005 strip shifts its document tabs so the
				// content's tab comes into view.
				Invalidate();
			}

			public override GraphicsPath GetOutline(int index)
			{
				// The index is ignored and the outline is the pane's displayed rectangle alone.
				// DockPanelSuite's VS2005 strip traces the tab at that index joined to the pane.
				var path = new GraphicsPath();
				path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
				return path;
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}
		}

		// The strip of auto-hidden panes' tabs. The panel gives it its whole client area; the base
		// class cuts its region down to the edges that hold tabs, so the panel shows through.
		class AutoHideStrip : AutoHideStripBase
		{
			static readonly DockState[] states =
			{
				DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide
			};

			public AutoHideStrip(DockPanel panel) : base(panel)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			}

			Font TextFont
			{
				get { return DockPanel.Theme.Skin.AutoHideStripSkin.TextFont; }
			}

			protected override int MeasureHeight()
			{
				return TextFont.Height + 8;
			}

			protected override Tab CreateTab(IDockContent content)
			{
				return new StripTab(content);
			}

			class StripTab : Tab
			{
				public Rectangle Bounds;

				public StripTab(IDockContent content) : base(content)
				{
				}
			}

			// Lays the tabs of each edge one after another along it, in the strip's coordinates.
			void CalculateTabs(Graphics g)
			{
				foreach (DockState state in states)
				{
					Rectangle strip = GetTabStripRectangle(state);
					bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
					int position = vertical ? strip.Top : strip.Left;
					foreach (Pane pane in GetPanes(state))
					{
						foreach (StripTab tab in pane.AutoHideTabs)
						{
							int length = (int)Math.Ceiling(g.MeasureString(tab.Content.DockHandler.TabText, TextFont).Width) + 12;
							tab.Bounds = vertical
								? new Rectangle(strip.Left, position, strip.Width, length)
								: new Rectangle(position, strip.Top, length, strip.Height);
							position += length;
						}
						position += 6;
					}
				}
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				var g = e.Graphics;
				g.Clear(SystemColors.Control);
				CalculateTabs(g);
				using (var format = TextFormat(true))
				using (var border = new Pen(SystemColors.ControlDark))
				using (var brush = new SolidBrush(SystemColors.ControlText))
				{
					foreach (DockState state in states)
					{
						bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
						foreach (Pane pane in GetPanes(state))
						{
							foreach (StripTab tab in pane.AutoHideTabs)
							{
								Rectangle r = tab.Bounds;
								g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
								string text = tab.Content.DockHandler.TabText;
								if (!vertical)
								{
									g.DrawString(text, TextFont, brush, r, format);
									continue;
								}
								// Text along a side edge reads from top to bottom: drawn level, then turned
								// (libgdiplus loses text drawn under a rotation on the left edge).
								using (var image = new Bitmap(r.Height - 2, r.Width - 2))
								{
									using (Graphics ig = Graphics.FromImage(image))
									{
										ig.Clear(SystemColors.Control);
										ig.DrawString(text, TextFont, brush, new RectangleF(0, 0, image.Width, image.Height), format);
									}
									image.RotateFlip(RotateFlipType.Rotate90FlipNone);
									g.DrawImage(image, r.X + 1, r.Y + 1);
								}
							}
						}
					}
				}
			}

			protected override IDockContent HitTest(Point point)
			{
				using (Graphics g = CreateGraphics())
					CalculateTabs(g);
				foreach (DockState state in states)
					foreach (Pane pane in GetPanes(state))
						foreach (StripTab tab in pane.AutoHideTabs)
							if (tab.Bounds.Contains(point))
								return tab.Content;
				return null;
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				using (Graphics g = CreateGraphics())
					CalculateTabs(g);
				return ((StripTab)tab).Bounds;
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}

			// Mono does not cut a child window down to its region, so the strip is kept behind the
			// dock windows, where only the edges they leave free show.
			protected override void OnParentChanged(EventArgs e)
			{
				if (parent != null)
					parent.Layout -= KeepAtBack;
				parent = Parent;
				if (parent != null)
					parent.Layout += KeepAtBack;
				base.OnParentChanged(e);
			}

			Control parent;

			void KeepAtBack(object sender, LayoutEventArgs e)
			{
				if (parent.Controls.GetChildIndex(this) != parent.Controls.Count - 1)
					SendToBack();
			}
		}

		// While a pane is dragged: a translucent rectangle where it would land.
		class Outline : DockOutlineBase
		{
			DragForm form;

			protected override void OnShow()
			{
				Rectangle bounds;
				var pane = DockTo as DockPane;
				var panel = DockTo as DockPanel;
				if (pane != null)
					bounds = Part(pane.RectangleToScreen(pane.DisplayingRectangle), Dock);
				else if (panel != null)
					bounds = Part(panel.RectangleToScreen(FlagFullEdge ? panel.DockArea : panel.DocumentWindowBounds), Dock);
				else
					bounds = FloatWindowBounds;

				if (form == null)
				{
					form = new DragForm();
					form.BackColor = SystemColors.Highlight;
					form.Opacity = 0.5;
				}
				form.Bounds = bounds;
				form.Show(false);
			}

			static Rectangle Part(Rectangle r, DockStyle dock)
			{
				switch (dock)
				{
					case DockStyle.Left:
						return new Rectangle(r.Left, r.Top, r.Width / 2, r.Height);
					case DockStyle.Right:
						return new Rectangle(r.Left + r.Width / 2, r.Top, r.Width - r.Width / 2, r.Height);
					case DockStyle.Top:
						return new Rectangle(r.Left, r.Top, r.Width, r.Height / 2);
					case DockStyle.Bottom:
						return new Rectangle(r.Left, r.Top + r.Height / 2, r.Width, r.Height - r.Height / 2);
					default:
						return r;
				}
			}

			protected override void OnClose()
			{
				if (form != null)
					form.Hide();
			}
		}

		// Five squares in a cross over the pane under the mouse: dock to its top, left, right,
		// bottom, or into it as a tab (the middle).
		class PaneIndicator : Control, DockPanel.IPaneIndicator
		{
			const int Cell = 24;
			static readonly DockStyle[] styles = { DockStyle.Top, DockStyle.Left, DockStyle.Fill, DockStyle.Right, DockStyle.Bottom };
			static readonly Point[] cells = { new Point(1, 0), new Point(0, 1), new Point(1, 1), new Point(2, 1), new Point(1, 2) };
			DockStyle status = DockStyle.None;
			readonly GraphicsPath path = new GraphicsPath();

			/// <summary>
			/// The cross is five plain drawn squares, and the theme passed to CreatePaneIndicator
			/// is not used. DockPanelSuite's VS2005 pane indicator is drawn from images of a
			/// diamond with arrows.
			/// </summary>
			public PaneIndicator()
			{
				Size = new Size(Cell * 3, Cell * 3);
				foreach (Point cell in cells)
					path.AddRectangle(CellBounds(cell));
				Region = new Region(path);
			}

			static Rectangle CellBounds(Point cell)
			{
				return new Rectangle(cell.X * Cell, cell.Y * Cell, Cell, Cell);
			}

			public GraphicsPath DisplayingGraphicsPath
			{
				get { return path; }
			}

			public DockStyle Status
			{
				get { return status; }
				set { status = value; Invalidate(); }
			}

			public DockStyle HitTest(Point pt)
			{
				if (!Visible)
					return DockStyle.None;
				pt = PointToClient(pt);
				for (int i = 0; i < cells.Length; i++)
					if (CellBounds(cells[i]).Contains(pt))
						return styles[i];
				return DockStyle.None;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				for (int i = 0; i < cells.Length; i++)
					PanelIndicator.PaintCell(e.Graphics, CellBounds(cells[i]), styles[i], styles[i] == status);
			}
		}

		// One square at an edge of the dock panel (or its middle): dock to that edge of the panel.
		class PanelIndicator : Control, DockPanel.IPanelIndicator
		{
			readonly DockStyle style;
			DockStyle status = DockStyle.None;

			public PanelIndicator(DockStyle style)
			{
				this.style = style;
				Size = new Size(24, 24);
			}

			public DockStyle Status
			{
				get { return status; }
				set { status = value; Invalidate(); }
			}

			public DockStyle HitTest(Point pt)
			{
				return Visible && RectangleToScreen(ClientRectangle).Contains(pt) ? style : DockStyle.None;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				PaintCell(e.Graphics, ClientRectangle, style, status == style);
			}

			// A square with a bar on the side it docks to (a smaller square in the middle for Fill).
			internal static void PaintCell(Graphics g, Rectangle r, DockStyle style, bool hot)
			{
				g.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.Control, r);
				g.DrawRectangle(SystemPens.ControlDarkDark, r.X, r.Y, r.Width - 1, r.Height - 1);
				Rectangle inner = Rectangle.Inflate(r, -5, -5);
				switch (style)
				{
					case DockStyle.Top:
						inner.Height /= 3;
						break;
					case DockStyle.Bottom:
						inner.Y += inner.Height - inner.Height / 3;
						inner.Height /= 3;
						break;
					case DockStyle.Left:
						inner.Width /= 3;
						break;
					case DockStyle.Right:
						inner.X += inner.Width - inner.Width / 3;
						inner.Width /= 3;
						break;
				}
				g.FillRectangle(SystemBrushes.ControlDarkDark, inner);
			}
		}
	}
}
