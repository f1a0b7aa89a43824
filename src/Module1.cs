/*
 * Lets native callers reach a managed ESOFacade and a host messages handler through C-style
 * objects. Each object's first word points to a shared table of function pointers, and a later
 * slot holds a GCHandle back to the managed object, which each table entry recovers before
 * forwarding the call. The module initializer also runs a C++-style start: it counts domains,
 * resets per-domain state, opens exit lists and registers an unload handler. On unload the
 * domain's exit list runs, and when the domain count reaches zero the process list runs too. Exit
 * lists are growable native arrays of encoded function pointers, guarded by a reference-counted
 * lock object.
 */
using AMOS;
using AMOSCommon;
using AMOSNLP;
using AOSNumericAlgebraicESO;
using static AOSNumericNLPESO;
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
	/// <summary>
	/// Cleared to zero by ResetStartupProgress1 in each domain's start, as the other three progress
	/// fields are by their own reset methods.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress startupProgress1;
	/// <summary>
	/// Set to 1 by the first OnDomainUnload through Interlocked.Exchange, so a second unload event
	/// in the same domain returns at once; reset to 0 at the start of each domain.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadStarted;
	[FixedAddressValueType]
	internal static Progress startupProgress2;
	/// <summary>
	/// Set to 1 only at the end of ir. OnDomainUnload does nothing while it is 0, so a domain whose
	/// start failed skips the unload path.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;
	[FixedAddressValueType]
	internal static Progress startupProgress3;
	/// <summary>
	/// True when the current domain is the default domain; only then does ir consider the default
	/// domain's stage.
	/// </summary>
	[FixedAddressValueType]
	internal static bool initializationFlag;
	[FixedAddressValueType]
	internal static Progress startupProgress4;
	/// <summary>
	/// Encoded end of this domain's exit list, one slot past the last registered entry; it equals
	/// the begin pointer while the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Raw value of the lock object's GCHandle, or null while no lock exists.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;
	/// <summary>
	/// One reference per opened exit list: each list that opens while the lock exists adds one, and
	/// each RunExitList releases one. At zero the lock's handle is freed.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;
	/// <summary>
	/// Slot capacity of the domain's exit list: 32 when opened, 0 after it has run, which
	/// RunExitList uses to skip a second run.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;
	/// <summary>
	/// Encoded begin of the domain's exit list; it is also the block that RunExitList frees.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;
	// The start's state for the process: ey, the per-process stage done; ez, the domains started;
	// ew, the default domain entered; ff and fc, the native start done and done from here.
	internal static bool ey;
	/// <summary>
	/// Raised inside a constrained finally in InitializeLanguageSupport and lowered by
	/// OnDomainUnload or CleanupAfterFailure; the decrement that reaches zero triggers the process
	/// teardown.
	/// </summary>
	internal static int ez;
	internal static bool ew;
	internal static bool ff;
	internal static bool fc;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	/// <summary>
	/// __scrt_is_safe_for_managed_code treats values of 2 and up as safe, and 0 and 1 as not.
	/// </summary>
	internal static uint __scrt_native_dllmain_reason;
	// The process's exit list: its begin (fp) and end (ft), both encoded, and its size in slots (fq).
	internal unsafe static delegate*<void>* fp;
	internal unsafe static delegate*<void>* ft;
	internal static uint fq;
	// The tables of calls of the native ESO and messages handler, built once for the process.
	internal unsafe static void** esoTable;
	internal unsafe static void** messagesTable;
	/// <summary>
	/// Reverses EncodePointer; every read of an exit list's begin or end passes through it before
	/// the pointer is used.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* DecodePointer(void* _Ptr);
	/// <summary>
	/// Exit-list begin and end fields are stored only in this encoded form, so they must be decoded
	/// before any dereference.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void delete(void* block) => Marshal.FreeHGlobal((IntPtr)block);
	/// <summary>
	/// Allocates from the process heap through AllocHGlobal; callers write each field they later
	/// read.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void* @new(uint size) => (void*)Marshal.AllocHGlobal((IntPtr)size);
	/// <summary>
	/// With SetLastError set, the cause of a zero return can be read through
	/// Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "FreeLibrary", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int FreeLibrary(HINSTANCE__* module);
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void* AllocateArray(uint size) => Module1.@new(size);
	/// <summary>
	/// Takes a null-terminated ANSI file name and returns a null module on failure.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "LoadLibraryA", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* fileName);
	/// <summary>
	/// Runs the C runtime's exit handlers without ending the process; it is called only from
	/// UninitializeDefaultDomain when fc is set.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Sleep", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);
    
    /// <summary>
    /// Slot 0 of the messages table. hp frees the host handler's handle first, then bit 1 of flags
    /// decides whether the block is freed too: with flags 0 only the handle goes and the memory
    /// stays.
    /// </summary>
    internal unsafe static void* DeleteMessagesHandler(AMOSNLP.MessagesHandler* t, uint flags)
    {
        hp(t);
        if ((flags & 1U) != 0U)
            Module1.delete(t);
        return t;
    }
    
    /// <summary>
    /// Compares the 16 bytes in order and returns 0 at the first difference, or 1 if all match; the
    /// result is an int in place of a bool for native callers.
    /// </summary>
    internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* bytes1 = (byte*)rguid1;
        byte* bytes2 = (byte*)rguid2;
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
    
    /// <summary>
    /// Slot 0 of the ESO table. It raises the count at offset 44, which CreateESO starts at 1, and
    /// returns the new value, so a first call turns 1 into 2.
    /// </summary>
    internal unsafe static uint AddRef(AMOSNLP.AOSNLPESO* t)
    {
        *(int*)((byte*)t + 44) = *(int*)((byte*)t + 44) + 1;
        return (uint)*(int*)((byte*)t + 44);
    }
    
    /// <summary>
    /// Returns the variable count that GetProblemDimensions wrote at offset 24 when the ESO was
    /// created, not a fresh value from the facade.
    /// </summary>
    internal unsafe static int GetNumVar(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 24);
    }
    
    /// <summary>
    /// Offset 28 holds the second value written by GetProblemDimensions.
    /// </summary>
    internal unsafe static int GetNumConstr(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 28);
    }
    
    /// <summary>
    /// Offset 32 holds the third value written by GetProblemDimensions.
    /// </summary>
    internal unsafe static int GetNumNLPConstr(AMOSNLP.AOSNLPESO* t)
    {
        return *(int*)((byte*)t + 32);
    }
    
    /// <summary>
    /// Recovers the facade from the handle CreateESO stored at offset 16 and passes the facade's
    /// own return code back to the caller.
    /// </summary>
    internal unsafe static ATretcode GetBounds(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* lowerb_CA, double* upperb_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetBounds(list, lowerb_CA, upperb_CA);
    }
    
    /// <summary>
    /// Returns AT_OK whatever the facade does, unlike GetBounds, which passes the facade's code on.
    /// </summary>
    internal unsafe static ATretcode SetVariables(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* var_values)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.SetVariables(list, var_values);
        return ATretcode.AT_OK;
    }
    
    /// <summary>
    /// The facade writes the values for the listed variables into the caller's array; the result is
    /// fixed at AT_OK.
    /// </summary>
    internal unsafe static ATretcode GetVariables(AMOSNLP.AOSNLPESO* t, AOSNumericNLPESO.List* list, double* var_values_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetVariables(list, var_values_CA);
        return ATretcode.AT_OK;
    }
    
    /// <summary>
    /// Passes the caller's out pointer through for the facade to fill with the name.
    /// </summary>
    internal unsafe static ATretcode GetVariableName(AMOSNLP.AOSNLPESO* t, int var_offset, sbyte** var_name_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetVariableName(var_offset, var_name_CA);
        return ATretcode.AT_OK;
    }
    
    internal unsafe static ATretcode GetConstrName(AMOSNLP.AOSNLPESO* t, int c_offset, sbyte** c_name_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        facade.GetConstrName(c_offset, c_name_CA);
        return ATretcode.AT_OK;
    }
    
    /// <summary>
    /// Reports zero attributes and leaves the list untouched, so callers see an empty list; the
    /// objective and constraint lists below answer the same way.
    /// </summary>
    internal unsafe static AOSNLP.retcode GetVariableAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* v_attr_list_CA)
    {
        *n_attr = 0;
        return AOSNLP.retcode.AOSNLP_OK;
    }
    
    internal unsafe static AOSNLP.retcode GetObjAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* o_attr_list_CA)
    {
        *n_attr = 0;
        return AOSNLP.retcode.AOSNLP_OK;
    }
    
    /// <summary>
    /// Attributes can still be queried by name through the facade even though the attribute lists
    /// are reported empty.
    /// </summary>
    internal unsafe static AOSNLP.retcode GetVariableAttr(AMOSNLP.AOSNLPESO* t, int var_offset, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetVariableAttr(var_offset, attr_name, attr_value);
    }
    
    /// <summary>
    /// The facade writes the group count and the caller's group array, and its return code is
    /// passed on.
    /// </summary>
    internal unsafe static ATretcode GetConstrGroups(AMOSNLP.AOSNLPESO* t, int* n_c_groups, int* c_group_list_CA)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.GetConstrGroups(n_c_groups, c_group_list_CA);
    }
    
    internal unsafe static AOSNLP.retcode GetConstrAttrList(AMOSNLP.AOSNLPESO* t, int* n_attr, AOSNumericNLPESO.Attribute* c_attr_list_CA)
    {
        *n_attr = 0;
        return AOSNLP.retcode.AOSNLP_OK;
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
        // Evaluation through this interface is always refused as not implemented, whatever
        // the task.
        return AOSNLP.retcode.AOSNLP_NOT_IMPLEMENTED;
    }
    
    /// <summary>
    /// The facade fills the three out pointers with the row, column and component arrays of the
    /// constraint Jacobian.
    /// </summary>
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
    
    /// <summary>
    /// Forwards the variable-bound and constraint multipliers and returns the facade's code.
    /// </summary>
    internal unsafe static AOSNLP.retcode SetLagrangeMultipliers(AMOSNLP.AOSNLPESO* t, double* varbound_multipliers, double* constr_multipliers)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        return facade.SetLagrangeMultipliers(varbound_multipliers, constr_multipliers);
    }
    
    /// <summary>
    /// Starts at 1 and negates for any sign other than AMOS_MINIMIZE, so minimize maps to 1 and
    /// every other sign to -1. The sign is read from the facade's model on each call.
    /// </summary>
    internal unsafe static OptimizationSign GetOptimizationSign(AMOSNLP.AOSNLPESO* t)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        int sign = 1;
        if (facade.m_pManESO.GetOptimSign() != AMOS_OptimizationSign.AMOS_MINIMIZE)
            sign = -sign;
        return (OptimizationSign)sign;
    }
    
    /// <summary>
    /// Reads the facade's current nonzero counts on each call, unlike the dimension getters, which
    /// return values cached at creation.
    /// </summary>
    internal unsafe static AOSNLP.retcode GetNonzeros(AMOSNLP.AOSNLPESO* t, int* obj_nonzeros, int* constr_nonzeros)
    {
        ESOFacade facade = AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
        *obj_nonzeros = facade.m_nObjNz;
        *constr_nonzeros = facade.m_nConstrNz;
        return AOSNLP.retcode.AOSNLP_OK;
    }
    
    /// <summary>
    /// Used by DeleteESO, so the handle at offset 16 must still be valid when it is called.
    /// </summary>
    internal unsafe static ESOFacade GetFacade(AMOSNLP.AOSNLPESO* t)
    {
        return AMOSCommon.Utils.HandleToObject(*(long*)((byte*)t + 16)) as ESOFacade;
    }

	/// <summary>
	/// The native ESO: its table at 0, the handle of its facade at 16, the sizes that
	/// GetProblemDimensions writes at 24 to 40 and its reference count at 44.
	/// </summary>
	internal unsafe static AMOSNLP.AOSNLPESO* CreateESO(ESOFacade facade)
	{
		// The block comes from @new and must be released through DeleteESO, which frees it with
		// delete.
		AMOSNLP.AOSNLPESO* t = (AMOSNLP.AOSNLPESO*)Module1.@new((uint)sizeof(AMOSNLP.AOSNLPESO));
		// The table is built on the first call and shared by every ESO made later; its slot order
		// is the layout native callers index.
		if (Module1.esoTable == null)
		{
			// 22 slots, one per method stored below; the index of each is its position in the
			// native call table.
			void** table = (void**)Module1.@new((uint)(22 * sizeof(void*)));
			table[0] = (delegate*<AMOSNLP.AOSNLPESO*, uint>)&Module1.AddRef;
			table[1] = (delegate*<AMOSNLP.AOSNLPESO*, int>)&Module1.GetNumVar;
			table[2] = (delegate*<AMOSNLP.AOSNLPESO*, int>)&Module1.GetNumConstr;
			table[3] = (delegate*<AMOSNLP.AOSNLPESO*, int>)&Module1.GetNumNLPConstr;
			table[4] = (delegate*<AMOSNLP.AOSNLPESO*, int*, int*, AOSNLP.retcode>)&Module1.GetNonzeros;
			table[5] = (delegate*<AMOSNLP.AOSNLPESO*, AOSNumericNLPESO.List*, double*, double*, ATretcode>)&Module1.GetBounds;
			table[6] = (delegate*<AMOSNLP.AOSNLPESO*, AOSNumericNLPESO.List*, double*, ATretcode>)&Module1.GetVariables;
			table[7] = (delegate*<AMOSNLP.AOSNLPESO*, AOSNumericNLPESO.List*, double*, ATretcode>)&Module1.SetVariables;
			table[8] = (delegate*<AMOSNLP.AOSNLPESO*, int, sbyte**, ATretcode>)&Module1.GetVariableName;
			table[9] = (delegate*<AMOSNLP.AOSNLPESO*, int, sbyte**, ATretcode>)&Module1.GetConstrName;
			table[10] = (delegate*<AMOSNLP.AOSNLPESO*, int*, int*, ATretcode>)&Module1.GetConstrGroups;
			table[11] = (delegate*<AMOSNLP.AOSNLPESO*, int*, AOSNumericNLPESO.Attribute*, AOSNLP.retcode>)&Module1.GetVariableAttrList;
			table[12] = (delegate*<AMOSNLP.AOSNLPESO*, int, sbyte*, ATattr_value*, AOSNLP.retcode>)&Module1.GetVariableAttr;
			table[13] = (delegate*<AMOSNLP.AOSNLPESO*, int*, AOSNumericNLPESO.Attribute*, AOSNLP.retcode>)&Module1.GetConstrAttrList;
			table[14] = (delegate*<AMOSNLP.AOSNLPESO*, int, sbyte*, ATattr_value*, AOSNLP.retcode>)&Module1.GetConstrAttr;
			table[15] = (delegate*<AMOSNLP.AOSNLPESO*, int*, AOSNumericNLPESO.Attribute*, AOSNLP.retcode>)&Module1.GetObjAttrList;
			table[16] = (delegate*<AMOSNLP.AOSNLPESO*, sbyte*, ATattr_value*, AOSNLP.retcode>)&Module1.GetObjAttr;
			table[17] = (delegate*<AMOSNLP.AOSNLPESO*, int**, int**, EJacobianEntryType**, ATretcode>)&Module1.GetConstrJacStruct;
			table[18] = (delegate*<AMOSNLP.AOSNLPESO*, int*, ATretcode>)&Module1.GetObjGradStruct;
			table[19] = (delegate*<AMOSNLP.AOSNLPESO*, Eval_data*, int, AOSNLP.retcode>)&Module1.Evaluate;
			table[20] = (delegate*<AMOSNLP.AOSNLPESO*, double*, double*, AOSNLP.retcode>)&Module1.SetLagrangeMultipliers;
			table[21] = (delegate*<AMOSNLP.AOSNLPESO*, OptimizationSign>)&Module1.GetOptimizationSign;
			Module1.esoTable = table;
		}
		*(void***)t = Module1.esoTable;
		*(long*)((byte*)t + 16) = (long)GCHandle.ToIntPtr(GCHandle.Alloc(facade));
		// Writes five ints at offsets 24 through 40; GetNumVar, GetNumConstr and GetNumNLPConstr
		// later return the first three.
		facade.GetProblemDimensions((int*)((byte*)t + 24), (int*)((byte*)t + 28), (int*)((byte*)t + 32), (int*)((byte*)t + 36), (int*)((byte*)t + 40));
		*(int*)((byte*)t + 44) = 1;
		return t;
	}

	/// <summary>
	/// The facade is disposed and its handle freed with the native ESO.
	/// </summary>
	internal unsafe static void DeleteESO(AMOSNLP.AOSNLPESO* t)
	{
		// The facade is disposed before its handle is freed, because GetFacade reads the handle to
		// find it.
		Module1.GetFacade(t).Dispose();
		GCHandle.FromIntPtr(new IntPtr(*(long*)((byte*)t + 16))).Free();
		// The block goes last, since offset 16 is read from it in the two steps above.
		Module1.delete(t);
	}
    
    /// <summary>
    /// Reads the host handler's handle at offset 8 and prefixes the null-terminated text, so "iter
    /// 3" is written as "NLP&gt;iter 3".
    /// </summary>
    internal unsafe static ATretcode WriteMessage(AMOSNLP.MessagesHandler* t, sbyte* text)
    {
        string message = string.Format("NLP>{0}", new string(text));
        AMOSCommon.Utils.HandleToMessagesHandler(*(long*)((byte*)t + 8)).WriteToOutputDevice(message);
        return ATretcode.AT_OK;
    }
    
    internal unsafe static void FlushMessages(AMOSNLP.MessagesHandler* t)
    {
        AMOSCommon.Utils.HandleToMessagesHandler(*(long*)((byte*)t + 8)).FlushOutputDevice();
    }

	/// <summary>
	/// The native messages handler: its table at 0, the handle of the host's handler at 8.
	/// </summary>
	internal unsafe static AMOSNLP.MessagesHandler* CreateMessagesHandler(IAMOSMessagesHandler handler)
	{
		// The block holds the table pointer at 0 and a handle at 8; hp and DeleteMessagesHandler
		// release them.
		AMOSNLP.MessagesHandler* t = (AMOSNLP.MessagesHandler*)Module1.@new((uint)sizeof(AMOSNLP.MessagesHandler));
		// Built on first use and shared by every messages handler made later.
		if (Module1.messagesTable == null)
		{
			// Three slots in this order: destructor, write and flush.
			void** table = (void**)Module1.@new((uint)(3 * sizeof(void*)));
			table[0] = (delegate*<AMOSNLP.MessagesHandler*, uint, void*>)&Module1.DeleteMessagesHandler;
			table[1] = (delegate*<AMOSNLP.MessagesHandler*, sbyte*, ATretcode>)&Module1.WriteMessage;
			table[2] = (delegate*<AMOSNLP.MessagesHandler*, void>)&Module1.FlushMessages;
			Module1.messagesTable = table;
		}
		*(void***)t = Module1.messagesTable;
		*(long*)((byte*)t + 8) = (long)GCHandle.ToIntPtr(GCHandle.Alloc(handler));
		return t;
	}

	/// <summary>
	/// The messages handler's destructor frees the handle of the host's handler.
	/// </summary>
	internal unsafe static void hp(AMOSNLP.MessagesHandler* t)
	{
		// Only the handle is freed here; the block itself is freed by DeleteMessagesHandler when
		// its flag bit asks for it.
		GCHandle.FromIntPtr(new IntPtr(*(long*)((byte*)t + 8))).Free();
	}
    
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }
    
    /// <summary>
    /// InitializeLanguageSupport passes the message of the stage under way, so the exception names
    /// the stage that failed.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }
    
    /// <summary>
    /// RegisterUnloadEvents uses this to hook OnDomainUnload.
    /// </summary>
    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads Data1 as four bytes and Data2 and Data3 as two bytes each, in machine byte order, then
    /// the last eight bytes one by one, following the GUID struct layout.
    /// </summary>
    [SecuritySafeCritical]
	internal static unsafe Guid ToGuid(_GUID* guid)
    {
        byte* bytes = (byte*)guid;
        Guid converted = new Guid((uint)*(int*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
        return converted;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return Module1.__scrt_native_dllmain_reason > 1U;
    }
    
    /// <summary>
    /// Ignores its cookie and returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// With hx returning true and hy returning false, this reduces to !ey: it stays true until the
    /// process stage has run once.
    /// </summary>
    [SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitializationRequired()
    {
        return Module1.hx() && !Module1.ey ||
               Module1.hy() && !Module1.ff && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_uninitialized;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetStartupFlag()
    {
        return Module1.ew;
    }
    
    /// <summary>
    /// The reset methods give the per-domain fields their start values, and InitializePerAppDomain
    /// calls them all before the domain's exit list opens.
    /// </summary>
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
        // The message is set first so that a failure inside ib is reported as this stage.
        Module1.SetErrorMessage((bc*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.ib();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(LanguageSupport* t)
    {
        // Registration comes after the earlier stages, so a domain gets the unload handler only
        // once they have succeeded.
        Module1.SetErrorMessage((bc*)t, "The C++ module failed to load during registration for the unload events.\n");
        Module1.RegisterUnloadHandler(new EventHandler(Module1.OnDomainUnload));
    }

	/// <summary>
	/// The module's start, as a C++ module starts: the stages run on a LanguageSupport that holds
	/// the message of the stage under way.
	/// </summary>
	[ModuleInitializer]
	internal unsafe static void StartModule()
	{
		LanguageSupport languageSupport;
		// Allocates the GCHandle that holds the stage message; it must exist before any stage
		// calls SetErrorMessage.
		Module1.CreateLanguageSupport(&languageSupport);
		try
		{
			Module1.InitializeLanguageSupport(&languageSupport);
		}
		finally
		{
			// Frees that handle whether the start succeeded or threw.
			Module1.DestroyLanguageSupport(&languageSupport);
		}
	}

	/// <summary>
	/// The start in this domain: the per-domain stage, the default domain's stage where it is
	/// needed, then the registration for unload.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void ir(LanguageSupport* t)
	{
		Module1.InitializePerAppDomain(t);
		// Records whether this is the default domain; other domains skip the default domain's
		// stage.
		Module1.initializationFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
		if (Module1.initializationFlag && Module1.IsInitializationRequired())
			Module1.InitializeDefaultDomain(t);
		// Set only after the earlier stages succeed, which lets OnDomainUnload act.
		Module1.initialized = 1;
		Module1.RegisterUnloadEvents(t);
	}

	/// <summary>
	/// The per-domain stage runs the per-domain fields' initializers, then opens the domain's exit
	/// list.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void InitializePerAppDomain(LanguageSupport* t)
	{
		Module1.SetErrorMessage((bc*)t, "The C++ module failed to load during appdomain initialization.\n");
		Module1.ResetInitialized();
		Module1.ResetUnloadStarted();
		Module1.ResetInitializationFlag();
		Module1.ResetStartupProgress1();
		Module1.ResetStartupProgress2();
		Module1.ResetStartupProgress3();
		Module1.ResetStartupProgress4();
		// Opens this domain's exit list with 32 slots and takes a lock reference for it.
		Module1._initatexit_app_domain();
	}

	/// <summary>
	/// The default domain's stage opens the process's exit list once for the process.
	/// </summary>
	[SecurityCritical]
	internal static void ib()
	{
		// ey makes a later start skip opening the process list a second time.
		if (Module1.hx() && !Module1.ey)
		{
			Module1._initatexit_m();
			Module1.ey = true;
		}
		// Set even when the list was already open, so iv runs the process teardown.
		Module1.ew = true;
	}

	/// <summary>
	/// The teardown of the last domain runs the process's exit list if the default domain was
	/// entered.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void iv()
	{
		// Passes a null cookie, which UninitializeDefaultDomain does not read.
		if (Module1.GetStartupFlag())
			Module1.UninitializeDefaultDomain(null);
	}

	/// <summary>
	/// The module has per-process work: the process's exit list.
	/// </summary>
	internal static bool hx()
	{
		return true;
	}

	/// <summary>
	/// A managed module has no native initializers, so the native branches of the start and the
	/// teardown (ff, fc, _cexit, the native startup state) stay unreached.
	/// </summary>
	internal static bool hy()
	{
		return false;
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
        // Runs the process exit list, last entry first.
        Module1._exit_callback();
        // Clearing ey lets a later default domain start reopen the process list.
        Module1.ey = false;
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
        // Returns when the domain never finished starting or an unload has already begun; the
        // exchange lets only the first caller continue.
        if (Module1.initialized == 0 || Interlocked.Exchange(ref Module1.unloadStarted, 1) != 0)
            return;
        // The decrement comes before the callbacks run, so the last domain is known before its own
        // list runs.
        bool lastDomain = Interlocked.Decrement(ref Module1.ez) == 0;
        // Each unloading domain runs its own exit list; only the last one goes on to the process
        // teardown.
        Module1.RunAppExitCallbacks();
        if (!lastDomain)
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
            // Undoes the domain count raised by InitializeLanguageSupport, then tears down the way
            // OnDomainUnload does.
            bool lastDomain = Interlocked.Decrement(ref Module1.ez) == 0;
            Module1.RunAppExitCallbacks();
            if (!lastDomain)
                return;
            Module1.iv();
        }
        catch (Exception ex)
        {
            // An error during cleanup is thrown together with the original failure.
            Module1.ThrowNestedModuleLoadException(innerException, ex);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* CreateLanguageSupport(LanguageSupport* t)
    {
        // Stores a new GCHandle in the first word of the structure that t points to.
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
        // Records whether the domain count went up, so cleanup undoes only an increment that
        // happened.
        bool countIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.SetErrorMessage((bc*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try puts the increment in a constrained finally, which a thread abort
            // cannot split, so the count and the flag change together.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.ez);
                countIncremented = true;
            }
            // Runs every stage of the domain start; any exception falls to the catch below.
            Module1.ir(t);
        }
        catch (Exception ex)
        {
            if (countIncremented)
                Module1.CleanupAfterFailure(t, ex);
            // GetErrorMessage returns the message of the stage that was under way when the
            // exception was thrown.
            Module1.ThrowModuleLoadException(Module1.GetErrorMessage((bc*)t), ex);
        }
    }
    
    [SecuritySafeCritical]
    internal unsafe static string GetErrorMessage(bc* t)
    {
        // The first pointer-sized field of the object holds a GCHandle.
        IntPtr target = *(IntPtr*)t;
        // The cast rebuilds the GCHandle from the IntPtr that AllocErrorMessage stored.
        GCHandle handle = (GCHandle)target;

        return (string)handle.Target;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static bc* SetErrorMessage(bc* t, string message)
    {
        IntPtr target = *(IntPtr*)t;
        GCHandle handle = (GCHandle)target;
        // Replacing Target reuses the same handle, so each stage changes the message without a new
        // allocation.
        handle.Target = message;
        return t;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeErrorMessage(bc* t)
    {
        IntPtr target = *(IntPtr*)t;
        GCHandle handle = (GCHandle)target;
        // After Free the stored value is zeroed below, so it is not read again as a handle.
        handle.Free();
        *(IntPtr*)t = IntPtr.Zero;
    }
    
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static bc* AllocErrorMessage(bc* t)
    {
        // The handle starts with a null target; SetErrorMessage fills it in.
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(IntPtr*)t = handle;
        return t;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        // Returns a boxed GCHandle or null, so callers test for null rather than for IsAllocated.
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
        // AddLockReference calls this only when no lock object exists.
        Module1.lockHandle = null;
        Module1.jh(value);
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        // A lock exists while lockHandle is set and its target is not null.
        return Module1.ji() != null;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        // The first reference creates the lock object and restarts the count: with no lock, a call
        // leaves the count at 1, and a second call raises it to 2.
        if (!Module1.IsLockCreated())
        {
            Module1.SetLockObject(new object());
            Module1.lockRefCount = 0;
        }
        Module1.lockRefCount = Module1.lockRefCount + 1;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        // At zero, jj frees the handle, so the next AddLockReference creates a new object.
        Module1.lockRefCount = Module1.lockRefCount - 1;
        if (Module1.lockRefCount != 0)
            return;
        Module1.jj();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        // Blocks until the lock object's monitor is free; ExitLock must follow on the same thread.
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
        bool entered = false;
        // Enters only if a lock exists and reports whether it did, so _atexit_helper registers
        // nothing when it returns false.
        if (Module1.IsLockCreated())
        {
            Module1.EnterLock();
            entered = true;
        }
        return entered;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        // Exits only if a lock still exists, which matches an earlier TryEnterLock.
        if (Module1.IsLockCreated())
        {
            Module1.ExitLock();
            exited = true;
        }
        return exited;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLockReference()
    {
        // The _initatexit methods open a list only when this returns true.
        Module1.AddLockReference();
        return Module1.IsLockCreated();
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockReference()
    {
        Module1.RemoveLockReference();
    }

	/// <summary>
	/// The lock object is kept through a GCHandle whose value lockHandle holds.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void jh(object value)
	{
		Module1.lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	[SecurityCritical]
	internal static object ji()
	{
		// Returns the lock object, or null when no handle is stored.
		ValueType handle = Module1.GetLockHandle();
		return handle != null ? ((GCHandle)handle).Target : null;
	}

	[SecurityCritical]
	internal unsafe static void jj()
	{
		// Frees the handle and clears lockHandle, so IsLockCreated returns false afterwards.
		ValueType handle = Module1.GetLockHandle();
		if (handle != null)
		{
			((GCHandle)handle).Free();
			Module1.lockHandle = null;
		}
	}
    
    [SecurityCritical]
    internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size,
        delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        // A null function returns -1 before the lock is taken.
        if (func == null)
            return -1;
        // Without a lock nothing is registered, and the method returns -1.
        if (Module1.TryEnterLock())
        {
            try
            {
                try
                {
                    // Begin and end are decoded under the lock, and both are encoded again before
                    // the lock is released.
                    delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)Module1.DecodePointer(*__ponexitend_e);
                    // The bytes in use fix where end lands after the block moves; 5 entries of 8
                    // bytes give 40.
                    int usedBytes = (int)((byte*)end - (byte*)begin);
                    // The list is full when the slots in use reach capacity minus one; used slots
                    // are the byte distance divided by the pointer size.
                    if (*__pexit_list_size - 1U < (uint)usedBytes / (uint)IntPtr.Size)
                    {
                        try
                        {
                            // Current capacity in bytes, from the slot count in the size field.
                            uint currentBytes = *__pexit_list_size * (uint)IntPtr.Size;
                            // Growth doubles the list but adds at most 512 slots per step; for
                            // example 32 slots grow to 64, while 1024 slots grow only to 1536.
                            uint growthBytes = currentBytes < 512U * (uint)IntPtr.Size ? currentBytes : 512U * (uint)IntPtr.Size;
                            // ReAllocHGlobal may move the block and copies the entries, so both
                            // pointers are rebuilt from the new address.
                            IntPtr newList = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growthBytes)));
                            end = (delegate*<void>*)((byte*)newList.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newList.ToPointer();
                            uint oldSize = *__pexit_list_size;
                            *__pexit_list_size = oldSize + (512U < oldSize ? 512U : oldSize);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger growth fails, the list grows by only four slots.
                            IntPtr newList = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)((*__pexit_list_size + 4U) * (uint)IntPtr.Size)));
                            end = (delegate*<void>*)((byte*)newList.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newList.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4U;
                        }
                    }
                    *end = func;
                    // end moves one slot past the new entry, which makes it the last entry
                    // RunExitList calls.
                    end++;
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)Module1.EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)Module1.EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // Releases the lock on every path, including a swallowed OutOfMemoryException that
                // leaves registered null and the result -1.
                Module1.TryExitLock();
            }
        }
        return registered != null ? 0 : -1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        if (Module1.AcquireLockReference())
        {
            // Both exit lists start with room for 32 pointer-sized entries, matching the initial
            // size of 32 set below.
            IntPtr list = Marshal.AllocHGlobal(32 * IntPtr.Size);
            // Begin and end hold the same encoded pointer, which marks the list as empty.
            Module1.fp = (delegate*<void>*)Module1.EncodePointer((void*)list);
            Module1.ft = Module1.fp;
            // The capacity in slots; RunExitList treats 0 as already run.
            Module1.fq = 32U;
            result = 1;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        if (Module1.AcquireLockReference())
        {
            IntPtr list = Marshal.AllocHGlobal(32 * IntPtr.Size);
            Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer((void*)list);
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32U;
        }
        // Returns 1 whether or not the lock reference was taken, unlike _initatexit_m.
        return 1;
    }

	[SecurityCritical]
	internal unsafe static void _exit_callback()
	{
		// Runs the process list held in fp, ft and fq.
		Module1.RunExitList(ref Module1.fq, ref Module1.ft, ref Module1.fp);
	}

	[SecurityCritical]
	internal unsafe static void _app_exit_callback()
	{
		// Runs this domain's list and resets its fields.
		Module1.RunExitList(ref Module1.__exit_list_size_app_domain, ref Module1.__onexitend_app_domain, ref Module1.__onexitbegin_app_domain);
	}

	/// <summary>
	/// An exit list runs once, last registered first; then it is freed and its lock reference
	/// released.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void RunExitList(ref uint size, ref delegate*<void>* end, ref delegate*<void>* begin)
	{
		// A size of 0 means the list never opened or has already run, which makes a second call do
		// nothing.
		if (size == 0U)
			return;
		delegate*<void>* first = (delegate*<void>*)Module1.DecodePointer(begin);
		delegate*<void>* last = (delegate*<void>*)Module1.DecodePointer(end);
		// An empty list has last equal to first, and its loop is skipped.
		if (first != null && last > first)
		{
			do
			{
				// Stepping back before each call runs the entries last registered first: with
				// three entries, the third, second and first run in that order.
				last--;
				(*last)();
			}
			while (last > first);
		}
		// The block is freed only after every entry has run.
		Marshal.FreeHGlobal(new IntPtr(first));
		// Both fields get the encoded null, so a later decode yields null.
		begin = end = (delegate*<void>*)Module1.EncodePointer(null);
		size = 0U;
		// Gives back the lock reference taken when the list opened; the last release frees the
		// lock.
		Module1.ReleaseLockReference();
	}

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Handle of the module that defines ThisModule, which is used to resolve tokens.
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // Treats the pointer's value as a metadata token, resolves it to a method in this module
        // and returns that method's entry point.
        return (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }
}
