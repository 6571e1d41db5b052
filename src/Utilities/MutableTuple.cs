/*
 * A pair whose values can be set, unlike its read-only base Tuple; made by Tuple.MutableCopy.
 */
namespace TCG.Utilities
{
    public class MutableTuple<T1, T2> : Tuple<T1, T2>
    {
        public MutableTuple(Tuple<T1, T2> tuple) : base(tuple)
        {
        }

        public override T1 Value1
        {
            get { return _value1; }
            set { _value1 = value; }
        }

        public override T2 Value2
        {
            get { return _value2; }
            set { _value2 = value; }
        }
    }
}
