/*
 * Shows a collapsible, titled panel of Groups and keeps a pixel budget, freespace, for the part of
 * groupPanel that no group or aggregate item holds. RequestSpace hands out pixels from that
 * budget, first shrinking groups and then folding groups into the AggregateItem when shrinking is
 * not enough; ReleaseSpace takes pixels back by unfolding groups, then growing them, and keeps the
 * rest as free space. Groups and items call these two methods as they change size, and a resize of
 * groupPanel rebalances the budget. Collapse and Expand show or hide the panel, ask the bar for a
 * new layout, and raise CollapseEvent with the panel height, so Bar must be set first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace BarInterface {
	public class Section : UserControl {
		private System.Windows.Forms.Label titleLbl;
		private System.Windows.Forms.Panel groupPanel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button collapseExpandBtn;
		private MainBar bar;
		private ArrayList groups;
		private System.Windows.Forms.Panel titlePanel;
		private System.Windows.Forms.Panel blackPanel;
		private System.Windows.Forms.Panel panel2;
		private bool collapsed;
		/// <summary>
		/// Pixels of groupPanel not claimed by groups or the aggregate item; at first this is the
		/// whole panel, 129 from the designer.
		/// </summary>
		private int freespace;
		/// <summary>
		/// Takes in groups when shrinking alone cannot free enough room; its Minsize counts against
		/// the budget only while it is in groupPanel.
		/// </summary>
		private AggregateItem aggItem;

		public Section() {
			InitializeComponent();

			groups = new ArrayList();

			freespace = groupPanel.Height;

			aggItem = new AggregateItem();

			collapsed = false;
		}

		public MainBar Bar {
			get { return bar; }
			set { bar = value; }
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Section));
			this.titleLbl = new System.Windows.Forms.Label();
			this.collapseExpandBtn = new System.Windows.Forms.Button();
			this.groupPanel = new System.Windows.Forms.Panel();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.blackPanel = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleLbl
			// 
			this.titleLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.titleLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLbl.Location = new System.Drawing.Point(0, 3);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(134, 16);
			this.titleLbl.TabIndex = 0;
			this.titleLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// collapseExpandBtn
			// 
			this.collapseExpandBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.collapseExpandBtn.Image = ((System.Drawing.Image)(resources.GetObject("collapseExpandBtn.Image")));
			this.collapseExpandBtn.Location = new System.Drawing.Point(136, 3);
			this.collapseExpandBtn.Name = "collapseExpandBtn";
			this.collapseExpandBtn.Size = new System.Drawing.Size(16, 16);
			this.collapseExpandBtn.TabIndex = 1;
			this.collapseExpandBtn.Click += new System.EventHandler(this.collapseExpandBtn_Click);
			// 
			// groupPanel
			// 
			this.groupPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupPanel.Location = new System.Drawing.Point(0, 21);
			this.groupPanel.Name = "groupPanel";
			this.groupPanel.Size = new System.Drawing.Size(150, 129);
			this.groupPanel.TabIndex = 2;
			this.groupPanel.Resize += new System.EventHandler(this.groupPanel_Resize);
			// 
			// titlePanel
			// 
			this.titlePanel.Controls.Add(this.collapseExpandBtn);
			this.titlePanel.Controls.Add(this.titleLbl);
			this.titlePanel.Controls.Add(this.blackPanel);
			this.titlePanel.Controls.Add(this.panel2);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Location = new System.Drawing.Point(0, 0);
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(150, 21);
			this.titlePanel.TabIndex = 3;
			// 
			// blackPanel
			// 
			this.blackPanel.BackColor = System.Drawing.Color.Black;
			this.blackPanel.Location = new System.Drawing.Point(0, 19);
			this.blackPanel.Name = "blackPanel";
			this.blackPanel.Size = new System.Drawing.Size(150, 3);
			this.blackPanel.TabIndex = 4;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Black;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(150, 3);
			this.panel2.TabIndex = 5;
			// 
			// Section
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.groupPanel);
			this.Controls.Add(this.titlePanel);
			this.Name = "Section";
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		public event CollapseEventHandler CollapseEvent;
		protected virtual void OnCollapseEvent(CollapseEventArgs e) {
			if (CollapseEvent != null)
				CollapseEvent(this, e);
		}

		public bool Collapsed {
			get { return collapsed; }
		}

		public int CollapsedHeight {
			// With the designer sizes this is 16 + 3 + 3 = 22.
			get { return titleLbl.Height + blackPanel.Height + panel2.Height; }
		}

		public string Title {
			get { return titleLbl.Text; }
			set { titleLbl.Text = value; }
		}

		public void Expand() {
			groupPanel.Visible = true;
			collapsed = false;
			collapseExpandBtn.Image = Bar.ArrowImages.Images[0];
			bar.ResizeSections();
			// The event is raised after the relayout and carries true with the group panel height.
			CollapseEventArgs e = new CollapseEventArgs(true, groupPanel.Height);
			OnCollapseEvent(e);
		}

		public void Collapse() {
			collapsed = true;
			// The height is read before the panel is hidden and the section shrinks to its title.
			CollapseEventArgs e = new CollapseEventArgs(false, groupPanel.Height);
			groupPanel.Visible = false;
			this.Height = CollapsedHeight;
			collapseExpandBtn.Image = Bar.ArrowImages.Images[1];
			bar.ResizeSections();
			OnCollapseEvent(e);
		}

		private void collapseExpandBtn_Click(object sender, System.EventArgs e) {
			if (Collapsed)
				Expand();
			else
				Collapse();
		}

		public void AddGroup(Group group) {
			SuspendLayout();
			group.Section = this;
			// The group is not yet in groupPanel, so RequestSpace cannot pick it as a group to
			// shrink.
			RequestSpace(group.Height);
			groups.Add(group);
			group.Dock = DockStyle.Top;
			groupPanel.Controls.Add(group);
			ResumeLayout(true);
		}

		public void RemoveGroup(Group group) {
			SuspendLayout();
			groupPanel.Controls.Remove(group);
			groups.Remove(group);
			ReleaseSpace(group.Height);
			ResumeLayout(true);
		}

		/// <summary>
		/// Recomputes the budget from scratch: a 129 panel with groups of 50 and 40 gives 39, which
		/// goes to the groups, while a drop to 80 gives minus 10, so 10 is requested back from
		/// them.
		/// </summary>
		private void groupPanel_Resize(object sender, System.EventArgs e) {
			if (!Collapsed) {
				freespace = groupPanel.Height;
				foreach (Group g in groups)
					freespace -= g.Height;
				if (groupPanel.Contains(aggItem))
					freespace -= aggItem.Minsize;

				foreach (Group g in groups)
					g.Width = groupPanel.Width;

				if (freespace < 0) {
					int deficit = -freespace;
					// Cleared first, or RequestSpace would count the deficit twice.
					freespace = 0;
					RequestSpace(deficit);
				} else {
					int surplus = freespace;
					freespace = 0;
					ReleaseSpace(surplus);
				}
			}
		}

		public int RequestSpace(int requested) {
			int ret = requested;

			// When enough is free, the full request is granted without touching any group.
			if (freespace >= requested)
				freespace = freespace - requested;
			else {
				int shortage = requested - freespace;
				int shrinkTot = 0;
				int surplus = 0;
				bool failed = false;

				//	First shrink all open groups
				while (shrinkTot < shortage && !failed) {
					failed = true;

					ArrayList todo = new ArrayList();
					foreach (Group g in groupPanel.Controls)
						if (!g.IsMin) {
							todo.Add(g);
							failed = false;
						}

					// When no group can shrink, groups are folded into the aggregate starting with
					// the last one in the list; showing the aggregate first costs its Minsize, so
					// that is counted as negative freed space.
					if (failed && groups.Count > 0) {
						if (aggItem == null) {
							aggItem = new AggregateItem();
							aggItem.Dock = DockStyle.Top;
							aggItem.Width = groupPanel.Width;
						}

						//	We need a bigger aggregate, Add a group from the top
						if (!groupPanel.Contains(aggItem)) {
							groupPanel.Controls.Add(aggItem);
							shrinkTot -= aggItem.Minsize;
						}

						while (shrinkTot < shortage && groups.Count > 0) {
							Group add = (Group)groups[groups.Count - 1];
							groups.Remove( add );
							groupPanel.Controls.Remove( add );
							aggItem.AddGroup( add );
							shrinkTot += add.Height;
						}

						// A folded group may free more than the shortage; the rest stays free.
						if (shrinkTot > shortage) {
							surplus = shrinkTot - shortage;
							shrinkTot = shortage;
						}

					} else if (!failed) {
						// Time to shrink a group at a time
						int divGroup = (shortage - shrinkTot) / todo.Count;
						// For example, 7 pixels still needed over 2 groups gives shares of 4 and
						// 3.
						int extra = shortage - shrinkTot - divGroup * todo.Count;

						for (int i = 0; i < todo.Count; i++) {
							int share = divGroup;
							if (i < extra) share++;

							Group grp = (Group)todo[i];
							int result = grp.Shrink(share);
							shrinkTot += share - result;
						}
					}
				}

				// The grant is the free space that was left plus the space freed, so a request for
				// 20 with 5 free and 15 freed returns 20; only the surplus from folding stays
				// free.
				ret = freespace + shrinkTot;
				freespace = surplus;
			}

			return ret;
		}

		public void ReleaseSpace(int released) {
			bool failed = false;

			while (released > 0 && !failed) {
				// Unfolding is tried only when the released amount covers the aggregate's
				// MinGroupsize; the returned groups go back to the panel and their heights are
				// taken out of released.
				if (aggItem.Count > 0 && released >= aggItem.MinGroupsize) {
					foreach (Group add in aggItem.ReleaseGroups(released)) {
						groupPanel.Controls.Add(add);
						groups.Add(add);
						released -= add.Height;
					}
					// The empty aggregate has left the panel, so its strip is free again.
					if (aggItem.Count == 0)
						released += aggItem.Minsize;

				} else {
					// Otherwise the rest is spread over the groups not yet at their maximum; the
					// loop ends when no group can grow.
					failed = true;

					ArrayList todo = new ArrayList();
					foreach (Group grp in groups)
						if (!grp.IsMax) {
							todo.Add(grp);
							failed = false;
						}

					if (!failed) {
						int divGroup = released / todo.Count;
						int extra = released - divGroup * todo.Count;

						for (int i = 0; i < todo.Count; i++) {
							int share = divGroup;
							if (i < extra) share++;

							Group grp = (Group)todo[i];
							int result = grp.Expand(share);
							released -= share - result;
						}
					}
				}
			}

			// Whatever no group could take stays in the budget.
			freespace += released;
		}

		public bool MouseCheck(TooltipGrande tooltip) {
			bool ret = false;

			if (titlePanel.RectangleToScreen(titlePanel.ClientRectangle).Contains(Cursor.Position)) {
				ret = true;
				if (this != tooltip.SourceControl)
					tooltip.SetToolDisplay(this, GetTooltipView());
			} else if (!Collapsed)
				if (groupPanel.RectangleToScreen(groupPanel.ClientRectangle).Contains(Cursor.Position)) {
					// Groups are checked only while the section is expanded and the cursor is over
					// the group panel.
					foreach (Group grp in groups)
						if (grp.MouseCheck(tooltip)) {
							ret = true;
							break;
						}
				}

			return ret;
		}

		public virtual Control GetTooltipView() {
			Label lb = new Label();
			lb.Height = 150;
			lb.Width = 150;
			lb.Text = this.Name + " Tooltip View.";
			return lb;
		}
	}
}
