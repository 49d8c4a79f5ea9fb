// Components of the game that a scene or a caller places (photo capture, viewport camera, tooltip,
// road materials, blink lights) and the save slot and NGUI services, each on its own objects.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// Creates a named empty object under the parent, so each collider carries the name the road
    /// test depends on.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Starts the engine on the "Empty" scene with ScenesFolder reset to null, so a test works on
    /// the objects it creates itself.
    /// </summary>
    static void Empty(string dataPath)
    {
        EngineHost.ScenesFolder = null;
        EngineHost.Start(dataPath, "Empty");
    }

    [Fact]
    public void PhotoCaptureReadsTheScreenAfterRenderAndSavesItAsPng()
    {
        string file = Path.Combine(TestGame.DataPath, "Resources/Minimap/minimap.png");
        // The PNG's bytes are kept and written back in the finally block, so the shared file is
        // restored even when an assertion fails.
        byte[] blank = File.ReadAllBytes(file);
        try
        {
            Empty(TestGame.DataPath);
            GameObject cam = new GameObject("MinimapCamera");
            cam.AddComponent<Camera>();
            PhotoCapture photo = cam.AddComponent<PhotoCapture>();
            Texture2D texture = new Texture2D(Screen.width, Screen.height);
            photo.SetTexture(texture);
            // Saved before any frame is stepped, the first pixel has alpha 0: the screen is only
            // read after a frame has rendered.
            photo.SaveTextureToFile();
            Assert.Equal(0, FirstPixel(File.ReadAllBytes(file))[3]);
            // One engine step renders a frame, after which the capture holds the screen.
            EngineHost.Step();
            photo.SaveTextureToFile();
            byte[] png = File.ReadAllBytes(file);
            // The screen nothing draws on reads as opaque black.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, FirstPixel(png));
            // The file starts with the eight-byte PNG signature, then the IHDR chunk with its type
            // at offset 12 and its width and height as big-endian ints at 16 and 20, matching the
            // screen.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8).ToArray());
            Assert.Equal("IHDR", Encoding.ASCII.GetString(png, 12, 4));
            Assert.Equal(Screen.width, BigEndian(png, 16));
            Assert.Equal(Screen.height, BigEndian(png, 20));
        }
        finally
        {
            File.WriteAllBytes(file, blank);
        }
    }

    static int BigEndian(byte[] b, int at)
    {
        // Combines four bytes most significant first: 0, 0, 4, 0 gives 1024.
        return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
    }

    // RGBA of the first pixel: IDAT follows IHDR, its zlib data after a two-byte header, each row
    // after a filter byte.
    static byte[] FirstPixel(byte[] png)
    {
        // With 13 bytes of IHDR data the first chunk ends at 8 + 4 + 4 + 13 + 4 = 33, where IDAT's
        // length sits, so its type is at 37; this holds when IDAT is the second chunk.
        Assert.Equal("IDAT", Encoding.ASCII.GetString(png, 37, 4));
        // Byte 25 is the colour type; 6 is truecolour with alpha, so with 8-bit samples a pixel is
        // four bytes.
        Assert.Equal(6, png[25]);
        // IDAT data starts at 41; skipping the two-byte zlib header gives 43, and the length drops
        // by 2, so DeflateStream, which reads raw deflate, gets the compressed body.
        DeflateStream inflate = new DeflateStream(new MemoryStream(png, 43, BigEndian(png, 33) - 2), CompressionMode.Decompress);
        // A row begins with its filter byte, so five bytes cover the filter and the first RGBA
        // pixel; for the first pixel of the first row every PNG filter predicts zero, so these
        // bytes are the pixel whatever the filter.
        byte[] row = new byte[5];
        inflate.Read(row, 0, 5);
        return row.Skip(1).ToArray();
    }

    [Fact]
    public void UIViewportFitsItsCameraToTheCornersAsTheMainCameraSeesThem()
    {
        Empty(TestGame.DataPath);
        // Orthographic size 5 on 1024x768: the view spans x -6.67..6.67, y -5..5.
        GameObject main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        // Orthographic at z -10 and facing along z, so world x and y map straight onto the view.
        main.AddComponent<Camera>().orthographic = true;
        main.transform.position = new Vector3(0, 0, -10);
        GameObject topLeft = new GameObject("TopLeft"), bottomRight = new GameObject("BottomRight");
        topLeft.transform.position = new Vector3(-2, 2.5f, 0);
        bottomRight.transform.position = new Vector3(2, -2.5f, 0);
        UIViewport viewport = new GameObject("Minimap").AddComponent<UIViewport>();
        viewport.topLeft = topLeft.transform;
        viewport.bottomRight = bottomRight.transform;
        // The expected sizes below equal fullSize times the rect height.
        viewport.fullSize = 2f;
        EngineHost.Step();
        // Corners at x ±2 and y ±2.5: x starts at (-2 + 6.67) / 13.33 = 0.35 with width 4 / 13.33
        // = 0.3, and y at (-2.5 + 5) / 10 = 0.25 with height 0.5, so the size is 2 × 0.5 = 1.
        AssertRect(new Rect(0.35f, 0.25f, 0.3f, 0.5f), viewport.camera.rect);
        Assert.Equal(1f, viewport.camera.orthographicSize, 4);

        // Raising the bottom corner to y 0 gives y 0.5 and height 2.5 / 10 = 0.25, so the size
        // halves to 0.5.
        bottomRight.transform.position = new Vector3(2, 0, 0);
        EngineHost.Step();
        AssertRect(new Rect(0.35f, 0.5f, 0.3f, 0.25f), viewport.camera.rect);
        Assert.Equal(0.5f, viewport.camera.orthographicSize, 4);
    }

    /// <summary>
    /// Each field is compared to four decimal places, since the fractions come from float
    /// projections.
    /// </summary>
    static void AssertRect(Rect expected, Rect actual)
    {
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
        Assert.Equal(expected.width, actual.width, 4);
        Assert.Equal(expected.height, actual.height, 4);
    }

    [Fact]
    public void ToolTipOpensShowsItsContentThenHidesTwiceAsFastAndGoes()
    {
        Host host = TestGame.Boot();
        // Made on the right anchor at Level2 depth, the tooltip sits at local z -2.
        GameObject tip = Game.GetService<NGUIService>().CreateToolTip("ToolTip", UIAnchor.Side.Right, NGUIService.FormDepth.Level2, null);
        Assert.Equal("AnchorRight", tip.transform.parent.name);
        Assert.Equal(-2f, tip.transform.localPosition.z);
        GameObject content = tip.transform.FindChild("Content").gameObject;
        Transform background = tip.transform.FindChild("Background");

        // Opening grows the background: about half width at 0.1 s with the content still hidden,
        // then full width with the content shown by 0.22 s.
        host.Run("wait 0.1");
        Assert.False(content.activeInHierarchy);
        Assert.InRange(background.localScale.x, 0.4f, 0.6f);
        host.Run("wait 0.12");
        Assert.True(content.activeInHierarchy);
        Assert.Equal(1f, background.localScale.x);

        // Hide removes the content at once and shrinks the background in about half the opening
        // time; by 0.12 s Unity reports the destroyed object as null.
        tip.GetComponent<ToolTip>().Hide();
        Assert.False(content.activeInHierarchy);
        host.Run("wait 0.06");
        Assert.True(tip != null);
        Assert.InRange(background.localScale.x, 0.3f, 0.5f);
        host.Run("wait 0.06");
        Assert.True(tip == null);
    }

    [Fact]
    public void RoadGivesEachMeshColliderTheMaterialItsNameCallsFor()
    {
        Empty(TestGame.DataPath);
        GameObject road = new GameObject("Roads");
        // The script named test, given Road, Grass and Sand materials, sets the physics material
        // of its mesh collider children when the engine steps.
        test script = road.AddComponent<test>();
        script.materials = new[] { new PhysicMaterial { name = "Road" }, new PhysicMaterial { name = "Grass" }, new PhysicMaterial { name = "Sand" } };
        string[] names = { "Road 01", "Wall 3", "Cerb", "RoadTile", "RoadToGrass", "Grass", "Grass Sand", "Tree" };
        MeshCollider[] colliders = names.Select(n => Child(road, n).AddComponent<MeshCollider>()).ToArray();
        GameObject hidden = Child(road, "Road 02");
        MeshCollider inactive = hidden.AddComponent<MeshCollider>();
        hidden.active = false;
        BoxCollider box = Child(road, "Road 03").AddComponent<BoxCollider>();
        EngineHost.Step();

        // By name: Road 01, Wall 3, Cerb and RoadTile get Road; RoadToGrass and Grass get Grass;
        // Grass Sand gets Sand; Tree gets none.
        string[] expected = { "Road", "Road", "Road", "Road", "Grass", "Grass", "Sand", null };
        Assert.Equal(expected, colliders.Select(c => c.material == null ? null : c.material.name).ToArray());
        // The inactive child's mesh collider and the box collider keep no material.
        Assert.Null(inactive.material);
        Assert.Null(box.material);
    }

    [Fact]
    public void BlinkLightsRampWhileASideIsOnAndGoDarkWhenOff()
    {
        Empty(TestGame.DataPath);
        GameObject bus = new GameObject("Bus");
        // The bus is inactive while the materials are assigned and activated only afterwards, so
        // BlinkLights' activation callbacks already see them.
        bus.active = false;
        BlinkLights blink = bus.AddComponent<BlinkLights>();
        Material left = new Material(Shader.Find("Diffuse")), right = new Material(Shader.Find("Diffuse"));
        blink.leftBlinkMaterial = left;
        blink.rightBlinkMaterial = right;
        bus.active = true;

        blink.LeftBlinkOn();
        EngineHost.Run(0.2f);
        // After 0.2 s the left intensity is 1, halfway to the peak, while the right side stays 0.
        Assert.Equal(1f, left.GetFloat("_Intensity"), 3);
        Assert.Equal(0f, right.GetFloat("_Intensity"));
        // Up to 2 at 0.4 s, then down.
        EngineHost.Run(0.4f);
        float falling = left.GetFloat("_Intensity");
        Assert.InRange(falling, 0.8f, 1.3f);
        // Turning the right side on puts both sides on the same value, which keeps falling from
        // the left's phase.
        blink.RightBlinkOn();
        EngineHost.Step();
        Assert.True(left.GetFloat("_Intensity") < falling);
        Assert.Equal(left.GetFloat("_Intensity"), right.GetFloat("_Intensity"));

        // BlinksOff zeroes both at once, and further time doesn't relight them.
        blink.BlinksOff();
        Assert.Equal(0f, left.GetFloat("_Intensity"));
        Assert.Equal(0f, right.GetFloat("_Intensity"));
        EngineHost.Run(0.1f);
        Assert.Equal(0f, left.GetFloat("_Intensity"));
    }

    [Fact]
    public void StorageSlotsKeepEveryTypeAndGuardTheirBounds()
    {
        TestGame.Boot();
        StorageService storage = Game.GetService<StorageService>();
        // One value of each type Write and Read<T> handle here: bool, byte, int, float, double, a
        // string with a non-ASCII letter, Color, Vector2, Vector3 and Quaternion.
        object[] values = { true, (byte)7, -42, 1.5f, 2.25, "héllo", new Color(0.1f, 0.2f, 0.3f, 0.4f),
            new Vector2(1, 2), new Vector3(3, 4, 5), new Quaternion(0, 0.6f, 0, 0.8f) };
        Assert.True(storage.OpenSlot(1));
        storage.SlotClear();
        foreach (object v in values) storage.Write(v);
        // A long is written last, yet the slot is at its end after the ten reads, so this write
        // adds no bytes.
        storage.Write(5L);
        long length = storage.SlotLenght;
        // Rewinding to 0 reads every value back in the order written.
        storage.SlotPosition = 0;
        Assert.Equal(values, new object[] { storage.Read<bool>(), storage.Read<byte>(), storage.Read<int>(), storage.Read<float>(),
            storage.Read<double>(), storage.Read<string>(), storage.Read<Color>(), storage.Read<Vector2>(), storage.Read<Vector3>(), storage.Read<Quaternion>() });
        Assert.True(storage.SlotEOF);
        // A read at the end yields 0 rather than throwing.
        Assert.Equal(0, storage.Read<int>());
        // Positions are clamped, past the end to the length and below zero to 0; an int read with
        // only 2 bytes left also yields 0.
        storage.SlotPosition = length + 10;
        Assert.Equal(length, storage.SlotPosition);
        storage.SlotPosition = length - 2;
        Assert.Equal(0, storage.Read<int>());
        storage.SlotPosition = -3;
        Assert.Equal(0, storage.SlotPosition);
        // Slot 1 lives in "slot.001" under the service's DataPath.
        string path = Path.Combine(storage.DataPath, "slot.001");
        storage.CloseSlot();

        // The same file opened by path takes the given slot number 9; writing an int leaves the
        // length unchanged, so the write goes over existing bytes.
        Assert.True(storage.OpenSlotFromPath(path, 9));
        Assert.Equal(9, storage.CurrentSlot);
        storage.Write(1);
        Assert.Equal(length, storage.SlotLenght);
        Assert.Equal(true, storage.Read<bool>());

        // Clearing empties the slot; deleting it removes the file and resets CurrentSlot to -1.
        Assert.True(storage.OpenSlot(1));
        storage.SlotClear();
        Assert.Equal(0, storage.SlotLenght);
        Assert.True(storage.SlotEOF);
        storage.SlotDelete();
        Assert.False(File.Exists(path));
        Assert.Equal(-1, storage.CurrentSlot);

        // Slot 2 and slot -1 don't open, and neither does the deleted file's path.
        Assert.False(storage.OpenSlot(2));
        Assert.False(storage.OpenSlot(-1));
        Assert.False(storage.OpenSlotFromPath(path, 1));
    }

    [Fact]
    public void NGUIServicePlacesFormsByAnchorAndDepthAndFindsObjects()
    {
        TestGame.Boot();
        NGUIService ngui = Game.GetService<NGUIService>();
        GameObject ask = ngui.CreateForm("GUIAskForm", UIAnchor.Side.Left, NGUIService.FormDepth.Modal);
        GameObject back = ngui.CreateForm("GUIAskForm", UIAnchor.Side.Center, NGUIService.FormDepth.Background);
        // Anchors are named "Anchor" plus the side; a Modal form sits at local z -7 and a
        // Background one at z 1.
        Assert.Equal("AnchorLeft", ask.transform.parent.name);
        Assert.Equal(-7f, ask.transform.localPosition.z);
        Assert.Equal("AnchorCenter", back.transform.parent.name);
        Assert.Equal(1f, back.transform.localPosition.z);

        // Depth first in child order: the center anchor comes before the left one.
        Transform root = ask.transform.root;
        // Searching from the root finds the Background form's YesButton, since its anchor comes
        // first.
        Assert.Same(back.transform, ngui.FindChild(root, "YesButton").parent);
        Transform yes = ngui.FindChild(ask.transform, "YesButton");
        // The start transform itself is checked first, and a name found nowhere gives null.
        Assert.Same(root, ngui.FindChild(root, root.name));
        Assert.Null(ngui.FindChild(root, "Nothing"));
        // Walks up from the button, the button itself included, and gives null when no ancestor
        // has the name.
        Assert.Same(ask.transform.parent, ngui.FindParentInHierarchy(yes, "AnchorLeft"));
        Assert.Same(yes, ngui.FindParentInHierarchy(yes, "YesButton"));
        Assert.Null(ngui.FindParentInHierarchy(yes, "AnchorRight"));
    }

    [Fact]
    public void NGUIInputLockBelongsToItsFirstOwner()
    {
        TestGame.Boot();
        NGUIService ngui = Game.GetService<NGUIService>();
        // With no owner, unlocking succeeds for any name.
        Assert.True(ngui.UnLock("Anyone"));
        // The first Lock takes ownership; other names fail while the owner may lock again.
        Assert.True(ngui.Lock("Wheel"));
        Assert.False(ngui.Lock("Pedal"));
        Assert.True(ngui.Lock("Wheel"));
        // With two touches, Lock fails even for the owner.
        Input.touchCount = 2;
        Assert.False(ngui.Lock("Wheel"));
        Input.touchCount = 0;
        // Only the owner can unlock; after that the lock is free for the next name.
        Assert.False(ngui.UnLock("Pedal"));
        Assert.True(ngui.UnLock("Wheel"));
        Assert.True(ngui.Lock("Pedal"));
        // ForceUnLock releases the lock whoever holds it.
        ngui.ForceUnLock();
        Assert.True(ngui.Lock("Mirror"));
    }
}
