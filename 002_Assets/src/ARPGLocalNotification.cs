using System;
using DeviceNotification;

// reminders handed to the device's notification service
public class ARPGLocalNotification
{
	const double REMIND_AFTER_HOURS = 24.0;

	static ARPGLocalNotification m_Manager = null;

	public static ARPGLocalNotification GetManager()
	{
		if( m_Manager == null )
			m_Manager = new ARPGLocalNotification();
		return m_Manager;
	}

	// one reminder at a time: the town the game goes on from, and the stage just played
	public void SetStageNotification( ARDBAccess2 DB, int stage_classid, int town_classid )
	{
		string title = DB.GetDBString( town_classid, "name"+SceneLobby03.OptionLanguageSurfix );
		string text = DB.GetDBString( stage_classid, "name"+SceneLobby03.OptionLanguageSurfix );
		NotificationService.CancelAll();
		NotificationService.Schedule( new LocalNotification( title, text, DateTime.Now.AddHours( REMIND_AFTER_HOURS ) ) );
	}
}
