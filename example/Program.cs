// The host's part: a small model handed to AMOSNLP and solved by reverse communication.
// Usage: dotnet run --project example -- [a b s lower upper]   (defaults 1 2 2 0 10)
using System;
using System.Collections;
using System.Globalization;
using AMOS;
using AMOSNLP;

namespace Example
{
	/// <summary>
	/// Minimise (x0 - a)^2 + (x1 - b)^2 subject to x0 + x1 = s and x0 - x1 &lt;= 1, with every
	/// variable in [lower, upper].
	/// </summary>
	public class Model : IAMOSNonLinearProgramESO
	{
		/// <summary>
		/// Problem data, fixed at construction: the objective's centre (A, B), the right side S of
		/// the sum constraint, and one box [Lower, Upper] shared by both variables.
		/// </summary>
		public readonly double A, B, S, Lower, Upper;
		/// <summary>
		/// Current point. The solver writes it through SetVariables, and Evaluate and Objective
		/// read it, so Evaluate must run after the solver has set the point it asks about.
		/// </summary>
		public readonly double[] X = new double[2];
		/// <summary>
		/// Both stay null until SetLagrangeMultipliers stores the arrays it is given (not copies),
		/// so Main may read them only after a successful solve.
		/// </summary>
		public double[] BoundMultipliers, ConstraintMultipliers;

		public Model(double a, double b, double s, double lower, double upper)
		{
			A = a;
			B = b;
			S = s;
			Lower = lower;
			Upper = upper;
		}

		public int GetNumVars() => 2;

		public int GetNumEqConstr() => 1;

		public int GetNumIneqConstr() => 1;

		/// <summary>
		/// Two gradient entries, and four Jacobian entries because each constraint depends on both
		/// variables.
		/// </summary>
		public void GetNonzeros(ref int objNonzeros, ref int constrNonzeros)
		{
			objNonzeros = 2;
			constrNonzeros = 4;
		}

		public void GetVariableName(int index, out string name) => name = "x" + index;

		/// <summary>
		/// Index 0 is the equality x0 + x1 = S and index 1 the inequality x0 - x1 &lt;= 1, since
		/// equalities come first.
		/// </summary>
		public void GetConstrName(int index, out string name) => name = index == 0 ? "sum" : "difference";

		public void GetBounds(ArrayList list, ref double[] lower, ref double[] upper)
		{
			for (int k = 0; k < Count(list); k++)
			{
				lower[k] = Lower;
				upper[k] = Upper;
			}
		}

		public void GetVariables(ArrayList list, ref double[] values)
		{
			for (int k = 0; k < Count(list); k++)
			{
				values[k] = X[Index(list, k)];
			}
		}

		public void SetVariables(ArrayList list, ref double[] values)
		{
			for (int k = 0; k < Count(list); k++)
			{
				X[Index(list, k)] = values[k];
			}
		}

		public void GetConstrGroups(out int groups, out int[] groupList)
		{
			groups = 2;
			groupList = new[] { 0, 1 };
		}

		public void GetConstrJacStruct(ref int[] rows, ref int[] columns, ref int[] entryTypes)
		{
			// Entry k pairs rows[k] with columns[k]: (0,0), (0,1), (1,0), (1,1). Evaluate writes
			// its Jacobian values in this same order. CopyTo throws if the caller's arrays hold
			// fewer than four entries.
			new[] { 0, 0, 1, 1 }.CopyTo(rows, 0);
			new[] { 0, 1, 0, 1 }.CopyTo(columns, 0);
		}

		public void GetObjGradStruct(int[] gradientStructure)
		{
			gradientStructure[0] = 0;
			gradientStructure[1] = 1;
		}

		public int SetLagrangeMultipliers(double[] varboundMultipliers, double[] constrMultipliers)
		{
			BoundMultipliers = varboundMultipliers;
			ConstraintMultipliers = constrMultipliers;
			return 0;
		}

