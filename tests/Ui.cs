using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BarInterface;

namespace BarInterface.Tests
{
	/// <summary>
	/// Real pointer input through xdotool, and the message pump that delivers it.
	/// </summary>
	static class Ui
	{
		public static void Pump(int ms)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static void Xdo(string args)
		{
			Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }).WaitForExit();
			Pump(150);
		}

		public static void Drag(Point from, params Point[] path)
		{
			Xdo(string.Format("mousemove {0} {1} mousedown 1", from.X, from.Y));
			foreach (Point p in path) Xdo(string.Format("mousemove {0} {1}", p.X, p.Y));
			Xdo("mouseup 1");
			Pump(300);
		}

		public static void Click(Point p)
		{
			Xdo(string.Format("mousemove {0} {1} click 1", p.X, p.Y));
			Pump(300);
		}

		/// <summary>
		/// A shown bar filled as the start fills it: sections of groups of items, each item's first
		/// view set before it is added.
		/// </summary>
		public static MainBar Bar(int sections, int groups, int items)
		{
			MainBar bar = new MainBar();
			bar.Show();
			Pump(300);
			for (int s = 0; s < sections; s++)
			{
				Section section = new Section();
				section.Title = "Section " + s;
				bar.AddSection(section);
				for (int g = 0; g < groups; g++)
				{
					Group group = new Group();
					section.AddGroup(group);
					for (int i = 0; i < items; i++)
					{
						Item item = new Item(group);
						item.ResetView(new Size(group.ItemWidth, 30));
						group.AddItem(item);
					}
				}
			}
			Pump(300);
			return bar;
		}

		public static Point Center(Control c)
		{
			Rectangle r = c.RectangleToScreen(c.ClientRectangle);
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}
	}
}
