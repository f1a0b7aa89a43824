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
		/// Only Iterate writes these counters, from the solver, and only through their backing fields.
		/// </summary>
		public virtual int Iterations => m_iterations;

		public virtual int Task => m_task;

		/// <summary>
		/// The objective is write-only here: the host sets it, and only Iterate reads it back.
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

		/// <summary>
		/// Builds the facade over the host's model, the native ESO and messages handler, the
		/// result arrays and, through the solver's factory, the NLP system. On a non-zero result
		/// everything is released again and createdSolver is left as it was.
		/// </summary>
		internal static unsafe int CreateInstance(IAMOSMessagesHandler messagesHandler, IAMOSNonLinearProgramESO givenESO, AOSNumericNLPSystemFactory* pFactory, ref IAMOSNLPSolver createdSolver)
		{
			Optimizer optimizer = new Optimizer();
			ESOFacade facade = new ESOFacade(givenESO);
			optimizer.m_pAOSESO = (AOSNumericNLPESO*)Module1.CreateESO(facade);
			optimizer.m_pAOSMessagesHandler = (AOSMessagesHandler*)Module1.CreateMessagesHandler(messagesHandler);
			optimizer.m_ogradient = new double[facade.m_nVars];
			optimizer.m_ohess_diag = new double[facade.m_nVars];
			optimizer.m_constr = new double[facade.m_nEqConstr + facade.m_nIneqConstr];
			optimizer.m_cjac_values = new double[facade.m_nConstrNz];
			AOSNumericNLPSystem* system = null;
			int result = (int)pFactory->table->CreateNLPSystem(pFactory, optimizer.m_pAOSESO, optimizer.m_pAOSMessagesHandler, &system);
			optimizer.m_pAOSSolver = system;
			if (result != 0)
			{
				optimizer.Dispose();
				return result;
			}
			createdSolver = optimizer;
			return 0;
		}

		/// <summary>
		/// Runs the solver to its next request. The results the host wrote go with the call; Task
		/// then says what the host must do (1: evaluate, 0: finished).
		/// </summary>
		public virtual unsafe AMNLPretcode Iterate()
		{
			AOSNumericNLPESO.Eval_data data;
			AOSNLP.retcode result;
			fixed (double* gradient = m_ogradient, hess_diag = m_ohess_diag, constr = m_constr, cjac_values = m_cjac_values)
			{
				*(double*)&data = m_objective;
				*(double**)((byte*)&data + 8) = gradient;
				*(double**)((byte*)&data + 16) = hess_diag;
				*(double**)((byte*)&data + 24) = constr;
				*(double**)((byte*)&data + 32) = cjac_values;
				int task = 0;
				result = m_pAOSSolver->table->Iterate(m_pAOSSolver, &data, &task);
				m_task = task;
			}
			m_iterations = m_pAOSSolver->table->GetIterations(m_pAOSSolver);
			return result != AOSNLP.retcode.AOSNLP_OK ? AMNLPretcode.AM_NLP_ERROR : AMNLPretcode.AM_NLP_OK;
		}

		private unsafe void ReleaseResources()
		{
			if (m_pAOSSolver != null)
			{
				m_pAOSSolver->table->Release(m_pAOSSolver);
				m_pAOSSolver = null;
			}
			if (m_pAOSMessagesHandler != null)
			{
				Module1.DeleteMessagesHandler((MessagesHandler*)m_pAOSMessagesHandler, 1U);
				m_pAOSMessagesHandler = null;
			}
			if (m_pAOSESO != null)
			{
				Module1.DeleteESO((AOSNLPESO*)m_pAOSESO);
				m_pAOSESO = null;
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
