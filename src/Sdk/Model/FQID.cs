/*
 * JSON-bound identifier wrapper that carries only the object's Guid.
 */
using System;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Sdk.Model
{
    [JsonObject]
    internal class FQID
    {
        public Guid ObjectId { get; set; }
    }
}
