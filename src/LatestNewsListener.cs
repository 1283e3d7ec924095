using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the results of NewsFetcher.Get.
/// </summary>
public interface LatestNewsListener
{
	void OnNewsRetrieved(List<NewsItem> items);
	void OnNewsLoadedImage(int index, Texture2D image);
	void OnNewsFailed(string errorCode);
}
