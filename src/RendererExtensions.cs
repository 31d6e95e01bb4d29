using UnityEngine;

public static class RendererExtensions {
    /// <summary>
    /// Counts how many of the rect's four world corners land inside the screen rectangle. Only x
    /// and y are tested, so a corner behind the camera can still count.
    /// </summary>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera) {
         Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
         Vector3[] worldCorners = new Vector3[4];
         rectTransform.GetWorldCorners(worldCorners);
         int visibleCorners = 0;
         Vector3 tempScreenSpaceCorner; // Cached
         for (var i = 0; i < worldCorners.Length; i++) // For each of the corners in worldCorners
         {
             tempScreenSpaceCorner = camera.WorldToScreenPoint(worldCorners[i]); // Transform world space position of corner to screen space
             if (screenBounds.Contains(tempScreenSpaceCorner)) { // If the corner is inside the screen
                 visibleCorners++;
             }
         }
         return visibleCorners;
     }

    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera) {
        return CountCornersVisibleFrom(rectTransform, camera) == 4; // True if all 4 corners are visible
    }

    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera) {
        return CountCornersVisibleFrom(rectTransform, camera) > 0; // True if any corners are visible
    }

    /// <summary>
    /// Compares local positions, so the result only holds when both transforms share a parent. The
    /// local position is used as the rect's corner, whatever the pivot.
    /// </summary>
    public static bool Overlaps(this RectTransform rectTrans1, RectTransform rectTrans2)
    {
        var rect1 = new Rect(rectTrans1.localPosition.x, rectTrans1.localPosition.y, rectTrans1.rect.width, rectTrans1.rect.height);
        var rect2 = new Rect(rectTrans2.localPosition.x, rectTrans2.localPosition.y, rectTrans2.rect.width, rectTrans2.rect.height);

        return rect1.Overlaps(rect2);
    }
}
