using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Agilent.AgMWSwitch.Interop
{
	/// <summary>
	/// Coclass interface of the switch driver, the type that an instance created by class id is
	/// used through.
	/// </summary>
	[ComImport, Guid("164BF461-A0F4-4586-9B8E-F795B102EBB2"), 
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface AgMWSwitch : IAgMWSwitch 
	{
	}
}
