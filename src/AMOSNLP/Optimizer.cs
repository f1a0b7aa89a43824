using System;
using System.Runtime.InteropServices;
using AMOS;

namespace AMOSNLP
{
	public partial class Optimizer : IAMOSNLPSolver, IAMOSNonLinearProgramESOResults, IAMOSExtendedParameterTable, IDisposable
	{
		private double m_objective;

		private double[] m_ogradient;

		private double[] m_ohess_diag;

		private double[] m_constr;

		private double[] m_cjac_values;

		private int m_iterations;

		private int m_task;

		private unsafe AOSNumericNLPESO* m_pAOSESO;

		private unsafe AOSMessagesHandler* m_pAOSMessagesHandler;

		private unsafe AOSNumericNLPSystem* m_pAOSSolver;

		private unsafe AOSNumericSolverExtension* m_pSE;

		private int m_peval_data;

		/// <summary>
		/// Only the shown code writes these counters, and only through their backing fields.
		/// </summary>
		public virtual int Iterations => m_iterations;

		public virtual int Task => m_task;

		/// <summary>
		/// The objective is write-only here, and nothing shown reads it back.
		/// </summary>
		public virtual double Objective
		{
			set
			{
				m_objective = value;
			}
		}

		/// <summary>
		/// These return the live arrays, not copies, so a caller writing into one changes this
		/// optimizer's state.
		/// </summary>
		public virtual double[] ObjectiveGradient => m_ogradient;

		public virtual double[] ObjectiveHessianDiagonal => m_ohess_diag;

		public virtual double[] ConstraintValues => m_constr;

		public virtual double[] ConstraintJacobianValues => m_cjac_values;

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
			GC.SuppressFinalize((object)this);
		}
	}
}
