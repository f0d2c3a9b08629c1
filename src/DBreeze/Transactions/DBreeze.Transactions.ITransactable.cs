/*
 * Commit, rollback and finish hooks for a transactable table in single and ITR forms, plus a
 * settable table name and calls taking transaction thread ids.
 */
namespace DBreeze.Transactions {
	public interface ITransactable {
		void SingleCommit();
		void SingleRollback();
		
		void ITRCommit();
		void ITRCommitFinished();
		void ITRRollBack();

		void TransactionIsFinished(int transactionThreadId);

		/// <summary>
		/// Transaction teble (instance) name (FileName)
		/// </summary>
		string TableName {
			get;
			set;
		}

		void ModificationThreadId(int transactionThreadId);
	}
}
