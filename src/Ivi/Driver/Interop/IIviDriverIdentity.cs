/*
 * Declares the driver-identity COM interface, which adds an instrument-model string to the
 * component identity members it inherits.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ivi.Driver.Interop
{
	/// <summary>
	/// Member order must match the IVI identity vtable.
	/// </summary>
	[Guid("47ED5186-A398-11D4-BA58-000064657374")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IIviDriverIdentity : IIviComponentIdentity 
	{
		[DispId(1610743809)]
		string InstrumentModel
		{
			// The native BSTR result is marshalled into a managed string.
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			
			get;
			
		}


	}
}
