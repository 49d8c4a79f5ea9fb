/*
 * After each camera render, copies the full screen into the texture given by SetTexture.
 * SaveTextureToFile writes that texture as a PNG to Resources/Minimap/minimap.png under the data
 * path, replacing any existing file.
 */
using UnityEngine;
using System.IO;

[AddComponentMenu("")]
public class PhotoCapture : MonoBehaviour {

    private Texture2D texture;

	void OnPostRender()
	{
		texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		texture.Apply();
	}
	
	public void SetTexture(Texture2D texture)
	{
		this.texture = texture;
	}
	
	public void SaveTextureToFile()
	{
		var pngBytes = texture.EncodeToPNG();
		var file = File.Open(Application.dataPath + "/Resources/Minimap/minimap.png", FileMode.Create);
		var binary = new BinaryWriter(file);
		binary.Write(pngBytes);
		file.Close();
	}
}
