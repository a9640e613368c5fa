// Stand-in for the device's local notification service (see README): it keeps the notifications it is handed, in order.
using System;
using System.Collections.Generic;

namespace DeviceNotification
{
	public class LocalNotification
	{
		public LocalNotification(string title, string text, DateTime fireDate)
		{
			Title = title;
			Text = text;
			FireDate = fireDate;
		}

		public string Title { get; }
		public string Text { get; }
		public DateTime FireDate { get; }
	}

	public static class NotificationService
	{
		static readonly List<LocalNotification> s_Scheduled = new List<LocalNotification>();

		public static IReadOnlyList<LocalNotification> Scheduled
		{
			get { return s_Scheduled; }
		}

		public static void Schedule(LocalNotification notification)
		{
			// Nothing is ever shown at FireDate, unlike a device; the list only grows until
			// CancelAll.
			s_Scheduled.Add(notification);
		}

		public static void CancelAll()
		{
			s_Scheduled.Clear();
		}
	}
}
