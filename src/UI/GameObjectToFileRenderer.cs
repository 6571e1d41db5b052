/*
 * Renders this object through its own camera into an image and writes the image as a PNG file in
 * the app's data folder. The rendering waits for the end of the frame, as reading pixels back
 * requires; the callback gets the file's path, or null when rendering or writing failed. The
 * object destroys itself afterwards, since it exists only to be rendered.
 */
using System;
using System.Collections;
using System.IO;
using TCG.Utilities;
using UnityEngine;

namespace TCG.UI
{
    public class GameObjectToFileRenderer : MonoBehaviour
    {
        [SerializeField] private Camera renderCamera;
        [SerializeField] private int width = 1024;
        [SerializeField] private int height = 512;

        public void RenderToFile(string fileName, Action<string> onDone)
        {
            StartCoroutine(Render(fileName, onDone));
        }

        private IEnumerator Render(string fileName, Action<string> onDone)
        {
            yield return new WaitForEndOfFrame();

            string path = null;
            var renderTexture = new RenderTexture(width, height, 24);
            var previousActive = RenderTexture.active;
            try
            {
                renderCamera.targetTexture = renderTexture;
                renderCamera.Render();

                RenderTexture.active = renderTexture;
                var image = new Texture2D(width, height, TextureFormat.RGB24, false);
                image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                image.Apply();

                var filePath = Path.Combine(Application.persistentDataPath, fileName);
                File.WriteAllBytes(filePath, image.EncodeToPNG());
                Destroy(image);
                path = filePath;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                renderCamera.targetTexture = null;
                RenderTexture.active = previousActive;
                renderTexture.Release();
            }

            onDone.Fire(path);

            Destroy(gameObject);
        }
    }
}
