using System;
using VideoOS.Platform.Data;

namespace TallaRen.MilestonePlugin.Common
{
    /// <summary>
    /// All classes inheriting from this class implement IEvents that are available at Milestone.
    /// </summary>
    internal abstract class MessageWrapper
    {
        /// <summary>
        /// The protected fields are set only by AlarmMessage and are read in its ConfigurateData.
        /// </summary>
        protected string Description;
        public string ItemID;
        public string Message;
        public string Name;

        protected ushort State;
        protected string StateName;
        public string Type;

        /// <summary>
        /// header must be an EventHeader or null. Any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public abstract object ConfigurateData(object header);
    }

    /// <summary>
    /// Holds an IAlarm's data such as the alarm state name, owner, comments and state.
    /// </summary>    
    internal sealed class AlarmMessage : MessageWrapper
    {
        /// <summary>
        /// Initializes a new instance of the AlarmMessage class.
        /// </summary>
        /// <param name="alarmName">The name of the alarm.</param>
        /// <param name="alarmType">The alarm type. Each type of alarm is paired with a distinct color.</param>
        /// <param name="alarmMessage">The alarm message.</param>
        /// <param name="alarmState">The state of the alarm.</param> 
        /// <param name="alarmStateName">The name of the alarm's current state.</param>
        /// <param name="alarmDescription">The alarm description.</param>
        /// <param name="elementID">The ID of the device reporting the alarm.</param>
        public AlarmMessage(string alarmName, string alarmType, string alarmMessage, ushort alarmState, string alarmStateName, string alarmDescription, string elementID)
        {
            Name = alarmName;
            Type = alarmType;
            Message = alarmMessage;
            Description = alarmDescription;
            State = alarmState;
            StateName = alarmStateName;
            ItemID = elementID;
        }

        /// <summary>
        /// Returns an alarm created for the Alarm Message.
        /// </summary>
        /// <param name="header">An EventHeader from the server.</param>
        /// <returns></returns>
        public override object ConfigurateData(object header)
        {
            // Only the header, state, state name and description are copied. Name, Type, Message
            // and ItemID do not reach the Alarm.
            return new Alarm
            {
                EventHeader = (EventHeader)header,
                StateName = this.StateName,
                State = this.State,
                Description = this.Description
            };
        }
    }
    
    /// <summary>
    /// Holds an IEvent's data such as the type, name etc.
    /// </summary>    
    internal sealed class EventMessage : MessageWrapper
    {
        /// <summary>
        /// Initializes a new instance of the EventMessage class.
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="eventType">The Event type.</param>
        /// <param name="eventMessage">The event message.</param>
        /// <param name="elementID">The ID of the device reporting the event.</param>
        public EventMessage(string eventName, string eventType, string eventMessage, string elementID)
        {
            // Description, State and StateName stay at their defaults (null, 0 and null), because
            // ConfigurateData here does not use them.
            this.Name = eventName;
            this.Type = eventType;
            this.Message = eventMessage;
            ItemID = elementID;
        }

        /// <summary>
        /// Returns an event created for the Event Message.
        /// </summary>
        /// <param name="header">An EventHeader from the server.</param>
        /// <returns></returns>
        public override object ConfigurateData(object header)
        {
            // Only the header is used here, with a new empty EventSequence. None of the message
            // fields are copied into the EventData.
            return new EventData
            {
                EventHeader = (EventHeader)header,
                EventSequence = new EventSequence()
            };
        }
    }
}
