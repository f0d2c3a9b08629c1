/*
 * User calls for entering a chat room, muting another user until a time, sending a complaint,
 * setting up, scheduling and cancelling notifications by int id, and submitting a purchase
 * receipt.
 */
namespace Common.Net {
	using System;
	using Common.Nexus;
		
	public interface IUserBase {
		void EnterChat(int room);
		void Mute(ObjectId victim, DateTime expires);
		void SendComplaint(int command, ObjectId victim);
		void SetupNotification(NotificationData data);
		void Purchase(UserCredentialsType type, string receipt);
		void ScheduleNotification(int id, DateTime when, string message);
		void CancelNotification(int id);
	}
}
