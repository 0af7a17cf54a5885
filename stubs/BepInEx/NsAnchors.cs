namespace BepInEx { public class NsAnchor_BepInEx { } }
namespace BepInEx.Bootstrap { public class NsAnchor_BepInEx_Bootstrap { } }
namespace BepInEx.Configuration { public class NsAnchor_BepInEx_Configuration { } }
namespace BepInEx.Logging { public class NsAnchor_BepInEx_Logging { } }
