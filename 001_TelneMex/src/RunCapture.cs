/*
 * Writes one 1600×900 PNG of the main camera's view to the path given after --capture, then quits
 * the application. Init runs at load and creates the capturing object only when that path exists.
 * Start waits 40 frames, renders the camera into an offscreen texture and reads it back. It then
 * restores the camera and the previously active render texture, frees both textures, logs the path
 * and quits one frame later.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>Capture mode; inactive without the --capture command-line argument.</summary>
public class RunCapture : MonoBehaviour
{
    string path;

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        string[] args = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(args, "--capture");
        // If --capture is the last argument, there is no path, so no capture object is created.
        if (i >= 0 && i + 1 < args.Length)
        {
            GameObject g = new GameObject("Capture verification");
            g.AddComponent<RunCapture>().path = args[i + 1];
        }
    }

    IEnumerator Start()
    {
        for (int i = 0; i < 40; i++) yield return null;
        Camera cam = Camera.main;
        RenderTexture target = new RenderTexture(1600, 900, 24);
        cam.targetTexture = target;
        cam.Render();
        var previous = RenderTexture.active;
        RenderTexture.active = target;
        var image = new Texture2D(1600, 900, TextureFormat.RGB24, false);
        image.ReadPixels(new Rect(0, 0, 1600, 900), 0, 0);
        image.Apply();
        File.WriteAllBytes(path, image.EncodeToPNG());
        cam.targetTexture = null;
        RenderTexture.active = previous;
        Destroy(image);
        target.Release();
        Destroy(target);
        Debug.Log("TELNEMEX_CAPTURE_OK " + path);
        yield return null;
        Application.Quit();
    }
}
