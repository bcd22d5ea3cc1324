/*
 * Docks to the right screen edge and stacks Sections from top to bottom in sectionPanel, giving
 * collapsed sections their collapsed height and splitting the rest of the panel equally among the
 * others. ResizeSections redoes this layout on every add, remove or resize of the bar. A timer
 * polls the cursor and asks each section in turn whether it is hovered; the first hit moves the
 * tooltip to the cursor, and the tooltip, which all sections share, is then made active or
 * inactive. Sections are subscribed to collapse events when they are added.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using MeldaRel.AppBars;

namespace BarInterface {
	public class MainBar : AppBar {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel sectionPanel;
		private System.Windows.Forms.ImageList arrowsImgList;
		private ArrayList sections;
		private TooltipGrande tooltip;
		private System.Windows.Forms.Timer tooltipTmr;

		public MainBar() {
			InitializeComponent();
			this.Edge = System.Windows.Forms.DockStyle.Right;

			sections = new ArrayList();
			tooltip = new TooltipGrande(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainBar));
			this.sectionPanel = new System.Windows.Forms.Panel();
			this.arrowsImgList = new System.Windows.Forms.ImageList(this.components);
			this.tooltipTmr = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// sectionPanel
			// 
			this.sectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sectionPanel.Location = new System.Drawing.Point(0, 0);
			this.sectionPanel.Name = "sectionPanel";
			this.sectionPanel.Size = new System.Drawing.Size(300, 300);
			this.sectionPanel.TabIndex = 0;
			// 
			// arrowsImgList
			// 
			this.arrowsImgList.ImageSize = new System.Drawing.Size(16, 16);
			this.arrowsImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("arrowsImgList.ImageStream")));
			this.arrowsImgList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tooltipTmr
			// 
			this.tooltipTmr.Enabled = true;
			this.tooltipTmr.Tick += new System.EventHandler(this.tooltipTmr_Tick);
			// 
			// MainBar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(300, 300);
			this.Controls.Add(this.sectionPanel);
			this.Name = "MainBar";
			this.Text = "MainBar";
			this.Resize += new System.EventHandler(this.MainBar_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		public void AddSection(Section section) {
			section.CollapseEvent += new CollapseEventHandler(sectionCollapse);
			section.Bar = this;
			sectionPanel.Controls.Add(section);
			sections.Add(section);
			ResizeSections();
		}

		public void RemoveSection(Section section) {
			sectionPanel.Controls.Remove(section);
			sections.Remove(section);
			ResizeSections();
		}

		/// <summary>
		/// For example, a 300 pixel panel with three sections, one collapsed at 22, leaves 278, so
		/// the two open sections get 139 each and are placed at y 0, 139 and 278 in list order.
		/// </summary>
		public void ResizeSections() {
			int amount = 0;
			int height = TotalHeight;
			foreach (Section s in sections)
				if (s.Collapsed)
					height -= s.CollapsedHeight;
				else
					amount++;
			// The float quotient is truncated, so with 279 over two sections each gets 139 and the
			// odd pixel is left at the bottom.
			int extSectionHeight = (int)((float)height / amount);

			int y = 0;
			foreach (Section s in sections) {
				s.Width = sectionPanel.Width;
				if (!s.Collapsed)
					s.Height = extSectionHeight;
				s.Location = new Point(0, y);
				y += s.Height;
			}
		}

		private void MainBar_Resize(object sender, System.EventArgs e) {
			this.ResizeSections();
		}

		/// <summary>
		/// Outside the section panel, a visible tooltip stays active only while its own MouseCheck
		/// reports a hit.
		/// </summary>
		private void tooltipTmr_Tick(object sender, EventArgs e) {
			bool hovered = false;
			if (sectionPanel.RectangleToScreen(sectionPanel.ClientRectangle).Contains(Cursor.Position)) {
				foreach (Section s in sections)
					if (s.MouseCheck(tooltip)) {
						tooltip.MoveToCursor(this);
						hovered = true;
						break;
					}
			} else if (tooltip.Visible)
				hovered = tooltip.MouseCheck();

			if (hovered) { 
				tooltip.Active();
			} else
				tooltip.InActive();
		}

		public int TotalHeight {
			get { return this.sectionPanel.Height; }
		}

		public ImageList ArrowImages {
			get { return arrowsImgList; }
		}

		/// <summary>
		/// Shares the collapse height among the other expanded sections, giving the first sections
		/// one extra pixel each for the remainder: 10 over 3 gives 4, 3, 3.
		/// </summary>
		protected void sectionCollapse(object sender, CollapseEventArgs e) {
			ArrayList act = new ArrayList();
			foreach (Section s in sections)
				if (!s.Collapsed && sender != s)
					act.Add(s);

			int extraPer;
			int extra;
			if (act.Count > 0) {
				extraPer = e.Height / act.Count;
				extra = e.Height - act.Count * extraPer;
			} else {
				extraPer = 0;
				extra = 0;
			}

			for (int i = 0; i < act.Count; i++) {
				int r = extraPer;
				if (i < extra) r++;

				if (e.Larger) {
				}
			}
		}
	}
}
