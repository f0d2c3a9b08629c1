/*
 * Storage contract for one table file: it reads and writes bytes at long or byte-array offsets,
 * appends data, and commits or rolls back in plain and ITR forms. It can also recreate its files
 * and restore from another table, and it exposes its length and fix time.
 */
namespace DBreeze.Storage {
	using System;

	public interface IStorage {
		TrieSettings TrieSettings {
			get;
		}
		
		DBreezeConfiguration DbreezeConfiguration {
			get;
		}

		string Table_FileName {
			get;
		}
		void Table_Dispose();
		void Commit();
		void Rollback();
		
		#region "ITR ops"
		void TransactionalCommit();
		void TransactionalCommitIsFinished();
		void TransactionalRollback();
		
		void RecreateFiles();
		#endregion
		void Table_WriteByOffset(long offset, byte[] data);
		void Table_WriteByOffset(byte[] offset, byte[] data);
		byte[] Table_WriteToTheEnd(byte[] data);
		byte[] Table_Read(bool useCache, long offset, int quantity);
		byte[] Table_Read(bool useCache, byte[] offset, int quantity);
		
		void RestoreTableFromTheOtherTable(string newTableFullPath);
		DateTime StorageFixTime {
			get;
		}
		long Length {
			get;
		}
	}
}
