/*
 * Shows news messages from ProfileManager with thumbnails and a main image loaded through
 * NewsManager. Start takes the first five messages returned, orders them newest first and sizes an
 * image cache to match. It then starts a coroutine that fills the cache and shows the first image.
 * OpenNewsItem sets the main image from the cache, or loads it from the message's image URL, and
 * records the index so the button opens that message's link.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsPopup : AbstractPopupController
{
    public RawImage MainImage;
    public RawImage[] Thumbnails;
    private Texture2D[] NewsImageCache;
    public GameObject button;
    public Text ButtonText;
    private static bool loadingNews = false;

    private const string prefabPath = "UIScreensTemp/Popup/NewsDialog";

    private MetaMessage[] messages;

    private int currentIndex;

    /// <summary>
    /// These positions index into each message's Strs array, from Title at 0 to ButtonUrl at 4.
    /// </summary>
    private enum MessageFields
    {
        Title = 0,
        ImageUrl,
        ThumbnailURL,
        ButtonText,
        ButtonUrl
    };
    
    void Start()
    {
        var sortedMessages = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.News).Take(5).ToList();
        // Comparing y to x sorts by timestamp in descending order, newest first.
        sortedMessages.Sort((x, y) => y.TimeStamp.Time().CompareTo(x.TimeStamp.Time()));

        messages = sortedMessages.ToArray();
        // The cache has one slot per message, in the same order, so OpenNewsItem can use one index
        // for both.
        NewsImageCache = new Texture2D[messages.Length];
        StartCoroutine(LoadInImages(Thumbnails, NewsImageCache));
        CanExitWithNoResponse = true;

        UpdateButton();
    }

    IEnumerator LoadInImages(RawImage[] Thumbnails, Texture2D[] NewsImageCache)
    {
        yield return StartCoroutine(MonoSingletonAuto<NewsManager>.Instance.LoadImageCache(Thumbnails, NewsImageCache));

        // Guards against an empty message list and a first image that did not load.
        if (NewsImageCache.Length > 0 && NewsImageCache[0] != null)
        {
            MainImage.texture = NewsImageCache[0];
        }
    }

    private void UpdateButton()
    {
    }

    public static NewsPopup Launch()
    {
        return Instantiate(Resources.Load<NewsPopup>(prefabPath));
    }

    public void OnButtonPressed()
    {
        if (messages.Length > 0)
        {
            MetaMessage message = messages[currentIndex];
            // The button link is read from the currently opened message, which is the first one
            // until OpenNewsItem changes it.
            MetaUTF8String url = message.Strs[(int) MessageFields.ButtonUrl];
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
        }
    }

    [PublicAPI]
    public void OpenNewsItem(int index)
    {
        if (messages.Length > 0)
        {
            MetaMessage message = messages[index];
            // index must be within both messages and NewsImageCache. An uncached slot is loaded
            // straight into MainImage and is not stored in the cache.
            if (NewsImageCache[index] != null)
            {
                MainImage.texture = NewsImageCache[index];
            }
            else
            {
                StartCoroutine(MonoSingletonAuto<NewsManager>.Instance.LoadImage(MainImage, message.Strs[(int)MessageFields.ImageUrl]));
            }

            currentIndex = index;
            UpdateButton();
        }
    }

    public override void SetInteractive(bool isInteractive)
    {
    }

    public override void Close()
    {
        Destroy(gameObject);
    }
}
