// Told by WorldBrowser when the selected world changes.
public interface WorldBrowserListener {
	void NotifyWorldSelected(WorldInfo selectedWorld);
}
