using System.Resources;

namespace TallaRen.MilestonePlugin
{
    /// <summary>
    /// The plug-in's strings, read from ResManager.resx for the current UI culture.
    /// </summary>
    internal static class ResManager
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("TallaRen.MilestonePlugin.ResManager", typeof(ResManager).Assembly);

        internal static string ConnectFailed => ResourceManager.GetString(nameof(ConnectFailed));
        internal static string Name => ResourceManager.GetString(nameof(Name));
        internal static string ID => ResourceManager.GetString(nameof(ID));
        internal static string HasPTZ => ResourceManager.GetString(nameof(HasPTZ));
        internal static string VideoControlAddress => ResourceManager.GetString(nameof(VideoControlAddress));
        internal static string LoginName => ResourceManager.GetString(nameof(LoginName));
        internal static string Password => ResourceManager.GetString(nameof(Password));
        internal static string AuthType => ResourceManager.GetString(nameof(AuthType));
        internal static string License => ResourceManager.GetString(nameof(License));
        internal static string Version => ResourceManager.GetString(nameof(Version));
        internal static string AlarmName => ResourceManager.GetString(nameof(AlarmName));
        internal static string AlarmType => ResourceManager.GetString(nameof(AlarmType));
        internal static string Message => ResourceManager.GetString(nameof(Message));
        internal static string AlarmState => ResourceManager.GetString(nameof(AlarmState));
        internal static string Description => ResourceManager.GetString(nameof(Description));
        internal static string EventName => ResourceManager.GetString(nameof(EventName));
        internal static string EventType => ResourceManager.GetString(nameof(EventType));
    }
}
