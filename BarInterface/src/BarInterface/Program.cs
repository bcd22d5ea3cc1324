/*
 * Builds a movable, sizable bar of three sections, each with two groups of two items, and runs it
 * as the application's main window, with settings kept under a registry key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface {
	public class Program {
		[STAThread]
		public static void Main() {
			MainBar bar = new MainBar();
			bar.Movable = true;
			bar.Sizable = true;
			bar.AutoSaveSettingsKey = @"Software\BarInterface";
			for (int s = 1; s <= 3; s++) {
				Section section = new Section();
				section.Title = "Section " + s;
				bar.AddSection(section);
				for (int g = 1; g <= 2; g++) {
					Group group = new Group();
					group.Title = "Group " + s + "." + g;
					section.AddGroup(group);
					for (int i = 0; i < 2; i++) {
						Item item = new Item(group);
						// Each item's first view is sized to its group's item width by 30 before
						// the item joins the group.
						item.ResetView(new Size(group.ItemWidth, 30));
						group.AddItem(item);
					}
				}
			}
			Application.Run(bar);
		}
	}
}
