/*
 * Declares the routing interface that the switch driver's Route property returns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Ivi.Driver.Interop;

namespace Agilent.AgMWSwitch.Interop
{
	[Guid("59E699D3-9224-42C9-A050-A7F70FF810EE")]
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAgMWSwitchRoute 
	{
		/// <summary>
		/// Binding is by vtable slot, so CloseChannel must stay ahead of OpenAll.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void CloseChannel ([In][MarshalAs(UnmanagedType.BStr)] string Channel);
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OpenAll ();

	}
}
