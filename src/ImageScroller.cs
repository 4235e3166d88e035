/*
 * Bounces a UI image's anchored position back and forth every frame, each axis on its own between
 * -10000 and -2000, at speed units per second.
 */
using UnityEngine;

public class ImageScroller : MonoBehaviour
{
    public RectTransform image;
    public float speed;
    private bool scrollingUp = true;
    private bool scrollingRight = true;

    void Update()
    {
        Vector2 pos = image.anchoredPosition;

        //top and bottom scrolling
        if (scrollingUp)
        {
            pos.y += speed * Time.deltaTime;
            // Reaching -2000 flips the direction, and the frame that crosses the bound keeps its
            // overshoot.
            if (pos.y >= -2000)
                scrollingUp = false;
        }
        else
        {
            pos.y += -speed * Time.deltaTime;
            if (pos.y <= -10000)
                scrollingUp = true;
        }

        //left and right scrolling
        if (scrollingRight)
        {
            pos.x += speed * Time.deltaTime;
            if (pos.x >= -2000)
                scrollingRight = false;
        }
        else
        {
            pos.x += -speed * Time.deltaTime;
            if (pos.x <= -10000)
                scrollingRight = true;
        }

        // Vector2 is a struct, so the edited copy must be written back.
        image.anchoredPosition = pos;
    }
}
