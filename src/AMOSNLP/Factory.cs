/*
 * Creates a native solver component once and uses its NLP system factory to build an Optimizer for
 * each host model; Dispose releases the component.
 */
using System;
using System.Runtime.InteropServices;
using AMOS;

namespace AMOSNLP
{
	public partial class Factory : IAMOSNLPSolverFactory, IAMOSParameterTable, IDisposable
	{
		private unsafe AOSNumericSolverComponent* m_pSC;

		private unsafe AOSNumericNLPSystemFactory* m_pAOSFactory;

		private unsafe HINSTANCE__* m_Library;

		/// <summary>
		/// The solver component and its NLP system factory are kept until ReleaseResources.
		/// </summary>
		public unsafe Factory()
		{
			m_pSC = SolverLibrary.CreateSolverComponent();
			m_pAOSFactory = m_pSC->table->GetNLPSystemFactory(m_pSC);
		}

		public virtual unsafe AMNLPretcode CreateNLPSystem(IAMOSNonLinearProgramESO givenESO, IAMOSMessagesHandler messagesHandler, ref IAMOSNLPSolver createdSolver)
		{
			// Any non-zero result is written to the host's messages handler and returned as
			// AM_NLP_ERROR.
			if (Optimizer.CreateInstance(messagesHandler, givenESO, m_pAOSFactory, ref createdSolver) != 0)
			{
				messagesHandler.WriteToOutputDevice("AMOS ERROR: Could not create NLP system\n");
				return AMNLPretcode.AM_NLP_ERROR;
			}
			return AMNLPretcode.AM_NLP_OK;
		}

		private unsafe void ReleaseResources()
		{
			// The null check makes a second release call do nothing; the factory pointer came from
			// the component, so both pointers are cleared together.
			if (m_pSC != null)
			{
				m_pSC->table->Release(m_pSC);
				m_pSC = null;
				m_pAOSFactory = null;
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
