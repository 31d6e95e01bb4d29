/*
 * Menu whose ExitGame action quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ExitPanel : Menu
{
    public void ExitGame()
    {
        Application.Quit();
    }

}
