// Namespaces that files of this part name in using directives while no type of theirs is used here.
// Declared empty so that those directives resolve.
namespace LogRouting { }
namespace Obvilin.Backend.Client.Encryption { }
namespace Obvilin.BlipData.AdminClient { }
namespace Obvilin.BlipData.Client { }
namespace Obvilin.BlipData.Extensions { }
namespace Obvilin.BlipData.ObvilinService.Client.Translation { }
namespace Obvilin.BlipData.ProtoTypes { }
namespace Obvilin.BlipData.Services { }
namespace Obvilin.Configuration { }
namespace Obvilin.Core.Helpers { }
namespace Obvilin.Core.Data { }
namespace Obvilin.GeoIP { }
namespace Obvilin.Password { }
namespace Obvilin.Protocol.Model { }
namespace Obvilin.RelayCommunicationCommon.Shared { }
namespace Obvilin.ScheduleData { }
namespace Obvilin.Service.Api.Client { }
namespace Obvilin.Service.Shared.CapturePoints { }
namespace Obvilin.Service.Shared.Features { }
namespace Obvilin.Service.Shared.IO { }
namespace Obvilin.Service.Shared.Protocol { }
namespace Obvilin.Service.Shared.TestProgram { }
namespace Obvilin.Shared { }
namespace Obvilin.UdpAnnouncementReceiver { }
