// Stand-in for the phone's share sheet: it logs what it was handed.
using UnityEngine;

public static class MobileNative
{
    public static void ShareImage(Texture2D image, string text)
    {
        Debug.Log("Share sheet: picture " + image.width + "x" + image.height + ", text: " + (text ?? "none"));
    }
}
