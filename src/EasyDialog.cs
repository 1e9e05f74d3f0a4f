/*
 * Shows a dialog with a headline, a message and up to two option buttons, each tied to a callback.
 * Open fills in the texts, stores the callbacks, shows only the buttons that have a non-empty
 * label and then activates the panel. A click runs the stored callback for that button and then
 * deactivates the panel. The DataBindingInvoker overload wraps each invoker in a lambda that goes
 * through InvokeHandler, which skips null invokers.
 */
using UI.DataBindings;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
  public class EasyDialog : MonoBehaviour
  {
    [Header("UI References")]
    public TextMeshProUGUI headlineText;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI option1Text;
    public TextMeshProUGUI option2Text;

    public GameObject option1GameObject;
    public GameObject option2GameObject;

    private System.Action option1Handler;
    private System.Action option2Handler;

    public void OnOption2Clicked()
    {
      if (option2Handler != null)
      {
        option2Handler();
      }
      // The panel is deactivated after the callback returns, so a callback that reopens this same
      // dialog with Open is hidden again right away.
      gameObject.SetActive(false);
    }

    public void OnOption1Clicked()
    {
      if (option1Handler != null)
      {
        option1Handler();
      }
      gameObject.SetActive(false);
    }

    public void Open(
      string headline, string message, 
      string option1Text, string option2Text,
      System.Action option1Handler, System.Action option2Handler = null)
    {
      headlineText.text = headline;
      messageText.text = message;

      this.option1Text.text = option1Text;
      this.option2Text.text = option2Text;

      this.option1Handler = option1Handler;
      this.option2Handler = option2Handler;

      if (option1GameObject)
      {
        // A null or empty label hides its button. For example, passing "" for option2Text gives a
        // one-button dialog.
        option1GameObject.SetActive(!string.IsNullOrEmpty(option1Text));
      }
      if (option2GameObject)
      {
        option2GameObject.SetActive(!string.IsNullOrEmpty(option2Text));
      }

      gameObject.SetActive(true);
    }

    public void Open(
      string headline, string message,
      string option1Text, string option2Text,
      DataBindingInvoker option1Handler, DataBindingInvoker option2Handler)
    {
      Open(headline, message, option1Text, option2Text, () => InvokeHandler(option1Handler), () => InvokeHandler(option2Handler));
    }

    void InvokeHandler(DataBindingInvoker invoker)
    {
      if (invoker != null)
      {
        invoker.Invoke();
      }
    }

    public void Close()
    {
      gameObject.SetActive(false);
    }
  }
}
