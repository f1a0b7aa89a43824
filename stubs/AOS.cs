// Stand-in for the solver framework's C++ declarations (the AOS… types), which can't be had here.
// Each interface is a struct whose first field points to its table of calls, a struct of typed
// function pointers in slot order; the first parameter of every call is the object itself.
using AOSNumericAlgebraicESO;

public enum ATretcode
{
	AT_OK = 0
}

/// <summary>1 minimises the objective, -1 maximises it.</summary>
public enum OptimizationSign
{
	MINIMIZE = 1,
	MAXIMIZE = -1
}

namespace AOSNLP
{
	public enum retcode
	{
		AOSNLP_OK = 0,
		AOSNLP_ERROR = -1,
		AOSNLP_NOT_IMPLEMENTED = -3
	}
}

namespace AOSNumericAlgebraicESO
{
	public enum EJacobianEntryType
	{
	}
}

/// <summary>
/// The model as a solver sees it. The first GetNumConstr constraints are equalities c(x) = 0, the
/// next GetNumNLPConstr are inequalities c(x) &lt;= 0. Jacobian rows and columns are 0-based; the
/// gradient and the Hessian diagonal have one entry per variable; Jacobian values follow
/// GetConstrJacStruct's order; bound multipliers come as a lower/upper pair per variable.
/// </summary>
public unsafe struct AOSNumericNLPESO
{
	public Table* table;

	public struct Table
	{
		public delegate*<AOSNumericNLPESO*, uint> AddRef;
		public delegate*<AOSNumericNLPESO*, int> GetNumVar;
		public delegate*<AOSNumericNLPESO*, int> GetNumConstr;
		public delegate*<AOSNumericNLPESO*, int> GetNumNLPConstr;
		public delegate*<AOSNumericNLPESO*, int*, int*, AOSNLP.retcode> GetNonzeros;
		public delegate*<AOSNumericNLPESO*, List*, double*, double*, ATretcode> GetBounds;
		public delegate*<AOSNumericNLPESO*, List*, double*, ATretcode> GetVariables;
		public delegate*<AOSNumericNLPESO*, List*, double*, ATretcode> SetVariables;
		public delegate*<AOSNumericNLPESO*, int, sbyte**, ATretcode> GetVariableName;
		public delegate*<AOSNumericNLPESO*, int, sbyte**, ATretcode> GetConstrName;
		public delegate*<AOSNumericNLPESO*, int*, int*, ATretcode> GetConstrGroups;
		public delegate*<AOSNumericNLPESO*, int*, Attribute*, AOSNLP.retcode> GetVariableAttrList;
		public delegate*<AOSNumericNLPESO*, int, sbyte*, ATattr_value*, AOSNLP.retcode> GetVariableAttr;
		public delegate*<AOSNumericNLPESO*, int*, Attribute*, AOSNLP.retcode> GetConstrAttrList;
		public delegate*<AOSNumericNLPESO*, int, sbyte*, ATattr_value*, AOSNLP.retcode> GetConstrAttr;
		public delegate*<AOSNumericNLPESO*, int*, Attribute*, AOSNLP.retcode> GetObjAttrList;
		public delegate*<AOSNumericNLPESO*, sbyte*, ATattr_value*, AOSNLP.retcode> GetObjAttr;
		public delegate*<AOSNumericNLPESO*, int**, int**, EJacobianEntryType**, ATretcode> GetConstrJacStruct;
		public delegate*<AOSNumericNLPESO*, int*, ATretcode> GetObjGradStruct;
		public delegate*<AOSNumericNLPESO*, Eval_data*, int, AOSNLP.retcode> Evaluate;
		public delegate*<AOSNumericNLPESO*, double*, double*, AOSNLP.retcode> SetLagrangeMultipliers;
		public delegate*<AOSNumericNLPESO*, OptimizationSign> GetOptimizationSign;
	}

	/// <summary>Variable indices: count at 0, the index array at 8.</summary>
	public struct List
	{
		public int count;
		public int* indices;
	}

	/// <summary>The model's values at the variables last set on it.</summary>
	public struct Eval_data
	{
		public double objective;
		public double* gradient;
		public double* hess_diag;
		public double* constr;
		public double* cjac_values;
	}

	public struct Attribute
	{
	}

	public struct ATattr_value
	{
	}
}

public unsafe struct AOSMessagesHandler
{
	public Table* table;

	public struct Table
	{
		public delegate*<AOSMessagesHandler*, uint, void*> Delete;
		public delegate*<AOSMessagesHandler*, sbyte*, ATretcode> WriteMessage;
		public delegate*<AOSMessagesHandler*, void> FlushMessages;
	}
}

/// <summary>Iterate's task: 1 asks the caller to evaluate the model, 0 says it is finished.</summary>
public unsafe struct AOSNumericNLPSystem
{
	public Table* table;

	public struct Table
	{
		public delegate*<AOSNumericNLPSystem*, AOSNumericNLPESO.Eval_data*, int*, AOSNLP.retcode> Iterate;
		public delegate*<AOSNumericNLPSystem*, int> GetIterations;
		public delegate*<AOSNumericNLPSystem*, void> Release;
	}
}

public unsafe struct AOSNumericNLPSystemFactory
{
	public Table* table;

	public struct Table
	{
		public delegate*<AOSNumericNLPSystemFactory*, AOSNumericNLPESO*, AOSMessagesHandler*, AOSNumericNLPSystem**, AOSNLP.retcode> CreateNLPSystem;
	}
}

public unsafe struct AOSNumericSolverComponent
{
	public Table* table;

	public struct Table
	{
		public delegate*<AOSNumericSolverComponent*, AOSNumericNLPSystemFactory*> GetNLPSystemFactory;
		public delegate*<AOSNumericSolverComponent*, void> Release;
	}
}

public struct AOSNumericSolverExtension
{
}
