/*
 * Base Unity component that receives the notifications manager through Zenject method injection
 * for its subclasses.
 */
using UnityEngine;
using Zenject;

public abstract class NotificationContent : MonoBehaviour
{
	protected NotificationsManager NotificationsManager { get; private set; }

	[Inject]
	public void InjectDependencies(NotificationsManager notificationsManager)
	{
		NotificationsManager = notificationsManager;
	}
}
