// Stand-in for Unity's UnityEngine.Networking namespace: src only imports it.
namespace UnityEngine.Networking { internal static class Declared { } }
