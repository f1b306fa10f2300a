/*
 * Manages a centering picture list. After each centering move, it shows or hides the left and
 * right arrows and loads the centered item's picture from a path chosen by the item's name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PictureList : MonoBehaviour
{
    [SerializeField]
    private GameObject _leftButton;
    [SerializeField]
    private GameObject _rightButton;
    private UICenterOnChild _centerOnChild;


    [SerializeField]
    private List<string> _texturePaths = new List<string>();

    private void Start()
    {
        _centerOnChild = GetComponentInChildren<UICenterOnChild>();
        if (!_centerOnChild)
        {
            Debug.LogError("图片列表下未找到UICenterOnChild组件.");
            enabled = false;
            return;
        }
        // MoveFinished runs after each centering move; nothing is subscribed if the component was
        // missing.
        _centerOnChild.onFinished += MoveFinished;

    }

    private void MoveFinished()
    {
        UITexture picItem = _centerOnChild.centeredObject.GetComponent<UITexture>();
        if (!picItem)
            return;
        // Left arrow hides on the first child and right arrow on the last.
        if( picItem.gameObject ==_centerOnChild.transform.GetChild(0).gameObject) _leftButton.SetActive(false);
        else  _leftButton.SetActive(true);

        if (picItem.gameObject == _centerOnChild.transform.GetChild(_centerOnChild.transform.childCount - 1).gameObject)
            _rightButton.SetActive(false);
        else
            _rightButton.SetActive(true);

        // The index is the item name after its first four characters, so an item named "item3"
        // loads _texturePaths[3]. A non-numeric suffix, or an index past the list's end, throws.
        LoadController.Instance.Load(LoadController.BasePath + _texturePaths[Convert.ToInt32(picItem.name.Substring(4))],
            (o) =>
            {
                picItem.mainTexture = o as Texture;
            },
            (t) =>
            {
            });
    }

}
