// Stand-in for the modelling host's plug-in API (namespace AMOS): the return codes, the
// optimisation sign and the interfaces that AMOSNLP names, with the members that it calls.
using System.Collections;

namespace AMOS
{
	public enum AMNLPretcode
	{
		AM_NLP_OK = 0,
		AM_NLP_ERROR = -1
	}

	public enum AMOS_OptimizationSign
	{
		AMOS_MINIMIZE,
		AMOS_MAXIMIZE
	}

	public interface IAMOSMessagesHandler
	{
		void WriteToOutputDevice(string message);

		void FlushOutputDevice();
	}

	/// <summary>
	/// The host's model. A list holds variable indices, and an empty one means all variables;
	/// entry k of an array goes with the k-th index of the list.
	/// </summary>
	public interface IAMOSNonLinearProgramESO
	{
		int GetNumVars();

		int GetNumEqConstr();

		int GetNumIneqConstr();

		void GetNonzeros(ref int objNonzeros, ref int constrNonzeros);

		void GetVariableName(int index, out string name);

		void GetConstrName(int index, out string name);

		void GetBounds(ArrayList list, ref double[] lower, ref double[] upper);

		void GetVariables(ArrayList list, ref double[] values);

		void SetVariables(ArrayList list, ref double[] values);

		void GetConstrGroups(out int groups, out int[] groupList);

		void GetConstrJacStruct(ref int[] rows, ref int[] columns, ref int[] entryTypes);

		void GetObjGradStruct(int[] gradientStructure);

		/// <summary>Bound multipliers come as a lower/upper pair per variable; 0 means accepted.</summary>
		int SetLagrangeMultipliers(double[] varboundMultipliers, double[] constrMultipliers);

		AMOS_OptimizationSign GetOptimSign();
	}

	/// <summary>Where the host writes the model's values when Task asks for an evaluation.</summary>
	public interface IAMOSNonLinearProgramESOResults
	{
		int Iterations { get; }

		int Task { get; }

		double Objective { set; }

		double[] ObjectiveGradient { get; }

		double[] ObjectiveHessianDiagonal { get; }

		double[] ConstraintValues { get; }

		double[] ConstraintJacobianValues { get; }
	}

	public interface IAMOSNLPSolver
	{
		AMNLPretcode Iterate();
	}

	public interface IAMOSNLPSolverFactory
	{
		AMNLPretcode CreateNLPSystem(IAMOSNonLinearProgramESO givenESO, IAMOSMessagesHandler messagesHandler, ref IAMOSNLPSolver createdSolver);
	}

	public interface IAMOSParameterTable
	{
	}

	public interface IAMOSExtendedParameterTable
	{
	}
}
