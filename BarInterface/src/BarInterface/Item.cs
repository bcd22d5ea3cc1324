using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface {
	/// <summary>
	/// An item's height moves between MinHeight and MaxHeight, and its view is rebuilt at the new
	/// size on every change.
	/// </summary>
	public class Item : UserControl {
		/// <summary>
		/// Pixels added per timer tick while hovered, so a hovered item grows step by step up to
		/// MaxHeight.
		/// </summary>
		private const int focusGrowth = 2;
		private System.Windows.Forms.Panel viewPanel;
		private System.Windows.Forms.Button closeButton;
		private Group group;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Item(Group group) {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.group = group;
		}

		/// <summary>
		/// Replaces the view with one built at the size.
		/// </summary>
		public void ResetView(Size size) {
			SuspendLayout();
			this.Size = size;
			ClearView();
			Control v = GetView(size);
			viewPanel.Controls.Add(v);
			v.SendToBack();

			ResumeLayout(true);
		}

		/// <summary>
		/// The old views are disposed as they leave the panel.
		/// </summary>
		private void ClearView() {
			for (int i = viewPanel.Controls.Count - 1; i >= 0; i--)
				viewPanel.Controls[i].Dispose();
			viewPanel.Controls.Clear();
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
			this.viewPanel = new System.Windows.Forms.Panel();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// viewPanel
			// 
			this.viewPanel.BackColor = System.Drawing.Color.Red;
			this.viewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewPanel.Location = new System.Drawing.Point(0, 0);
			this.viewPanel.Name = "viewPanel";
			this.viewPanel.Size = new System.Drawing.Size(150, 150);
			this.viewPanel.TabIndex = 0;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.Location = new System.Drawing.Point(136, 0);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(12, 12);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "X";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// Item
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.viewPanel);
			this.Name = "Item";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Empty hook for subclasses to override.
		/// </summary>
		protected virtual void closeButton_Click(object sender, EventArgs e) {
		}

		/// <summary>
		/// Exact comparison, so a height outside the range counts as neither minimal nor maximal.
		/// </summary>
		public bool IsMin {
			get { return this.Height == MinHeight; }
		}

		public bool IsMax {
			get { return this.Height == MaxHeight; }
		}

		public virtual int MaxHeight {
			get { return 50; }
		}

		public virtual int MinHeight {
			get { return 16; }
		}

		/// <summary>
		/// Shrink this item to give some space to others
		/// </summary>
		/// <param name="shrinkage">Amount of space needed to free, >0</param> 
		/// <returns>Amount that can't be freed, =shrinkage</returns> 
		public int Shrink(int shrinkage) {
			// Example: Height 30, MinHeight 16, shrinkage 20 gives a goal of 16 and returns 6.
			int balance;
			int goal;

			if (this.Height - MinHeight > shrinkage) {
				goal = this.Height - shrinkage;
				balance = 0;
			} else {
				balance = shrinkage - (this.Height - MinHeight);
				goal = MinHeight;
			}

			// The old view is discarded and rebuilt at the new size.
			ClearView();
			this.Height = goal;
			Control v = GetView(new Size(group.ItemWidth, goal));
			v.Size = new Size(group.ItemWidth, goal);
			viewPanel.Controls.Add(v);
			v.SendToBack();
			// Keeps the close button above the view panel after the view is re-added.
			closeButton.BringToFront();

			return balance;
		}

		/// <summary>
		/// Expand this item to give some space to others
		/// </summary>
		/// <param name="expansion">Amount of space needed to be freed, >0</param>
		/// <returns>Amount that can't be freed, smaller than expension</returns>
		public int Expand(int expansion) {
			// Example: Height 40, MaxHeight 50, expansion 15 gives a goal of 50 and returns 5.
			int balance;
			int goal;

			if (this.Height == MaxHeight) {
				balance = expansion;
				goal = this.Height;
			} else if (MaxHeight - this.Height > expansion) {
				goal = this.Height + expansion;
				balance = 0;
			} else {
				balance = expansion - (MaxHeight - this.Height);
				goal = MaxHeight;
			}

			// The view is rebuilt only when the height actually changes.
			if (balance != expansion) {
				ClearView();
				Control v = GetView(new Size(group.ItemWidth, goal));
				v.Size = new Size(group.ItemWidth, goal);
				this.Height = goal;
				viewPanel.Controls.Add(v);
				v.SendToBack();
				closeButton.BringToFront();
			}

			return balance;
		}

		public bool MouseCheck(TooltipGrande tooltip) {
			bool ret = false;
			if (viewPanel.RectangleToScreen(viewPanel.ClientRectangle).Contains(Cursor.Position)) {
				ret = true;
				// The growth is asked of the section, and what the item can't take goes back.
				if (!IsMax)
					group.Section.ReleaseSpace(Expand(group.Section.RequestSpace(focusGrowth)));

				if (this != tooltip.SourceControl)
					tooltip.SetToolDisplay(this, GetTooltipView());
			}

			return ret;
		}

		public virtual Control GetTooltipView() {
			Label lb = new Label();
			lb.Height = 150;
			lb.Width = 150;
			lb.Text = "Item tooltip view";
			return lb;
		}

		/// <summary>
		/// Called with the target size on every resize.
		/// </summary>
		public virtual Control GetView(Size size) {
			Label lb = new Label();
			lb.Size = size;
			lb.Text = "Item view";
			return lb;
		}
	}
}
