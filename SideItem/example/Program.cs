/*
 * Shows a plug-in item and the steps a host takes with it: find its display name on an attribute,
 * create it by reflection, start it with a shared dictionary, a path and a master flag, set a
 * width, ask for a tile and a focus view, then stop it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MeldaRel.Networking;
using SideItem;

namespace SideItemExample
{
	/// <summary>
	/// A plug-in item: a clock that shows the path it was started at.
	/// </summary>
	[ItemName("Clock")]
	public class ClockItem : IItem
	{
		string path;
		int width = 150;

		public void StartItem(SharedDictionary sd, string path, bool master) { this.path = path; }

		public void StopItem() { path = null; }

		public Control GetTile(Size size)
		{
			Label tile = new Label();
			// The height asked for is clamped between 16 and 50, and the width is the one last
			// set: asking 200 by 100 after SetWidth(120) gives 120 by 50.
			tile.Size = new Size(width, Math.Max(MinHeight(), Math.Min(MaxHeight(), size.Height)));
			tile.Text = DateTime.Now.ToShortTimeString();
			return tile;
		}

		public Control GetTransientFocus(Size size)
		{
			Label focus = new Label();
			// Unlike the tile, the focus view takes the size it is given unchanged.
			focus.Size = size;
			focus.Text = path + ": " + DateTime.Now.ToLongTimeString();
			return focus;
		}

		public void SeparateItem() { }

		public int MaxHeight() { return 50; }

		public int MinHeight() { return 16; }

		public void SetWidth(int width) { this.width = width; }
	}

	/// <summary>
	/// The host's part: name, start, tile and focus view, stop.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			Type type = typeof(ClockItem);
			ItemNameAttribute name = (ItemNameAttribute) Attribute.GetCustomAttribute(type, typeof(ItemNameAttribute));
			// Activator needs a public parameterless constructor, and the cast needs the type to
			// implement IItem.
			IItem item = (IItem) Activator.CreateInstance(type);
			item.StartItem(new SharedDictionary(), "/panel/clock", true);
			item.SetWidth(120);
			Console.WriteLine("Item: " + name.Name);
			// Prints 120 by 50, the clamped tile size.
			Console.WriteLine("Tile: " + item.GetTile(new Size(200, 100)).Size);
			Console.WriteLine("Focus: " + item.GetTransientFocus(new Size(300, 200)).Size);
			item.StopItem();
		}
	}
}
