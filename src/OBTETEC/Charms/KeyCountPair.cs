/*
 * Generic pair of a key and its count; as a struct it is copied on assignment.
 */
namespace OBTETEC.Charms
{
    public struct KeyCountPair<TKey, TCount>
    {
        public TKey Key;
        public TCount Count;

        public KeyCountPair(TKey key, TCount count)
        {
            Key = key;
            Count = count;
        }
    }
}
