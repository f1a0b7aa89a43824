/*
 * Exercises Module1's exit list. _atexit_helper refuses a null function with -1 and accepts others
 * with 0, and _exit_callback then calls them last-registered first, which the appended letters
 * record.
 */
using System.Text;
using Xunit;

public unsafe class ModuleTests
{
	private static readonly StringBuilder Log = new StringBuilder();

	private static void First() => Log.Append('F');

	private static void Middle() => Log.Append('M');

	private static void Last() => Log.Append('L');

	[Fact]
	public void The_start_runs_and_the_exit_list_runs_in_reverse()
	{
		Assert.Equal(1, Module1.initialized);
		Assert.True(Module1.DecodePointer(Module1.__onexitbegin_app_domain) != null);
		fixed (uint* size = &Module1.fq)
		fixed (delegate*<void>** end = &Module1.ft, begin = &Module1.fp)
		{
			Assert.Equal(-1, Module1._atexit_helper(null, size, end, begin));
			Assert.Equal(0, Module1._atexit_helper(&First, size, end, begin));
			for (int i = 0; i < 68; i++)
			{
				Assert.Equal(0, Module1._atexit_helper(&Middle, size, end, begin));
			}
			Assert.Equal(0, Module1._atexit_helper(&Last, size, end, begin));
		}
		Assert.Equal(128U, Module1.fq);
		Module1._exit_callback();
		// Seventy registrations (F, 68 Ms, L) must come back as L, then the Ms, then F.
		Assert.Equal("L" + new string('M', 68) + "F", Log.ToString());
	}
}