		public AMOS_OptimizationSign GetOptimSign() => AMOS_OptimizationSign.AMOS_MINIMIZE;

		public double Objective => (X[0] - A) * (X[0] - A) + (X[1] - B) * (X[1] - B);

		/// <summary>Writes the model's values at X where the solver reads them.</summary>
		public void Evaluate(IAMOSNonLinearProgramESOResults results)
		{
			results.Objective = Objective;
			results.ObjectiveGradient[0] = 2 * (X[0] - A);
			results.ObjectiveGradient[1] = 2 * (X[1] - B);
			results.ObjectiveHessianDiagonal[0] = 2;
			results.ObjectiveHessianDiagonal[1] = 2;
			results.ConstraintValues[0] = X[0] + X[1] - S;
			results.ConstraintValues[1] = X[0] - X[1] - 1;
			// Row 0 (sum) is d/dx of x0 + x1, giving 1, 1. Row 1 (difference) is d/dx of x0 - x1,
			// giving 1, -1.
			new double[] { 1, 1, 1, -1 }.CopyTo(results.ConstraintJacobianValues, 0);
		}

		/// <summary>
		/// An empty list stands for all variables, so Count gives 2 and Index maps k to itself.
		/// Otherwise entry k goes with variable (int)list[k]: a list {1} makes values[0] pair with
		/// X[1]. The cast throws if an entry is not a boxed int.
		/// </summary>
		private static int Count(ArrayList list) => list.Count == 0 ? 2 : list.Count;

		private static int Index(ArrayList list, int k) => list.Count == 0 ? k : (int)list[k];
	}

	public class ConsoleMessages : IAMOSMessagesHandler
	{
		public void WriteToOutputDevice(string message) => Console.Write(message);

		public void FlushOutputDevice() => Console.Out.Flush();
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			// Defaults a=1, b=2, s=2, lower=0, upper=10. Arguments replace them in order, and
			// extra ones are ignored. Parsing is invariant (dot decimal) and throws
			// FormatException on bad text.
			double[] p = { 1, 2, 2, 0, 10 };
			for (int i = 0; i < args.Length && i < p.Length; i++)
			{
				p[i] = double.Parse(args[i], CultureInfo.InvariantCulture);
			}
			Model model = new Model(p[0], p[1], p[2], p[3], p[4]);
			using Factory factory = new Factory();
			IAMOSNLPSolver solver = null;
			// On refusal the reasons have already gone to ConsoleMessages.
			if (factory.CreateNLPSystem(model, new ConsoleMessages(), ref solver) != AMNLPretcode.AM_NLP_OK)
			{
				return 1;
			}
			// The solver object also carries the results interface, and the cast throws if it does
			// not.
			IAMOSNonLinearProgramESOResults results = (IAMOSNonLinearProgramESOResults)solver;
			AMNLPretcode code;
			// Reverse communication: each Iterate either asks, with Task 1, for values at the
			// point it just set in X, or ends the loop with another task or a failing code.
			while ((code = solver.Iterate()) == AMNLPretcode.AM_NLP_OK && results.Task == 1)
			{
				model.Evaluate(results);
			}
			((IDisposable)solver).Dispose();
			if (code != AMNLPretcode.AM_NLP_OK)
			{
				return 1;
			}
			Console.WriteLine(FormattableString.Invariant($"iterations {results.Iterations}"));
			Console.WriteLine(FormattableString.Invariant($"x0 = {model.X[0]:F4}, x1 = {model.X[1]:F4}, objective = {model.Objective:F4}"));
			Console.WriteLine(FormattableString.Invariant($"multipliers: sum {model.ConstraintMultipliers[0]:F4}, difference {model.ConstraintMultipliers[1]:F4}, bounds {string.Join(" ", Array.ConvertAll(model.BoundMultipliers, v => v.ToString("F4", CultureInfo.InvariantCulture)))}"));
			return 0;
		}
	}
}
