/*
 * Static helpers shared across the program: text case conversion, texture creation and resizing,
 * screenshot and cubemap capture into a per-product folder under My Documents, scene-hierarchy
 * searches and edits, mesh normal smoothing, rich-text size measurement, and GZip compression of
 * byte arrays. Most methods are independent. The screenshot paths depend on getFilesFolder and
 * lowerCaseToCamelCase, and captureScreenshot and createResizedTexture both use resizeTexture. The
 * GUI drawing methods share one static GUIStyle, and the build date is loaded once and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MeldeMex
{
// general purpose static methods
public static class Util
{
    /// <summary>
    /// Leading bytes compared by isGZipStream; data is treated as compressed only if it starts with
    /// exactly these bytes.
    /// </summary>
    private static byte[] GZipHeaderBytes = new byte[] { 0x1f, 0x8b, 8, 0, 0, 0, 0, 0 };
    /// <summary>
    /// Cache for getBuildDateString; null means the resource has not been read yet.
    /// </summary>
    private static string mBuildDate = null;
    /// <summary>
    /// One style reused by both mosaic drawing methods, which overwrite its borders and background
    /// on every call.
    /// </summary>
    private static GUIStyle mMosaicStyle = new GUIStyle();

    public static string camelCaseToLowerCase(string camelCase)
    {
        StringBuilder lowerCase = new StringBuilder();
        bool first = true;
        foreach (char c in camelCase)
        {
            // Every uppercase character except the first gets an underscore before it, so
            // "MyFileName" becomes "my_file_name" and "ABC" becomes "a_b_c".
            if (!first && c != char.ToLower(c))
                lowerCase.Append('_');
            lowerCase.Append(char.ToLower(c));
            first = false;
        }
        return lowerCase.ToString();
    }

    public static string lowerCaseToCamelCase(string lowerCase)
    {
        StringBuilder camelCase = new StringBuilder();
        // Starts true so the first character is capitalized. Underscores are dropped and only set
        // the flag, so "my__name_" becomes "MyName".
        bool caseBreak = true;
        for (int i = 0; i < lowerCase.Length; ++i)
        {
            if (lowerCase[i] == '_')
                caseBreak = true;
            else if (caseBreak)
            {
                camelCase.Append(char.ToUpper(lowerCase[i]));
                caseBreak = false;
            }
            else
                camelCase.Append(lowerCase[i]);
        }
        return camelCase.ToString();
    }

    public static Texture2D createFlatTexture(Color color)
    {
        Texture2D flatTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
        flatTexture.SetPixel(0, 0, color);
        flatTexture.Apply();
        return flatTexture;
    }

    public static void tint(Texture2D originalTexture, Texture2D tintedTexture, Color color)
    {
        Color32[] pixels = originalTexture.GetPixels32();
        for (int i = 0; i < pixels.Length; ++i)
        {
            pixels[i] = (Color32)((Color)pixels[i] * color);
        }
        tintedTexture.SetPixels32(pixels);
        tintedTexture.Apply();
    }

    public static string getFilesFolder()
    {
        // Spaces become underscores and then collapse into capitals, so a product named "my game"
        // gives the folder "MyGame".
        string name = Application.productName.Replace(" ", "_");
        name = lowerCaseToCamelCase(name);
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + name;
    }

    public static void takeScreenshot(int size)
    {
        string screenshotFilename = getScreenshotPath();
        ScreenCapture.CaptureScreenshot(screenshotFilename, size);
        GuiManager.Instance.showToast(StringList.get("screenshot_taken") + ": " + Path.GetFileName(screenshotFilename), 3.0f, 0.1f);
    }

    public static void renderCubemap(int size)
    {
        Cubemap cubemap = new Cubemap(size, TextureFormat.RGB24, false);
        Texture2D texture = new Texture2D(size * 6, size, TextureFormat.RGB24, false);
        Color[] colors = new Color[size * 6 * size];

        Camera camera = Camera.main;
        Quaternion rotation = camera.transform.rotation;
        Vector3 position = camera.transform.position;

        // The camera is set to identity rotation so the cubemap faces line up with the world axes,
        // and its own rotation is put back right after rendering.
        camera.transform.rotation = Quaternion.identity;
        camera.RenderToCubemap(cubemap);

        camera.transform.rotation = rotation;

        for (int i = 0; i < 6; ++i)
        {
            Color[] pixels = cubemap.GetPixels((CubemapFace)i);
            for (int j = 0; j < size; ++j)
                Array.Copy(pixels, size * (size - j - 1), colors, size * i + size * 6 * j, size);
        }
        texture.SetPixels(colors);

        Directory.CreateDirectory(getFilesFolder());
        byte[] bytes = texture.EncodeToPNG();
        string filePath = getScreenshotPath("Cubemaps", "cubemap");
        System.IO.File.WriteAllBytes(filePath, bytes);
        Object.Destroy(cubemap);
        Object.Destroy(texture);
        GuiManager.Instance.showToast(StringList.get("screenshot_taken") + ": " + Path.GetFileName(filePath), 3.0f, 0.0f);
    }

    static string getScreenshotPath(string foldder = "Screenshots", string prefix = "screenshot")
    {
        string filesFolder = getFilesFolder();
        string screenshotsPath = filesFolder + "/" + foldder;
        // The timestamp uses a 12-hour hour, minutes, seconds and hundredths, so 3:07:09.45 pm
        // gives "screenshot_3_07_09_45.png". Screenshots taken in the same hundredth, or twelve
        // hours apart, get the same name.
        string path = screenshotsPath + "/" + prefix + DateTime.Now.ToString("_h_mm_ss_ff") + ".png";
        Directory.CreateDirectory(screenshotsPath);
        return path;
    }

    public static string getFolderPath(string filePath)
    {
        // Keeps everything before the last '/', so "a/b/c.png" gives "a/b". A path with no '/'
        // makes LastIndexOf return -1, and Substring then throws.
        return filePath.Substring(0, filePath.LastIndexOf('/'));
    }

    public static void setLayerRecursive(this GameObject gameObject, int layer)
    {
        // Sets the layer depth-first on the object and every descendant, including inactive ones.
        gameObject.layer = layer;
        for (int i = 0; i < gameObject.transform.childCount; ++i)
            setLayerRecursive(gameObject.transform.GetChild(i).gameObject, layer);
    }

    public static void setColorRecursive(GameObject gameObject, Color color)
    {
        // Only active renderers are found. Reading renderer.material gives each renderer its own
        // material instance, so shared materials are left unchanged.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
            renderer.material.color = color;
    }

    public static void deleteAllComponents<T>(GameObject gameObject) where T : Component
    {
        Component[] components = gameObject.GetComponentsInChildren(typeof(T), true);
        for (int i = 0; i < components.Length; ++i)
        {
            GameObject childObject = components[i].gameObject;
            // The component list is read before Destroy. Destroy is deferred, so this count still
            // includes the component being removed.
            Component[] list = childObject.GetComponents<Component>();

            Object.Destroy(components[i]);

            // A childless object that holds at most two components (its Transform plus the removed
            // one) has nothing left, so the whole object is destroyed too.
            if (childObject.transform.childCount == 0 && list.Length <= 2)
            {
                Object.Destroy(childObject);
            }
        }
    }

    public static Texture2D createResizedTexture(Texture2D texture, int width, int height)
    {
        // Works on a copy so the source texture is left unchanged.
        Texture2D resizedTexture = (Texture2D)Object.Instantiate(texture);
        resizedTexture.name = "Rescaled " + texture.name;
        resizeTexture(resizedTexture, width, height);
        return resizedTexture;
    }

    public static void resizeTexture(Texture2D texture, int width, int height)
    {
        Color[] pixels = new Color[width * height];
        // Dividing by width-1 makes the first and last samples land exactly on 0 and 1. For width
        // 3 the u values are 0, 0.5 and 1.
        float widthRatio = 1.0f / (width - 1);
        float heightRatio = 1.0f / (height - 1);
        for (int i = 0; i < width; i++)
            for (int j = 0; j < height; j++)
                pixels[j * width + i] = texture.GetPixelBilinear(i * widthRatio, j * heightRatio);
        // All samples are taken before Resize, because the texture's old contents cannot be relied
        // on after it is resized.
        texture.Resize(width, height);
        texture.SetPixels(pixels);
        texture.Apply();
    }

    public static void convertToGamma(Texture2D texture)
    {
        Color[] pixels = texture.GetPixels();
        int c = pixels.Length;
        for (int i = 0; i < c; ++i)
        {
            // Color.gamma converts each pixel from linear to gamma space.
            pixels[i] = pixels[i].gamma;
        }
        texture.SetPixels(pixels);
        texture.Apply();
    }

    public static void renderMosaicTexture(Rect rect, Texture2D texture, float cornerRatio)
    {
        // Nine-slice borders scale with the texture, so a 64-pixel-wide texture with ratio 0.25
        // keeps 16-pixel corners unstretched.
        int borderLeft = Mathf.RoundToInt(texture.width * cornerRatio);
        int borderTop = Mathf.RoundToInt(texture.height * cornerRatio);

        mMosaicStyle.border.left = borderLeft;
        mMosaicStyle.border.right = borderLeft;
        mMosaicStyle.border.top = borderTop;
        mMosaicStyle.border.bottom = borderTop;
        mMosaicStyle.normal.background = texture;
        mMosaicStyle.Draw(rect, false, false, true, false);
    }

    public static void renderHorizontalMosaicTexture(Rect rect, Texture2D texture, float edgeRatio)
    {
        // Only the left and right edges are kept fixed, and the whole height stretches.
        int borderLeft = Mathf.RoundToInt(texture.width * edgeRatio);

        mMosaicStyle.border.left = borderLeft;
        mMosaicStyle.border.right = borderLeft;
        mMosaicStyle.border.top = 0;
        mMosaicStyle.border.bottom = 0;
        mMosaicStyle.normal.background = texture;
        mMosaicStyle.Draw(rect, false, false, true, false);
    }

    public static int stringArrayToFlags<T>(string[] values)
    {
        int flags = 0;
        if (values != null)
        {
            int c = values.Length;
            for (int i = 0; i < c; ++i)
            {
                // Each name is parsed and ORed in, so names with values 1 and 4 give 5. A null
                // array gives 0, and an unknown name makes Enum.Parse throw.
                Enum parsed = (Enum)Enum.Parse(typeof(T), values[i]);
                flags |= Convert.ToInt32(parsed);
            }
        }
        return flags;
    }

    public static string createShortcutText(Binding binding)
    {
        return "(<color=#FFDDAFFF>" + binding.getDescription() + "</color>)";
    }

    public static string createShortcutText(KeyCode keyCode)
    {
        return "(<color=#FFDDAFFF>" + Binding.keyCodeToString(keyCode) + "</color>)";
    }

    public static void createExtrusionNormals(Mesh mesh, Mesh newMesh)
    {
        if (mesh != null)
        {
            // Only newMesh is read and changed. The mesh argument serves only as a null check.
            newMesh.name += " (Smooth)";
            Vector3[] vertices = newMesh.vertices;
            Vector3[] normals = newMesh.normals;
            Dictionary<Vector3, Vector3> verticesDictionary = new Dictionary<Vector3, Vector3>(vertices.Length);
            int c = vertices.Length;
            for (int i = 0; i < c; i++)
            {
                Vector3 vertex = vertices[i];
                Vector3 normal;
                // Sums the normals of all vertices at exactly the same position. Split vertices
                // along hard edges end up sharing one averaged direction.
                if (verticesDictionary.TryGetValue(vertex, out normal))
                    verticesDictionary[vertex] = verticesDictionary[vertex] + normals[i];
                else
                    verticesDictionary[vertex] = normals[i];
            }
            for (int i = 0; i < c; i++)
            {
                // Where opposing normals almost cancel (squared length 0.001 or less), the
                // original normal is kept rather than normalizing a near-zero vector.
                if (verticesDictionary[vertices[i]].sqrMagnitude > 0.001f)
                    normals[i] = verticesDictionary[vertices[i]].normalized;
            }
            newMesh.normals = normals;
        }
    }

    public static void printMemoryUsage()
    {
        // Passing true forces a collection first. Integer division then truncates to whole
        // megabytes.
        Debug.Log("Memory usage: " + GC.GetTotalMemory(true) / 1024 / 1024 + "MB");
    }



    public static string getBuildDateString()
    {
        if (mBuildDate == null)
        {
            // Read once from Resources. A missing asset caches "Unknown", so the lookup is never
            // repeated.
            TextAsset buildDate = Resources.Load<TextAsset>("build_date");
            if (buildDate != null)
                mBuildDate = buildDate.text;
            else
                mBuildDate = "Unknown";
        }

        return mBuildDate;
    }

    public static byte[] captureScreenshot(int height, bool hdr)
    {
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // ReadPixels copies from the active render target, so this has to run after the frame has
        // been rendered.
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.wrapMode = TextureWrapMode.Clamp;
        // Keeps the aspect ratio: height 540 on a 1920x1080 screen gives width 960. The
        // multiplication is done before the integer division.
        resizeTexture(screenshot, height * Screen.width / Screen.height, height);
        screenshot.Apply();


        // When hdr is set the pixels are converted to gamma space before encoding, and the JPEG is
        // encoded at quality 90.
        if (hdr)
            convertToGamma(screenshot);

        byte[] bytes = screenshot.EncodeToJPG(90);
        Object.Destroy(screenshot);
        return bytes;
    }

    public static Vector2 getTextSize(string text, Font font, int fontSize, FontStyle fontStyle,
                                                 float maxWidth = float.MaxValue)
    {
        if (maxWidth <= 0.0f)
            throw new Exception("Max width hast to be greater than 0");

        float width = 0;
        float maxWidthTmp = 0;
        int numberLines = 1;
        CharacterInfo info = new CharacterInfo();
        var chars = text.ToCharArray();
        int length = chars.Length;
        bool insideTag = false;
        int lastSpace = 0;
        int lastBigBreak = 0;
        // Glyphs must be in the font texture before GetCharacterInfo can report their advances.
        font.RequestCharactersInTexture(text, fontSize, fontStyle);
        for (int i = 0; i < length; i++)
        {
            if (chars[i] == ' ')
                lastSpace = i;

            if (chars[i] == '\n')
            {
                if (width > maxWidthTmp)
                    maxWidthTmp = width;

                width = 0;
                numberLines++;
            }
            else if (chars[i] == '<')
                insideTag = true;
            else if (chars[i] == '>')
                insideTag = false;
            else if (!insideTag)
            {
                font.GetCharacterInfo(chars[i], out info, fontSize, fontStyle);
                width += info.advance;
                if (width > maxWidth)
                {
                    if (width > maxWidthTmp)
                        maxWidthTmp = width;
                    width = 0;
                    // On overflow, the loop rewinds to the last space so the word is measured
                    // again on the next line. lastBigBreak stops it from rewinding to the same
                    // space twice, so a word wider than maxWidth is split where it overflows.
                    if (lastBigBreak != lastSpace)
                    {
                        i = lastSpace; // go back to last white space
                        lastBigBreak = lastSpace;
                    }
                    numberLines++;
                    
                }
            }
        }
        if (width > maxWidthTmp)
            maxWidthTmp = width;
        
        // Line height is scaled from the font's native size and rounded up. With fontSize 20,
        // font.fontSize 16 and lineHeight 18, that is ceil(22.5) = 23 per line, so 3 lines give
        // 70.
        return new Vector2(maxWidthTmp, (Mathf.Ceil((float)fontSize * font.lineHeight / font.fontSize) * numberLines) + 1);
    }

    public static Texture2D rescaleIcon(Texture2D texture)
    {
        // Icons are scaled by screen height times Constants.inv1080pHeight. At exactly 1080 the
        // original texture is returned, otherwise a new texture.
        if (texture != null && Screen.height != 1080.0f)
        {
            float rescaleRatio = Screen.height * Constants.inv1080pHeight;
            return Util.createResizedTexture(texture, Mathf.RoundToInt(texture.width * rescaleRatio),
                                                      Mathf.RoundToInt(texture.height * rescaleRatio));
        }
        return texture;
    }

    // Very important, objects are not destroyed immediately, see: 
    // http://docs.unity3d.com/Documentation/ScriptReference/Object.Destroy.html
    // "As such, you're not allowed to call DestroyImmediate and then expect
    // that the object will still be available for use later in the same
    // function; the actual object destruction will take place from within the
    // main loop and not of your own code."
    public static void destroyChildren(GameObject gameObject)
    {
        // The count is read once. Destroy is deferred, so the children stay in place and the
        // indexes remain valid during the loop.
        int c = gameObject.transform.childCount;
        for (int i = 0; i < c; ++i)
            Object.Destroy(gameObject.transform.GetChild(i).gameObject);
    }

    // Very slow method, mainly for small gameobjects
    public static GameObject[] getObjectsWithTextTag(this GameObject gameObject, string objectId)
    {
        List<GameObject> objs = new List<GameObject>();
        addObjectsWithTextTag(gameObject, objectId, objs);
        return objs.ToArray();
    }

    public static void addObjectsWithTextTag(GameObject gameObject, string objectId, List<GameObject> objs)
    {
        // Matches any name containing objectId. The root itself is included, and results come in
        // depth-first order.
        if (gameObject.name.Contains(objectId))
            objs.Add(gameObject);

        int c = gameObject.transform.childCount;
        for (int i = 0; i < c; ++i)
            addObjectsWithTextTag(gameObject.transform.GetChild(i).gameObject, objectId, objs);
    }

    public static GameObject getObjectWithTextTag(this GameObject gameObject, string objectId)
    {
        // Unlike addObjectsWithTextTag, the root is not tested. The result is the first matching
        // descendant in depth-first child order, or null.
        int c = gameObject.transform.childCount;
        for (int i = 0; i < c; ++i)
        {
            GameObject go = gameObject.transform.GetChild(i).gameObject;
            if (go.name.Contains(objectId))
                return go;
            else if (go.transform.childCount > 0)
            {
                GameObject found = getObjectWithTextTag(go, objectId);
                if (found != null)
                    return found;
            }
        }
        return null;
    }

    public static Color32 intToColor(int id)
    {
        // Byte order follows BitConverter, so it depends on the machine's endianness. On
        // little-endian machines 0x01020304 gives r=4, g=3, b=2, a=1, which colorToInt turns back
        // into the same int.
        byte[] idByteArray = BitConverter.GetBytes(id);
        return new Color32(idByteArray[0], idByteArray[1], idByteArray[2], idByteArray[3]);
    }

    public static int colorToInt(this Color32 color)
    {
        // Rebuilds the int from r as the lowest byte. An alpha of 128 or more shifts into the sign
        // bit and gives a negative value.
        return color.r + (color.g << 8) + (color.b << 16) + (color.a << 24);
    }

    public static GameObject findGameObject(GameObject parent, string name)
    {
        // Transform.Find matches a direct child's name or a '/'-separated path, not deeper
        // descendants by name alone.
        Transform child = parent.transform.Find(name);
        if (child != null)
            return child.gameObject;
        return null;
    }

    public static Transform findBone(this SkinnedMeshRenderer renderer, string name)
    {
        // Linear search with an exact, case-sensitive name; the first match wins.
        Transform[] bones = renderer.bones;
        int c = bones.Length;
        for (int i = 0; i < c; ++i)
        {
            if (bones[i].name == name)
                return bones[i];
        }
        return null;
    }

    public static bool parseEnum<T>(this string str, ref T enumValue)
    {
        Type enumType = typeof(T);
        // Only defined names pass this check. On failure enumValue is left unchanged and false is
        // returned.
        if (Enum.IsDefined(enumType, str))
        {
            enumValue = (T)Enum.Parse(enumType, str);
            return true;
        }
        return false;
    }

    public static byte[] compressData(byte[] data)
    {
        MemoryStream compressedStream = new MemoryStream();
        // leaveOpen is true so the memory stream can still be read after the GZip stream is
        // closed. Closing it writes the final compressed block before ToArray.
        GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Compress, true);
        gzipStream.Write(data, 0, data.Length);
        gzipStream.Close();
        byte[] result = compressedStream.ToArray();
        // Closing because ReadAllBytes may sometimes throw a sharing violation IOException
        compressedStream.Close();
        return result;
    }

    public static bool isGZipStream(byte[] data)
    {
        // Arrays shorter than the header are reported as not compressed instead of being indexed
        // out of range.
        if (data.Length < GZipHeaderBytes.Length)
            return false;
        for (int i = 0; i < GZipHeaderBytes.Length; ++i)
        {
            if (data[i] != GZipHeaderBytes[i])
                return false;
        }
        return true;
    }

    public static byte[] decompressData(byte[] data)
    {
        if (isGZipStream(data))
        {

            // Read the stream compressed
            MemoryStream per_stream = new MemoryStream(data);

            // Read the stream decompressed
            MemoryStream final_stream = new MemoryStream(102400);

            GZipStream gzip_reader = new GZipStream(per_stream, CompressionMode.Decompress, true);
            byte[] temp = new byte[102400];
            int size = 0;
            do
            {
                // Reads in 100 KB chunks until Read returns 0, which marks the end of the
                // decompressed data.
                size = gzip_reader.Read(temp, 0, temp.Length);
                if (size > 0)
                    final_stream.Write(temp, 0, size);
            } while (size > 0);

            // Convert stream to bytes
            byte[] result = final_stream.ToArray();

            // Close
            gzip_reader.Close();
            per_stream.Close();
            final_stream.Close();

            return result;
        }
        else
            return data;
    }

    public static void quitApplication()
    {
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }
}



}
