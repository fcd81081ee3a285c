// Stand-in for Firebase Analytics, which can't be had here: LogEvent keeps each event and prints it.
using System;
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, long parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }

        public string name { get; }
        public long value { get; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Each logged event as "Name Parameter=value".</summary>
        public static readonly List<string> events = new List<string>();

        public static void LogEvent(string name, Parameter parameter)
        {
            events.Add(name + " " + parameter.name + "=" + parameter.value);
            Console.WriteLine("Analytics: " + events[events.Count - 1]);
        }
    }
}
