/*
 * A read-only pair: both setters throw. Copy returns the same instance instead of a new one, and
 * MutableCopy builds a MutableTuple from this pair.
 */
namespace TCG.Utilities
{
	public class Tuple<T1, T2> 
	{
		protected T1 _value1;
		protected T2 _value2;

		public Tuple(T1 value1, T2 value2)
		{
			this._value1 = value1;
			this._value2 = value2;
		}

		public Tuple(Tuple<T1, T2> tuple)
		{
			// Reads the fields directly, so overridden Value1 and Value2 getters are bypassed.
			this._value1 = tuple._value1;
			this._value2 = tuple._value2;
		}

		public virtual T1 Value1 
		{ 
			get { return _value1; } 
			set { throw new System.InvalidOperationException("This tuple is read-only"); }
		}

		public virtual T2 Value2 
		{ 
			get { return _value2; } 
			set { throw new System.InvalidOperationException("This tuple is read-only"); }
		}

		public virtual Tuple<T1, T2> Copy()
		{
			return this;
		}

		public virtual MutableTuple<T1, T2> MutableCopy()
		{
			return new MutableTuple<T1, T2>(this);
		}
	}
}
