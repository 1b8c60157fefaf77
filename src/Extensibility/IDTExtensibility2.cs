namespace Extensibility
{
    using System.Runtime.InteropServices;
    using System;
    using System.Runtime.CompilerServices;

    [ComImport()]
    [Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
    [CompilerGenerated()]
    [TypeIdentifier()]
    public interface IDTExtensibility2
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void OnConnection([In, MarshalAs(UnmanagedType.IDispatch)] object Application, [In] ext_ConnectMode ConnectMode,
            [In, MarshalAs(UnmanagedType.IDispatch)] object AddInInst, [In] ref Array custom);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnDisconnection([In] ext_DisconnectMode RemoveMode, [In, System.Runtime.InteropServices.ComConversionLoss()] ref Array custom);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void OnAddInsUpdate([In, System.Runtime.InteropServices.ComConversionLoss()] ref Array custom);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void OnStartupComplete([In, System.Runtime.InteropServices.ComConversionLoss()] ref Array custom);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OnBeginShutdown([In, System.Runtime.InteropServices.ComConversionLoss()] ref Array custom);
    }
    
    [Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
    [CompilerGenerated()]
    [TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_ConnectMode")]
    public enum ext_ConnectMode
    {
        /// <summary>
        ///  Host already loaded when Add-in loaded.
        /// </summary>
        ext_cm_AfterStartup,
        /// <summary>
        ///  Add-in loaded automatically when the Host was loaded.
        /// </summary>
        ext_cm_Startup,
        /// <summary>
        ///  Add-in loaded manually by using User interface. Entry saved in the Registry.
        /// </summary>
        ext_cm_External,
        /// <summary>
        ///  Add-in loaded manually from the command line using the /Command switch.
        /// </summary>
        ext_cm_CommandLine,
        /// <summary>
        ///  Add-in loaded automatically when the Host solution was loaded.
        /// </summary>
        ext_cm_Solution,
        /// <summary>
        ///  Add-in loaded manually by using User interface. Entry NOT saved in the Registry.
        /// </summary>
        ext_cm_UISetup,
    }

    [Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
    [CompilerGenerated()]
    [TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_DisconnectMode")]
    public enum ext_DisconnectMode
    {
        /// <summary>
        ///  The host application is shutting down.
        /// </summary>
        ext_dm_HostShutdown,
        /// <summary>
        ///  The Add-in is being unloaded manually by the user.
        /// </summary> 
        ext_dm_UserClosed,
        ext_dm_UISetupComplete,
        ext_dm_SolutionClosed,
    }
}
