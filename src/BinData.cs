/*
 * Plain holder for the five integers of one decoded lookup row; CardInfo.splitBinData fills it
 * through the setters and locateBinPointer reads it while walking from row to row.
 */
namespace RenlaNia
{
	/// <summary>
	/// One 16-byte row of the card range lookup file
	/// </summary>
	internal class BinData
    {
        /// <summary>
        /// A range of 400000 with length 10 covers bins 400000 to 400009; a card whose first six
        /// digits fall there matches this row.
        /// </summary>
        private int range;
        private int length;
        /// <summary>
        /// left and right are jumps counted in rows, multiplied by 16 to get bytes; a jump of 0
        /// means the bin is not in the file.
        /// </summary>
        private int left;
        private int right;
        private int details;

        internal BinData()
        {
        }

        internal void setRange(int range)
        {
            this.range = range;
        }

        internal void setLength(int length)
        {
            this.length = length;
        }

        internal void setLeft(int left)
        {
            this.left = left;
        }

        internal void setRight(int right)
        {
            this.right = right;
        }

        internal void setDetails(int details)
        {
            this.details = details;
        }

        internal int getRange()
        {
            return range;
        }

        internal int getLength()
        {
            return length;
        }

        internal int getLeft()
        {
            return left;
        }

        internal int getRight()
        {
            return right;
        }

        internal int getDetails()
        {
            return details;
        }
    }
}
