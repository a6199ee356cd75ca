// Stands in for the AsyncImageDownload image loader: nothing is downloaded here, it answers with no texture.
using System;
using UnityEngine;

public class AsyncImageDownload {
    static AsyncImageDownload instance;
    public static AsyncImageDownload Instance { get { return instance ?? (instance = new AsyncImageDownload()); } }

    public void downloadImage(string url, Action<string, Texture2D> callback, int width, int height) {
        callback(null, null);
    }
}
