/*
 * Holds one news entry's text, click link and image address, plus its texture, each set once by
 * the constructor.
 */
using UnityEngine;

public class NewsItem 
{
	public string iD;
	public string title;
	public string description;
	public string clickURL;
	public string imageURL;
	public Texture2D texture;
	
	public NewsItem(string Id, string Title, string Desc, string ClickURL, string ImageURL, Texture2D tex)
	{
		iD = Id;
		title = Title;
		description = Desc;
		clickURL = ClickURL;
		texture = tex;
		imageURL = ImageURL;
	}
}
