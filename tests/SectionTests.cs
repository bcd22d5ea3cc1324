/*
 * Checks how sections split the bar's height, how groups share a section's space among their
 * items, how groups that no longer fit are folded into the aggregate and brought back, and how the
 * tooltip follows the pointer and hides. Items are built the way Ui.Bar and the main program build
 * them, and controls are located by searching the control tree.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BarInterface.Tests
{
	public class SectionTests
	{
		/// <summary>
		/// Same steps as the bar's builders: first view set to the group's item width by 30, then
		/// added.
		/// </summary>
		static Item NewItem(Group group)
		{
			Item item = new Item(group);
			item.ResetView(new Size(group.ItemWidth, 30));
			group.AddItem(item);
			return item;
		}

		static T Find<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				// Checks each control itself before its children, so the first match in
				// depth-first order is returned.
				T found = c as T ?? Find<T>(c);
				if (found != null) return found;
			}
			return null;
		}

		[Fact]
		public void OpenSectionsShareTheBarHeightAndCollapsedOnesKeepTheirTitle()
		{
			using (MainBar bar = Ui.Bar(3, 1, 1))
			{
				Section[] s = Find<Panel>(bar).Controls.Cast<Section>().ToArray();
				// Integer division sets the shares: for a total of 900, sections start at 0, 300
				// and 600.
				Assert.Equal(new[] { 0, bar.TotalHeight / 3, 2 * (bar.TotalHeight / 3) }, s.Select(x => x.Top));
				Assert.All(s, x => Assert.Equal(bar.TotalHeight / 3, x.Height));
				s[1].Collapse();
				// A collapsed section keeps its 22-pixel title, and the open ones split the rest:
				// for 900 they get 439 each.
				Assert.Equal(new[] { (bar.TotalHeight - 22) / 2, 22, (bar.TotalHeight - 22) / 2 }, s.Select(x => x.Height));
				Assert.Equal(s[1].Bottom, s[2].Top);
			}
		}

		[Fact]
		public void TheArrowButtonFoldsASectionAndOpensItAgain()
		{
			using (MainBar bar = Ui.Bar(2, 1, 1))
			{
				Section[] s = Find<Panel>(bar).Controls.Cast<Section>().ToArray();
				// The arrow button is searched for inside the section's second child control.
				Button arrow = Find<Button>(s[0].Controls[1]);
				Image open = arrow.Image;
				Ui.Click(Ui.Center(arrow));
				Assert.True(s[0].Collapsed);
				Assert.NotSame(open, arrow.Image);
				Assert.Equal(bar.TotalHeight - 22, s[1].Height);
				Ui.Click(Ui.Center(arrow));
				Assert.False(s[0].Collapsed);
				Assert.Equal(bar.TotalHeight / 2, s[1].Height);
			}
		}

		[Fact]
		public void ItemsShareTheSectionSpaceAndHandItBackWhenRemoved()
		{
			Section section = new Section();
			section.Size = new Size(150, 150);
			Group group = new Group();
			section.AddGroup(group);
			Item[] items = Enumerable.Range(0, 4).Select(i => NewItem(group)).ToArray();
			// The fourth item's 7 missing pixels come from the others, the remainder first.
			Assert.Equal(new[] { 27, 28, 28, 30 }, items.Select(i => i.Height));
			// A 150 section less its 21-pixel title leaves 129 for the group, which is the
			// 16-pixel group title plus 113 for items. Three items take 90, so the fourth finds 23
			// free, 7 short of 30, and the others give up 3, 2 and 2.
			Assert.Equal(16 + 113, group.Height);
			group.RemoveItem(items[3]);
			// The 30 freed pixels go back as 10 to each remaining item: 27 becomes 37, and each 28
			// becomes 38.
			Assert.Equal(new[] { 37, 38, 38 }, items.Take(3).Select(i => i.Height));
			Assert.Equal(16 + 113, group.Height);
			// A smaller section takes only the missing pixels from the items.
			section.Height = 21 + 100;
			// A 100-pixel group leaves 84 for items, 29 less than 113, taken as 10, 10 and 9.
			Assert.Equal(new[] { 27, 28, 29 }, items.Take(3).Select(i => i.Height));
			// Items never grow past MaxHeight nor shrink below MinHeight.
			section.Height = 400;
			Assert.All(items.Take(3), i => Assert.Equal(50, i.Height));
			// Shrink returns what it could not give: 50 shrinks by 34 to the minimum 16 with
			// nothing left over, and a further 6 comes back whole.
			Assert.Equal(0, items[0].Shrink(34));
			Assert.Equal(6, items[0].Shrink(6));
			Assert.Equal(16, items[0].Height);
		}

		[Fact]
		public void GroupsThatNoLongerFitAreFoldedIntoTheAggregateAndComeBack()
		{
			Section section = new Section();
			section.Size = new Size(150, 150);
			Group[] groups = Enumerable.Range(0, 3).Select(g => new Group()).ToArray();
			foreach (Group g in groups)
			{
				section.AddGroup(g);
				NewItem(g);
				// The third group gets one item, so it needs less room than the first two.
				if (g != groups[2]) NewItem(g);
			}
			Panel panel = (Panel) groups[0].Parent;
			AggregateItem aggregate = panel.Controls.OfType<AggregateItem>().Single();
			Assert.Equal(2, aggregate.Count);
			Assert.Equal(0, aggregate.Top);
			// The first group fits, while the second and third no longer do, so only the first
			// stays in the panel.
			Assert.Null(groups[1].Parent);
			Assert.Null(groups[2].Parent);
			// A smaller section counts the aggregate's own height.
			section.Height = 140;
			// Whatever the section's height, the panel's children, aggregate included, fill the
			// panel exactly.
			Assert.Equal(panel.Height, panel.Controls.Cast<Control>().Sum(c => c.Height));
			section.Height = 21 + 250;
			Assert.Equal(0, aggregate.Count);
			Assert.Null(aggregate.Parent);
			Assert.Equal(250, panel.Controls.Cast<Control>().Sum(c => c.Height));
			// With 250 for the panel, every group returns, and the aggregate leaves once it is
			// empty.
			Assert.All(groups, g => Assert.Same(panel, g.Parent));
			// Once every group is folded, a further request is granted what is free, without failing.
			Group only = new Group();
			section = new Section();
			section.Size = new Size(150, 150);
			section.AddGroup(only);
			for (int i = 0; i < 10; i++) NewItem(only);
			// Ten items overflow even an otherwise empty section, so the only group folds itself.
			Assert.Null(only.Parent);
			// A fold that frees more than is missing grants what was asked and keeps the rest free.
			section = new Section();
			section.Size = new Size(150, 21 + 100);
			groups = Enumerable.Range(0, 5).Select(g => new Group()).ToArray();
			foreach (Group g in groups) section.AddGroup(g);
			// Folding empty groups frees more than the item's 30 pixels, so the new item keeps its
			// full height.
			Assert.Equal(30, NewItem(groups[0]).Height);
			// A shortage beyond all the groups folds every one of them, without failing.
			section = new Section();
			section.Size = new Size(150, 21 + 20);
			section.AddGroup(only = new Group());
			NewItem(only);
			// A 20-pixel panel cannot hold even one item, so the group folds.
			Assert.Null(only.Parent);
		}
	
		[Fact]
		public void TheControlUnderThePointerShowsItsTooltipBesideTheBar()
		{
			using (MainBar bar = Ui.Bar(1, 1, 20))
			{
				Item item = Find<Item>(bar);
				// Twenty items share one section, so each starts below the 50-pixel maximum.
				Assert.True(item.Height < 50);
				Point p = Ui.Center(item);
				Ui.Xdo(string.Format("mousemove {0} {1}", p.X, p.Y));
				// The wait lets the tooltip delay pass with messages pumped.
				Ui.Pump(1500);
				TooltipGrande tip = Application.OpenForms.OfType<TooltipGrande>().Single(t => t.Visible && t.SourceControl == item);
				Assert.Same(item, tip.SourceControl);
				Assert.Equal("Item tooltip view", tip.Controls[0].Text);
				// The bar is docked on the right, so the tip sits to its left at the pointer's
				// height, held above the bar's bottom.
				Assert.Equal(new Point(bar.Left - tip.Width, Math.Min(p.Y, bar.Bottom - tip.Height)), tip.Location);
				Assert.Equal(50, item.Height);
				Group group = (Group) item.Parent.Parent;
				// The item under the pointer grows to 50, and the group's height follows its items
				// plus the 16-pixel title.
				Assert.Equal(16 + item.Parent.Controls.Cast<Control>().Sum(c => c.Height), group.Height);
				// Point (20, 8) lies within the group's 16-pixel title strip, so the group becomes
				// the source.
				p = group.PointToScreen(new Point(20, 8));
				Ui.Xdo(string.Format("mousemove {0} {1}", p.X, p.Y));
				Assert.Same(group, tip.SourceControl);
				Assert.Equal("Group tooltip view", tip.Controls[0].Text);
				Ui.Xdo("mousemove 300 300");
				Ui.Pump(800);
				Assert.False(tip.Visible);
			}
		}

		[Fact]
		public void TheTooltipHidesATickAfterTurningInactiveUnlessActiveAgain()
		{
			using (MainBar bar = new MainBar())
			using (TooltipGrande tip = new TooltipGrande(bar))
			{
				tip.Active();
				Ui.Pump(100);
				Assert.True(tip.Visible);
				tip.InActive();
				// Turning active again before the hide takes effect keeps the tip visible.
				tip.Active();
				Ui.Pump(700);
				Assert.True(tip.Visible);
				tip.InActive();
				Ui.Pump(700);
				// Left inactive for 700 ms, the tip is hidden.
				Assert.False(tip.Visible);
			}
		}
	}
}
