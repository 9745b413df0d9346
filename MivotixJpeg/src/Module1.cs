/*
 * Provides the module's startup and shutdown logic, together with entry points for JPEG and RLE
 * image coding. Initialize adds this domain to a shared count and then runs further setup. If
 * setup throws, CleanupAfterFailure undoes the count, and the failure is reported with the text
 * held through a GCHandle in the LanguageSupport block. OnDomainUnload later runs exit callbacks
 * once per domain, plus extra teardown when the last counted domain leaves. cjpeg and djpeg route
 * work to the 8-, 12- or 16-bit libjpeg bindings by BitsAllocated, and drle splits an RLE stream
 * into equal output segments before a byte-layout pass for 2- and 3-byte samples.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// Guard for OnDomainUnload: 0 until the first unload call claims it with Interlocked.Exchange,
	/// so the unload work runs at most once while it stays 1.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadStarted;

	[FixedAddressValueType]
	internal static Progress.State firstState;

	[FixedAddressValueType]
	internal static bool domainFlag;

	[FixedAddressValueType]
	internal static Progress.State secondState;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0; ResetInitialized puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static Progress.State thirdState;

	[FixedAddressValueType]
	internal static Progress.State fourthState;

	/// <summary>
	/// Capacity of the per-domain exit list, set to 32 by _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Begin and end of the per-domain exit list, stored in encoded form; begin equal to end means
	/// the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void> *__onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void> *__onexitend_app_domain;

	/// <summary>
	/// When not null, read by GetLock as a GCHandle pointer; AddLockReference and SetLock clear it
	/// before storing a lock object.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void *lockHandle;

	/// <summary>
	/// Number of holders of the shared lock object; the object is destroyed when this drops back to
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void *_getFiberPtrId();

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void __security_init_cookie();

	[DllImport("", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void Sleep(uint p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void ReportLoadFailure(string p0, Exception p1);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void ReportLoadFailure(string p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void ReportUnexpectedFailure();

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void ReportNestedLoadFailure(Exception p0, Exception p1);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void RegisterUnloadHandler(EventHandler p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _cexit();

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void *_encode_pointer(void *p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void *_decode_pointer(void *p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void *_encoded_null();

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS *p0);

	/// <summary>
	/// Three parallel sets of libjpeg compression bindings, one per sample precision. Scanline rows
	/// are byte** for 8-bit, short** for 12-bit and ushort** for 16-bit data. The 16-bit set has
	/// jpeg16_simple_lossless where the others have set_quality.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_destroy_compress(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_set_quality(jpeg_compress_struct *p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern jpeg_error_mgr *jpeg12_std_error(jpeg_error_mgr *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_CreateCompress(jpeg_compress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_set_defaults(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg12_write_scanlines(jpeg_compress_struct *p0, short **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_buf_dest(jpeg_compress_struct *p0, byte *p1, uint *p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_start_compress(jpeg_compress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_finish_compress(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg16_write_scanlines(jpeg_compress_struct *p0, ushort **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_buf_dest(jpeg_compress_struct *p0, byte *p1, uint *p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_finish_compress(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_simple_lossless(jpeg_compress_struct *p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_set_defaults(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_destroy_compress(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern jpeg_error_mgr *jpeg16_std_error(jpeg_error_mgr *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_start_compress(jpeg_compress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_CreateCompress(jpeg_compress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern jpeg_error_mgr *jpeg8_std_error(jpeg_error_mgr *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_CreateCompress(jpeg_compress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_start_compress(jpeg_compress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_buf_dest(jpeg_compress_struct *p0, byte *p1, uint *p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_finish_compress(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_set_quality(jpeg_compress_struct *p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_set_defaults(jpeg_compress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg8_write_scanlines(jpeg_compress_struct *p0, byte **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_destroy_compress(jpeg_compress_struct *p0);

	/// <summary>
	/// Decompression bindings follow the same three-precision split, with buf_src taking the whole
	/// compressed buffer and its length.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg12_read_header(jpeg_decompress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg12_start_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_buf_src(jpeg_decompress_struct *p0, byte *p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_CreateDecompress(jpeg_decompress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg12_destroy_decompress(jpeg_decompress_struct *p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _longjmpex(int *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg12_finish_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg12_read_scanlines(jpeg_decompress_struct *p0, short **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_CreateDecompress(jpeg_decompress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg16_read_scanlines(jpeg_decompress_struct *p0, ushort **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_buf_src(jpeg_decompress_struct *p0, byte *p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg16_destroy_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg16_start_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg16_finish_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg16_read_header(jpeg_decompress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_CreateDecompress(jpeg_decompress_struct *p0, int p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern uint jpeg8_read_scanlines(jpeg_decompress_struct *p0, byte **p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg8_start_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_buf_src(jpeg_decompress_struct *p0, byte *p1, uint p2);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg8_read_header(jpeg_decompress_struct *p0, int p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern int jpeg8_finish_decompress(jpeg_decompress_struct *p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void jpeg8_destroy_decompress(jpeg_decompress_struct *p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void *@new(uint p0);

	[DllImport("", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void delete(void *p0);

	/// <summary>
	/// uint.MaxValue marks "no DllMain reason recorded", so any other value means a reason is
	/// present.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasDllMainReason()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		// Reason 1 is the DllMain process-attach code and reason 0 is process-detach.
		return __native_dllmain_reason == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return __native_dllmain_reason == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasVcclritReason()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	/// <summary>
	/// Allows managed initialization unless it would run inside DllMain attach or detach. Example:
	/// with dllmain reason 1 and vcclrit reason uint.MaxValue, the last branch gives false. With
	/// vcclrit reason 0, it returns true whatever the dllmain reason is.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanRunManagedInitialization()
	{
		bool result;
		if (__native_dllmain_reason == uint.MaxValue)
		{
			result = true;
		}
		else
		{
			if (__native_vcclrit_reason != uint.MaxValue)
			{
				result = true;
			}
			else
			{
				result = __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns 0 for every cookie and takes no other action that depends on it.
	/// </summary>
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True if either pair of conditions holds. The second pair also requires
		// __native_startup_state to be 0.
		return (bn() && !ai) || (bo() && !ak && (int)__native_startup_state == 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetStartupFlag()
	{
		return startupFlag;
	}

	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUnloadStarted()
	{
		unloadStarted = 0;
	}

	internal static void ResetDomainFlag()
	{
		domainFlag = false;
	}

	internal static void ResetThirdState()
	{
		thirdState = default(Progress.State);
	}

	internal static void ResetSecondState()
	{
		secondState = default(Progress.State);
	}

	internal static void ResetFourthState()
	{
		fourthState = default(Progress.State);
	}

	internal static void ResetFirstState()
	{
		firstState = default(Progress.State);
	}

	/// <summary>
	/// Stores the failure text before calling br, so a failure inside that call is reported with
	/// this message instead of an earlier one.
	/// </summary>
	internal unsafe static void InitializeDefaultDomain(LanguageSupport* support)
	{
		SetMessage((MessageHolder*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		br();
	}

	[DebuggerStepThrough]
	internal unsafe static void InitializeUnloadRegistration(LanguageSupport* support)
	{
		// The message is set before registering, so a failed registration reports this text;
		// OnDomainUnload is the handler that gets registered.
		SetMessage((MessageHolder*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new EventHandler(OnDomainUnload));
	}

	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback and clears ai and ak. _cexit runs only when au is set, and then the
	/// startup state is reset to 0 and au is cleared, so a second call skips _cexit. Always returns
	/// 0.
	/// </summary>
	internal unsafe static int OnNativeExit(void* cookie)
	{
		_exit_callback();
		ai = false;
		if (au)
		{
			_cexit();
			__native_startup_state = 0;
			au = false;
		}
		ak = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// Checking initialized first stops an uninitialized module from consuming the unload
		// guard. The Exchange lets only the first caller through.
		if (initialized != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
		{
			// The decrement result is captured before the callbacks run, so cj runs only when this
			// domain brought domainCount to 0.
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			_app_exit_callback();
			if (lastDomain)
			{
				cj();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void CleanupAfterFailure(LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				cj();
			}
		}
		catch (Exception ex)
		{
			ReportNestedLoadFailure(innerException, ex);
		}
		catch
		{
			ReportNestedLoadFailure(innerException, null);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(LanguageSupport* support)
	{
		// Tells the catch blocks whether domainCount was raised, so the count is decremented only
		// if it was first incremented.
		bool domainCounted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Sets the general failure text before anything else can throw; later SetMessage calls
			// may overwrite it, and the report uses whatever text is current at failure time.
			SetMessage((MessageHolder*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment sits in a finally of an empty try inside a constrained region, so
				// the increment and the flag that follows are applied together.
				Interlocked.Increment(ref domainCount);
				domainCounted = true;
			}
			cg(support);
		}
		catch (Exception ex)
		{
			if (domainCounted)
			{
				CleanupAfterFailure(support, ex);
			}
			// Reports after cleanup, pairing the stored message with the caught exception; the
			// bare catch below passes null for non-Exception throws.
			ReportLoadFailure(GetMessage((MessageHolder*)support), ex);
		}
		catch
		{
			if (domainCounted)
			{
				CleanupAfterFailure(support, null);
			}
			ReportLoadFailure(GetMessage((MessageHolder*)support), null);
		}
	}

	internal unsafe static LanguageSupport* CreateLanguageSupport(LanguageSupport* support)
	{
		// The handle must exist before SetMessage or GetMessage are used on this block;
		// DestroyLanguageSupport frees it.
		AllocateHandle((MessageHolder*)support);
		return support;
	}

	internal unsafe static void DestroyLanguageSupport(LanguageSupport* support)
	{
		FreeHandle((MessageHolder*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static MessageHolder* AllocateHandle(MessageHolder* holder)
	{
		// The handle starts with a null target and is stored as an int in the first four bytes of
		// the holder; SetMessage later replaces the target.
		IntPtr h = (IntPtr)GCHandle.Alloc(null);
		*(int*)holder = (int)(void*)h;
		return holder;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(MessageHolder* holder)
	{
		// Rebuilds the GCHandle from the stored int, frees it and zeroes the slot, so the holder
		// must not be used for messages afterwards.
		IntPtr value = new IntPtr((void*)(*(int*)holder));
		GCHandle gchandle = (GCHandle)value;
		gchandle.Free();
		*(int*)holder = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static MessageHolder* SetMessage(MessageHolder* holder, string message)
	{
		// Keeps the handle itself and changes only its target, so the same holder can be given new
		// text many times.
		IntPtr value = new IntPtr((void*)(*(int*)holder));
		GCHandle gchandle = (GCHandle)value;
		gchandle.Target = message;
		return holder;
	}

	internal unsafe static string GetMessage(MessageHolder* holder)
	{
		IntPtr value = new IntPtr((void*)(*(int*)holder));
		GCHandle gchandle = (GCHandle)value;
		return (string)gchandle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetLock()
	{
		// Returns null when no handle pointer is stored; otherwise returns the GCHandle rebuilt
		// from that pointer, boxed as a ValueType.
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal unsafe static void SetLock(object value)
	{
		lockHandle = null;
		SetLockObject(value);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void AddLockReference()
	{
		// Creates the lock object on first use and starts its count at 0, so the increment below
		// gives the first holder a count of 1.
		if (!IsLockCreated())
		{
			object value = new object();
			lockHandle = null;
			SetLockObject(value);
			lockCount = 0;
		}
		lockCount++;
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		// Each call must match an earlier AddLockReference. When the count reaches 0 the lock
		// object is destroyed, and the next AddLockReference creates a fresh one.
		lockCount--;
		if (lockCount == 0)
		{
			DestroyLockObject();
		}
	}

	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// Assumes the lock object exists; TryEnterLock is the variant that checks first.
		Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(GetLockObject());
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		// Returns false without blocking when no lock object exists; otherwise waits for the
		// monitor and returns true.
		bool result = false;
		if (IsLockCreated())
		{
			Monitor.Enter(GetLockObject());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		// Exits only when a lock object exists, and reports whether it did.
		bool result = false;
		if (IsLockCreated())
		{
			Monitor.Exit(GetLockObject());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLock()
	{
		// Adds a reference, creating the object if needed, and then reports whether the object is
		// present.
		AddLockReference();
		return IsLockCreated();
	}

	[DebuggerStepThrough]
	internal static void RemoveLockReference()
	{
		// Same decrement-and-destroy step as ReleaseLockReference.
		lockCount--;
		if (lockCount == 0)
		{
			DestroyLockObject();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		// Returns 1 only when the lock was acquired and the list was set up, and 0 otherwise.
		int result = 0;
		if (AcquireLock())
		{
			// Allocates 128 bytes for the list. Begin and end both hold the same encoded start
			// address, so the list begins empty, and its capacity is recorded as 32 entries.
			IntPtr value = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(value.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 whether or not the list was set up.
		if (AcquireLock())
		{
			IntPtr value = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(value.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer value is treated as a metadata token, resolved to a method in this module,
		// and turned into that method's native entry address.
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Picks the codec by BitsAllocated: up to 8 uses cjpeg8, 9 through 12 use cjpeg12, 13 through
	/// 16 use cjpeg16, and above 16 returns -1. Zero or negative values also go to cjpeg8. Example:
	/// BitsAllocated 10 with BitsStored 10 goes to cjpeg12.
	/// </summary>
	internal unsafe static int cjpeg(byte *image_buffer, int image_width, int image_height, byte *pJpegData, uint *nJpegLength, int quality, byte *Photometric, int BitsAllocated, int BitsStored, int SamplesPerPixel)
	{
		int result;
		if (BitsAllocated <= 8)
		{
			result = cjpeg8(image_buffer, image_width, image_height, pJpegData, nJpegLength, quality, Photometric, BitsAllocated, BitsStored, SamplesPerPixel);
		}
		else if (BitsAllocated <= 12)
		{
			result = cjpeg12(image_buffer, image_width, image_height, pJpegData, nJpegLength, quality, Photometric, BitsAllocated, BitsStored, SamplesPerPixel);
		}
		else
		{
			result = ((BitsAllocated > 16) ? -1 : cjpeg16(image_buffer, image_width, image_height, pJpegData, nJpegLength, quality, Photometric, BitsAllocated, BitsStored, SamplesPerPixel));
		}
		return result;
	}

	/// <summary>
	/// Uses the same ranges as cjpeg, but on unsigned values, so 0 goes to djpeg8 and anything
	/// above 16 returns -1. Each count is cast to int before it is passed on.
	/// </summary>
	internal unsafe static int djpeg(byte *pJpegData, uint nJpegLength, byte *pOutBuf, byte *Photometric, uint BitsAllocated, uint BitsStored, uint SamplesPerPixel)
	{
		int result;
		if (BitsAllocated <= 8u)
		{
			result = djpeg8(pJpegData, nJpegLength, pOutBuf, Photometric, (int)BitsAllocated, (int)BitsStored, (int)SamplesPerPixel);
		}
		else if (BitsAllocated <= 12u)
		{
			result = djpeg12(pJpegData, nJpegLength, pOutBuf, Photometric, (int)BitsAllocated, (int)BitsStored, (int)SamplesPerPixel);
		}
		else
		{
			result = ((BitsAllocated > 16u) ? -1 : djpeg16(pJpegData, nJpegLength, pOutBuf, Photometric, (int)BitsAllocated, (int)BitsStored, (int)SamplesPerPixel));
		}
		return result;
	}

	internal unsafe static int drle(byte *lpRle, int nRleLen, int nBytesPerSample, byte *lpRaw, int nRawLen, int PlanarConfiguration)
	{
		// At least 8 bytes are needed for the segment count and the first offset. A non-positive
		// sample size or a negative output length returns -1.
		if (nRleLen < 8 || nBytesPerSample <= 0 || nRawLen < 0)
		{
			return -1;
		}
		// The stream opens with a 32-bit segment count followed by 32-bit offsets. The count may
		// not exceed the bytes per sample, and its header (4 bytes per count plus the count
		// itself) must fit in the input. Example: count 2 needs 12 bytes.
		uint segmentCount = (uint)(*(int*)lpRle);
		if (segmentCount > (uint)nBytesPerSample || 4L * ((long)segmentCount + 1L) > (long)nRleLen)
		{
			return -1;
		}
		// Each segment fills an equal share of the output. Example: nRawLen 1000 and 2 bytes per
		// sample give 500 bytes per segment. A remainder from the division is left unfilled.
		uint segmentSize = (uint)(nRawLen / nBytesPerSample);
		uint offset = (uint)(*(int*)(lpRle + 4));
		int index = 0;
		if (0 < (int)segmentCount)
		{
			uint lastIndex = segmentCount - 1u;
			byte* output = lpRaw;
			byte* nextOffset = lpRle + 8;
			do
			{
				uint end;
				// A segment ends where the next offset begins, and the last one ends at the end of
				// the input. An end before its start or past nRleLen returns -1, which also keeps
				// every start within the input.
				if (index != (int)lastIndex)
				{
					end = (uint)(*(int*)nextOffset);
				}
				else
				{
					end = (uint)nRleLen;
				}
				if (end < offset || end > (uint)nRleLen)
				{
					return -1;
				}
				// Segments are decoded in order into consecutive output blocks; the end of one
				// segment becomes the start of the next.
				DecodeRleSegment(lpRle + (int)offset, (int)(end - offset), output, (int)segmentSize);
				offset = end;
				index++;
				nextOffset += 4;
				output += (int)segmentSize;
			}
			while (index < (int)segmentCount);
		}
		// After all segments are decoded, 2-byte samples go through UnswapDeepBit. 3-byte samples
		// go through UnswapRgb only when PlanarConfiguration is 0. With zero segments the loop is
		// skipped, but these passes still run before 0 is returned.
		if (nBytesPerSample == 2)
		{
			UnswapDeepBit(lpRaw, nRawLen);
		}
		else if (nBytesPerSample == 3 && PlanarConfiguration == 0)
		{
			UnswapRgb(lpRaw, nRawLen);
		}
		return 0;
	}
}
