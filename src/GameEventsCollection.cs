using System;
using System.Linq;

/// <summary>
/// A world's game events (WorldDefinition.gameEvents): a root group whose children are reached by
/// dotted paths. Also keeps the list of event types the XML serializer needs.
/// </summary>
[Serializable]
public class GameEventsCollection
{
	// Every GameEventBase subclass in the game; null until InitializeEventTypes runs.
	public static Type[] allEventTypes;

	public GameEventGroup rootGroup = new GameEventGroup("Root");

	public static void InitializeEventTypes()
	{
		allEventTypes = typeof(GameEventBase).Assembly.GetTypes()
			.Where(t => t.IsSubclassOf(typeof(GameEventBase)) && !t.IsAbstract)
			.OrderBy(t => t.Name).ToArray();
	}

	public static GameEventsCollection CreateContainerInstance()
	{
		return new GameEventsCollection();
	}
}
