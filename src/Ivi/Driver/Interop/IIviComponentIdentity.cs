using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ivi.Driver.Interop
{
	/// <summary>
	/// Base of the IVI identity interfaces.
	/// </summary>
	[Guid("47ED5185-A398-11D4-BA58-000064657374")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IIviComponentIdentity 
	{
	}
}
