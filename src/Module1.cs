using AMOS;
using AMOSCommon;
using AMOSNLP;
using AOSNumericAlgebraicESO;
using AOSNumericNLPESO;
using b;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Reflection;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
	private const int EvaluationNotSupported = -3;

	[FixedAddressValueType]
	internal static Progress startupProgress1;
	[FixedAddressValueType]
	internal static int unloadStarted;
	[FixedAddressValueType]
	internal static Progress startupProgress2;
	[FixedAddressValueType]
	internal static int initialized;
	[FixedAddressValueType]
	internal static Progress startupProgress3;
	[FixedAddressValueType]
	internal static bool initializationFlag;
	[FixedAddressValueType]
	internal static Progress startupProgress4;
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;
	[FixedAddressValueType]
	internal static int lockRefCount;
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* DecodePointer(void* _Ptr);
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint p0);
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "FreeLibrary", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int FreeLibrary(HINSTANCE__* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* AllocateArray(uint p0);
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "LoadLibraryA", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* CombineStrings(sbyte* p0, sbyte* p1);
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseString(sbyte* p0);
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* DuplicateString(sbyte* p0);
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Sleep", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    
    /// <summary>
    /// Teardown always runs; the memory is freed only when bit 0 of flags is set, and the pointer
    /// is returned either way.
    /// </summary>
    internal unsafe static void* DeleteMessagesHandler(AMOSNLP.MessagesHandler* t, uint flags)
    {
        hp(t);
        if ((flags & 1U) != 0U)
            Module1.delete((void*)t);
        return (void*)t;
    }
    
    internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* bytes1 = (byte*)rguid1;
        byte* bytes2 = (byte*)rguid2;
        // GUIDs are compared byte by byte over all 16 bytes, returning 1 only if every byte
        // matches.
        for (int index = 0; index < 16; index++)
        {
            if (bytes1[index] != bytes2[index])
                return 0;
        }
        return 1;
    }
    
    internal unsafe static IUnknown* GetUnknown(IUnknown* t)
    {
        return t;
    }
    
    internal unsafe static uint AddRef(AMOSNLP.AOSNLPESO* t)
    {
        *(int*)((byte*)t + 44) = *(int*)((byte*)t + 44) + 1;
        return (uint)*(int*)((byte*)t + 44);
    }
    
    /// <summary>
    /// Problem sizes are read from fixed offsets: variables at 24, constraints at 28, nonlinear
    /// constraints at 32.
    /// </summary>
    internal unsafe static int GetNumVar(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 24);
    }
    
    internal unsafe static int GetNumConstr(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 28);
    }
    
    internal unsafe static int GetNumNLPConstr(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 32);
    }
    
    internal unsafe static ATretcode GetBounds(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* lowerb_CA, double* upperb_CA)
    {
        // Byte offset 16 holds a handle to the managed facade; if the handle does not resolve to
        // an ESOFacade, the cast yields null and the call throws.
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetBounds(list, lowerb_CA, upperb_CA);
    }
    
    internal unsafe static ATretcode SetVariables(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* var_values)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        // Success is always reported here; any failure inside the facade can only surface as an
        // exception.
        facade.SetVariables(list, var_values);
        return 0;
    }
    
    internal unsafe static ATretcode GetVariables(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* var_values_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetVariables(list, var_values_CA);
        return 0;
    }
    
    internal unsafe static ATretcode GetVariableName(AMOSNLP.AOSNLPESO* t, int var_offset, sbyte** var_name_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetVariableName(var_offset, var_name_CA);
        return 0;
    }
    
    internal unsafe static ATretcode GetConstrName(AMOSNLP.AOSNLPESO* t, int c_offset, sbyte** c_name_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetConstrName(c_offset, c_name_CA);
        return 0;
    }
    
    internal unsafe static AOSNLP.retcode GetVariableAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* v_attr_list_CA)
    {
        *n_attr = 0;
        return 0;
    }
    
    internal unsafe static AOSNLP.retcode GetObjAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* o_attr_list_CA)
    {
        *n_attr = 0;
        return 0;
    }
    
    internal unsafe static AOSNLP.retcode GetVariableAttr(AMOSNLP.AOSNLPESO* t, int var_offset, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetVariableAttr(var_offset, attr_name, attr_value);
    }
    
    internal unsafe static ATretcode GetConstrGroups(AMOSNLP.AOSNLPESO* t, int* n_c_groups, int* c_group_list_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetConstrGroups(n_c_groups, c_group_list_CA);
    }
    
    internal unsafe static AOSNLP.retcode GetConstrAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* c_attr_list_CA)
    {
        *n_attr = 0;
        return 0;
    }
    
    internal unsafe static AOSNLP.retcode GetConstrAttr(AMOSNLP.AOSNLPESO* t, int c_offset, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetConstrAttr(c_offset, attr_name, attr_value);
    }
    
    internal unsafe static AOSNLP.retcode GetObjAttr(AMOSNLP.AOSNLPESO* t, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetObjAttr(attr_name, attr_value);
    }
    
    internal unsafe static AOSNLP.retcode Evaluate(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.Eval_data* edata, int task)
    {
        // Evaluation through this interface is always refused with a fixed code of -3, whatever
        // the task.
        return (AOSNLP.retcode)EvaluationNotSupported;
    }
    
    internal unsafe static ATretcode GetConstrJacStruct(AMOSNLP.AOSNLPESO* t, int** irows, int** icols, EJacobianEntryType** icomp)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetConstrJacStruct(irows, icols, icomp);
    }
    
    internal unsafe static ATretcode GetObjGradStruct(AMOSNLP.AOSNLPESO* t, int* grad_struct_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetObjGradStruct(grad_struct_CA);
    }
    
    internal unsafe static AOSNLP.retcode SetLagrangeMultipliers(AMOSNLP.AOSNLPESO* t, double* varbound_multipliers, double* constr_multipliers)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.SetLagrangeMultipliers(varbound_multipliers, constr_multipliers);
    }
    
    internal unsafe static OptimizationSign GetOptimizationSign(AMOSNLP.AOSNLPESO* t)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        // Minimize maps to 1 and every other sense to -1.
        int sign = 1;
        if (facade.m_pManESO.GetOptimSign() != AMOS_OptimizationSign.AMOS_MINIMIZE)
            sign = -sign;
        return (OptimizationSign)sign;
    }
    
    internal unsafe static AOSNLP.retcode GetNonzeros(AMOSNLP.AOSNLPESO* t, int* obj_nonzeros, int* constr_nonzeros)
    {
        ESOFacade objFacade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        *obj_nonzeros = objFacade.m_nObjNz;
        ESOFacade constrFacade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        *constr_nonzeros = constrFacade.m_nConstrNz;
        return 0;
    }
    
    internal unsafe static ESOFacade GetFacade(AMOSNLP.AOSNLPESO* t)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade;
    }
    
    internal unsafe static ATretcode WriteMessage(AMOSNLP.MessagesHandler* t, sbyte* messasge)
    {
        // Solver output is prefixed with "NLP>" so it can be told apart in the shared output
        // device.
        string message = string.Format("NLP>{0}", (object)new string(messasge));
        // Byte offset 8 of the native handler holds the handle of the managed messages handler.
        AMOSCommon.Utils.HandleToMessagesHandler(*(long*)((byte*)t + 8)).WriteToOutputDevice(message);
        return 0;
    }
    
    internal unsafe static void FlushMessages(AMOSNLP.MessagesHandler* t)
    {
        AMOSCommon.Utils.HandleToMessagesHandler(*(long*)((byte*)t + 8)).FlushOutputDevice();
    }
    
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }
    
    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }
    
    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
	internal static unsafe Guid ToGuid(_GUID* guid)
    {
        byte* bytes = (byte*)guid;
        // The first 4 bytes form the 32-bit field and the next two pairs the 16-bit fields, read
        // in native byte order, followed by 8 single bytes.
        Guid guid1 = new Guid((uint)*(int*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
        return guid1;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Managed code counts as safe only once the native DLL entry reason is above 1.
        return Module1.__scrt_native_dllmain_reason > 1U;
    }
    
    [SecuritySafeCritical]
    internal unsafe static int KeepAliveCallback(void* cookie)
    {
        // The boxed value is never used; the call only keeps the method from being treated as
        // empty.
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitializationRequired()
    {
        // Initialization is needed when the first startup has not yet finished, or when native
        // startup has not begun and the second startup has not been flagged.
        return Module1.hx() && !Module1.ey ||
               Module1.hy() && !Module1.ff && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_uninitialized;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetStartupFlag()
    {
        return Module1.ew;
    }
    
    internal static void ResetInitialized()
    {
        Module1.initialized = 0;
    }
    
    internal static void ResetUnloadStarted()
    {
        Module1.unloadStarted = 0;
    }
    
    internal static void ResetInitializationFlag()
    {
        Module1.initializationFlag = false;
    }
    
    internal static void ResetStartupProgress4()
    {
        Module1.startupProgress4 = 0;
    }
    
    internal static void ResetStartupProgress3()
    {
        Module1.startupProgress3 = 0;
    }
    
    internal static void ResetStartupProgress1()
    {
        Module1.startupProgress1 = 0;
    }

    internal static void ResetStartupProgress2()
    {
        Module1.startupProgress2 = 0;
    }
    
    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultDomain(LanguageSupport* t)
    {
        Module1.SetErrorMessage((bc*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.ib();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(LanguageSupport* t)
    {
        Module1.SetErrorMessage((bc*)t, "The C++ module failed to load during registration for the unload events.\n");
        Module1.RegisterUnloadHandler(new EventHandler(Module1.OnDomainUnload));
    }
    
    [SecurityCritical]
    internal static void RunAppExitCallbacks()
    {
        Module1._app_exit_callback();
    }
    
    [SecurityCritical]
    internal unsafe static int UninitializeDefaultDomain(void* cookie)
    {
        int result = 0;
        // Exit callbacks run before the startup state is reset, so they still see the module as
        // initialized.
        Module1._exit_callback();
        Module1.ey = false;
        // The native runtime is shut down only when this module started it.
        if (Module1.fc)
        {
            Module1._cexit();
            Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_uninitialized;
            Module1.fc = false;
        }
        Module1.ff = false;
        return result;
    }
    
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // The exchange makes teardown run once: a second unload notification, or one before
        // initialization, returns immediately.
        if (Module1.initialized == 0 || Interlocked.Exchange(ref Module1.unloadStarted, 1) != 0)
            return;
        // Only the caller that brings the shared count to zero runs the final native teardown;
        // others still run the app-domain exit callbacks.
        bool flag = Interlocked.Decrement(ref Module1.ez) == 0;
        Module1.RunAppExitCallbacks();
        if (!flag)
            return;
        Module1.iv();
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void CleanupAfterFailure(LanguageSupport* t, Exception innerException)
    {
        try
        {
            // This mirrors OnDomainUnload so a failed load undoes the count increment made during
            // initialization.
            bool flag = Interlocked.Decrement(ref Module1.ez) == 0;
            Module1.RunAppExitCallbacks();
            if (!flag)
                return;
            Module1.iv();
        }
        catch (Exception ex)
        {
            Module1.ThrowNestedModuleLoadException(innerException, ex);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* CreateLanguageSupport(LanguageSupport* t)
    {
        Module1.AllocErrorMessage((bc*)t);
        return t;
    }
    
    [SecurityCritical]
    internal unsafe static void DestroyLanguageSupport(LanguageSupport* t)
    {
        Module1.FreeErrorMessage((bc*)t);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void InitializeLanguageSupport(LanguageSupport* t)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.SetErrorMessage((bc*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.ez);
                flag = true;
            }
            Module1.ir(t);
        }
        catch (Exception ex)
        {
            // Cleanup runs only if the count was actually incremented, keeping the count balanced.
            if (flag)
                Module1.CleanupAfterFailure(t, ex);
            // The message reported is whichever stage last set it, so each initialization step
            // should set its own message before doing work.
            Module1.ThrowModuleLoadException(Module1.GetErrorMessage((bc*)t), ex);
        }
    }
    
    [SecuritySafeCritical]
    internal unsafe static string GetErrorMessage(bc* t)
    {
        // The first 4 bytes of the object hold a GCHandle stored as a 32-bit int, so this layout
        // assumes 32-bit handle values.
        IntPtr target = new IntPtr(*(int*)t);
        GCHandle fromIntPtr = (GCHandle)target;

        return (string)fromIntPtr.Target;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static bc* SetErrorMessage(bc* t, string message)
    {
        IntPtr target = new IntPtr(*(int*)t);
        GCHandle fromIntPtr = (GCHandle)target;
        fromIntPtr.Target = (object)message;
        return t;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeErrorMessage(bc* t)
    {
        IntPtr target = new IntPtr(*(int*)t);
        GCHandle fromIntPtr = (GCHandle)target;
        fromIntPtr.Free();
        *(int*)t = 0;
    }
    
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static bc* AllocErrorMessage(bc* t)
    {
        // A normal handle to null is allocated up front so SetErrorMessage can later replace its
        // target without allocating.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)t = (int)intPtr;
        return t;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        // A null lock handle means no lock object was created, and callers get null instead of a
        // handle.
        if (Module1.lockHandle != null)
        {
            IntPtr target = new IntPtr(Module1.lockHandle);
            return (ValueType)GCHandle.FromIntPtr(target);
        }
        return (ValueType)null;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void SetLockObject(object value)
    {
        Module1.lockHandle = null;
        Module1.jh(value);
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        return Module1.ji() != null;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!Module1.IsLockCreated())
        {
            Module1.SetLockObject(new object());
            // The count restarts at zero whenever a new lock object is created, so references held
            // against an old lock are not counted.
            Module1.lockRefCount = 0;
        }
        Module1.lockRefCount = Module1.lockRefCount + 1;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        // The lock is released when the last reference is dropped; calling this more times than
        // AddLockReference drives the count negative.
        Module1.lockRefCount = Module1.lockRefCount - 1;
        if (Module1.lockRefCount != 0)
            return;
        Module1.jj();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(Module1.ji());
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(Module1.ji());
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool flag = false;
        // Entering or leaving is skipped when no lock exists, and the return value tells the
        // caller whether it happened.
        if (Module1.IsLockCreated())
        {
            Module1.EnterLock();
            flag = true;
        }
        return flag;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool flag = false;
        if (Module1.IsLockCreated())
        {
            Module1.ExitLock();
            flag = true;
        }
        return flag;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLockReference()
    {
        Module1.AddLockReference();
        // The result reports whether a usable lock exists after adding the reference.
        return Module1.IsLockCreated();
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockReference()
    {
        Module1.RemoveLockReference();
    }
    
    [SecurityCritical]
    internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size,
        delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        // A null callback is rejected before the lock is touched and reports -1.
        if (func == null)
            return -1;
        // Nothing is registered when no lock object exists yet, so registration before
        // _initatexit_m or _initatexit_app_domain always returns -1.
        if (Module1.TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)Module1.DecodePointer(*__ponexitend_e);
                    int usedBytes = (int)((byte*)end - (byte*)begin);
                    // The list is full when the slots in use reach capacity minus one; used slots
                    // are the byte distance divided by 4, so each entry is treated as a 4-byte
                    // pointer.
                    if (*__pexit_list_size - 1U < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            uint currentBytes = *__pexit_list_size * 4U;
                            // Growth doubles the list but adds at most 2048 bytes per step; for
                            // example 32 slots (128 bytes) grow to 256 bytes, while 1024 slots
                            // (4096 bytes) grow only to 6144 bytes.
                            uint growthBytes = currentBytes < 2048U ? currentBytes : 2048U;
                            IntPtr newList = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(currentBytes + growthBytes)));
                            // The end pointer is rebuilt from the byte offset because the
                            // reallocation may move the block, leaving the old begin and end
                            // invalid.
                            end = (delegate*<void>*)((byte*)newList.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newList.ToPointer();
                            uint oldSize = *__pexit_list_size;
                            *__pexit_list_size = oldSize + (512U < oldSize ? 512U : oldSize);
                        }
                        catch (OutOfMemoryException)
                        {
                            IntPtr newList = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(*__pexit_list_size * 4U + 8U)));
                            end = (delegate*<void>*)((byte*)newList.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newList.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4U;
                        }
                    }
                    *end = func;
                    end++;
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)Module1.EncodePointer((void*)begin);
                    *__ponexitend_e = (delegate*<void>*)Module1.EncodePointer((void*)end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                Module1.TryExitLock();
            }
        }
        return registered != null ? 0 : -1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int num = 0;
        if (Module1.AcquireLockReference() == flag)
        {
            // Both exit lists start with 128 bytes, which holds 32 four-byte entries, matching the
            // initial size of 32 set below.
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            Module1.fp = (delegate*<void>*)Module1.EncodePointer((void*)intPtr);
            Module1.ft = Module1.fp;
            Module1.fq = 32U;
            num = 1;
        }
        return num;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (Module1.AcquireLockReference() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer((void*)intPtr);
            // An empty list has begin equal to end; both hold the same encoded pointer.
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32U;
        }
        // Unlike _initatexit_m, this always reports success, even when no lock reference was
        // obtained and the list was not allocated.
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The pointer value is read as a metadata token for this module and resolved to a callable
        // method address.
        return (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }
}
