/*
 * Checks the game's visual components one at a time on small hand-built scenes. Reset clears the
 * engine, registers the host's resources and makes the first object; MainCamera adds a camera
 * tagged so that Camera.main finds it. Each case adds the component under test, runs frames or
 * seconds, and asserts on transforms, materials, render settings or UI sprites. The fader and
 * camera-shake cases boot the game with Play.Boot instead, because they use the GameManager's own
 * instances.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandardAssets.Water;
using Xunit;

/// <summary>The visual components, on objects built here with the host's resources registered.</summary>
public class VisualTests
{
    static GameObject Reset(string name, bool ui = false)
    {
        Engine.Reset();
        Scenes.Register();
        return Build.Path(name, ui);
    }

    static Camera MainCamera(Vector3 at)
    {
        Camera cam = Build.Add<Camera>(Build.Path("Camera", false));
        cam.tag = "MainCamera";
        cam.transform.position = at;
        return cam;
    }

    /// <summary>
    /// Four distinct 1x1 sprites, so each assertion can tell which slot a component copied.
    /// </summary>
    static Sprite[] Sprites() => Enumerable.Range(0, 4).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();

    // Calls FadeAlpha each frame while on, as a camera script would on what hides the player.
    class Occluder : MonoBehaviour
    {
        public bool on = true;
        /// <summary>
        /// FadeAlpha is called every frame only while on is set; clearing on is how a case ends the
        /// occlusion.
        /// </summary>
        void Update() { if (on) GetComponent<AutoTransparent>().FadeAlpha(); }
    }

    [Fact]
    public void ScreenFaderFadesWithCallbacksAndKeepsTheLogoUpAtLeast1_5s()
    {
        Play.Boot();
        ScreenFader fader = GameManager.Instance.FadeManager;
        int calls = 0;
        // A 0.5 s fade, run for 0.6 s, must finish and call its callback exactly once; the fade-in
        // then brings the count to 2.
        fader.FadeOut(0.5f, false, () => calls++);
        Engine.Run(0.6f);
        Assert.True(fader.FullBlack.gameObject.activeSelf && fader.FullBlack.color.a == 1f && calls == 1);
        fader.FadeIn(0.5f, () => calls++);
        Engine.Run(0.6f);
        Assert.True(!fader.FullBlack.gameObject.activeSelf && fader.FullBlack.color.a == 0f && calls == 2);

        fader.ShowLoadingLogo(true);
        Engine.Run(0.6f);
        Assert.Equal(1f, fader.LoadingLogo.GetComponent<CanvasGroup>().alpha);
        // Hiding is requested 0.6 s after showing. The logo is expected to still be active 2.0 s
        // after the show and gone by 2.8 s.
        fader.ShowLoadingLogo(false);
        Engine.Run(1.4f);
        Assert.True(fader.LoadingLogo.gameObject.activeSelf);
        Engine.Run(0.8f);
        Assert.False(fader.LoadingLogo.gameObject.activeSelf);
    }

    [Fact]
    public void AutoTransparentFadesWhileCalledThenRestoresAndLeaves()
    {
        GameObject house = Reset("House");
        // One material has a texture and the other has none, so the case can see which gets
        // swapped: only the textured one at index 1 is replaced, by a copy that shares its
        // texture.
        Material textured = new Material(null) { mainTexture = new Texture2D(1, 1), color = Color.red }, plain = new Material(null) { color = Color.blue };
        Renderer r = house.AddComponent<Renderer>();
        r.materials = new[] { plain, textured };
        Occluder occluder = house.AddComponent<Occluder>();
        house.AddComponent<AutoTransparent>();

        Engine.Run(0.5f);
        Material faded = r.materials[1];
        Assert.True(faded != textured && faded.mainTexture == textured.mainTexture && r.materials[0] == plain);
        Assert.Equal(0.3f, faded.color.a, 2);
        occluder.on = false;
        Engine.Run(0.15f);
        // 0.15 s after the occluder stops, alpha is expected partway back, between 0.4 and 0.9.
        // After 0.3 s more, the component has removed itself and the original materials are back
        // in place.
        Assert.InRange(faded.color.a, 0.4f, 0.9f);
        Engine.Run(0.3f);
        Assert.True(house.GetComponent<AutoTransparent>() == null && r.materials[0] == plain && r.materials[1] == textured);
    }

    [Fact]
    public void WaveBobsEachOnItsOwnRotatorSpinsSkyboxTurnsAndIsPutBack()
    {
        GameObject sea = Reset("Sea");
        sea.AddComponent<Wave>().amplitudeMin = 0.1f;
        Transform[] buoys = { Build.Child(sea, "B0", false).transform, Build.Child(sea, "B1", false).transform };
        // The second buoy starts at y 5, so its offset is its height minus 5, and both offsets are
        // checked against the same 0.1 to 0.3 range.
        buoys[1].position = new Vector3(0, 5, 0);
        foreach (Transform b in buoys) b.gameObject.AddComponent<Renderer>();
        GameObject sprite = Build.Path("Sprite", false);
        sprite.AddComponent<SpriteRotator>().rotationSpeed = 30f;
        Material sky = new Material(null);
        sky.SetFloat("_Rotation", 350f);
        MovingSkybox skybox = MainCamera(Vector3.zero).gameObject.AddComponent<MovingSkybox>();
        (skybox.SkyboxMaterial, skybox.MovingSpeed) = (sky, 100f);

        // The skybox rotation wraps: 350 plus 100 per second for 0.2 s is 370, read back as 10.
        // After 3 s in all, the sprite turning at 30 per second stands at 90 on z.
        Engine.Run(0.2f);
        Assert.Equal(10f, sky.GetFloat("_Rotation"), 2);
        Engine.Run(2.8f);
        Assert.Equal(90f, sprite.transform.eulerAngles.z, 1);
        bool apart = false;
        for (int i = 0; i < 100; i++)
        {
            Engine.Frame();
            float y0 = buoys[0].position.y, y1 = buoys[1].position.y - 5;
            Assert.All(new[] { y0, y1 }, y => Assert.InRange(y, 0.1f - 1e-3f, 0.3f + 1e-3f));
            // apart turns true once any frame shows the two offsets differ by more than 0.01, so
            // the buoys must not bob in step.
            apart |= Mathf.Abs(y0 - y1) > 0.01f;
        }
        Assert.True(apart);
        // Quitting is expected to write the starting rotation of 350 back into the skybox
        // material.
        Application.Quit();
        Assert.Equal(350f, sky.GetFloat("_Rotation"));
    }

    [Fact]
    public void WorldLighningAndDisplaceSetTheirRenderStateAndPutItBack()
    {
        GameObject go = Reset("Light");
        // The skybox and fog are set before the component starts, so the case can check that both
        // are restored once it is destroyed.
        Material sky = RenderSettings.skybox = new Material(null);
        RenderSettings.fog = true;
        go.AddComponent<WorldLighning>();
        Engine.Frame();
        Assert.True(RenderSettings.skybox == null && RenderSettings.ambientMode == AmbientMode.Flat && RenderSettings.ambientSkyColor == new Color(0.8f, 0.8f, 0.8f));
        Object.Destroy(go);
        Engine.Frame();
        Assert.True(RenderSettings.skybox == sky && RenderSettings.ambientMode == AmbientMode.Skybox && RenderSettings.fog);
        Assert.Equal(default(Color), RenderSettings.ambientSkyColor);

        GerstnerDisplace displace = Build.Path("Water", false).AddComponent<GerstnerDisplace>();
        // Enabling GerstnerDisplace turns the ON keyword on and the OFF keyword off; disabling it
        // reverses the pair with no frame in between.
        Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON") && !Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
        displace.enabled = false;
        Assert.True(!Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON") && Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));

        Mesh mesh = new Mesh { vertices = new[] { Vector3.zero }, normals = new[] { Vector3.up } };
        MeshContainer container = new MeshContainer(mesh);
        (container.vertices[0], container.normals[0]) = (Vector3.one, Vector3.right);
        // Editing the container's arrays leaves the mesh unchanged until Update copies the
        // vertices and normals back into it.
        Assert.Equal(Vector3.zero, mesh.vertices[0]);
        container.Update();
        Assert.True(mesh.vertices[0] == Vector3.one && mesh.normals[0] == Vector3.right);
    }

    [Fact]
    public void ActionIndicatorShowsStateThreeUnitsTowardCameraAndHighlightFollowsItsToggle()
    {
        ActionIndicator indicator = Build.Add<ActionIndicator>(Reset("Door"));
        MainCamera(new Vector3(0, 0, -10));
        indicator.transform.position = new Vector3(0, 0, 2);
        Sprite[] s = Sprites();
        (indicator.background, indicator.authorized, indicator.forbidden, indicator.running) = (s[0], s[1], s[2], s[3]);
        indicator.defaultState = ActionIndicator.State.forbidden;

        GameObject tab = Build.Path("Tab");
        Highlight h = tab.AddComponent<Highlight>();
        (h.spriteOn, h.spriteOff, h.buttonOn, h.buttonOff) = (s[0], s[1], s[2], s[3]);
        Image button = Build.Add<Image>(tab), gem = Build.Add<Image>(tab, "Image");
        gem.sprite = h.spriteOff;
        Toggle toggle = Build.Add<Toggle>(tab);
        // The listener passes each toggle change to StatusChanged, which swaps the child Image's
        // sprite and the tab's own Image sprite between the on and off pairs.
        toggle.onValueChanged.AddListener(_ => h.StatusChanged());
        Engine.Frame();

        Transform canvas = indicator.transform.GetChild(0);
        Assert.True(canvas.Find("Button").GetComponent<Image>().sprite == s[0] && canvas.Find("Button/Image").GetComponent<Image>().sprite == s[2]);
        // The camera is at z -10 and the indicator at z 2, so a canvas at z -1 has moved 3 units
        // toward the camera. The default forbidden state shows s[2] in Button/Image over the
        // background s[0].
        Assert.Equal(new Vector3(0, 0, -1), canvas.position);
        toggle.isOn = true;
        Assert.True(gem.sprite == h.spriteOn && button.sprite == h.buttonOn);
        toggle.isOn = false;
        Assert.True(gem.sprite == h.spriteOff && button.sprite == h.buttonOff);
    }

    [Fact]
    public void HitpointsShowsColouredDamageRisesFadesAndGoes()
    {
        Reset("Camera").AddComponent<Camera>().tag = "MainCamera";
        // Two heroes get 0 and -5 points: the negative one must read "-5" in red and the zero one
        // must be green. Each has a 2-unit capsule, and its hitpoints start at y 2.02.
        Hitpoints[] hp = new[] { 0f, -5f }.Select(points =>
        {
            GameObject hero = Build.Path("Hero" + points, false);
            hero.AddComponent<CapsuleCollider>().height = 2f;
            GameObject go = Build.Child(hero, "Hitpoints");
            Build.Add<CanvasGroup>(go);
            Build.Text(go, "Points");
            Hitpoints h = go.AddComponent<Hitpoints>();
            h.points = points;
            return h;
        }).ToArray();
        Engine.Frame();
        Text text = hp[1].GetComponentInChildren<Text>();
        Assert.True(text.text == "-5" && text.color == Color.red && hp[0].GetComponentInChildren<Text>().color == Color.green);
        // Exactly one AudioSource is expected to be playing after the first frame, even though two
        // Hitpoints were made.
        AudioSource[] sounds = (Resources.FindObjectsOfTypeAll(typeof(AudioSource)) as AudioSource[]).Where(a => a.isPlaying).ToArray();
        Assert.Equal("SmallBluntimp - Mono", Assert.Single(sounds).clip.name);
        Assert.Equal(2.02f, hp[1].transform.position.y, 2);

        Engine.Run(1.1f);
        // After 1.1 s the label has risen 1 unit to y 3.02 and its CanvasGroup is fully
        // transparent; one second more destroys it.
        Assert.Equal(3.02f, hp[1].transform.position.y, 2);
        Assert.True(hp[1] != null && hp[1].GetComponent<CanvasGroup>().alpha == 0f);
        Engine.Run(1f);
        Assert.True(hp[1] == null);
    }

    [Fact]
    public void CameraShakeShakesThenPutsBackAndLeaves()
    {
        Play.Boot();
        Camera cam = MainCamera(new Vector3(1, 2, 3));
        GameManager.Instance.CameraShake(0.5f, 0.4f, 1f);
        Engine.Frame();
        // The first frame must move the camera by more than 1e-4 and at most 0.4. After 0.6 s the
        // CameraShake component is gone and the camera is back at its start.
        Assert.InRange(Vector3.Distance(new Vector3(1, 2, 3), cam.transform.position), 1e-4f, 0.4f);
        Engine.Run(0.6f);
        Assert.True(cam.GetComponent<CameraShake>() == null && cam.transform.position == new Vector3(1, 2, 3));
    }

    [Fact]
    public void ObstacleCarvesOrLogsAnError()
    {
        NavMeshObstacle obstacle = Build.Add<NavMeshObstacle>(Reset("Rock"));
        obstacle.gameObject.AddComponent<Obstacle>();
        // The Tree has an Obstacle but no NavMeshObstacle, so an error containing "Obstacle needs"
        // is expected, while the Rock's obstacle gets carving switched on.
        Build.Add<Obstacle>(Build.Path("Tree", false));
        Engine.Frame();
        Assert.True(obstacle.carving);
        Assert.Contains(Engine.Logs, l => l.Contains("Obstacle needs"));
    }

    [Fact]
    public void AutoSizeGridLayoutStretchesCellsForEachConstraint()
    {
        GameObject grid = Reset("Grid", true);
        grid.GetComponent<RectTransform>().sizeDelta = new Vector2(330, 340);
        AutoSizeGridLayout layout = grid.AddComponent<AutoSizeGridLayout>();
        layout.spacing = new Vector2(10, 10);
        RectTransform[] cells = Enumerable.Range(0, 7).Select(i => Build.Child(grid, "Cell" + i).GetComponent<RectTransform>()).ToArray();

        // Flexible: 3 columns of 100 fit in 330, cells stretched to 103.33 x 106.67; then 2 columns; then 2 rows.
        var expected = new (AutoSizeGridLayout.Constraint c, int cell, Vector2 size, Vector2 at)[]
        {
            (AutoSizeGridLayout.Constraint.Flexible, 4, new Vector2(103.333f, 106.667f), Vector2.zero),
            (AutoSizeGridLayout.Constraint.FixedColumnCount, 6, new Vector2(160f, 77.5f), new Vector2(-85f, -131.25f)),
            (AutoSizeGridLayout.Constraint.FixedRowCount, 6, new Vector2(75f, 165f), new Vector2(42.5f, -87.5f)),
        };
        // On the 330 x 340 rect with 10 spacing and 7 cells, two columns give width (330-10)/2 =
        // 160 and four rows give height (340-30)/4 = 77.5. That puts cell 6 at row 3, column 0,
        // centred at (-165+80, 170-3*87.5-38.75) = (-85, -131.25). Two rows give height 165 and
        // four columns give width 75, so cell 6 sits at row 1, column 2, centred at (42.5, -87.5).
        foreach (var (c, cell, size, at) in expected)
        {
            layout.constraint = c;
            Engine.Frame();
            Assert.True(Vector2.Distance(size, cells[cell].sizeDelta) < 0.01f && Vector2.Distance(at, cells[cell].localPosition) < 0.01f, c.ToString());
        }
    }
}
