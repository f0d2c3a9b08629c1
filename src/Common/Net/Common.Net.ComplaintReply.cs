/*
 * Complaint replies, numbered from Success at zero to NotInChat at four.
 */
namespace Common.Net {
	public enum ComplaintReply {
		Success,
		TooMany,
		AlreadyComplainted,
		NoSuchMember,
		NotInChat
	}
}
