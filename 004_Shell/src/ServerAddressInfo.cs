/*
 * Holds more MessagePack message types along with small helpers. A version parser fills missing
 * components with zero, a metric key is fixed to accumulated mode, and a window can get a native
 * handle without being shown. An input check trims text and keeps it only if it matches a pattern
 * from the string table.
 */
using System.Windows;
using System.Windows.Interop;
using MessagePack;
using Obvilin.Service.Shared;

[MessagePackObject(false)]
public sealed class ServerAddressInfo:MessageBase2
{
	public ServerAddressInfo(bool isActive, string hostName, string displayName)
	{
		this.isActive=isActive;
		this.hostName=hostName;
		this.displayName=displayName;
	}
	private readonly bool isActive;
	private readonly string hostName;
	private readonly string displayName;
	[MessagePack.Key(0)]public bool IsActive=>this.isActive;
	[MessagePack.Key(1)]public string HostName=>this.hostName;
	[MessagePack.Key(2)]public string DisplayName=>this.displayName;
}
internal sealed class VersionParser{internal static global::System.Version? ParseVersion(string v){if(global::System.Version.TryParse(v,out var version)){var major=version.Major;var minor=version.Minor;var revision=version.Revision;var build=version.Build;if(minor==-1)minor=0;if(revision==-1)revision=0;if(build==-1)build=0;return new(major,minor,build,revision);}return null;}internal static global::System.Version ParseVersionOrZero(string v)=>ParseVersion(v)??new(0,0,0,0);}
internal sealed class DefaultStatusReporter:MetricKey{public DefaultStatusReporter(string name, MetricSensitivity origin):base(name,origin,MetricMode.Accumulated){}}
[MessagePackObject(false)]
public sealed class DeviceListResult
{
	public DeviceListResult(ChangeSnapshot<ServiceIdentity> items)
	{
		this.items=items;
	}
	private readonly ChangeSnapshot<ServiceIdentity> items;
	[MessagePack.Key(0)]public ChangeSnapshot<ServiceIdentity> Items=>this.items;
}
public sealed class WindowHandleHost:Window{public WindowHandleHost(){

}public void InitializeHandle()
{
// EnsureHandle creates the native window handle without showing the window.
var windowInteropHelper=new WindowInteropHelper(this);windowInteropHelper.EnsureHandle();
}}
public static class InputValidator
{
	public static string?TrimIfValid(string self)
{
		// Null input gives null; otherwise only the trimmed text is matched and returned.
		if(self is null)return default;
		var trimmed=self.Trim();
		if(validPattern.IsMatch(trimmed))
		{
			return trimmed;
		}
		return default;
	}
	private static readonly System.Text.RegularExpressions.Regex validPattern=new(StringTable.Lookup(-274432937));
}
