// Stand-in for Newtonsoft.Json for Unity's AOT helper (Newtonsoft.Json.Utilities): it only matters for AOT builds, so nothing to do here.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>() { }

        public static void EnsureType<T>() { }
    }
}
