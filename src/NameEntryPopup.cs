/*
 * Checks a typed player name by length and sends it to ProfileManager as a rename request. Each
 * edit recalculates NamingErrorFlags. Accept sends the request only when no flag is set and no
 * request is pending, and it closes the popup when the reply reports no error. The flags start as
 * LengthTooSmall, so pressing Accept before typing shows the error box.
 */
using TMPro;
using UnityEngine;

public class NameEntryPopup : AbstractPopupController
{
    public TMP_InputField input;
    public GameObject errorBox;

    private const string prefabPath = "UIScreensTemp/Popup/NameEntryPopup";
    private bool RequestSent = false;
    /// <summary>
    /// Both bounds are inclusive: names of 3 to 14 characters pass.
    /// </summary>
    private int MinNameLength = 3;
    private int MaxNameLength = 14;

    private string NameValue = string.Empty;
    private NamingError NamingErrorFlags = NamingError.LengthTooSmall;

    public static NameEntryPopup Launch()
    {
        return Instantiate(Resources.Load<NameEntryPopup>(prefabPath));
    }

    public void Start()
    {
        errorBox.SetActive(false);
    }

    public void OnAcceptButtonClick()
    {
        // A zero flag set means the name passed every length check.
        if(NamingErrorFlags == 0)
        {
            if(!RequestSent)
            {
                Debug.Log("Rename requested. Waiting for server response...");
                // RequestSent blocks repeat sends until the callback clears it, after either
                // success or failure.
                RequestSent = true;

                MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRename(NameValue, delegate(bool error)
                {
                    RequestSent = false;

                    if (!error)
                    {
                        Debug.Log("Rename successful");
                        CloseButtonPressed();
                    }
                    else
                    {
                        Debug.Log("Rename unsuccessful");
                    }
                });
            }
        }
        else
        {
            Debug.Log("Rename unsuccessful. Name has errors (" + NamingErrorFlags.ToString() + ")");
            errorBox.SetActive(true);
        }
    }

    public void OnNameFieldChanged(string value)
    {
        SetNameValue(value);

        // Example: a 15-character entry sets LengthTooLarge, and the field text is cut back to its
        // first 14 characters.
        if ((NamingErrorFlags & NamingError.LengthTooLarge) > 0)
        {
            input.text = value.Substring(0, MaxNameLength);
        }
    }

    private void SetNameValue(string value)
    {
        NameValue = value;

        // Example: "ab" has length 2 and sets LengthTooSmall, while "abc" clears it.
        if (NameValue.Length < MinNameLength)
        {
            NamingErrorFlags |= NamingError.LengthTooSmall;
        }
        else
        {
            NamingErrorFlags &= ~NamingError.LengthTooSmall;
        }

        if (MaxNameLength < NameValue.Length)
        {
            NamingErrorFlags |= NamingError.LengthTooLarge;
        }
        else
        {
            NamingErrorFlags &= ~NamingError.LengthTooLarge;
        }
    }

    public void OnNameFieldEndEdit(string value)
    {

    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive)
    {

    }

    /// <summary>
    /// The values are single bits, so several errors can be set at once in NamingErrorFlags.
    /// </summary>
    [System.Flags]
    private enum NamingError
    {
        LengthTooSmall = 1 << 0,
        LengthTooLarge = 1 << 1,
        ContainsSpecialCharacters = 1 << 2
    }
}
