using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: area tests, delegate checks, rewards, dialogs, mail, and the save file's
/// encryption.
/// </summary>
internal static class Utils
{
    private const string GrayscaleShader = "tk2d/BlendVertexColorGray";

    /// <summary>
    /// True when d lies in the ellipse of horizontal radius r and vertical radius r * yRatio.
    /// </summary>
    public static bool IsInElips(Vector2 d, float r, float yRatio)
    {
        float ry = r * yRatio;
        return d.x * d.x / (r * r) + d.y * d.y / (ry * ry) <= 1f;
    }

    /// <summary>
    /// True when d is in the ellipse and within half of cone degrees of dir.
    /// </summary>
    public static bool IsInCone(Vector2 d, float r, Vector2 dir, float cone, float yRatio)
    {
        return IsInElips(d, r, yRatio) && Vector2.Angle(dir, d) <= cone / 2f;
    }

    /// <summary>
    /// True when the invocation list holds a delegate to the same method of the same object.
    /// </summary>
    public static bool IsDelegateSubscribed(Delegate list, Delegate handler)
    {
        return list != null && list.GetInvocationList().Any(d => d.Method == handler.Method && d.Target == handler.Target);
    }

    public static void SetGrayscale(Renderer renderer, bool gray, bool ownMaterial, string shader)
    {
        var material = ownMaterial ? renderer.material : renderer.sharedMaterial;
        material.shader = Shader.Find(gray ? GrayscaleShader : shader);
    }

    /// <summary>
    /// Credits coins (gold) or stars and saves.
    /// </summary>
    public static bool GetReward(MyAchievement.RewardType type, int amount)
    {
        if (amount <= 0)
            return false;
        var commonData = ProfileService.instance.commonData;
        if (type == MyAchievement.RewardType.Coins)
            commonData.gold += amount;
        else
            commonData.stars += amount;
        SaveLoader.Save(false);
        return true;
    }

    /// <summary>
    /// Without a connection, shows the no-internet dialog and returns true.
    /// </summary>
    public static bool TryShowNoInternetDialog()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
            return false;
        var dialog = (Dialog)WindowManager.instance.OpenWindow(WindowTypes.OneButtonDialog).mainWindowScript;
        dialog.InitAsOneButton(null, DialogTextTypes.NoInternet);
        return true;
    }

    public static void SendEmail(string to, string subject, string body)
    {
        Application.OpenURL("mailto:" + to + "?subject=" + WWW.EscapeURL(subject) + "&body=" + WWW.EscapeURL(body));
    }

    /// <summary>
    /// Moves the panel that holds the four probes back inside the view of the camera that draws it.
    /// </summary>
    public static void TryRolloutProbes(Transform left, Transform right, Transform top, Transform bottom)
    {
        var cam = Camera.allCameras.LastOrDefault(c => (c.cullingMask & (1 << left.gameObject.layer)) != 0);
        var panel = left.parent;
        while (panel != null && !(right.IsChildOf(panel) && top.IsChildOf(panel) && bottom.IsChildOf(panel)))
            panel = panel.parent;
        if (cam == null || panel == null)
            return;
        var center = cam.transform.position;
        float halfHeight = cam.orthographicSize, halfWidth = halfHeight * cam.aspect;
        var shift = Vector3.zero;
        if (left.position.x < center.x - halfWidth) shift.x = center.x - halfWidth - left.position.x;
        else if (right.position.x > center.x + halfWidth) shift.x = center.x + halfWidth - right.position.x;
        if (top.position.y > center.y + halfHeight) shift.y = center.y + halfHeight - top.position.y;
        else if (bottom.position.y < center.y - halfHeight) shift.y = center.y - halfHeight - bottom.position.y;
        panel.position += shift;
    }

    public static Stream GenerateStreamFromString(string s)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(s));
    }

    /// <summary>
    /// AES (Rijndael with 16-byte blocks) in CBC mode, the key derived from the pass phrase and salt
    /// with PasswordDeriveBytes; the result is base 64.
    /// </summary>
    public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm,
        int passwordIterations, string initVector, int keySize)
    {
        using (var aes = CreateCipher(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
        using (var encryptor = aes.CreateEncryptor())
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm,
        int passwordIterations, string initVector, int keySize)
    {
        using (var aes = CreateCipher(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
        using (var decryptor = aes.CreateDecryptor())
        {
            var cipher = Convert.FromBase64String(cipherText);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }

    private static Aes CreateCipher(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations,
        string initVector, int keySize)
    {
#pragma warning disable SYSLIB0041
        var password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, passwordIterations);
#pragma warning restore SYSLIB0041
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Key = password.GetBytes(keySize / 8);
        aes.IV = Encoding.ASCII.GetBytes(initVector);
        return aes;
    }
}
