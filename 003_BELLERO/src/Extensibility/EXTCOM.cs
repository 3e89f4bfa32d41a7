/*
 * Declares managed COM interop definitions for the add-in extensibility contract IDTExtensibility2
 * and its connect and disconnect mode enums. The host application calls into a managed add-in
 * through this interface. ComImport with the fixed Guid binds these declarations to the existing
 * COM interface, so no new type is created. The DispId values fix the dispatch slot of each
 * method. Every parameter is marshalled inward only. Object parameters cross as IDispatch, and the
 * custom argument is a SAFEARRAY of VARIANT passed by reference.
 */
namespace Extensibility
{
	using System.Runtime.InteropServices;

	#region IDTExtensibility interface 

	/// <summary>
	/// The Guid must match the registered interface exactly. Any change stops the host from finding
	/// this interface on the add-in.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
	[ComImport]
	public interface IDTExtensibility2
	{
		/// <summary>
		/// Application and AddInInst arrive as late-bound IDispatch objects. ConnectMode reports
		/// how the add-in is being loaded.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		void OnConnection ([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.IDispatch)] System.Object Application, 
			[System.Runtime.InteropServices.InAttribute()] ext_ConnectMode ConnectMode, 
			[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.IDispatch)] System.Object AddInInst, 
			[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref System.Array custom);

		/// <summary>
		/// RemoveMode reports why the add-in is being unloaded, using one of the ext_DisconnectMode
		/// values.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(2)]
		void OnDisconnection ([System.Runtime.InteropServices.InAttribute()] ext_DisconnectMode RemoveMode, 
			[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref System.Array custom);

		[System.Runtime.InteropServices.DispIdAttribute(3)]
		void OnAddInsUpdate ([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref System.Array custom);

		[System.Runtime.InteropServices.DispIdAttribute(4)]
		void OnStartupComplete ([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref System.Array custom);

		[System.Runtime.InteropServices.DispIdAttribute(5)]
		void OnBeginShutdown ([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref System.Array custom);
	}

	#endregion IDTExtensibility interface 

	#region ext_ConnectMode enum

	/// <summary>
	/// The host passes these raw integers to OnConnection, so the numeric values must stay as
	/// declared.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
	public enum ext_ConnectMode
	{
		ext_cm_AfterStartup =	0,
		ext_cm_Startup =		1,
		ext_cm_External =		2,
		ext_cm_CommandLine =	3,
		ext_cm_Solution	 =		4,
		ext_cm_UISetup =		5,
	}

	#endregion ext_ConnectMode enum

	#region ext_DisconnectMode enum

	/// <summary>
	/// The values are fixed for the same reason as ext_ConnectMode: the host sends the number, not
	/// the name.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
	public enum ext_DisconnectMode 
	{
		ext_dm_HostShutdown	 =	0,
		ext_dm_UserClosed =		1,
		ext_dm_UISetupComplete = 2,
		ext_dm_SolutionClosed =	3,
	}

	#endregion ext_DisconnectMode enum

	
}
