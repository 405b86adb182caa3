/*
 * Turns the game manager's camera-move flag on while the pointer is over this object's UI area,
 * and off when it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CamMouseMove : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        mGame.MGameManager.Instance.enableCamMove = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mGame.MGameManager.Instance.enableCamMove = false;
    }
}
