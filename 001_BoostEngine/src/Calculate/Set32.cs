/*
 * Keeps a set of integers as the bits of one int, with item n stored as bit n, so items should be
 * 0 to 31; C# masks shift counts, so item 32 acts as 0. Count clears the lowest set bit on each
 * pass.
 */
namespace Boost.Engine.Calculate
{
	public struct Set32
	{
		int set;

		public int Count
		{
			get
			{
				var count = 0;
				var bits = set;
				while (bits != 0)
				{
					bits = bits & (bits - 1);
					count++;
				}
				return count;
			}
		}

		public void Add(int item)
		{
			set |= (1 << item);
		}

		public void Clear()
		{
			set = 0;
		}

		public bool Contains(int item)
		{
			return (set & (1 << item)) != 0;
		}

		public void Remove(int item)
		{
			set &= ~(1 << item);
		}

		public bool IsEmpty
		{
			get { return set == 0; }
		}
	}
}
