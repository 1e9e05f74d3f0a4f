/*
 * Opens the system mail handler with a mailto link to the configured address.
 */
using UnityEngine;

public class OpenSendMail : MonoBehaviour
{
    public string mail;

    public void OnOpenSendMail()
    {
        System.Diagnostics.Process.Start("mailto:" + mail);
    }
}
