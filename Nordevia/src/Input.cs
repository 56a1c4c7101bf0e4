/*
 * Holds one input's order, width, height and availability, with equality and hashing over all four
 * fields. Equals(object) requires the exact same runtime type, so a subclass instance never equals
 * a base instance.
 */
using System;

namespace Nordevia
{
	 class Input
	{
		public int OrderId { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public bool Available { get; set; }

		protected bool Equals(Input other)
		{
			return OrderId == other.OrderId && Width == other.Width && Height == other.Height && Available.Equals(other.Available);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Each field is folded in by multiplying the running value by 397 and XOR-ing the
				// next field; unchecked lets the product wrap on overflow instead of throwing.
				int hashCode = OrderId;
				hashCode = (hashCode*397) ^ Width;
				hashCode = (hashCode*397) ^ Height;
				hashCode = (hashCode*397) ^ Available.GetHashCode();
				return hashCode;
			}
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Input) obj);
		}
	}
}
