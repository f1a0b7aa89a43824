/*
 * Adapts a managed nonlinear program model to the pointer-based calls of a native NLP solver. Each
 * method reads or writes the caller's native buffers and forwards to the managed model. The
 * constructor reads the problem sizes once and sizes every buffer from them, so the model's size
 * must stay fixed while this object lives. GetBounds, GetVariables and SetVariables first rebuild
 * m_list from the caller's index list, then copy that many entries, or all variables when the list
 * is empty. Name copies and pinned Jacobian arrays stay held until Dispose.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using AMOS;

namespace AMOSNLP
{
	internal partial class ESOFacade : IDisposable
	{
		/// <summary>
		/// Indices from the most recent native list, rebuilt by PopulateList; the managed model
		/// receives it with each bounds or variables call.
		/// </summary>
		public ArrayList m_list;

		public IAMOSNonLinearProgramESO m_pManESO;

		/// <summary>
		/// Native table of m_nVars pointers, each to an ANSI name copy owned by this object.
		/// </summary>
		public unsafe sbyte** var_names_CA;

		/// <summary>
		/// Same for constraint names, with one slot per equality and inequality constraint.
		/// </summary>
		public unsafe sbyte** constr_names_CA;

		public int m_nEqConstr;

		public int m_nIneqConstr;

		public int m_nVars;

		public int m_nObjNz;

		public int m_nConstrNz;

		public double[] m_ogradient;

		public double[] m_ohess_diag;

		public double[] m_constr;

		public double[] m_cjac_values;

		/// <summary>
		/// Shared by GetVariables and SetVariables, so values pass through it in both directions;
		/// the model may replace it through the ref argument.
		/// </summary>
		public double[] m_var_values;

		/// <summary>
		/// Row indices, one per constraint Jacobian nonzero; GetConstrJacStruct lets the model fill
		/// or replace this array and the next two before pinning them.
		/// </summary>
		public int[] m_irn;

		public int[] m_jcn;

		public int[] m_jacEntry;

		public int[] zm_irn;

		public int[] zm_jcn;

		/// <summary>
		/// The three handles keep the Jacobian structure arrays pinned, so the pointers given out
		/// by GetConstrJacStruct stay valid until ReleaseResources frees the handles.
		/// </summary>
		public GCHandle m_gchIrn;

		public GCHandle m_gchJcn;

		public GCHandle m_gchJacEntry;

		/// <summary>
		/// The sizes are read once, and every buffer below is sized from them. Variable and
		/// constraint names are copied into native ANSI strings that this object owns and frees, with
		/// the two tables that hold them, in ReleaseResources.
		/// </summary>
		public unsafe ESOFacade(IAMOSNonLinearProgramESO pManESO)
		{
			m_pManESO = pManESO;
			m_nVars = m_pManESO.GetNumVars();
			m_nEqConstr = m_pManESO.GetNumEqConstr();
			m_nIneqConstr = m_pManESO.GetNumIneqConstr();
			m_pManESO.GetNonzeros(ref m_nObjNz, ref m_nConstrNz);
			int nVars = m_nVars;
			m_ogradient = new double[nVars];
			m_ohess_diag = new double[nVars];
			m_constr = new double[m_nIneqConstr + m_nEqConstr];
			m_cjac_values = new double[m_nConstrNz];
			m_var_values = new double[nVars];
			m_irn = new int[m_nConstrNz];
			m_jcn = new int[m_nConstrNz];
			m_jacEntry = new int[m_nConstrNz];
			m_list = new ArrayList();
			// Each table holds one pointer per name, so its byte size is the count times
			// IntPtr.Size; with 4 variables in a 64-bit process that is 32 bytes.
			var_names_CA = (sbyte**)Marshal.AllocHGlobal(m_nVars * IntPtr.Size);
			constr_names_CA = (sbyte**)Marshal.AllocHGlobal((m_nIneqConstr + m_nEqConstr) * IntPtr.Size);
			int i = 0;
			if (0 < m_nVars)
			{
				do
				{
					m_pManESO.GetVariableName(i, out string name);
					// The name is marshalled to a temporary ANSI buffer, DuplicateString makes the
					// copy kept in the table, and the temporary is freed at once.
					sbyte* copy = (sbyte*)Marshal.StringToHGlobalAnsi(name);
					var_names_CA[i] = DuplicateString(copy);
					Marshal.FreeHGlobal((IntPtr)copy);
					i++;
				}
				while (i < m_nVars);
			}
			int j = 0;
			if (0 < m_nIneqConstr + m_nEqConstr)
			{
				do
				{
					m_pManESO.GetConstrName(j, out string name);
					sbyte* copy = (sbyte*)Marshal.StringToHGlobalAnsi(name);
					constr_names_CA[j] = DuplicateString(copy);
					Marshal.FreeHGlobal((IntPtr)copy);
					j++;
				}
				while (j < m_nIneqConstr + m_nEqConstr);
			}
		}

		/// <summary>
		/// Hands the counts read by the constructor to the native caller; all five pointers must be
		/// writable.
		/// </summary>
		public unsafe void GetProblemDimensions(int* neqns, int* neqconstr, int* nineqconstr, int* nobjnz, int* nconstrnz)
		{
			*neqns = m_nVars;
			*neqconstr = m_nEqConstr;
			*nineqconstr = m_nIneqConstr;
			*nobjnz = m_nObjNz;
			*nconstrnz = m_nConstrNz;
		}

		public unsafe ATretcode GetBounds(AOSNumericNLPESO.List* aoslist, double* lowerb_CA, double* upperb_CA)
		{
			PopulateList(aoslist);
			double[] lower = new double[m_nVars];
			double[] upper = new double[m_nVars];
			m_pManESO.GetBounds(m_list, ref lower, ref upper);
			// An empty list stands for all variables: three listed indices copy three entries,
			// while no list with ten variables copies ten. Both output arrays need room for that
			// count.
			int count = m_list.Count;
			if (count == 0)
			{
				count = m_nVars;
			}
			int i = 0;
			if (0 < count)
			{
				do
				{
					lowerb_CA[i] = lower[i];
					upperb_CA[i] = upper[i];
					i++;
				}
				while (i < count);
			}
			return ATretcode.AT_OK;
		}

		public unsafe void GetVariables(AOSNumericNLPESO.List* aoslist, double* var_values_given)
		{
			PopulateList(aoslist);
			m_pManESO.GetVariables(m_list, ref m_var_values);
			// Same count rule as GetBounds; var_values_given needs room for that many values.
			int count = m_list.Count;
			if (count == 0)
			{
				count = m_nVars;
			}
			int i = 0;
			if (0 < count)
			{
				do
				{
					var_values_given[i] = m_var_values[i];
					i++;
				}
				while (i < count);
			}
		}

		public unsafe void SetVariables(AOSNumericNLPESO.List* aoslist, double* var_values_given)
		{
			PopulateList(aoslist);
			int count = m_list.Count;
			if (count == 0)
			{
				count = m_nVars;
			}
			int i = 0;
			if (0 < count)
			{
				do
				{
					// The given values go into the first count slots of m_var_values, which the
					// model then reads together with the list.
					m_var_values[i] = var_values_given[i];
					i++;
				}
				while (i < count);
			}
			m_pManESO.SetVariables(m_list, ref m_var_values);
		}

		/// <summary>
		/// Every entry the managed model returns is copied. c_group_list_CA must have room for
		/// groupList.Length ints.
		/// </summary>
		public unsafe ATretcode GetConstrGroups(int* n_c_groups, int* c_group_list_CA)
		{
			m_pManESO.GetConstrGroups(out int groups, out int[] groupList);
			*n_c_groups = groups;
			int i = 0;
			if (0 < groupList.Length)
			{
				do
				{
					c_group_list_CA[i] = groupList[i];
					i++;
				}
				while (i < groupList.Length);
			}
			return ATretcode.AT_OK;
		}

		/// <summary>
		/// Returns a fresh ANSI copy on each call, which the caller then owns, while the table
		/// entry stays with this object; var_offset must lie in 0 to m_nVars - 1.
		/// </summary>
		public virtual unsafe ATretcode GetVariableName(int var_offset, sbyte** var_name_CA)
		{
			*var_name_CA = DuplicateString(var_names_CA[var_offset]);
			return ATretcode.AT_OK;
		}

		public virtual unsafe ATretcode GetConstrName(int c_offset, sbyte** c_name_CA)
		{
			*c_name_CA = DuplicateString(constr_names_CA[c_offset]);
			return ATretcode.AT_OK;
		}

		public unsafe AOSNLP.retcode Evaluate(AOSNumericNLPESO.Eval_data* edata, int task)
		{
			return AOSNLP.retcode.AOSNLP_NOT_IMPLEMENTED;
		}

		/// <summary>
		/// The attribute lists are empty, so no attribute is found.
		/// </summary>
		public unsafe AOSNLP.retcode GetVariableAttr(int var_offset, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
		{
			return AOSNLP.retcode.AOSNLP_ERROR;
		}

		public unsafe AOSNLP.retcode GetConstrAttr(int c_offset, sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
		{
			return AOSNLP.retcode.AOSNLP_ERROR;
		}

		public unsafe AOSNLP.retcode GetObjAttr(sbyte* attr_name, AOSNumericNLPESO.ATattr_value* attr_value)
		{
			return AOSNLP.retcode.AOSNLP_ERROR;
		}

		public unsafe ATretcode GetConstrJacStruct(int** irows, int** icols, AOSNumericAlgebraicESO.EJacobianEntryType** icomp)
		{
			// The model may resize or replace the arrays through ref, so pinning comes after this
			// call and applies to whatever arrays it leaves.
			m_pManESO.GetConstrJacStruct(ref m_irn, ref m_jcn, ref m_jacEntry);
			m_gchIrn = GCHandle.Alloc((object)m_irn, GCHandleType.Pinned);
			m_gchJcn = GCHandle.Alloc((object)m_jcn, GCHandleType.Pinned);
			m_gchJacEntry = GCHandle.Alloc((object)m_jacEntry, GCHandleType.Pinned);
			IntPtr intPtr = m_gchIrn.AddrOfPinnedObject();
			*irows = (int*)(void*)intPtr;
			IntPtr intPtr2 = m_gchJcn.AddrOfPinnedObject();
			*icols = (int*)(void*)intPtr2;
			IntPtr intPtr3 = m_gchJacEntry.AddrOfPinnedObject();
			*icomp = (AOSNumericAlgebraicESO.EJacobianEntryType*)(void*)intPtr3;
			return ATretcode.AT_OK;
		}

		public unsafe ATretcode GetObjGradStruct(int* grad_struct_CA)
		{
			// grad_struct_CA needs room for m_nObjNz ints, the objective nonzero count read in the
			// constructor.
			int[] gradStruct = new int[m_nObjNz];
			m_pManESO.GetObjGradStruct(gradStruct);
			int i = 0;
			if (0 < m_nObjNz)
			{
				do
				{
					grad_struct_CA[i] = gradStruct[i];
					i++;
				}
				while (i < m_nObjNz);
			}
			return ATretcode.AT_OK;
		}

		public unsafe AOSNLP.retcode SetLagrangeMultipliers(double* varbound_multipliers, double* constr_multipliers)
		{
			// Two bound multipliers per variable, so 3 variables read 6 values.
			int nBoundMultipliers = m_nVars * 2;
			double[] boundMultipliers = new double[nBoundMultipliers];
			double[] constrMultipliers = new double[m_nIneqConstr + m_nEqConstr];
			int i = 0;
			if (0 < nBoundMultipliers)
			{
				do
				{
					boundMultipliers[i] = varbound_multipliers[i];
					i++;
				}
				while (i < nBoundMultipliers);
			}
			int j = 0;
			if (0 < m_nIneqConstr + m_nEqConstr)
			{
				do
				{
					constrMultipliers[j] = constr_multipliers[j];
					j++;
				}
				while (j < m_nIneqConstr + m_nEqConstr);
			}
			// Any non-zero result from the model becomes AOSNLP_ERROR.
			return (m_pManESO.SetLagrangeMultipliers(boundMultipliers, constrMultipliers) != 0) ? AOSNLP.retcode.AOSNLP_ERROR : AOSNLP.retcode.AOSNLP_OK;
		}

		/// <summary>
		/// m_list gets the indices of a native list: the count at 0, the index array at 8. No list,
		/// or an empty one, leaves m_list empty, which means all variables.
		/// </summary>
		private unsafe void PopulateList(AOSNumericNLPESO.List* aoslist)
		{
			// Cleared first so indices from an earlier call never carry over.
			m_list.Clear();
			if (aoslist == null)
			{
				return;
			}
			int i = 0;
			if (0 < *(int*)aoslist)
			{
				do
				{
					m_list.Add((*(int**)((byte*)aoslist + 8))[i]);
					i++;
				}
				while (i < *(int*)aoslist);
			}
		}

		/// <summary>
		/// Reads the native string and allocates a new HGlobal ANSI copy, which must later be freed
		/// with FreeString.
		/// </summary>
		private static unsafe sbyte* DuplicateString(sbyte* source)
		{
			return (sbyte*)(void*)Marshal.StringToHGlobalAnsi(Marshal.PtrToStringAnsi((IntPtr)(void*)source));
		}

		private static unsafe void FreeString(sbyte* text)
		{
			Marshal.FreeHGlobal((IntPtr)(void*)text);
		}

		/// <summary>
		/// Frees every name copy before the tables that point to them. Each handle is freed only if
		/// allocated, since GetConstrJacStruct may never have been called.
		/// </summary>
		private unsafe void ReleaseResources()
		{
			int i = 0;
			if (0 < m_nVars)
			{
				do
				{
					FreeString(var_names_CA[i]);
					i++;
				}
				while (i < m_nVars);
			}
			int j = 0;
			if (0 < m_nIneqConstr + m_nEqConstr)
			{
				do
				{
					FreeString(constr_names_CA[j]);
					j++;
				}
				while (j < m_nIneqConstr + m_nEqConstr);
			}
			Marshal.FreeHGlobal((IntPtr)var_names_CA);
			Marshal.FreeHGlobal((IntPtr)constr_names_CA);
			if (m_gchIrn.IsAllocated)
			{
				m_gchIrn.Free();
			}
			if (m_gchJcn.IsAllocated)
			{
				m_gchJcn.Free();
			}
			if (m_gchJacEntry.IsAllocated)
			{
				m_gchJacEntry.Free();
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
