using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ivi.Driver.Interop
{
	/// <summary>
	/// Base interface of every IVI-COM driver.
	/// </summary>
	[Guid("47ED5184-A398-11D4-BA58-000064657374")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IIviDriver 
	{
	}
}
