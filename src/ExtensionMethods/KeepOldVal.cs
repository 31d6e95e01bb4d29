/*
 * Holds a value and the one before it; Set moves Current into Previous.
 */
namespace ExtensionMethods
{
    public struct KeepOldVal<T>
    {
        public T Current;
        public T Previous;

        public void Set(T value)
        {
            Previous = Current;
            Current = value;
        }
    }
}
