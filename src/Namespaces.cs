// The game's own namespaces that its files name only in `using` lines; nothing in them is used.
namespace PRIRATRO { }
namespace OBTETEC.UI { }
namespace OBTETEC.Effects { }
namespace OBTETEC.LevelDesigner { }
namespace OBTETEC.Scrolling { }
namespace All.Txt { }
namespace CMExtensions { }
namespace Feedback { }
namespace FormatingTools { }
namespace LocalNotification { }
namespace Sc.KJ { }
namespace StaffMenus { }
namespace V20 { }
