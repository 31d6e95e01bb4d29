/*
 * Shows or hides the level map by toggling this object and the side-menu canvas together, and
 * exposes the most recently awakened instance as LevelMap.Instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    public class LevelMap : MonoBehaviour
    {

        #region SINGLETON
        // -------
        public static LevelMap Instance { get; private set; }


        private void Awake()
        {
            // -------
            Instance = this;
        }
        #endregion



        #region ADMINISTRATION
        // -------
        private GameObject canvasSideMenu;
        #endregion



        #region METHODS
        // -------
        public void ShowLevelsMap()
        {
            EnableMap(true);
        }
        public void HideLevelsMap()
        {
            EnableMap(false);
        }
        public void EnableMap(bool enable)
        {            
            gameObject.SetActive(enable);

            // The canvas is looked up once and then kept, because GameObject.Find only returns
            // active objects and would miss the canvas after it has been deactivated.
            if (canvasSideMenu == null)
            {
                canvasSideMenu = GameObject.Find("Canvas Side Menus");
            }            

            if (canvasSideMenu != null)
            {
                canvasSideMenu.SetActive(enable);
            }            

            if (!enable)
            {
                // On hiding, stores the exit time as an invariant-culture string, then turns the
                // global canvas raycaster off and back on within the same call.
                InitScript.DateOfExit = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);

                var graphicRaycasterGlobal = GameObject.Find("CanvasGlobal").GetComponent<GraphicRaycaster>();
                graphicRaycasterGlobal.enabled = false;
                graphicRaycasterGlobal.enabled = true;
            }
        }
        #endregion

    }
}
