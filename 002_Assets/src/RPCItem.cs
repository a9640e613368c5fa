using System;
using System.Reflection;

public class RPCItem
{
	/// <summary>
	/// This is null for a method that did not bind; check it before calling.
	/// </summary>
	public Func<int, bool> action;

	public RPCItem(ARPGProcess01 target, MethodInfo method)
	{
		// RPC_ methods are bool (int chID); anything else named like them is left unbound
		action = (Func<int, bool>)Delegate.CreateDelegate(typeof(Func<int, bool>), target, method, false);
	}
}
