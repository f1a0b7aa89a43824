using System;
using System.Runtime.InteropServices;

namespace b
{
	/// <summary>
	/// The module's start, a native object: the handle of its current error message (bc) at 0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
	}

	/// <summary>
	/// A GCHandle of the error message, kept at pointer size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct bc
	{
	}

	internal enum Progress
	{
		NotStarted
	}

	internal enum __scrt_native_startup_state
	{
		__scrt_uninitialized
	}

	internal class ThisModule
	{
	}

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message)
		{
		}

		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown when undoing a failed start fails too: both exceptions are kept.
	/// </summary>
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public Exception NestedException { get; }
	}

	/// <summary>
	/// Runs the module's unload handlers when the process exits.
	/// </summary>
	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
	}
}
