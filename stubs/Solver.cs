// Stand-in for the native NLP solver, which can't be had here: a plain solver written against the
// framework's declarations (AOS.cs) that reaches the model only through the ESO's table of calls.
// Every call of Iterate asks for one evaluation. It takes projected, diagonally scaled gradient
// steps on an augmented Lagrangian (equalities, c <= 0 inequalities, bounds by projection) and
// updates the multipliers whenever the steps stall, until step and violation are small.
using System;
using System.Runtime.InteropServices;

public static unsafe class SolverLibrary
{
	private const int IterationLimit = 20000;

	private struct ComponentObject
	{
		public AOSNumericSolverComponent component;
		public AOSNumericNLPSystemFactory factory;
	}

	private struct SystemObject
	{
		public AOSNumericNLPSystem system;
		public IntPtr state;
	}

	private static readonly AOSNumericSolverComponent.Table* ComponentTable = NewTable(new AOSNumericSolverComponent.Table { GetNLPSystemFactory = &GetNLPSystemFactory, Release = &ReleaseComponent });

	private static readonly AOSNumericNLPSystemFactory.Table* FactoryTable = NewTable(new AOSNumericNLPSystemFactory.Table { CreateNLPSystem = &CreateNLPSystem });

	private static readonly AOSNumericNLPSystem.Table* SystemTable = NewTable(new AOSNumericNLPSystem.Table { Iterate = &Iterate, GetIterations = &GetIterations, Release = &ReleaseSystem });

	public static AOSNumericSolverComponent* CreateSolverComponent()
	{
		ComponentObject* created = (ComponentObject*)NativeMemory.Alloc((nuint)sizeof(ComponentObject));
		created->component.table = ComponentTable;
		created->factory.table = FactoryTable;
		return &created->component;
	}

	private static T* NewTable<T>(T table) where T : unmanaged
	{
		T* stored = (T*)NativeMemory.Alloc((nuint)sizeof(T));
		*stored = table;
		return stored;
	}

	private static AOSNumericNLPSystemFactory* GetNLPSystemFactory(AOSNumericSolverComponent* component)
	{
		return &((ComponentObject*)component)->factory;
	}

	private static void ReleaseComponent(AOSNumericSolverComponent* component)
	{
		NativeMemory.Free(component);
	}

	private static AOSNLP.retcode CreateNLPSystem(AOSNumericNLPSystemFactory* factory, AOSNumericNLPESO* eso, AOSMessagesHandler* messages, AOSNumericNLPSystem** system)
	{
		NlpSystem state = NlpSystem.Create(eso, messages);
		if (state == null)
		{
			return AOSNLP.retcode.AOSNLP_ERROR;
		}
		SystemObject* created = (SystemObject*)NativeMemory.Alloc((nuint)sizeof(SystemObject));
		created->system.table = SystemTable;
		created->state = GCHandle.ToIntPtr(GCHandle.Alloc(state));
		*system = &created->system;
		return AOSNLP.retcode.AOSNLP_OK;
	}

	private static NlpSystem State(AOSNumericNLPSystem* system)
	{
		return (NlpSystem)GCHandle.FromIntPtr(((SystemObject*)system)->state).Target;
	}

	private static AOSNLP.retcode Iterate(AOSNumericNLPSystem* system, AOSNumericNLPESO.Eval_data* data, int* task)
	{
		return State(system).Iterate(data, task);
	}

	private static int GetIterations(AOSNumericNLPSystem* system)
	{
		return State(system).iterations;
	}

	private static void ReleaseSystem(AOSNumericNLPSystem* system)
	{
		GCHandle.FromIntPtr(((SystemObject*)system)->state).Free();
		NativeMemory.Free(system);
	}

	private sealed class NlpSystem
	{
		private AOSNumericNLPESO* eso;
		private AOSMessagesHandler* messages;
		private int n, nEq, nConstr;
		private double sign, rho = 1, previousViolation = double.PositiveInfinity;
		private double[] x, lower, upper, multipliers;
		private int[] rows, columns;
		private bool started;
		public int iterations;

		/// <summary>Null, with a message, when the model has no variables or crossed bounds.</summary>
		public static NlpSystem Create(AOSNumericNLPESO* eso, AOSMessagesHandler* messages)
		{
			AOSNumericNLPESO.Table* calls = eso->table;
			NlpSystem s = new NlpSystem { eso = eso, messages = messages, n = calls->GetNumVar(eso), nEq = calls->GetNumConstr(eso) };
			if (s.n <= 0)
			{
				s.Write("The model has no variables.\n");
				return null;
			}
			s.nConstr = s.nEq + calls->GetNumNLPConstr(eso);
			s.sign = (double)calls->GetOptimizationSign(eso);
			s.x = new double[s.n];
			s.lower = new double[s.n];
			s.upper = new double[s.n];
			s.multipliers = new double[s.nConstr];
			fixed (double* lo = s.lower, up = s.upper, values = s.x)
			{
				calls->GetBounds(eso, null, lo, up);
				calls->GetVariables(eso, null, values);
			}
			for (int j = 0; j < s.n; j++)
			{
				if (s.lower[j] > s.upper[j])
				{
					sbyte* name;
					calls->GetVariableName(eso, j, &name);
					s.Write($"Variable {new string(name)} has its lower bound {s.lower[j]} above its upper bound {s.upper[j]}.\n");
					Marshal.FreeHGlobal((IntPtr)name);
					return null;
				}
			}
			int objectiveNonzeros, constraintNonzeros;
			calls->GetNonzeros(eso, &objectiveNonzeros, &constraintNonzeros);
			int* jacRows, jacColumns;
			AOSNumericAlgebraicESO.EJacobianEntryType* kinds;
			calls->GetConstrJacStruct(eso, &jacRows, &jacColumns, &kinds);
			s.rows = new Span<int>(jacRows, constraintNonzeros).ToArray();
			s.columns = new Span<int>(jacColumns, constraintNonzeros).ToArray();
			return s;
		}

