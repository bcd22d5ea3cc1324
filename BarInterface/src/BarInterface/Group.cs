/*
 * Shows a titled stack of Items and keeps its own height equal to the title strip plus the item
 * heights, recomputed by ResizeGroup after every add, remove, shrink, expand or hover growth. Item
 * space is negotiated with the owning Section: AddItem asks it for room with RequestSpace and
 * RemoveItem gives room back with ReleaseSpace, so Section must be set before items are added.
 * Shrink and Expand spread an amount evenly over the items that can still move, repeating until it
 * is used up or no item can move, and return the rest. MouseCheck tells the caller whether the
 * cursor is over the group and updates the shared tooltip.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface {
	public class Group : UserControl {
		private System.Windows.Forms.Panel itemPanel;
		private System.Windows.Forms.Label titleLbl;
		/// <summary>
		/// Holds the same Items as itemPanel, in add order; every size sum and hover check walks
		/// this list.
		/// </summary>
		private ArrayList items;
		private System.Windows.Forms.Panel titlePanel;
		private Section section;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Group() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			items = new ArrayList();

			// An empty group is only as tall as its title strip, 16 pixels from the designer.
			this.Height = titlePanel.Height;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.titlePanel = new System.Windows.Forms.Panel();
			this.titleLbl = new System.Windows.Forms.Label();
			this.itemPanel = new System.Windows.Forms.Panel();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.Controls.Add(this.titleLbl);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Location = new System.Drawing.Point(0, 0);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(150, 16);
			this.titlePanel.TabIndex = 0;
			// 
			// titleLbl
			// 
			this.titleLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.titleLbl.Location = new System.Drawing.Point(0, 0);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(150, 16);
			this.titleLbl.TabIndex = 0;
			// 
			// itemPanel
			// 
			this.itemPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemPanel.Location = new System.Drawing.Point(0, 16);
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(150, 134);
			this.itemPanel.TabIndex = 1;
			// 
			// Group
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.itemPanel);
			this.Controls.Add(this.titlePanel);
			this.Name = "Group";
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public string Title {
			get { return titleLbl.Text; }
			set { titleLbl.Text = value; }
		}

		public Section Section {
			get { return section; }
			set { section = value; }
		}

		/// <summary>
		/// True when every item sits at its minimum, and also true with no items, so the Section
		/// treats an empty group as unable to shrink.
		/// </summary>
		public bool IsMin {
			get {
				bool ret = true;
				foreach (Item item in items)
					if (!item.IsMin)
						ret = false;

				return ret;
			}
		}

		/// <summary>
		/// Sums the item minimums only; the title strip is not included.
		/// </summary>
		public int MinSize {
			get {
				int ret = 0;
				foreach (Item item in items)
					ret += item.MinHeight;

				return ret;
			}
		}

		public int ItemWidth {
			get { return itemPanel.Width; }
		}

		public bool IsMax {
			get {
				bool ret = true;
				foreach (Item item in items)
					if (!item.IsMax)
						ret = false;
				return ret;
			}
		}

		private void ResizeGroup() {
			int height = 0;

			foreach (Item item in items)
				height += item.Height;

			// For example, a 16 pixel title with items of 30 and 20 gives a height of 66.
			this.Height = titlePanel.Height + height;
			this.Width = itemPanel.Width;
		}

		public void AddItem(Item item) {
			item.Width = this.itemPanel.Width;
			item.Dock = DockStyle.Top;
			// The Section may grant less than the item asked for; the item takes whatever height
			// was granted.
			item.Height = Section.RequestSpace(item.Height);
			items.Add(item);
			itemPanel.Controls.Add(item);
			ResizeGroup();
		}

		public void RemoveItem(Item item) {
			itemPanel.Controls.Remove(item);
			items.Remove(item);
			this.Section.ReleaseSpace( item.Height );
			ResizeGroup();
		}

		/// <summary>
		/// Shrink this Group to give some space to others
		/// </summary>
		/// <param name="shrinkSpace">Amount of space needed</param>
		/// <returns>Amount that can't be freed</returns> 
		public int Shrink(int shrinkSpace) {
			bool failed = false;

			// Each pass collects the items not yet at their minimum; when none remain, failed
			// stays true and the loop ends with the unfreed amount.
			while (shrinkSpace != 0 && !failed) {
				failed = true;
				ArrayList todo = new ArrayList();
				foreach (Item itm in items)
					if (!itm.IsMin) {
						failed = false;
						todo.Add(itm);
					}

				if (!failed) {
					// For example, 7 pixels over 3 items gives divideItem 2 and extra 1, so the
					// shares are 3, 2, 2; only the part each item actually freed (share minus its
					// result) is taken off.
					int divideItem = shrinkSpace / todo.Count;
					int extra = shrinkSpace - divideItem * todo.Count;

					for (int i = 0; i < todo.Count; i++) {
						int share = divideItem;
						if (i < extra) share++;

						int result = ((Item)todo[i]).Shrink(share);
						shrinkSpace -= share - result;
					}
				}
			}

			ResizeGroup();

			return shrinkSpace;
		}

		/// <summary>
		/// Expand this Group to give some space to others
		/// </summary>
		/// <param name="expandSpace">Amount of space needed to be freed</param>
		/// <returns>Amount that can't be freed</returns>
		public int Expand(int expandSpace) {
			bool failed = false;

			// Works like Shrink, but picks items not yet at their maximum and grows them.
			while (expandSpace != 0 && !failed) {
				failed = true;
				ArrayList todo = new ArrayList();
				foreach (Item itm in items)
					if (!itm.IsMax) {
						failed = false;
						todo.Add(itm);
					}

				if (!failed) {
					int divideItem = expandSpace / todo.Count;
					int extra = expandSpace - divideItem * todo.Count;

					for (int i = 0; i < todo.Count; i++) {
						int share = divideItem;
						if (i < extra) share++;

						int result = ((Item)todo[i]).Expand(share);
						expandSpace -= share - result;
					}
				}
			}

			ResizeGroup();

			return expandSpace;
		}

		public bool MouseCheck(TooltipGrande tooltip) {
			bool ret = false;

			// A hit on the title shows the group's tooltip, which is rebuilt only when the tooltip
			// is not already showing this group.
			if (titlePanel.RectangleToScreen(titlePanel.ClientRectangle).Contains(Cursor.Position)) {
				ret = true;
				if (this != tooltip.SourceControl)
					tooltip.SetToolDisplay(this, GetTooltipView());
			} else if (itemPanel.RectangleToScreen(itemPanel.ClientRectangle).Contains(Cursor.Position)) {
				// The first item that reports a hit ends the search.
				foreach (Item itm in items)
					if (itm.MouseCheck(tooltip)) {
						ret = true;
						// A hovered item may have grown.
						ResizeGroup();
						break;
					}
			}

			return ret;
		}

		/// <summary>
		/// The default view is a 150 by 150 label; subclasses can override it.
		/// </summary>
		public virtual Control GetTooltipView() {
			Label lb = new Label();
			lb.Height = 150;
			lb.Width = 150;
			lb.Text = this.Name + " tooltip view";
			return lb;
		}
	}
}
