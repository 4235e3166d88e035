/*
 * Swaps one UI panel for another on a button click, then writes the given title into the object
 * named TitleText.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CloseHandler : MonoBehaviour
    {
        public GameObject CloseUI;
        public GameObject OpenUI;
        public void OnCloseButtonClick(string title)
        {
            CloseUI.SetActive(false);
        OpenUI.SetActive(true);
        GameObject.Find("TitleText").GetComponent<TextMeshProUGUI>().text = title;
        }

}
