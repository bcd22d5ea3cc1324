using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	public class TooltipGrande : MeldaRel.AppBars.ToolTip
	{
		private System.Windows.Forms.Timer hideTmr;
		private System.ComponentModel.IContainer components;
		private bool disappear;
		private BarInterface.MainBar bar;
		private System.Windows.Forms.Control view;
		private System.Windows.Forms.Control source;

		public TooltipGrande(MainBar bar)
		{
			InitializeComponent();
			this.disappear = true;
			this.bar = bar;
			view = null;
			source = null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.hideTmr = new System.Windows.Forms.Timer(this.components);
			this.hideTmr.Interval = 500;
			this.hideTmr.Tick += new System.EventHandler(this.hideTmr_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(150, 150);
			this.Name = "TooltipGrande";
			this.Text = "TooltipGrande";

		}
		#endregion

		/// <summary>
		/// True while the cursor is over the client area, in screen coordinates.
		/// </summary>
		public bool MouseCheck()
		{
			return RectangleToScreen(base.ClientRectangle).Contains(Cursor.Position);
		}

		public void Active()
		{
			this.disappear = false;			
			if(!this.Visible)
				base.Show();
		}

		public void InActive()
		{
			this.disappear = true;
			// Hiding is deferred by one 500 ms tick; an Active call before the tick clears the
			// flag and keeps the window open.
			hideTmr.Enabled = true;
		}


		private void hideTmr_Tick(object sender, System.EventArgs e)
		{
			// One-shot: the timer stops on its first tick and InActive must start it again.
			hideTmr.Enabled = false;
			if (base.Visible && disappear)
				base.Hide();
		}

		public Control SourceControl
		{
			get
			{
				return this.source;
			}
		}

		/// <summary>
		/// Rebinds only when the source changes, so repeated calls for the same source do not stack
		/// extra SizeChanged handlers; the earlier view loses its handler.
		/// </summary>
		public void SetToolDisplay(System.Windows.Forms.Control sourceControl, System.Windows.Forms.Control displayControl) 
		{
			if (source == null || sourceControl != source) 
			{
				this.source = sourceControl;
				if (view != null)
					view.SizeChanged -= new EventHandler(view_SizeChanged);
				this.view = displayControl;
				view.SizeChanged += new EventHandler(view_SizeChanged);

				SetDisplay(bar, displayControl);	
			}
		}

		/// <summary>
		/// Rebuilds the display and moves the window to the cursor, so the tooltip follows the
		/// pointer when the content resizes.
		/// </summary>
		private void view_SizeChanged(object sender, EventArgs e)
		{
			SetDisplay(bar, view);
			MoveToCursor(bar);
		}
	}
	public delegate void CollapseEventHandler(object sender, CollapseEventArgs e);
}
