/*
 * A single scene-wide text renderer. RenderText sets a UILabel's text and size and the camera's
 * background, marks itself busy and starts a coroutine. At the end of the frame the camera is
 * drawn into a temporary 256×64 render texture, read back into the material's Texture2D and
 * assigned to the renderer. Only one render runs at a time; callers check IsBusy first.
 */
using System.Collections;
using UnityEngine;

public class IWTextManager : MonoBehaviour
{
    public UILabel TextLabel;
    public Camera TextCamera;

    private bool _busy;
    private static IWTextManager _instance;


    /// <summary>
    /// Whichever manager wakes last becomes the instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }


    public static IWTextManager Instance
    {
        get
        {
            return _instance;
        }
    }


    public bool IsBusy()
    {
        return _busy;
    }


    public void RenderText(string text, int size, Color backColor, Material mat, Renderer r)
    {
        this.TextLabel.text = text;
        this.TextLabel.fontSize = size;
        this.TextCamera.backgroundColor = backColor;
        // _busy stays true until the deferred render finishes, so no other caller can change the
        // label in between.
        _busy = true;

        StartCoroutine(_RenderText(mat, r));
    }


    IEnumerator _RenderText(Material mat, Renderer r)
    {
        yield return new WaitForEndOfFrame();
        DoRenderText(mat, r);
        _busy = false;
        yield break;
    }


    private void DoRenderText(Material mat, Renderer r)
    {
        RenderTexture rt = RenderTexture.GetTemporary(256, 64);
        TextCamera.targetTexture = rt;
        TextCamera.Render();
        RenderTexture.active = rt;
        // An existing Texture2D on the material is reused and overwritten; one is created only on
        // the first render.
        Texture2D t = mat.mainTexture as Texture2D;
        if (null == t)
        {
            t = new Texture2D(256, 64, TextureFormat.ARGB32, false);
        }

        t.ReadPixels(new Rect(0, 0, 256, 64), 0, 0);
        t.Apply();
        RenderTexture.active = null;
        TextCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(rt);
        mat.mainTexture = t;
        r.material = mat;
        _busy = false;
    }
}
