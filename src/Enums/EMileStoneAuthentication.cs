using System.Net;

namespace TallaRen.MilestonePlugin.Enums
{
    /// <summary>
    /// The ways to log in to the server, each with the scheme it is sent as.
    /// </summary>
    public enum EMileStoneAuthentication
    {
        Basic = AuthenticationSchemes.Basic,
        Windows = AuthenticationSchemes.Negotiate
    }
}
