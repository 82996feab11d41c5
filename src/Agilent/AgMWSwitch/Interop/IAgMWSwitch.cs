/*
 * Declares the COM interface through which managed code drives the native switch driver.
 * Initialize opens a session on a named resource, Close ends it, and Identity and Route return
 * further COM interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Agilent.AgMWSwitch.Interop
{
	/// <summary>
	/// Calls bind by vtable slot rather than DispId, so members must keep their native order after
	/// the inherited IIviDriver members; TypeIdentifier makes any declaration with this GUID
	/// equivalent.
	/// </summary>
	[ComImport, Guid("164BF461-A0F4-4586-9B8E-F795B102EBB2"), 
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface IAgMWSwitch : Ivi.Driver.Interop.IIviDriver 
	{
		[DispId(1610678273)]
		Ivi.Driver.Interop.IIviDriverIdentity Identity
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			
			get;
			
		}

		/// <summary>
		/// All strings cross as BSTRs; OptionString is marked optional, so callers may leave it
		/// out.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Initialize([In][MarshalAs(UnmanagedType.BStr)] string ResourceName, 
		                [In] bool IdQuery, 
		                [In] bool Reset, 
		                [Optional, MarshalAs(UnmanagedType.BStr)]
		                [In] string OptionString);
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Close();

		[DispId(1610743809)]
		IAgMWSwitchRoute Route
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			
			get;
			
		}

	}
}
