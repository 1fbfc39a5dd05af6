using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The news from the post box: caches the news images, and keeps whether news the player hasn't seen is
/// waiting, shown by the registered news button's badge.
/// </summary>
public class NewsManager : MonoSingletonAuto<NewsManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(NewsManager));

	private const int ImageUrlField = 1;
	private const int ThumbnailUrlField = 2;

	private readonly Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();
	private DateTime latestNewsTime = DateTime.MinValue;
	private bool newsWaiting;
	private NewsButtonController buttonController;

	/// <summary>
	/// The news as NewsPopup shows it: the first five, newest first.
	/// </summary>
	private static List<MetaMessage> ShownNews()
	{
		List<MetaMessage> news = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.News).Take(5).ToList();
		news.Sort((x, y) => y.TimeStamp.Time().CompareTo(x.TimeStamp.Time()));
		return news;
	}

	/// <summary>
	/// Loads the images of the news into the cache; news newer than the latest cached before means news is
	/// waiting.
	/// </summary>
	public IEnumerator SetupImageCache()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.News).Any(news => news.TimeStamp.Time() > latestNewsTime))
		{
			SetNewsWaiting(true);
		}
		return SetupImageCache(0, 0);
	}

	/// <summary>
	/// Loads the images of the news into the cache; more news than before means news is waiting.
	/// </summary>
	public IEnumerator SetupImageCache(int oldCount, int newCount)
	{
		if (newCount > oldCount)
		{
			SetNewsWaiting(true);
		}
		foreach (MetaMessage news in ShownNews())
		{
			if (news.TimeStamp.Time() > latestNewsTime)
			{
				latestNewsTime = news.TimeStamp.Time();
			}
			yield return StartCoroutine(CacheImage(news.Strs[ThumbnailUrlField]));
			yield return StartCoroutine(CacheImage(news.Strs[ImageUrlField]));
		}
	}

	private IEnumerator CacheImage(string url)
	{
		if (string.IsNullOrEmpty(url) || imageCache.ContainsKey(url))
		{
			yield break;
		}
		var www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			Logger.WarnFormat("News image {0} failed: {1}", url, www.error);
			yield break;
		}
		imageCache[url] = www.texture;
	}

	public DateTime GetLatestNewsTime()
	{
		return latestNewsTime;
	}

	public void SetNewsWaiting(bool waiting)
	{
		newsWaiting = waiting;
		if (buttonController != null)
		{
			buttonController.SetBadgeState(waiting);
		}
	}

	public bool NewNewsWaiting()
	{
		return newsWaiting;
	}

	public void RegisterButtonController(NewsButtonController controller)
	{
		buttonController = controller;
	}

	/// <summary>
	/// Fills the cache slots and the thumbnails with the thumbnail images of the shown news, in order.
	/// </summary>
	public IEnumerator LoadImageCache(RawImage[] thumbnails, Texture2D[] cache)
	{
		List<MetaMessage> news = ShownNews();
		for (int i = 0; i < cache.Length && i < news.Count; ++i)
		{
			string url = news[i].Strs[ThumbnailUrlField];
			yield return StartCoroutine(CacheImage(url));
			Texture2D texture;
			imageCache.TryGetValue(url ?? string.Empty, out texture);
			cache[i] = texture;
			if (i < thumbnails.Length && texture != null)
			{
				thumbnails[i].texture = texture;
			}
		}
	}

	public IEnumerator LoadImage(RawImage image, string url)
	{
		yield return StartCoroutine(CacheImage(url));
		Texture2D texture;
		if (imageCache.TryGetValue(url ?? string.Empty, out texture))
		{
			image.texture = texture;
		}
	}
}
