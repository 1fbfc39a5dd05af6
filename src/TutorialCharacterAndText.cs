/*
 * Runs a character speech panel through the Animator triggers Start, Refresh and Exit. A hidden
 * panel is activated and its text is set directly. A visible one either replays the intro with the
 * new text or triggers Refresh and holds the text in pendingText. The public TextSwap and
 * OutroEnded methods raise their events. TextSwap also applies the held text, because
 * ShowCharacterText subscribes SetPendingText on its first call.
 */
using System;
using TMPro;
using UnityEngine;

public class TutorialCharacterAndText : MonoBehaviour
{
    private string pendingText;
    /// <summary>
    /// Set once SetPendingText is subscribed, so that later calls do not add the handler a second
    /// time.
    /// </summary>
    private bool controlsText;

    public event Action OnOutroEnded;
    public event Action OnTextSwap;

    [SerializeField]
    private TextMeshProUGUI CharacterText;

    public void OutroEnded()
    {
        if (OnOutroEnded != null)
            OnOutroEnded();
    }

    public void TextSwap()
    {
        if (OnTextSwap != null)
            OnTextSwap();
    }

    private void SetPendingText()
    {
        if (CharacterText != null)
        {
            CharacterText.text = pendingText;

            Animator anim = GetComponent<Animator>();
            if (anim != null)
            {
                // Clears any Refresh trigger that the Animator has not consumed yet.
                anim.ResetTrigger("Refresh");
            }
        }
    }

    private void HideCharacterAndText()
    {
        this.gameObject.SetActive(false);
    }

    public void ShowCharacterText(string text, bool playIntro = false)
    {
        if (!controlsText)
        {
            OnTextSwap += SetPendingText;
            controlsText = true;
        }

        Animator animator = GetComponent<Animator>();

        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
            if (CharacterText != null)
            {
                CharacterText.text = text;
            }

            if (animator != null)
            {
                // Clears any Exit trigger still set from TriggerCharacterAndTextOutro.
                animator.ResetTrigger("Exit");
            }
        }
        else if (animator != null)
        {
            if (playIntro)
            {
                animator.SetTrigger("Start");

                if (CharacterText != null)
                {
                    CharacterText.text = text;
                }
            }
            else
            {
                animator.SetTrigger("Refresh");

                // The text is deferred and written only when TextSwap raises OnTextSwap, which
                // runs SetPendingText.
                pendingText = text;
            }
        }
    }

    public void TriggerCharacterAndTextOutro()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Exit");
        }
    }
}
