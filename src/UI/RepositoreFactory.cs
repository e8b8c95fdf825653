/*
 * Builds the rows for the look-up editors from the two enums, one row per member in ascending
 * value order: New, InProgress, OnHold, Closed. Alarm state rows bind as int, so they match the
 * int State of SettingsForSendingAlarm. Authentication rows bind as AuthenticationSchemes, so the
 * Windows row holds Negotiate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TallaRen.MilestonePlugin.Enums;

namespace TallaRen.MilestonePlugin.UI
{
    /// <summary>
    /// The rows of the look-up editors: RecName is shown, RecType is the value the editor binds.
    /// </summary>
    internal static class RepositoreFactory
    {
        internal sealed class Record
        {
            public string RecName { get; set; }
            public object RecType { get; set; }
        }

        public static List<Record> GetAlarmStatesList() =>
            Enum.GetValues(typeof(EAlarmState)).Cast<EAlarmState>()
                .Select(state => new Record { RecName = state.ToString(), RecType = (int)state }).ToList();

        public static List<Record> GetMileStoneAuthentication() =>
            Enum.GetValues(typeof(EMileStoneAuthentication)).Cast<EMileStoneAuthentication>()
                .Select(auth => new Record { RecName = auth.ToString(), RecType = (AuthenticationSchemes)auth }).ToList();
    }
}
