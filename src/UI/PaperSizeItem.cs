/*
 * Holds one entry of the paper size list: a display name plus a width and height in the units the
 * page setup's PageWidth and PageHeight use. Equality and hashing look only at width and height,
 * so two entries with different names but the same size count as equal.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class PaperSizeItem : System.IEquatable<PaperSizeItem>
	{
		private string mName;
		private int mWidth;
		private int mHeight;

		public PaperSizeItem( string name, int width, int height )
		{
			this.mName = name;
			this.mWidth = width;
			this.mHeight = height;
		}

		public string Name { get { return this.mName; } }
		public int Width { get { return this.mWidth; } }
		public int Height { get { return this.mHeight; } }

		public override bool Equals( object obj )
		{
			PaperSizeItem other = obj as PaperSizeItem;
			return other != null && Equals( other );
		}
		
		public override int GetHashCode()
		{
			// Height is shifted 16 bits left before the XOR, so the same two numbers swapped
			// between width and height usually hash differently.
			return this.mWidth.GetHashCode() ^ ( this.mHeight.GetHashCode() << 16 );
		}

		public bool Equals(PaperSizeItem other)
		{
			if ( other == null ) return false;
			return this.mWidth == other.mWidth && this.mHeight == other.mHeight;
		}
	}
}
