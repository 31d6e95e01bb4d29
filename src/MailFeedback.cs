/*
 * Feedback popup that activates itself and shows only the success or the error object.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class MailFeedback : Menu {

    public GameObject Success;
    public GameObject Error;

    public void Init( bool _Success )
    {
        gameObject.SetActive(true);
        Success.SetActive(_Success);
        Error.SetActive(!_Success);
    }
}
