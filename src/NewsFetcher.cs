/*
 * Get creates one hidden host object on first use and runs Fetch as a coroutine on it. Fetch waits
 * for the feed, then reports a timeout, a download error or bad XML to the listener. On success it
 * passes the parsed item list first, then downloads each item's image in turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Downloads the latest-news feed and its images for a LatestNewsListener. The feed is XML:
/// &lt;news&gt;&lt;item id="1"&gt;&lt;title/&gt;&lt;description/&gt;&lt;clickURL/&gt;&lt;imageURL/&gt;&lt;/item&gt;...&lt;/news&gt;
/// </summary>
public class NewsFetcher : MonoBehaviour
{
	static NewsFetcher instance;

	public static NewsFetcher Instance()
	{
		return instance;
	}

	public static void Get(string url, string newsId, string sku, float timeoutSeconds, LatestNewsListener listener)
	{
		if (!instance) instance = new GameObject("NewsFetcher").AddComponent<NewsFetcher>();
		instance.StartCoroutine(instance.Fetch(url + "?id=" + newsId + "&sku=" + sku, timeoutSeconds, listener));
	}

	IEnumerator Fetch(string url, float timeoutSeconds, LatestNewsListener listener)
	{
		WWW www = new WWW(url);
		// Real time keeps the deadline running even while Time.timeScale is zero.
		float giveUpTime = Time.realtimeSinceStartup + timeoutSeconds;
		while (!www.isDone) {
			if (Time.realtimeSinceStartup > giveUpTime) {
				listener.OnNewsFailed("timeout");
				yield break;
			}
			yield return null;
		}
		if (!string.IsNullOrEmpty(www.error)) {
			listener.OnNewsFailed(www.error);
			yield break;
		}

		List<NewsItem> items = new List<NewsItem>();
		try {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(www.text);
			// Only direct item children of the root are read. A missing clickURL stays null, while
			// other missing fields become empty strings.
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("item"))
				items.Add(new NewsItem(e.GetAttribute("id"), Field(e, "title"), Field(e, "description"), e["clickURL"] != null ? Field(e, "clickURL") : null, Field(e, "imageURL"), null));
		} catch (XmlException e) {
			listener.OnNewsFailed(e.Message);
			yield break;
		}
		// Images arrive later through OnNewsLoadedImage, indexed into this same list.
		listener.OnNewsRetrieved(items);

		for (int i = 0; i < items.Count; i++) {
			if (string.IsNullOrEmpty(items[i].imageURL)) continue;
			WWW image = new WWW(items[i].imageURL);
			yield return image;
			// A failed image is skipped with no failure callback.
			if (string.IsNullOrEmpty(image.error)) {
				items[i].texture = image.texture;
				listener.OnNewsLoadedImage(i, image.texture);
			}
		}
	}

	static string Field(XmlElement e, string name)
	{
		XmlElement child = e[name];
		return child != null ? child.InnerText : string.Empty;
	}
}
