/*
 * Loads a one- or two-button dialog prefab from Resources, instantiates it and fills in its texts.
 * Callers chain SetPrimaryButtonAction and SetSecondaryButtonAction on the returned popup. A
 * button press calls CloseButtonPressed first and then the stored action, if there is one.
 * numButtons records which layout was set up. It is used only to log an error when a secondary
 * action is attached to a one-button popup, and that action is still stored.
 */
using log4net;
using UnityEngine;
using UnityEngine.Events;
using System;
using TMPro;

[RequireComponent(typeof(CanvasGroup))]
public class GenericPopup : AbstractPopupController
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(GenericPopup));

    private const string twoButtonPrefabPath = "UIScreensTemp/Popup/GenericTwoButtonDialog";
    private const string oneButtonPrefabPath = "UIScreensTemp/Popup/GenericOneButtonDialog";

    [SerializeField]
    protected TextMeshProUGUI titleText;
    [SerializeField]
    protected TextMeshProUGUI descriptionText;
    [SerializeField]
    protected TextMeshProUGUI primaryButtonText;
    [SerializeField]
    protected TextMeshProUGUI secondaryButtonText;

    [SerializeField]
    private CanvasGroup group;

    private System.Action primaryActionResponse;
    private System.Action secondaryActionResponse;

    private int numButtons;

    public static GenericPopup LaunchTwoButtonPopup(string p_titleText, string p_descriptionText, 
        string p_primaryButtonText = "Ok", string p_secondaryButtonText = "Cancel")
    {
        // The prefab is loaded on each launch, and setup runs on the new instance, not on the
        // loaded asset.
        GenericPopup popup = Instantiate(Resources.Load<GenericPopup>(twoButtonPrefabPath));
        popup.SetupTwoButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText, p_secondaryButtonText);
        return popup;
    }

    public static GenericPopup LaunchOneButtonPopup(string p_titleText, string p_descriptionText,
        string p_primaryButtonText = "Ok")
    {
        GenericPopup popup = Instantiate(Resources.Load<GenericPopup>(oneButtonPrefabPath));
        popup.SetupOneButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText);
        return popup;
    }

    public GenericPopup SetPrimaryButtonAction(System.Action del)
    {
        primaryActionResponse = del;
        return this;
    }

    public GenericPopup SetSecondaryButtonAction(System.Action del)
    {
        // This only logs; execution continues and the action is stored anyway.
        if (numButtons < 2)
        {
            Logger.Error("Attempted to secondary action on a OneButtonPrompt");
        }

        secondaryActionResponse = del;
        return this;
    }

    protected void SetupTwoButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText, string p_secondaryButtonText)
    {
        titleText.text = p_titleText;
        descriptionText.text = p_descriptionText;

        primaryButtonText.text = p_primaryButtonText;
        secondaryButtonText.text = p_secondaryButtonText;
        // This count is what lets SetSecondaryButtonAction accept a secondary action without
        // logging.
        numButtons = 2;
    }

    protected void SetupOneButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText)
    {
        titleText.text = p_titleText;
        descriptionText.text = p_descriptionText;

        primaryButtonText.text = p_primaryButtonText;
        numButtons = 1;
    }

    public void OnPrimaryButtonPressed()
    {
        // CloseButtonPressed runs before the caller's action, so the action runs after the close
        // request has been made.
        CloseButtonPressed();

        if (primaryActionResponse != null)
        {
            primaryActionResponse();
        }
    }

    public void OnSecondaryButtonPressed()
    {
        CloseButtonPressed();

        if (secondaryActionResponse != null)
        {
            secondaryActionResponse();
        }
    }

    public override void SetInteractive(bool isInteractive)
    {
        // Only raycast blocking is toggled; the group's alpha and interactable settings stay as
        // they are.
        group.blocksRaycasts = isInteractive;
    }

    public override void Close()
    {
        // Closing destroys the whole popup object, including its stored actions.
        Destroy(gameObject);
    }
}
