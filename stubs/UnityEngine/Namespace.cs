// Stand-in for Unity's UnityEngine namespace: declared so that it exists before any of its types.
namespace UnityEngine { }
