/*
 * Sends count bytes taken from data, beginning at offset.
 */
namespace Common.Net {
	public interface IDataSender {
		void SendData(byte[] data, int offset, int count);
	}
}
