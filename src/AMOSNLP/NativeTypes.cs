using System.Runtime.InteropServices;

namespace AMOSNLP
{
	/// <summary>
	/// The native ESO that the solver sees: 48 bytes, laid out as Module1.CreateESO writes them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	internal struct AOSNLPESO
	{
	}

	/// <summary>
	/// The native messages handler: 16 bytes, laid out as Module1.CreateMessagesHandler writes them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct MessagesHandler
	{
	}
}
