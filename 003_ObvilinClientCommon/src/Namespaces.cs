// Namespaces that files of this library import and that hold nothing those files use. They are
// declared here so that the imports resolve.
namespace Obvilin.ClientCommon.Comparers { }
namespace Obvilin.ClientCommon.Core.Net { }
namespace Obvilin.Log { }
namespace Obvilin.Log.SystemDescription { }
namespace Obvilin.RepeatingTaskImport { }
namespace Obvilin.PersistantData { }
namespace Cydalor.Text { }
namespace Obvilin.API.Client.Messaging { }
namespace Obvilin.ClientCommon.Resources { }
namespace Obvilin.ClientCommon.Constants { }
namespace Obvilin.ClientCommon.WPF.RadarModels.Filters { }
