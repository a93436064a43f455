/*
 * Registers its camera with CamerasManager for as long as the object lives, and can take a
 * one-time snapshot. When saveImage is set, it copies the screen into a texture after this camera
 * renders, destroys offGameObject and shows the snapshot on onGameObject instead.
 */
using UnityEngine;
class CameraInitializator : MonoBehaviour
{
	public Camera camera;
    public bool saveImage;
    public GameObject offGameObject;
    public GameObject onGameObject;
	
	Texture2D texture;

	void Awake()
	{
		if(CamerasManager.instance != null)
			CamerasManager.instance.AddCamera(camera);

        // The snapshot texture is sized to the screen once, at Awake, without mipmaps.
        texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
	    texture.filterMode = FilterMode.Bilinear;
	}

	void OnDestroy()
	{
		var cams = CamerasManager.instance;
		if (cams != null)
			cams.DeleteCamera(this.camera);
	}

    void OnPostRender()
    {
        // Clearing saveImage and offGameObject below makes the capture run only once.
        if (!saveImage || !offGameObject)
            return;

        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        saveImage = false;
        Destroy(offGameObject);
        offGameObject = null;
        onGameObject.renderer.material.mainTexture = texture;
        onGameObject.SetActive(true);

        var sc = onGameObject.transform.localScale;
        var aspectRatio = (float) Screen.width/Screen.height;
        // The scale fills the main camera's orthographic view. For example, orthographicSize 5 on
        // a 1920x1080 screen gives a height of 10 and a width of about 17.8 units.
        sc.x = Camera.main.orthographicSize*2*aspectRatio;
        sc.y = Camera.main.orthographicSize*2;
        onGameObject.transform.localScale = sc;

        Resources.UnloadUnusedAssets();
    }
}
