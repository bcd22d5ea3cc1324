using System;
using System.Collections;
using System.Windows.Forms;

namespace BarInterface {
	/// <summary>
	/// Holds the groups that no longer fit in a section, showing only its title strip at the top of
	/// the section's group panel. Groups come back last folded first, so they return to the
	/// section in their original order.
	/// </summary>
	public class AggregateItem : Group {
		private ArrayList folded;

		public AggregateItem() {
			folded = new ArrayList();
			Dock = DockStyle.Top;
		}

		public int Count {
			get { return folded.Count; }
		}

		/// <summary>
		/// The space that showing the aggregate takes: its title strip.
		/// </summary>
		public int Minsize {
			get { return Height; }
		}

		/// <summary>
		/// The height of the next group to come back.
		/// </summary>
		public int MinGroupsize {
			get { return ((Group)folded[folded.Count - 1]).Height; }
		}

		public void AddGroup(Group group) {
			folded.Add(group);
			Title = Count + " more";
		}

		/// <summary>
		/// Docking places the last control of the panel first, so the aggregate goes last whenever
		/// a group joins the panel, to stay at the top.
		/// </summary>
		protected override void OnParentChanged(EventArgs e) {
			base.OnParentChanged(e);
			if (Parent == null)
				return;
			Parent.ControlAdded -= new ControlEventHandler(KeepOnTop);
			Parent.ControlAdded += new ControlEventHandler(KeepOnTop);
			SendToBack();
		}

		private void KeepOnTop(object sender, ControlEventArgs e) {
			if (Parent != null)
				SendToBack();
		}

		/// <summary>
		/// The groups that fit in the amount leave the aggregate, and it leaves the section once
		/// it is empty.
		/// </summary>
		public Group[] ReleaseGroups(int released) {
			ArrayList ret = new ArrayList();
			while (Count > 0 && MinGroupsize <= released) {
				Group g = (Group)folded[folded.Count - 1];
				folded.RemoveAt(folded.Count - 1);
				released -= g.Height;
				ret.Add(g);
			}
			Title = Count + " more";
			if (Count == 0 && Parent != null)
				Parent.Controls.Remove(this);
			return (Group[])ret.ToArray(typeof(Group));
		}
	}
}
