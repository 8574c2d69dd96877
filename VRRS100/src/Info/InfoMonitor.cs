/*
 * Keeps the last notification count and the Id of the newest notification so that a monitor
 * reports only real changes.
 */
using System.Collections.Generic;
using VRRS100.Json;

namespace VRRS100.Info
{
	public class InfoMonitor
	{
		private long _lastId;

		public WebSocketNotificationCount NotificationCount { get; }

		public InfoMonitor()
		{
			NotificationCount = new WebSocketNotificationCount
			{
				Type = MONITOR_TYPE_NOTIFICATION,
				Count = -1
			};
		}

		public bool CheckNotificationCount(List<JsonWebAPINotificationData> notificationList)
		{
			// Count starts at -1, so the first call returns true even for an empty list. After
			// that, a new length or a new first Id returns true.
			if (NotificationCount.Count != notificationList.Count || (notificationList.Count > 0 && _lastId != notificationList[0].Id))
			{
				NotificationCount.Count = notificationList.Count;
				if (notificationList.Count > 0) _lastId = notificationList[0].Id;
				return true;
			}
			return false;
		}

		public const string MONITOR_TYPE_NOTIFICATION = "notification";
	}
}
