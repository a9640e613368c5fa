/*
 * Wraps any event object; Type gives its runtime type and throws on null data.
 */
using System;

public class ARPGEventItem
{
	public object eventdata;

	public ARPGEventItem(object _eventdata)
	{
		eventdata = _eventdata;
	}

	public Type Type
	{
		get { return eventdata.GetType(); }
	}
}
