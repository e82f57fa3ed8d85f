// Stand-in for the analytics service (outside code): logs the event and sends nothing.
using UnityEngine;

public static class GoogleAnalyticsHelper
{
    public static void LogEvent(string category, string action, string label, string playerId, int value)
    {
        Debug.Log("Analytics event: " + category + ", " + action + ", " + label + ", " + playerId + ", " + value);
    }
}
