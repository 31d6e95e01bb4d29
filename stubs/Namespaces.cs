// Stand-in for outside namespaces that the game names only in `using` lines; a referenced namespace must hold a type, so each holds an internal marker.
namespace TMPro { internal static class Declared { } }
namespace Adjust { internal static class Declared { } }
namespace CreativeSpore.SmartColliders { internal static class Declared { } }
namespace UnityStandardAssets.CrossPlatformInput { internal static class Declared { } }
namespace ECM.Serialization.JsonSerializer { internal static class Declared { } }
namespace I2.Extensions { internal static class Declared { } }
namespace UnityEngine.Assertions { internal static class Declared { } }
namespace UnityEngine.Purchasing.Security { internal static class Declared { } }
