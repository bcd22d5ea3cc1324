/*
 * Event data carrying two read-only values fixed at construction: a Larger flag and a Height.
 */
namespace BarInterface
{
	public class CollapseEventArgs
	{
		private bool larger;
		private int height;
		public CollapseEventArgs(bool larger, int height)
		{
			this.larger = larger;
			this.height = height;
		}
		public bool Larger
		{
			get
			{
				return larger;
			}
		}
		public int Height
		{
			get
			{
				return height;
			}
		}
	}
}
