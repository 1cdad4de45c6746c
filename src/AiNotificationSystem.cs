/*
 * Drives a monster's notification icon through play, stop and a per-turn countdown. Play shows the
 * icon only when settings allow, marks it played, refills its turn counter, stops any other listed
 * notifications and then refreshes the monster's icon offsets.
 */
using System.Collections.Generic;

namespace MELLAFEN;

public static class AiNotificationSystem
{
	public static void Play(Monster monster, AiNotification notification, IEnumerable<AiNotification> notificationsToStop = null)
	{
		Stop(notification, isInstant: true);
		if (SingletonMonoBehaviour<GameSettings>.Instance.MonstersNotifyIcons)
		{
			notification.View.Notify();
		}
		notification.IsNotificationPlayed = true;
		notification.TurnsLeft = notification.MaxTurnsLeft;
		if (notificationsToStop != null)
		{
			foreach (AiNotification item in notificationsToStop)
			{
				if (item != notification)
				{
					Stop(item, isInstant: true);
				}
			}
		}
		monster.RefreshNotificationOffsets();
	}

	public static void Stop(AiNotification notification, bool isInstant = false)
	{
		if (isInstant)
		{
			notification.View.ImmediatelyStopNotifying();
		}
		else
		{
			notification.View.StopNotifying();
		}
		notification.IsNotificationPlayed = false;
	}

	public static void ProcessTurn(AiNotification notification)
	{
		// Once the counter reaches zero, each further turn calls StopNotifying again, and
		// IsNotificationPlayed stays true because only Stop clears it.
		if (notification.TurnsLeft <= 0)
		{
			notification.View.StopNotifying();
		}
		else
		{
			notification.TurnsLeft--;
		}
	}
}
