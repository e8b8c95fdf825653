/*
 * JSON-bound camera record holding its identifier, display name and a string property map that is
 * read for PTZ support.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Sdk.Model
{
    [JsonObject]
    internal class CameraItem
    {
        public FQID FQID { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