		public AOSNLP.retcode Iterate(AOSNumericNLPESO.Eval_data* data, int* task)
		{
			*task = 1;
			if (!started)
			{
				started = true;
				Project(x);
				SetVariables();
				return AOSNLP.retcode.AOSNLP_OK;
			}
			// The multipliers of the augmented Lagrangian at x, and the constraints' violation.
			double[] w = new double[nConstr];
			double[] rowSums = new double[nConstr];
			double violation = 0;
			for (int i = 0; i < nConstr; i++)
			{
				double c = data->constr[i];
				w[i] = multipliers[i] + rho * c;
				if (i >= nEq)
				{
					w[i] = Math.Max(0, w[i]);
					c = Math.Max(0, c);
				}
				violation = Math.Max(violation, Math.Abs(c));
			}
			for (int k = 0; k < rows.Length; k++)
			{
				rowSums[rows[k]] += Math.Abs(data->cjac_values[k]);
			}
			// The gradient of the augmented Lagrangian, and a diagonal that bounds its Hessian:
			// the objective's Hessian diagonal and the row sums of rho J'J over the active rows.
			double[] gradient = new double[n];
			double[] scale = new double[n];
			for (int j = 0; j < n; j++)
			{
				gradient[j] = sign * data->gradient[j];
				scale[j] = Math.Max(0, sign * data->hess_diag[j]);
			}
			for (int k = 0; k < rows.Length; k++)
			{
				double entry = data->cjac_values[k];
				gradient[columns[k]] += entry * w[rows[k]];
				if (rows[k] < nEq || w[rows[k]] > 0)
				{
					scale[columns[k]] += rho * Math.Abs(entry) * rowSums[rows[k]];
				}
			}
			double[] next = new double[n];
			for (int j = 0; j < n; j++)
			{
				next[j] = x[j] - gradient[j] / (scale[j] > 0 ? scale[j] : 1);
			}
			Project(next);
			double step = 0, size = 0;
			for (int j = 0; j < n; j++)
			{
				step = Math.Max(step, Math.Abs(next[j] - x[j]));
				size = Math.Max(size, Math.Abs(x[j]));
			}
			if (step <= 1e-11 * (1 + size))
			{
				if (violation <= 1e-9)
				{
					return Finish(gradient, w, data->objective, task);
				}
				Array.Copy(w, multipliers, nConstr);
				if (violation > 0.25 * previousViolation)
				{
					rho *= 10;
				}
				previousViolation = violation;
			}
			x = next;
			if (++iterations >= IterationLimit)
			{
				Write("The iteration limit was reached.\n");
				return AOSNLP.retcode.AOSNLP_ERROR;
			}
			SetVariables();
			return AOSNLP.retcode.AOSNLP_OK;
		}

		/// <summary>Sets the solution, hands the multipliers over (bounds as lower/upper pairs) and says so.</summary>
		private AOSNLP.retcode Finish(double[] gradient, double[] w, double objective, int* task)
		{
			double[] bounds = new double[2 * n];
			for (int j = 0; j < n; j++)
			{
				bounds[2 * j] = x[j] <= lower[j] ? Math.Max(0, gradient[j]) : 0;
				bounds[2 * j + 1] = x[j] >= upper[j] ? Math.Max(0, -gradient[j]) : 0;
			}
			SetVariables();
			fixed (double* boundMultipliers = bounds, constraintMultipliers = w)
			{
				eso->table->SetLagrangeMultipliers(eso, boundMultipliers, constraintMultipliers);
			}
			Write($"Solved after {iterations} iterations, objective {objective:G8}.\n");
			messages->table->FlushMessages(messages);
			*task = 0;
			return AOSNLP.retcode.AOSNLP_OK;
		}

		private void Project(double[] values)
		{
			for (int j = 0; j < n; j++)
			{
				values[j] = Math.Min(Math.Max(values[j], lower[j]), upper[j]);
			}
		}

		private void SetVariables()
		{
			fixed (double* values = x)
			{
				eso->table->SetVariables(eso, null, values);
			}
		}

		private void Write(string message)
		{
			IntPtr text = Marshal.StringToHGlobalAnsi(message);
			messages->table->WriteMessage(messages, (sbyte*)text);
			Marshal.FreeHGlobal(text);
		}
	}
}
