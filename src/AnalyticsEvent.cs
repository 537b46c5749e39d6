/*
 * Holds one analytics event's parameter dictionary, numeric value and info text, and hands them
 * out together through AccessData, which the analytics manager and providers call to unpack an
 * event.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsEvent
{
    protected Dictionary<string, object> _parameters;
    protected double _value;
    protected string _info;
    protected string _eventName;

    private List<string> _dictKeys;
    private List<object> _dictValues;

    public AnalyticsEvent() : this(null, 0, null) { }
    public AnalyticsEvent(Dictionary<string, object> parameters) : this(parameters, 0, null) { }
    public AnalyticsEvent(Dictionary<string, object> parameters, int value) : this(parameters, value, null) { }
    /// <summary>
    /// The shorter constructors forward here, filling null parameters, a value of 0 or null info as
    /// needed; the int value is widened into the double field.
    /// </summary>
    public AnalyticsEvent(Dictionary<string, object> parameters, int value, string info)
    {
        _parameters = parameters;
        _value = value;
        _info = info;
    }

    public string Serialize()
    {
        return string.Empty;
    }

    /// <summary>
    /// Hands back the stored dictionary reference itself, so a caller that changes it changes this
    /// event's parameters too.
    /// </summary>
    public void AccessData(out string name, out Dictionary<string, object> parameters, out double value, out string info)
    {
        name = _eventName;
        value = _value;
        info = _info;
        parameters = _parameters;
    }
}
