using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;
using NodaTime;
using NodaTime.TimeZones;
using Sodium;

using Obvilin.RelayCommunicationCommon;
using static Obvilin.RelayCommunicationCommon.Conventions;

namespace Obvilin.Backend.Client
{
}
