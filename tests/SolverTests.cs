/*
 * Tests the AMOSNLP bridge from both sides. The Factory must give an Optimizer or report a
 * refusal, and each entry of the native ESO table must answer from the host Model. The
 * Iterate/Evaluate loop must reach the known solution, and solver messages must arrive prefixed
 * and flushed. Disposal must let managed objects be collected and keep native memory from growing.
 * Native pointers are read out of the Optimizer's private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using AMOS;
using AMOSNLP;
using Example;
using Xunit;

public unsafe class SolverTests
{
	/// <summary>
	/// Keeps each message exactly as delivered and counts flushes, so tests can compare the text
	/// that reached the host.
	/// </summary>
	private sealed class Recorder : IAMOSMessagesHandler
	{
		public readonly List<string> Lines = new List<string>();
		public int Flushes;

		public void WriteToOutputDevice(string message) => Lines.Add(message);

		public void FlushOutputDevice() => Flushes++;
	}

	/// <summary>
	/// Re-listing the interface makes the hiding GetOptimSign the one called through
	/// IAMOSNonLinearProgramESO. Since Model's method is not virtual, calls through the interface
	/// would otherwise still reach Model's.
	/// </summary>
	private sealed class MaximisedModel : Model, IAMOSNonLinearProgramESO
	{
		public MaximisedModel() : base(1, 2, 2, 0, 10)
		{
		}

		public new AMOS_OptimizationSign GetOptimSign() => AMOS_OptimizationSign.AMOS_MAXIMIZE;
	}

	// glibc's heap figures; the eighth is the number of bytes in use.
	private struct HeapInfo
	{
		public fixed ulong Fields[10];
	}

	/// <summary>
	/// Resolves only where glibc is present, since mallinfo2 is glibc's.
	/// </summary>
	[DllImport("libc")]
	private static extern HeapInfo mallinfo2();

	private static long HeapInUse()
	{
		HeapInfo info = mallinfo2();
		return (long)info.Fields[7];
	}

	private static Optimizer Create(Model model, Recorder messages)
	{
		IAMOSNLPSolver solver = null;
		Assert.Equal(AMNLPretcode.AM_NLP_OK, new Factory().CreateNLPSystem(model, messages, ref solver));
		return Assert.IsType<Optimizer>(solver);
	}

	/// <summary>
	/// GetValue boxes a pointer field as System.Reflection.Pointer, which Pointer.Unbox turns back
	/// into void*. A wrong field name makes GetField return null and the call throw.
	/// </summary>
	private static void* Native(Optimizer optimizer, string field)
	{
		return Pointer.Unbox(typeof(Optimizer).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(optimizer));
	}

	[Fact]
	public void CreateNLPSystem_gives_an_optimizer_or_reports_the_refusal()
	{
		using Factory factory = new Factory();
		Recorder messages = new Recorder();
		IAMOSNLPSolver solver = null;
		Assert.Equal(AMNLPretcode.AM_NLP_OK, factory.CreateNLPSystem(new Model(1, 2, 2, 0, 10), messages, ref solver));
		Optimizer created = Assert.IsType<Optimizer>(solver);
		created.Dispose();
		// Lower 5 above upper 1 is refused. The ref argument keeps the earlier solver, and two
		// lines arrive: the solver's reason with the NLP> prefix, then the bridge's own error
		// line.
		Assert.Equal(AMNLPretcode.AM_NLP_ERROR, factory.CreateNLPSystem(new Model(1, 2, 2, 5, 1), messages, ref solver));
		Assert.Same(created, solver);
		Assert.Equal(new[] { "NLP>Variable x0 has its lower bound 5 above its upper bound 1.\n", "AMOS ERROR: Could not create NLP system\n" }, messages.Lines);
	}

	[Fact]
	public void The_ESO_table_answers_from_the_host_model()
	{
		Model model = new Model(1, 2, 2, -1, 10);
		using Optimizer optimizer = Create(model, new Recorder());
		AOSNumericNLPESO* eso = (AOSNumericNLPESO*)Native(optimizer, "m_pAOSESO");
		AOSNumericNLPESO.Table* calls = eso->table;
		Assert.Equal(2U, calls->AddRef(eso));
		Assert.Equal((2, 1, 1), (calls->GetNumVar(eso), calls->GetNumConstr(eso), calls->GetNumNLPConstr(eso)));
		int objectiveNonzeros, constraintNonzeros;
		calls->GetNonzeros(eso, &objectiveNonzeros, &constraintNonzeros);
		Assert.Equal((2, 4), (objectiveNonzeros, constraintNonzeros));
		double* lower = stackalloc double[2], upper = stackalloc double[2], values = stackalloc double[2];
		calls->GetBounds(eso, null, lower, upper);
		Assert.Equal((-1.0, 10.0, -1.0, 10.0), (lower[0], upper[0], lower[1], upper[1]));

		model.X[0] = 3;
		model.X[1] = 4;
		int second = 1;
		// One index, 1, so entry 0 of values goes with x1: GetVariables reads X[1] = 4, and
		// SetVariables writes 7 into X[1] while X[0] stays 3.
		AOSNumericNLPESO.List list = new AOSNumericNLPESO.List { count = 1, indices = &second };
		calls->GetVariables(eso, &list, values);
		Assert.Equal(4, values[0]);
		values[0] = 7;
		calls->SetVariables(eso, &list, values);
		Assert.Equal(new[] { 3.0, 7.0 }, model.X);
		values[0] = 5;
		values[1] = 6;
		// A null list means all variables, in index order.
		calls->SetVariables(eso, null, values);
		calls->GetVariables(eso, null, values);
		Assert.Equal((5.0, 6.0), (values[0], values[1]));

		sbyte* name, again, constraint;
		calls->GetVariableName(eso, 1, &name);
		calls->GetVariableName(eso, 1, &again);
		calls->GetConstrName(eso, 0, &constraint);
		Assert.Equal(("x1", "x1", "sum"), (new string(name), new string(again), new string(constraint)));
		// Each call returns a fresh buffer, and the caller owns and frees each with FreeHGlobal.
		Assert.True(name != again);
		Marshal.FreeHGlobal((IntPtr)name);
		Marshal.FreeHGlobal((IntPtr)again);
		Marshal.FreeHGlobal((IntPtr)constraint);

		int groups;
		int* groupList = stackalloc int[2], gradient = stackalloc int[2];
		calls->GetConstrGroups(eso, &groups, groupList);
		Assert.Equal((2, 0, 1), (groups, groupList[0], groupList[1]));
		int* rows, columns;
		AOSNumericAlgebraicESO.EJacobianEntryType* kinds;
		calls->GetConstrJacStruct(eso, &rows, &columns, &kinds);
		Assert.Equal(new[] { 0, 0, 1, 1, 0, 1, 0, 1 }, new[] { rows[0], rows[1], rows[2], rows[3], columns[0], columns[1], columns[2], columns[3] });
		calls->GetObjGradStruct(eso, gradient);
		Assert.Equal((0, 1), (gradient[0], gradient[1]));

		// Two variables give four bound multipliers (a lower/upper pair each), which the model
		// receives as managed arrays with the same values.
		double* bounds = stackalloc double[] { 1, 2, 3, 4 };
		double* constraints = stackalloc double[] { 5, 6 };
		Assert.Equal(AOSNLP.retcode.AOSNLP_OK, calls->SetLagrangeMultipliers(eso, bounds, constraints));
		Assert.Equal(new[] { 1.0, 2, 3, 4 }, model.BoundMultipliers);
		Assert.Equal(new[] { 5.0, 6 }, model.ConstraintMultipliers);

		// Preset to 9, so the 0 read back shows that the count was written.
		int attributes = 9;
		calls->GetVariableAttrList(eso, &attributes, null);
		calls->GetConstrAttrList(eso, &attributes, null);
		calls->GetObjAttrList(eso, &attributes, null);
		Assert.Equal(0, attributes);
		Assert.Equal(AOSNLP.retcode.AOSNLP_ERROR, calls->GetObjAttr(eso, null, null));
		// Values are not evaluated through this table entry; they reach the solver from the host
		// through Iterate's results.
		Assert.Equal(AOSNLP.retcode.AOSNLP_NOT_IMPLEMENTED, calls->Evaluate(eso, null, 1));
		Assert.Equal(OptimizationSign.MINIMIZE, calls->GetOptimizationSign(eso));
		using Optimizer maximised = Create(new MaximisedModel(), new Recorder());
		AOSNumericNLPESO* other = (AOSNumericNLPESO*)Native(maximised, "m_pAOSESO");
		Assert.Equal(OptimizationSign.MAXIMIZE, other->table->GetOptimizationSign(other));
	}

	[Fact]
	public void Iterate_drives_the_model_to_its_solution()
	{
		// Worked case: on x0 + x1 = 2 the free minimiser (2.5, -0.5) breaks x1 >= 0 and x0 - x1 <=
		// 1. With the inequality active, x0 = 1.5 and x1 = 0.5. The gradient (-3, 1) plus λ(1, 1)
		// plus μ(1, -1) is zero for λ = 1, μ = 2.
		Model model = new Model(3, 0, 2, 0, 10);
		Recorder messages = new Recorder();
		using Optimizer optimizer = Create(model, messages);
		while (optimizer.Iterate() == AMNLPretcode.AM_NLP_OK && optimizer.Task == 1)
		{
			model.Evaluate(optimizer);
		}
		Assert.Equal(0, optimizer.Task);
		Assert.True(optimizer.Iterations > 0);
		Assert.Equal(1.5, model.X[0], 6);
		Assert.Equal(0.5, model.X[1], 6);
		Assert.Equal(1, model.ConstraintMultipliers[0], 6);
		Assert.Equal(2, model.ConstraintMultipliers[1], 6);
		Assert.StartsWith("NLP>Solved after", messages.Lines[^1]);
		// Exactly one flush is expected over the whole solve.
		Assert.Equal(1, messages.Flushes);
	}

	[Fact]
	public void Solver_messages_reach_the_host_prefixed_and_flushed()
	{
		Recorder messages = new Recorder();
		using Optimizer optimizer = Create(new Model(1, 2, 2, 0, 10), messages);
		AOSMessagesHandler* handler = (AOSMessagesHandler*)Native(optimizer, "m_pAOSMessagesHandler");
		IntPtr text = Marshal.StringToHGlobalAnsi("step 1\n");
		Assert.Equal(ATretcode.AT_OK, handler->table->WriteMessage(handler, (sbyte*)text));
		handler->table->FlushMessages(handler);
		Marshal.FreeHGlobal(text);
		// The bridge adds the NLP> prefix before passing the text to the host.
		Assert.Equal(new[] { "NLP>step 1\n" }, messages.Lines);
		Assert.Equal(1, messages.Flushes);
	}

	/// <summary>
	/// Kept out of line so that the facade, model and recorder are not held by the calling frame,
	/// which would keep the weak references alive.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static (Optimizer, Factory, WeakReference[]) CreateAndWatch()
	{
		Model model = new Model(1, 2, 2, 0, 10);
		Recorder messages = new Recorder();
		Factory factory = new Factory();
		IAMOSNLPSolver solver = null;
		factory.CreateNLPSystem(model, messages, ref solver);
		Optimizer optimizer = (Optimizer)solver;
		ESOFacade facade = Module1.GetFacade((AOSNLPESO*)Native(optimizer, "m_pAOSESO"));
		return (optimizer, factory, new[] { new WeakReference(facade), new WeakReference(messages), new WeakReference(facade.m_irn) });
	}

	[Fact]
	public void Dispose_frees_the_handles_and_pins()
	{
		(Optimizer optimizer, Factory factory, WeakReference[] watched) = CreateAndWatch();
		optimizer.Dispose();
		factory.Dispose();
		// A second collection also reclaims objects whose finalizers ran in between.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Assert.All(watched, reference => Assert.False(reference.IsAlive));

		long before = HeapInUse();
		for (int i = 0; i < 100000; i++)
		{
			new ESOFacade(new Model(1, 2, 2, 0, 10)).Dispose();
		}
		// 100000 create/dispose pairs may grow the heap by at most 1 << 20 = 1048576 bytes, about
		// 10 bytes per pair, so each facade's native memory must be freed by Dispose.
		Assert.InRange(HeapInUse() - before, long.MinValue, 1 << 20);
	}
}
